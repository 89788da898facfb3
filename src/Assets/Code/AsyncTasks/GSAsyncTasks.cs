/*
 * Sets up and loads the GS client for the game. GSInitAsyncTask builds an API descriptor, which
 * holds a map from GS service names to implementation class names, app identifiers, the server URL
 * or offline mode, and the initial config and state, and then starts GS. A failed start is retried
 * after an internet check. A successful start may first restore a stored social ID, which resets
 * GS and reruns StartTask; otherwise it sets log levels, tracks start events, records client and
 * social IDs in state and completes on the next frame. GSLoadAsyncTask then loads game data
 * through TalroraDataManager.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using gs;
using gs.data;
using gs.log;
using gs.platform;
using Core;
using Core.Exceptions;
using Core.AssetManager;
using Core.AsyncTasks;
using Core.Profiling;
using Talrora.Analytics;
using Talrora.Connection;
using Talrora.GameStates.World;
using Talrora.Managers;
using Talrora.MVCC;
using Talrora.State;
using Talrora.UI.Errors;
using Talrora.Utils;

namespace Talrora.AsyncTasks
{
    public class GSInitAsyncTask : AsyncTask
    {
        private const string DEFAULT_GS_URL = "http://gs.offline.example/gs/";
        /// <summary>
        /// currentRetries is incremented before it is compared with this value, so GS is started at
        /// most three times: the first try plus two retries. The counter is not reset when
        /// StartTask reruns.
        /// </summary>
        private const int MAX_INIT_RETRIES = 2;
        private const int DEFAULT_SM_UPDATE = 10000;
        private const int DEFAULT_ASYNC_OP_TIMEOUT = 30000;
        private const string TEST_ANALYTICS_APP_ID = "YOUR_TEST_ANALYTICS_APP_ID";
        private const string IOS_APP_ID = "YOUR_IOS_APP_ID";
        private const string GOOGLE_APP_ID = "YOUR_GOOGLE_APP_ID";
        /// <summary>
        /// Rebuilt on every StartTask and reused unchanged by each InitGS retry.
        /// </summary>
        private Dictionary<string, object> apiDescriptor;

        public static string ServerURL
        {
            get
            {
                string serverURL;
                // In debug builds a non-empty PlayerPrefs override wins; an empty override falls
                // through to the environment URL. An empty result from either source puts the
                // client into offline mode in StartTask.
                if (Debug.isDebugBuild && PlayerPrefs.HasKey("_debug_gs_serverurl"))
                {
                    serverURL = PlayerPrefs.GetString("_debug_gs_serverurl");
                    if (!string.IsNullOrEmpty(serverURL))
                    {
                        return serverURL;
                    }
                }
                serverURL = Utils.Environment.Instance.ServerURL;
                return serverURL;
            }
        }

        public static string CrmURL
        {
            get
            {
                return Utils.Environment.Instance.CrmURL;
            }
        }

        private int currentRetries;
        private Transform uiRoot;
        private double initStartTimestamp;
        private InternetCheck currentInternetCheck;

        public GSInitAsyncTask(Transform uiRoot, double initStartTimestamp) : base(null)
        {
            this.uiRoot = uiRoot;
            this.initStartTimestamp = initStartTimestamp;
        }

        public override void StartTask()
        {
            SessionProfiler.RecordSample(string.Empty);
            // Each key names a GS service and each value names the class that should provide it,
            // given as full type-name strings rather than types.
            Dictionary<string, object> di = new Dictionary<string, object>
            {
                { "gs.clan.ClanManager", "gs.clan.AsyncOpClanManager" },
                { "gs.currency.Wallet", "gs.currency.StateWallet" },
                { "gs.bootstrap.Bootstrap", "gs.bootstrap.ServerBootstrap" }
            };
            
            // The null analytics implementation is used in the editor and whenever the environment
            // disables tracking.
            if (Application.isEditor || !Utils.Environment.Instance.AnalyticsTrackingEnabled)
            {
                di["gs.analytics.Analytics"] = "gs.analytics.NullAnalytics";
            }
            else
            {
                di["gs.analytics.Analytics"] = "gs.analytics.DefaultAnalytics";
            }
            
            if (Application.isEditor)
            {
                di["gs.dlc.DLCAdapter"] = "gs.dlc.NullDLCAdapter";
            }
            
            apiDescriptor = new Dictionary<string, object>
            {
                { "gameId", "talrora" },
                { "version", 2 },
                { "appId", Utils.Environment.Instance.ClientAppId },
                { "appVersion", Utils.Environment.Instance.BundleVersion },
                { "locale", "en-US" },
                { "di", di },
                { "crm", new Dictionary<string, object>
                    {
                        { "url", CrmURL}
                    }
                }
            };
            
            Data.Set(apiDescriptor, "sm.update", DEFAULT_SM_UPDATE);
            Data.Set(apiDescriptor, "asyncOp.defaultTimeout", DEFAULT_ASYNC_OP_TIMEOUT);
            Data.Set(apiDescriptor, "platform", "android");
            Data.Set(apiDescriptor, "store", PlatformOptions.GetStore(PlatformOptions.STORE.GOOGLE));
            string serverURL = ServerURL;
            Data.Set(apiDescriptor, "http.url", serverURL);
            // An empty URL selects offline mode. The three checks below then drop the server
            // bootstrap and choose the offline state manager.
            TalroraDataManager.OfflineMode = string.IsNullOrEmpty(serverURL);
            Debug.Log(!string.IsNullOrEmpty(serverURL) ? "Using server URL " + serverURL : "Running in Offline Mode");
            if (String.IsNullOrEmpty(serverURL))
            {
                di.Remove("gs.bootstrap.Bootstrap");
            }

            if (string.IsNullOrEmpty(serverURL))
            {
                di["gs.state.StateManager"] = "Talrora.State.OfflineDeviceStateManager";
                // assemblyPaths carries the name of the assembly that holds the chosen state
                // manager, so the class-name string in di can be found there.
                apiDescriptor["assemblyPaths"] = new string[] { typeof(OfflineDeviceStateManager).Assembly.ToString() };
            }
            else
            {
                di["gs.state.StateManager"] = "Talrora.State.TalroraDeviceStateManager";
                apiDescriptor["assemblyPaths"] = new string[] { typeof(TalroraDeviceStateManager).Assembly.ToString() };
            }
            
            apiDescriptor["config0"] = TalroraDataManager.Config0;
            apiDescriptor["state0"] = TalroraDataManager.State0;
            // appId is written a second time here, after the ClientAppId value put in the
            // initializer above.
            Data.Set(apiDescriptor, "appId", GOOGLE_APP_ID);
            string rawIdfa = AndroidUtils.GetGooglePlayAdvertiserId();
            Data.Set(apiDescriptor, "idfa", rawIdfa);
            SessionProfiler.RecordSample(string.Empty);
            InitGS();
            SessionProfiler.RecordSample(string.Empty);
        }

        private void InitGS()
        {
            // InitGS runs again on retries and after a social ID restore, so any API left from an
            // earlier start is reset first.
            if (GS.GetAPI() != null)
            {
                GS.Reset();
            }
            GS.Init(apiDescriptor, GSInitComplete);
        }

        private void GSInitComplete()
        {
            // The init callback runs on both success and failure; a null API is how failure shows
            // up here.
            if (GS.GetAPI() == null)
            {
                GSInitFailed();
            }
            else
            {
                SessionProfiler.RecordSample(string.Empty);
                // When a restore starts, this pass stops here. OnRestoreSocialIdComplete resets GS
                // and runs StartTask again, and the remaining setup happens on that later pass.
                if (TryRestoreSocialId(GS.Api))
                {
                    return;
                }

                IDictionary<string, object> loggerLevels = new Dictionary<string, object>
                {
                    { ".default", LogLevel.INFO }
                };
                
                if (Debug.isDebugBuild && PlayerPrefs.HasKey("_talrora_loglevels"))
                {
                    // The override must be a JSON object with integer values: each value is
                    // unboxed as long and narrowed to int, and any other type throws. For example,
                    // {".default": 2} becomes an int entry for ".default".
                    loggerLevels = ((IDictionary<string, object>) JSON.Parse(PlayerPrefs.GetString("_talrora_loglevels")))
                                        .ToDictionary(kvp => kvp.Key, kvp => (object) (int) (long) kvp.Value);
                }
                
                GS.Api.Debug(gs.debug.DebugFlags.LOGGING, loggerLevels);
                SessionProfiler.RecordSample(string.Empty);
                AnalyticsManager.TrackEvent("APP_INIT_START", new Dictionary<string, object>
                {
                    { "event_unix_tm", initStartTimestamp.ToString() }
                });
                AnalyticsManager.Flush();
                // Epoch milliseconds are floored to whole seconds, for example 12,345 ms gives 12.
                AnalyticsManager.TrackEvent(new ItemLoadStartTracking("gs",
                    Math.Floor(gs.util.DateTimeExtensions.EpochMilliseconds(DateTime.UtcNow) / 1000.0)));
                // The monitor is built and handed a factory for the error panel; its return value
                // is not kept here.
                MonitorLowStorage();
                AssociateClientWithState();
                GS.Api.Update();
                // Complete is deferred to the next frame, after the Update call above has run.
                DelayedCallController.WaitForNextFrame(Complete);
                SessionProfiler.RecordSample(string.Empty);
                AbTestGroupHook.TrackAbTestGroups();
            }
        }

        private void GSInitFailed()
        {
            StopInternetCheck();
            // Trace: the first failure makes the counter 1 and the second makes it 2, both below
            // the limit, so an internet check runs; the third failure makes it 3, which is above
            // MAX_INIT_RETRIES and ends the task with a no-server error.
            if ((currentRetries += 1) > MAX_INIT_RETRIES)
            {
                ErrorNoServer();
            }
            else
            {
                // A passing check calls InitGS again, and a failing one ends the task with a
                // no-internet error instead of retrying.
                currentInternetCheck = new InternetCheck();
                currentInternetCheck.TaskCompleted += OnInternetCheckSuccess;
                currentInternetCheck.TaskError += OnInternetCheckFailure;
                currentInternetCheck.StartTask();
            }
        }

        private void StopInternetCheck()
        {
            // Handlers are removed before the check is stopped, so a late callback from an
            // abandoned check cannot restart GS or raise an error.
            if (currentInternetCheck != null)
            {
                currentInternetCheck.TaskCompleted -= OnInternetCheckSuccess;
                currentInternetCheck.TaskError -= OnInternetCheckFailure;
                currentInternetCheck.StopTask();
                currentInternetCheck = null;
            }
        }

        private void ErrorNoServer()
        {
            this.AsyncTaskError = new AsyncTaskError("Failed to initialize GS.", (int) AsyncTaskError.ErrorType.HTTP,
                "error-cannot-reach-server");
            Error();
        }

        private void ErrorNoInternet()
        {
            this.AsyncTaskError = new AsyncTaskError(
                "No internet connection while initializing GS.",
                (int) AsyncTaskError.ErrorType.NO_INTERNET_CONNECTION,
                "error-no-internet-primary"
            );
            Error();
        }

        private void OnInternetCheckSuccess(IAsyncTask task)
        {
            InitGS();
        }

        private void OnInternetCheckFailure(IAsyncTask task)
        {
            ErrorNoInternet();
        }

        private bool TryRestoreSocialId(Client client)
        {
            string mvccSocialId = Data.Opt<string>(client.State, "mvcc.lsid");
            string currentSocialId = client.SocialId;
            // The restore runs only when the client has no social ID (null or empty) and that
            // differs from the ID kept in state. For example, current null and stored "abc"
            // restores "abc", while current null and stored null skips.
            if (String.IsNullOrEmpty(currentSocialId) && currentSocialId != mvccSocialId)
            {
                // The marker file signals a deliberate disconnect. The stored ID and the marker
                // are both removed, and false lets init go on without a social ID.
                if (File.Exists(MvccConsts.SOCIAL_DISCONNECTING_FILE_PATH))
                {
                    // Respecting a deliberate disconnect
                    Debug.Log("Respecting disconnect from social ID " + mvccSocialId);
                    Data.Del(client.State, "mvcc.lsid");
                    File.Delete(MvccConsts.SOCIAL_DISCONNECTING_FILE_PATH);
                    return false;
                }
                
                Debug.Log("Restoring social ID " + mvccSocialId);
                GlobalEventDispatcher.DispatchEvent("STATE_FLUSH_REQUESTED", true);
                // The handlers are attached before SocialId is assigned, so a state change or
                // exception that follows the assignment reaches OnRestoreSocialIdComplete.
                client.OnStateException += OnRestoreSocialIdComplete;
                client.OnStateChange += OnRestoreSocialIdComplete;
                client.SocialId = mvccSocialId;
                GlobalEventDispatcher.DispatchEvent("SOCIAL_CONNECTED_STATE_CHANGED", true);
                return true;
            }
            return false;
        }

        private void OnRestoreSocialIdComplete(object sender, EventArgs e)
        {
            // Whichever event fires first, both handlers are removed, so the reset and restart
            // happen once per restore.
            GS.Api.OnStateException -= OnRestoreSocialIdComplete;
            GS.Api.OnStateChange -= OnRestoreSocialIdComplete;
            GS.Reset();
            // StartTask rebuilds the descriptor and starts GS again, this time with the restored
            // social ID.
            StartTask();
        }

        public override void StopTask()
        {
        }

        protected override void Complete()
        {
            // The base completion runs first; the internet check cleanup, UI refresh and end
            // tracking follow it.
            base.Complete();
            StopInternetCheck();
            if (WorldUI.Instance != null) WorldUI.Instance.UpdateClientInfoString();
            AnalyticsManager.TrackEvent(new ItemLoadEndTracking("gs"));
        }

        protected override void Error()
        {
            base.Error();
            StopInternetCheck();
        }

        private LowStorageMonitor MonitorLowStorage()
        {
            // The factory creates the "ErrorHandlingUI" panel, the same asset id
            // PermanentAssetsLoadTask loads, and parents it under the uiRoot given to the
            // constructor without keeping world position.
            return new LowStorageMonitor(GS.Api, () =>
            {
                GameObject panelInstance = AssetManager.Instance.Instantiate<GameObject>("ErrorHandlingUI");
                ErrorHandlingUI errorHandlingUI = panelInstance.GetComponent<ErrorHandlingUI>();
                errorHandlingUI.transform.SetParent(uiRoot, false);
                errorHandlingUI.Init();
                return (errorHandlingUI);
            });
        }

        private void AssociateClientWithState()
        {
            // mvcc.lcid always gets the client ID, but mvcc.lsid is written only for a non-empty
            // social ID. TryRestoreSocialId reads that key on a later init.
            Data.Set(GS.Api.State, "mvcc.lcid", GS.Api.ClientId);
            if (!string.IsNullOrEmpty(GS.Api.SocialId))
            {
                Data.Set(GS.Api.State, "mvcc.lsid", GS.Api.SocialId);
            }
            
        }
    }

    /// <summary>
    /// Wraps TalroraDataManager.Load as a task; a failure message becomes a LOAD-type task error.
    /// </summary>
    public class GSLoadAsyncTask : AsyncTask
    {
        public GSLoadAsyncTask() : base(null)
        {
        }

        public override void StartTask()
        {
            TalroraDataManager.Load(LoadComplete, LoadFailed);
        }

        private void LoadComplete()
        {
            TimerUtils.Record("6");
            Complete();
        }

        private void LoadFailed(string error)
        {
            AsyncTaskError = new AsyncTaskError(error, (int) AsyncTaskError.ErrorType.LOAD);
            Error();
        }

        public override void StopTask()
        {
        }
    }
}
