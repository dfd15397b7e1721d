// Stand-in for Firebase Remote Config (Firebase.RemoteConfig): a fetch takes the values of
// DATA_DIR/remote_config.json (a flat JSON object) when that file exists, else only the defaults it
// was given hold; each fetch is reported as "[remoteconfig] …".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.RemoteConfig
{
    public struct ConfigValue
    {
        readonly string theText;

        internal ConfigValue(string text) { theText = text; }

        public string StringValue => theText ?? "";
        public long LongValue => double.TryParse(StringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? (long)d : 0;
        public bool BooleanValue => StringValue.Equals("true", StringComparison.OrdinalIgnoreCase) || StringValue == "1";
    }

    public sealed class FirebaseRemoteConfig
    {
        const string FileName = "remote_config.json";
        readonly Dictionary<string, string> theDefaults = new Dictionary<string, string>();
        readonly Dictionary<string, string> theRemote = new Dictionary<string, string>();

        public static FirebaseRemoteConfig DefaultInstance { get; } = new FirebaseRemoteConfig();

        static FirebaseRemoteConfig() => Engine.s_ResetHooks.Add(() => { DefaultInstance.theDefaults.Clear(); DefaultInstance.theRemote.Clear(); });

        public Task SetDefaultsAsync(IDictionary<string, object> defaults)
        {
            foreach (var pair in defaults)
                theDefaults[pair.Key] = pair.Value is bool b ? (b ? "true" : "false") : Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
            return Task.CompletedTask;
        }

        /// <summary>Reads the file now; answers whether remote values were activated.</summary>
        public Task<bool> FetchAndActivateAsync()
        {
            theRemote.Clear();
            var path = Path.Combine(Engine.DataDir, FileName);
            if (!File.Exists(path))
            {
                Engine.Report("remoteconfig", "no " + FileName + ", defaults in use");
                return Task.FromResult(false);
            }
            using (var doc = JsonDocument.Parse(File.ReadAllText(path)))
                foreach (var p in doc.RootElement.EnumerateObject())
                    theRemote[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText();
            Engine.Report("remoteconfig", "fetched" + string.Concat(theRemote.Select(p => " " + p.Key + "=" + p.Value)));
            return Task.FromResult(true);
        }

        /// <summary>The remote value, else the default, else an empty value.</summary>
        public ConfigValue GetValue(string key) =>
            new ConfigValue(theRemote.TryGetValue(key, out var remote) ? remote : theDefaults.TryGetValue(key, out var value) ? value : "");
    }
}
