using System.Collections.Generic;
using UnityEngine;

namespace CalleRio
{
    /// <summary>
    /// Strings of the active language, loaded from Resources/Loca/&lt;language key&gt;: one
    /// "key=text" per line, "\n" in a text for a line break, lines starting with # ignored.
    /// </summary>
    public class LocaManager
    {
        public static LocaManager Shared { get; } = new LocaManager();

        private const string DefaultLanguageKey = "en";

        private Dictionary<string, string> theStrings = new Dictionary<string, string>();

        public string activeLanguageKey { get; private set; } = DefaultLanguageKey;

        /// <summary>
        /// Takes the system language when a strings file exists for it, else English.
        /// </summary>
        public void Initialize()
        {
            var asset = Resources.Load<TextAsset>("Loca/" + LanguageKey(Application.systemLanguage));
            if (asset == null)
            {
                asset = Resources.Load<TextAsset>("Loca/" + DefaultLanguageKey);
            }
            else
            {
                activeLanguageKey = LanguageKey(Application.systemLanguage);
            }

            theStrings = new Dictionary<string, string>();
            if (asset == null)
            {
                Debug.LogError("[LocaManager] No strings file found");
                return;
            }

            foreach (var line in asset.text.Split('\n'))
            {
                var trimmed = line.Trim();
                var split = trimmed.IndexOf('=');
                if (trimmed.Length == 0 || trimmed.StartsWith("#") || split < 1)
                {
                    continue;
                }

                theStrings[trimmed.Substring(0, split).Trim()] = trimmed.Substring(split + 1).Trim().Replace("\\n", "\n");
            }
        }

        /// <summary>
        /// A missing key gives the key itself, so it shows up on screen instead of an empty text.
        /// </summary>
        public string Get(string key, string[] args = null)
        {
            if (key == null || !theStrings.TryGetValue(key, out var text))
            {
                return key;
            }

            return args != null && args.Length > 0 ? string.Format(text, args) : text;
        }

        private static string LanguageKey(SystemLanguage language)
        {
            switch (language)
            {
                case SystemLanguage.English: return "en";
                default: return DefaultLanguageKey;
            }
        }
    }
}
