/*
 * Static helpers with no state: JSON conversion that logs and falls back instead of throwing,
 * random strings, version parsing, color and texture math, notification lookup, gallery popups and
 * opening the Android app settings. Encrypted text goes through two steps: Decrypt(string) splits
 * the input, checks an RSA signature over the ciphertext with IsValidSign, and only then calls the
 * AES Decrypt overload.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using Ez.DataManager.Prefs;
using SimpleJSON;
using System.Security.Cryptography;
using UnityEngine.Networking;
using Puzzlor;

namespace CalleRio {
    public static class Util {
        /// <summary>
        /// Returns null instead of throwing when serialization fails, so callers must check for
        /// null.
        /// </summary>
        public static string JSONToString(JSONNode json) {
            try {
                return json.ToString();
            } catch (Exception e) {
                Debug.Log("[JSON] " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Never returns null: a failed or null parse yields a JSONNull.
        /// </summary>
        public static JSONNode StringToJSON(string str) {
            try {
                JSONNode data = JSON.Parse(str);
                if (data == null) {
                    data = new JSONNull();
                }
                return data;
            } catch (Exception e) {
                Debug.Log("[JSON] " + e.Message);
                return new JSONNull();
            }
        }

        /// <summary>
        /// Each character is one of the 36 listed, since the int Range excludes its upper bound;
        /// length 0 gives an empty string and a negative length throws when the array is made.
        /// </summary>
        public static string GenerateRandomString(int length) {
            const string chars = "abcdefghijklmnopqrstuvwxyz0123456789";
            var randomChars = new char[length];

            for (int i = 0; i < randomChars.Length; i++) {
                randomChars[i] = chars[UnityEngine.Random.Range(0, chars.Length)];
            }

            return new string(randomChars);
        }

        /// <summary>
        /// Uses CBC with AesManaged's default padding and reads the result as text; a wrong key, IV
        /// or padding throws rather than returning null.
        /// </summary>
        public static string Decrypt(byte[] encryptedBytes, byte[] key, byte[] iv) {
            string plaintext = null;

            using (AesManaged aes = new AesManaged() {
                Key = key,
                IV = iv,
                Mode = CipherMode.CBC
            }) {
                ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                using (MemoryStream ms = new MemoryStream(encryptedBytes)) {
                    using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read)) {
                        using (StreamReader sr = new StreamReader(cs)) {
                            plaintext = sr.ReadToEnd();
                        }
                    }
                }
            }

            return plaintext;
        }

        /// <summary>
        /// Expects three base64 parts joined by colons: signature, IV, ciphertext. The signature
        /// covers only the ciphertext and is checked before decryption, and a failed check gives
        /// null. Fewer than three parts throw IndexOutOfRangeException, and bad base64 throws
        /// FormatException.
        /// </summary>
        public static string Decrypt(string input) {
            var split = input.Split(':');
            byte[] key = Convert.FromBase64String("YOUR_BASE64_AES_KEY");
            byte[] iv = Convert.FromBase64String(split[1]);
            byte[] signature = Convert.FromBase64String(split[0]);
            byte[] encryptedBytes = Convert.FromBase64String(split[2]);
            if (IsValidSign(encryptedBytes, signature)) {
                string plaintext = Decrypt(encryptedBytes, key, iv);
                if (plaintext != null) {
                    return plaintext;
                }
            }
            return null;
        }

        /// <summary>
        /// Checks a SHA-256 RSA signature against the inline public key, returning false on
        /// mismatch.
        /// </summary>
        public static bool IsValidSign(byte[] data, byte[] signature)
        {
            RSACryptoServiceProvider rsaCSP = new RSACryptoServiceProvider();
            rsaCSP.FromXmlString("<RSAKeyValue><Modulus>ujHDhgC/BAq67UIOBg0aLxmVKJzWlyaSbRCjD5hG/QWSsZvsTPVS576vkxZ6epPNZkee8BSjcwB+rBAvWtLTgS8T5danNihDeKSoer4QaMvunCx8u/Dl9hBeoqQuwlDHR6b2Cd3rFfd36lRNJzTxh3txdIr53UmzkAw7xmDMv51g9pZ1t0jr36Ur+JGeSzyujXGbC87ANZXblEDj4d1eigouyGbFfAGY9Dnv6T/8cYMMIhuJepAhLoa5zlMuV0CAbDfT5XQ1OxQRuQcBTL1u0NeYh1dZhCxOcWpTLqaAS9iAcEqZVS54vjcwTKV8XclOJ9Hu3ZpAS452SpU+2EJ9Pw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");
            return rsaCSP.VerifyData(data, "SHA256", signature);
        }
        
        /// <summary>
        /// Packs up to three dotted parts into one comparable number: "1.2.3" gives 1*1000000 +
        /// 2*1000 + 3 = 1002003. A part that fails to parse adds zero but keeps its place, so
        /// "1.x.3" gives 1000003; parts past the third are ignored, and a part of 1000 or more
        /// spills into the place above.
        /// </summary>
        public static long VersionStringToLong(string input) {
            long result = 0;
            long multiplier = 1000000;
            
            string[] sections = input.Split('.');
            for (int i = 0; i < sections.Length && i < 3; i++) {
                if (long.TryParse(sections[i], out long out_number)) {
                    result += out_number * multiplier;
                }
                multiplier = (int)(multiplier / 1000);
            }
            return result;
        }
        
        /// <summary>
        /// Null input gives an empty string rather than throwing.
        /// </summary>
        public static string Base64Encode(string plainText) {
            if (plainText == null) {
                return "";
            }
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        public static GameObject[] GetNotifications()
        {
            return GameObject.FindGameObjectsWithTag("Notification");
        }

        /// <summary>
        /// Looks only at tagged panels carrying a PlayMakerFSM and ranks each by the sortingOrder
        /// of its direct child canvases, returning the panel, not the child. The first canvas found
        /// wins whatever its order, later ones only when strictly higher, so ties keep the earlier
        /// panel; null when none qualify.
        /// </summary>
        public static Transform GetTopNotification()
        {
            Transform topNotification = null;
            int topNotificationOrder = 0;
            foreach (GameObject notificationPanel in Util.GetNotifications()) {
                if (notificationPanel.GetComponent<PlayMakerFSM>() != null) {
                    foreach (Transform child in notificationPanel.transform) {
                        Canvas childCanvas = child.GetComponent<Canvas>();
                        if (childCanvas != null) {
                            if (topNotification == null || childCanvas.sortingOrder > topNotificationOrder) {
                                topNotificationOrder = childCanvas.sortingOrder;
                                topNotification = notificationPanel.transform;
                            }
                        }
                    }
                }
            }
            return topNotification;
        }

        /// <summary>
        /// Only a Denied state shows the popup and returns false; the yes button opens the settings
        /// and the other does nothing.
        /// </summary>
        public static bool HasGalleryPermission() {
            if (NativeGallery.CheckPermission() == NativeGallery.Permission.Denied) {
                AlertPopup.ShowAlert(
                    Extensions.Localized("popup_share_permission_denied_title", Extensions.Localized("app_name")),
                    Extensions.Localized("popup_share_permission_denied_body", Extensions.Localized("app_name")),
                    new string[] {
                        Extensions.Localized("button_yes"),
                        Extensions.Localized("button_not_now")
                    },
                    new UnityEngine.Events.UnityAction[] {
                        NativeGallery.OpenSettings,
                        null
                    }                   
                );
                return false;
            }
            return true;
        }

        public static void HandleGallerySave(string errorMsg)
        {
            // A null message means the save worked.
            if (errorMsg == null) {
                NotePopup.ShowNote(Extensions.Localized("line_photo_saved"));
            } else {
                AlertPopup.ShowAlert(
                    Extensions.Localized("popup_share_photosave_failed_title"),
                    Extensions.Localized("popup_share_photosave_failed_body", errorMsg),
                    new string[] {
                            Extensions.Localized("button_okay")
                    },
                    new UnityEngine.Events.UnityAction[] {
                        null
                    }
                );
            }
        }

        /// <summary>
        /// The density ratio is rounded before multiplying: at 480 dpi, 10 dp gives 30 pixels; at
        /// 200 dpi the ratio 1.25 rounds to 1; below 80 dpi it rounds to 0.
        /// </summary>
        public static int DpToPixels(int dps)
        {
            return dps * Mathf.RoundToInt(Screen.dpi / 160.0f);
        }

        /// <summary>
        /// Reads the lowest 24 bits as RGB with alpha 255: 0x336699 gives R 0x33, G 0x66, B 0x99.
        /// </summary>
        public static Color32 HexToColor(int HexVal)
        {
            byte R = (byte)((HexVal >> 16) & 0xFF);
            byte G = (byte)((HexVal >> 8) & 0xFF);
            byte B = (byte)((HexVal) & 0xFF);
            return new Color32(R, G, B, 255);
        }

        /// <summary>
        /// Blends each overlay pixel onto the base by the overlay's alpha, alpha included; pixels
        /// are matched by index, so the overlay needs at least as many as the base.
        /// </summary>
        public static Texture2D CombineTextures(Texture2D aBaseTexture, Texture2D aToCopyTexture) {
            int width = aBaseTexture.width;
            int height = aBaseTexture.height;
            Texture2D result = new Texture2D(width, height, TextureFormat.RGBA32, false);
            Color[] rpixels = aBaseTexture.GetPixels();
            Color[] bpixels = aToCopyTexture.GetPixels();
            Color[] npixels = new Color[rpixels.Length];
            int count = rpixels.Length;
            for (int i = 0; i < count; i++) {
                npixels[i] = Color.Lerp(rpixels[i], bpixels[i], bpixels[i].a);
            }

            result.SetPixels(npixels);
            result.Apply(false);
            return result;
        }

        /// <summary>
        /// Changes the source's filter mode as a side effect. The temporary texture must be active
        /// when ReadPixels runs, and the previous active texture is restored before the temporary
        /// one is released.
        /// </summary>
        public static Texture2D ResizeTexture(Texture2D source, int newWidth, int newHeight, FilterMode filterMode = FilterMode.Bilinear) {
            RenderTexture rt = RenderTexture.active;
            source.filterMode = filterMode;
            RenderTexture rt2 = RenderTexture.GetTemporary(newWidth, newHeight);
            rt2.filterMode = filterMode;
            RenderTexture.active = rt2;
            Graphics.Blit(source, rt2);
            Texture2D nTex = new Texture2D(newWidth, newHeight);
            nTex.ReadPixels(new Rect(0, 0, newWidth, newHeight), 0, 0);
            nTex.Apply();
            RenderTexture.active = rt;
            RenderTexture.ReleaseTemporary(rt2);
            return nTex;
        }

        /// <summary>
        /// Compares only r, g and b, each strictly under the tolerance: 0.5 against 0.6 differs by
        /// 0.1 and matches at the default 0.15.
        /// </summary>
        public static bool IsSimilarColor(Color c1, Color c2, float tolerance = 0.15f) {
            if (Mathf.Abs(c1.r - c2.r) < tolerance && Mathf.Abs(c1.g - c2.g) < tolerance && Mathf.Abs(c1.b - c2.b) < tolerance) {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Builds an intent for this package's app details settings and starts it from the current
        /// activity; any exception is caught and logged, so the call never throws.
        /// </summary>
        public static void OpenOSAppSettings()
        {
            try {
                using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
                    using (AndroidJavaObject context = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity")) {
                        string packageName = context.Call<string>("getPackageName");

                        using (AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri")) {
                            using (AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("fromParts", "package", packageName, null)) {
                                using (AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent", "android.settings.APPLICATION_DETAILS_SETTINGS", uriObject)) {
                                    intentObject.Call<AndroidJavaObject>("addCategory", "android.intent.category.DEFAULT");
                                    intentObject.Call<AndroidJavaObject>("setFlags", 0x10000000);

                                    context.Call("startActivity", intentObject);
                                }
                            }
                        }
                    }
                }
            } catch (Exception e) {
                Debug.Log("Failed to open settings: " + e.Message);
            }
        }
    }
}
