/*
 * Loads a JSON configuration TextAsset from Resources in Awake and exposes typed settings read
 * from it. Each setting has a fallback used when the JSON or the key is absent. Awake also makes
 * the component the shared instance, then compares the bundle version stored in PlayerPrefs with
 * the current one to flag a client update. Getters return only their defaults until Awake has
 * loaded the JSON.
 */
using Core;
using Core.Logging;
using Core.Profiling;
using UnityEngine;

namespace Talrora.Utils
{
    public class Environment : MonoBehaviour
    {
        #region Constants
        /// <summary>
        /// Keys looked up in the JSON resource by the getters below, except LAST_BUNDLE_VERSION,
        /// which is a PlayerPrefs key written in Awake.
        /// </summary>
        public const string ANALYTICS_TRACKING_ENABLED_KEY          = "analytics-tracking-enabled";
        public const string CLIENT_APP_ID_KEY                       = "client-app-id";
        public const string LOCALE_KEY                              = "locale";
        public const string SERVER_URL_KEY                          = "server-url";
        public const string CRM_URL_KEY                             = "crm-url";
        public const string BUNDLE_VERSION                          = "bundle-version";      
        public const string BUILD_NUMBER                            = "build-number";        
        public const string ADJUST_ENVIRONMENT                      = "adjust-env";        
        public const string ADJUST_APP_ID                           = "adjust-app-id";
        public const string LAST_BUNDLE_VERSION                     = "last-bundle-version";
        public const string DLC_CDN_ROOT                            = "dlc-cdn-root";

        /// <summary>
        /// Resources path with no file extension, as Resources.Load expects; if no asset exists
        /// there, every getter returns its default.
        /// </summary>
        public const string ENVIRONMENT_JSON_PATH = "Data/Environment";
        #endregion

        #region Static Variables
        private static Environment instance;
        #endregion

        #region Properties
        public bool AnalyticsTrackingEnabled
        {
            get { return GetEnvironmentBool(ANALYTICS_TRACKING_ENABLED_KEY, false); }
        }

        /// <summary>
        /// Gets the client app identifier.
        /// </summary>
        /// <value>The client app identifier.</value>
        public string ClientAppId
        {
            get { return GetEnvironmentString(CLIENT_APP_ID_KEY, "YOUR_CLIENT_APP_ID"); }
        }

        public string Locale
        {
            get { return GetEnvironmentString(LOCALE_KEY, "en-US"); }
        }

        public string ServerURL
        {
            get { return GetEnvironmentString(SERVER_URL_KEY, string.Empty); }
        }

        public string CrmURL
        {
            get { return GetEnvironmentString(CRM_URL_KEY, "http://crm.offline.example/gs/"); }
        }

        public string BundleVersion
        {
            // Falls back to the serialized latestBundleVersion, which UpdateLatestVersion can set,
            // when the JSON has no bundle-version entry.
            get { return GetEnvironmentString(BUNDLE_VERSION, this.latestBundleVersion); }
        }

        public string BuildNumber
        {
            get { return GetEnvironmentString(BUILD_NUMBER, "0"); }
        }
        
        public string AdjustEnvironment
        {
            get { return GetEnvironmentString(ADJUST_ENVIRONMENT, "sandbox"); }
        }

        public string AdjustAppId
        {
            get { return GetEnvironmentString(ADJUST_APP_ID, "YOUR_ADJUST_APP_ID"); }
        }

        public bool ClientUpdated
        {
            get { return clientUpdated; }
        }

        public string DLCCDNRoot
        {
            get { return GetEnvironmentString(DLC_CDN_ROOT, string.Empty); }
        }

        /// <summary>
        /// Awake sets this; before that, or if Awake never ran, the component is looked up on the
        /// object at hierarchy path System/Environment. When no such object or component exists,
        /// null is returned and the lookup is tried again on the next access.
        /// </summary>
        public static Environment Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject environmentObject = GameObject.Find("System/Environment");
                    if (environmentObject != null)
                    {
                        instance = environmentObject.GetComponent<Environment>();
                    }
                }

                return instance;
            }
        }
        #endregion

        #region Member Variables
        [SerializeField] private string latestBundleVersion = null;
        public JSONObject environmentJson = null;

        /// <summary>
        /// True only on the launch where a previously stored bundle version differs from the
        /// current one; see Awake.
        /// </summary>
        private bool clientUpdated = false;
        #endregion

        private void Awake()
        {
            // instance and environmentJson are set before the version check because BundleVersion
            // reads the loaded JSON.
            instance = this;

            SessionProfiler.Enabled = false;
            SessionProfiler.Start();

            TextAsset environmentText = Resources.Load<TextAsset>(ENVIRONMENT_JSON_PATH);

            if (environmentText != null)
            {
                environmentJson = new JSONObject(environmentText.text);
            }

            // If the last bundle version is null, then the user has just installed or reinstalled the game
            // If the last bundle version is our old version, then The user has just updated the client
            if (PlayerPrefs.HasKey(LAST_BUNDLE_VERSION) && PlayerPrefs.GetString(LAST_BUNDLE_VERSION) != this.BundleVersion)
            {
                // Example: stored "1.2" and current "1.3" sets this flag; a missing key (fresh
                // install or wiped prefs) or an equal value leaves it false.
                this.clientUpdated = true;
            }

            // Written on every launch, so the flag is raised only on the first launch after a
            // version change.
            PlayerPrefs.SetString(LAST_BUNDLE_VERSION, this.BundleVersion);
        }

        /// <summary>
        /// Returns defaultValue without consulting JSONUtils when no JSON was loaded; otherwise
        /// JSONUtils resolves the path and receives the same default. GetEnvironmentInt and
        /// GetEnvironmentBool follow the same pattern.
        /// </summary>
        public string GetEnvironmentString(string path, string defaultValue)
        {
            string value = defaultValue;

            if (environmentJson != null)
            {
                value = JSONUtils.String(environmentJson, path, defaultValue);
            }

            return value;
        }

        public int GetEnvironmentInt(string path, int defaultValue)
        {
            int value = defaultValue;

            if (environmentJson != null)
            {
                value = JSONUtils.Integer(environmentJson, path, defaultValue);
            }

            return value;
        }

        public bool GetEnvironmentBool(string path, bool defaultValue)
        {
            bool value = defaultValue;

            if (environmentJson != null)
            {
                value = JSONUtils.Boolean(environmentJson, path, defaultValue);
            }

            return value;
        }

        /// <summary>
        /// Changes only the fallback used by BundleVersion; a bundle-version entry in the JSON
        /// still takes precedence.
        /// </summary>
        public void UpdateLatestVersion(string editorVersion)
        {
            if (this.latestBundleVersion != editorVersion)
            {
                this.latestBundleVersion = editorVersion;
            }
        }
    }
}
