/*
 * Holds app-wide constants and the per-install identity. Init, called from Toolbox's Awake, loads
 * or creates a persisted instance id and install date. Until it runs, AppInstanceId is null and
 * AppInstallDate is the time the class was first touched.
 */
using System;
using Ez.DataManager.Prefs;
using UnityEngine;

namespace CalleRio
{
    public static class Settings
    {
        public const int RequestTimeoutInSeconds = 20;

        public const string SignPublicKey   = "<RSAKeyValue><Modulus>ujHDhgC/BAq67UIOBg0aLxmVKJzWlyaSbRCjD5hG/QWSsZvsTPVS576vkxZ6epPNZkee8BSjcwB+rBAvWtLTgS8T5danNihDeKSoer4QaMvunCx8u/Dl9hBeoqQuwlDHR6b2Cd3rFfd36lRNJzTxh3txdIr53UmzkAw7xmDMv51g9pZ1t0jr36Ur+JGeSzyujXGbC87ANZXblEDj4d1eigouyGbFfAGY9Dnv6T/8cYMMIhuJepAhLoa5zlMuV0CAbDfT5XQ1OxQRuQcBTL1u0NeYh1dZhCxOcWpTLqaAS9iAcEqZVS54vjcwTKV8XclOJ9Hu3ZpAS452SpU+2EJ9Pw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        public const string AesKey          = "AES_KEY_PLACEHOLDER";
        public const string DataSignSecret  = "DATA_SIGN_SECRET_PLACEHOLDER";
        
        public const string PathValidateSubscription = "/billing/subscription/validate";
        public const string SupportURL               = "https://www.gamestudio.example/support";
        public const string PrivacyPolicyURL         = "https://www.gamestudio.example/privacy-policy";
        public const string TermsOfServiceURL        = "https://www.gamestudio.example/terms-of-service";

        private static string theAppInstanceId;
        private static DateTime theAppInstallDate = DateTime.UtcNow;
        
        public static string AppInstanceId  => theAppInstanceId;
        public static DateTime AppInstallDate  => theAppInstallDate;

        /// <summary>
        /// Loads default to 1 when the key was never saved. Toolbox increments these counters on
        /// boot and on resume.
        /// </summary>
        public static int BootAmount => EzPrefs.Load(1, "AppBootAmount");
        public static int ResumeAmount => EzPrefs.Load(1, "AppResumeAmount");
        
        /// <summary>
        /// Integer division rounds down for subscribers, so a configured cost of 25 gives 12.
        /// </summary>
        public static int UnlockCost => 
            Singleton<Toolbox>.Shared.User.hasSubscription ? AppConfig.Shared.GetInt("pack_unlock_cost") / 2 : 
                AppConfig.Shared.GetInt("pack_unlock_cost"); // Half Price for Active Subscribers
        
        public const bool  DevBuild                  = false;                                               // <- THIS MUST BE FALSE ON RELEASE BUILDS

        public const string ContentHost = "https://s3.amazonaws.com";
        public const string BillingHost = "https://billing.gamestudio.example";
        public const string PathGetConfig = "/polyisland/config";

        public const string UnityGameId = "xxxxx";
        public const string StoreUrl = "market://details?id=nl.callerio.polyisland";        
        public const string ReviewUrl = "market://details?id=nl.callerio.polyisland";

        public static void Init()
        {
            Application.targetFrameRate = 60;
            
            // An empty stored value counts as missing, so a new GUID is made and saved once, and
            // later runs read the same id back.
            theAppInstanceId = EzPrefs.Load("", "AppInstanceId");
            if (string.IsNullOrEmpty(theAppInstanceId))
            {
                theAppInstanceId = System.Guid.NewGuid().ToString();
                EzPrefs.Save(theAppInstanceId, "AppInstanceId");
            }
            
            var installDateStr = EzPrefs.Load("", "AppInstallDate");
            if (string.IsNullOrEmpty(installDateStr))
            {
                // Stored as a tick-count string; long.Parse below throws if the stored value is
                // not a valid integer.
                installDateStr = DateTime.UtcNow.Ticks.ToString();
                EzPrefs.Save(installDateStr, "AppInstallDate");
            }
            
            // The ticks come from UtcNow, but the rebuilt DateTime has Kind Unspecified, so it is
            // not marked as UTC.
            theAppInstallDate = new DateTime(long.Parse(installDateStr));
        }
    }
}
