// Stand-in for the EzPrefs package (Ez.DataManager.Prefs.EzPrefs): typed load/save over
// UnityEngine.PlayerPrefs under the same key, and a reversible text encoding for saved data.
using System;
using System.Text;
using UnityEngine;

namespace Ez.DataManager.Prefs
{
    /// <summary>
    /// int and bool are stored with PlayerPrefs.SetInt (bool as 1/0), string with SetString, so
    /// PlayerPrefs.DeleteKey(key) removes what Save stored. Other types are not supported.
    /// </summary>
    public static class EzPrefs
    {
        // Marks text made by Encrypt. Base64 is no secret: the saved data only needs a reversible encoding.
        const string Prefix = "b64:";

        /// <summary>
        /// The stored value, or defaultValue (as given, never decoded) when the key is missing or
        /// holds another type. With decrypt, a stored string made by Encrypt is given back decoded.
        /// keyId selects an encryption key in the package; the stand-in has one encoding and ignores it.
        /// </summary>
        public static T Load<T>(T defaultValue, string key, bool decrypt = false, int keyId = 0)
        {
            object value = defaultValue;
            if (typeof(T) == typeof(int))
                value = PlayerPrefs.GetInt(key, (int)value);
            else if (typeof(T) == typeof(bool))
                value = PlayerPrefs.GetInt(key, (bool)value ? 1 : 0) != 0;
            else if (typeof(T) == typeof(string))
            {
                var stored = PlayerPrefs.GetString(key, null);
                if (stored != null) value = decrypt ? Decode(stored) : stored;
            }
            else throw new NotSupportedException("EzPrefs stand-in stores int, bool and string, not " + typeof(T).Name);
            return (T)value;
        }

        public static void Save<T>(T value, string key)
        {
            if (value is int n) PlayerPrefs.SetInt(key, n);
            else if (value is bool b) PlayerPrefs.SetInt(key, b ? 1 : 0);
            else if (typeof(T) == typeof(string)) PlayerPrefs.SetString(key, (string)(object)value ?? "");
            else throw new NotSupportedException("EzPrefs stand-in stores int, bool and string, not " + typeof(T).Name);
        }

        /// <summary>Encodes text so that Load(…, decrypt: true) gives it back; keyId is ignored.</summary>
        public static string Encrypt(string text, int keyId = 0)
        {
            return Prefix + Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? ""));
        }

        /// <summary>Text made by Encrypt gives back what Encrypt took; any other text is given back unchanged.</summary>
        static string Decode(string text)
        {
            if (!text.StartsWith(Prefix, StringComparison.Ordinal)) return text;
            try { return Encoding.UTF8.GetString(Convert.FromBase64String(text.Substring(Prefix.Length))); }
            catch (FormatException) { return text; }
        }
    }
}

namespace Ez.DataManager
{
    /// <summary>
    /// EzPrefs as reached from Ez.DataManager (World.cs imports only that namespace); it hands every
    /// call to Ez.DataManager.Prefs.EzPrefs.
    /// </summary>
    public static class EzPrefs
    {
        public static T Load<T>(T defaultValue, string key, bool decrypt = false, int keyId = 0)
            => Prefs.EzPrefs.Load(defaultValue, key, decrypt, keyId);

        public static void Save<T>(T value, string key) => Prefs.EzPrefs.Save(value, key);
    }
}
