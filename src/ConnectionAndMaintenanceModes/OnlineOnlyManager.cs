/*
 * Locks the game into online-only play by showing an error overlay when the connection or server
 * state fails. A single instance, created by Init with a UI parent, owns a connection monitor and,
 * once monitoring starts, a state branching monitor. Two nested async tasks drive it: one holds
 * startup while a maintenance check keeps failing, and one then starts persistent monitoring. Both
 * tasks skip all checks when no server URL is set. A lost connection shows an icon first and
 * escalates after a grace period; the reload path commits data to disk before resetting game
 * state.
 */
using System;
using UnityEngine;
using gs;
using gs.log;
using Core;
using Core.AssetManager;
using Core.AsyncTasks;
using Talrora.Analytics;
using Talrora.AsyncTasks;
using Talrora.GameStates;
using Talrora.Managers;
using Talrora.State;
using Talrora.UI.Errors;

namespace Talrora.Connection
{
    public class OnlineOnlyManager : IDisposable
    {
        /// <summary>
        /// Init sets this, and Dispose clears it only when it still points at this object, so Init
        /// can run again after a Dispose.
        /// </summary>
        public static OnlineOnlyManager Instance { get; private set; }

        private static readonly gs.log.Logger logger = LoggerFactory.GetLogger<OnlineOnlyManager>();

        private const string CONNECTION_FAILURE_GRACE_PERIOD_GLOBAL_KEY = "connection-failure-grace-period";
        /// <summary>
        /// Fallback grace period, used when no global value exists under the key above.
        /// </summary>
        private const float CONNECTION_FAILURE_GRACE_PERIOD_DEFAULT = 10.0f;

        private StateBranchingMonitor stateBranchingMonitor;
        private ConnectionMonitor connMon = new ConnectionMonitor();

        private Transform uiRoot;
        private ErrorHandlingUI errorUI;

        private static Func<ErrorHandlingUI> uh;
        /// <summary>
        /// Builds the overlay from the "ErrorHandlingUI" asset on first use, parents it under
        /// uiRoot keeping its local layout, and initializes it once. The Show methods go through
        /// here, while HideError and Dispose read the field, so hiding never creates the overlay.
        /// </summary>
        private ErrorHandlingUI ErrorUI
        {
            get
            {
                if (errorUI == null)
                {
                    errorUI = AssetManager.Instance.Instantiate<GameObject>("ErrorHandlingUI").GetComponent<ErrorHandlingUI>();
                    errorUI.transform.SetParent(uiRoot, false);
                    errorUI.Init();
                }

                return errorUI;
            }
        }

        public static void Init(Transform uiRoot)
        {
            // A second Init without a Dispose in between throws instead of replacing the live
            // instance and its subscriptions.
            if (Instance != null)
                throw new InvalidOperationException("OnlineOnlyManager Instance is already initialized");

            Instance = new OnlineOnlyManager();
            Instance.uiRoot = uiRoot;
        }

        public void Dispose()
        {
            // Handlers are detached before each monitor is disposed, so no callback reaches this
            // object during or after teardown.
            if(stateBranchingMonitor != null)
            {
                this.stateBranchingMonitor.StateUpdated -= OnStateUpdateOccurred;
                this.stateBranchingMonitor.ExceptionOccurred -= OnStateBranchingExceptionOccurred;
                this.stateBranchingMonitor.RestartRequested -= OnStateBranchingRestartRequested;
                this.stateBranchingMonitor.Dispose();
                this.stateBranchingMonitor = null;
            }

            if (errorUI != null)
            {
            	UnityEngine.Object.Destroy(errorUI.gameObject);
            }

            if (connMon != null)
            {
                connMon.ConnectionStatusChanged -= OnConnectionStatusChange;
                connMon.Dispose();
            }
            
            if(OnlineOnlyManager.Instance == this)
            {
            	OnlineOnlyManager.Instance = null;
            }
        }
        
        #region Event Handlers
        private void OnStateBranchingExceptionOccurred(object sender, EventArgs e)
        {
            StateExceptionArgs sea = e as StateExceptionArgs;

            AppErrorTracking error = sea != null ? new AppErrorTracking(string.Format("State Branching Exception {0}: {1}", sea.ErrorCode, sea.ErrorMessage), 1) : new AppErrorTracking("Unknown state branching exception", 1);

            AnalyticsManager.TrackEvent(error);

            // After a state branching exception, connection status changes no longer drive the
            // overlay.
            connMon.ConnectionStatusChanged -= OnConnectionStatusChange;
        }

        private void OnStateUpdateOccurred(object sender, EventArgs e)
        {
            // The first state update also detaches the connection handler. Connection-driven
            // errors therefore apply only until then.
            connMon.ConnectionStatusChanged -= OnConnectionStatusChange;
        }

        private void OnStateBranchingRestartRequested(object sender, EventArgs e)
        {
            ReloadGame();
        }
        #endregion

        #region Persistent Monitoring

        /// <summary>
        /// Each failed check shows the large maintenance message once and schedules another check
        /// after retryDelay. A passing check hides any message it showed and completes the task.
        /// </summary>
        public class StartupMaintenanceCheckTask : AsyncTask
        {
            private readonly float retryDelay;

            private MaintenanceModeCheck checker;
            private bool showingError;

            public StartupMaintenanceCheckTask(float retryDelay = 10.0f)
                : base(null)
            {
                this.retryDelay = retryDelay;
            }

            public override void StartTask()
            {
                // An empty server URL means offline mode, so the task completes at once.
                if (string.IsNullOrEmpty(GSInitAsyncTask.ServerURL))
                {
                    logger.Info("Offline mode is active; no maintenance lockouts will be enforced.");
                    Complete();
                    return;
                }

                DoCheck();
            }

            public override void StopTask()
            {
                // A live checker means a check is in flight. Otherwise a retry may be waiting, and
                // cancelling the delayed DoCheck ends the loop.
                if (checker != null)
                {
                    checker.TaskCompleted -= OnCheckComplete;
                    checker.TaskError -= OnCheckError;
                    checker.StopTask();
                }
                else
                {
                    DelayedCallController.CancelCall(DoCheck);
                }
            }

            private void DoCheck()
            {
                checker = new MaintenanceModeCheck();
                checker.TaskCompleted += OnCheckComplete;
                checker.TaskError += OnCheckError;
                checker.StartTask();
            }

            private void OnCheckComplete(IAsyncTask task)
            {
                checker.TaskCompleted -= OnCheckComplete;
                checker.TaskError -= OnCheckError;

                // showingError pairs each hide with an earlier show, so a check that passes on the
                // first try never touches the UI.
                if (showingError)
                {
                    showingError = false;

                    OnlineOnlyManager.Instance.HideError();
                }

                Complete();
            }

            private void OnCheckError(IAsyncTask task)
            {
                checker.TaskCompleted -= OnCheckComplete;
                checker.TaskError -= OnCheckError;
                // Clearing checker lets StopTask tell a waiting retry apart from a running check.
                checker = null;

                if (!showingError)
                {
                    showingError = true;

                    OnlineOnlyManager.Instance.ShowMaintenanceError();
                }

                DelayedCallController.DelayCall(retryDelay, DoCheck);
            }
        }

        /// <summary>
        /// Completes at once whether or not monitoring starts, so it never holds up the tasks that
        /// follow.
        /// </summary>
        public class BeginMonitoringTask : AsyncTask
        {
            public BeginMonitoringTask()
                : base(null)
            {
            }

            public override void StartTask()
            {
                if (string.IsNullOrEmpty(GSInitAsyncTask.ServerURL))
                {
                    logger.Info("Offline mode is active; no online-only lockouts will be enforced.");
                }
                else
                {
                    OnlineOnlyManager.Instance.BeginPersistentMonitoring();
                }

                Complete();
            }
        }

        private void BeginPersistentMonitoring()
        {
            // Subscribing before BeginMonitoring matters because starting can raise status changes
            // right away.
            connMon.ConnectionStatusChanged += OnConnectionStatusChange;
            connMon.BeginMonitoring(); // Always last - this MAY cause all connection state handlers to trigger

            // Monitors manager state and handles prompting user in case of failures.
            stateBranchingMonitor = new StateBranchingMonitor(gs.GS.Api, () => Instance.ErrorUI);
            stateBranchingMonitor.StateUpdated += Instance.OnStateUpdateOccurred;
            stateBranchingMonitor.ExceptionOccurred += Instance.OnStateBranchingExceptionOccurred;
            stateBranchingMonitor.RestartRequested += Instance.OnStateBranchingRestartRequested;
        }

        #endregion

        #region UI

        private void ShowIconError()
        {
            // Each Show method resets the overlay first, so text or style from an earlier error
            // does not carry over.
            ErrorUI.Reset();
            ErrorUI.Style = ErrorHandlingUI.StyleType.Symbol;
            ErrorUI.Show();
        }

        private void ShowIntermediateError(ConnectionStatus connectionStatus)
        {
            ErrorUI.Reset();
            ErrorUI.Style = ErrorHandlingUI.StyleType.Small;
            // Status None selects the no-internet text; any other status selects the maintenance
            // text.
            ErrorUI.PrimaryText = connectionStatus == ConnectionStatus.None ? "error-no-internet-primary" : "error-maintenance-primary";
            ErrorUI.Show();
        }

        private void ShowMaintenanceError(Action onClick = null)
        {
            ErrorUI.Reset();
            ErrorUI.Style = ErrorHandlingUI.StyleType.Large;
            ErrorUI.PrimaryText = "error-maintenance-primary";

            // With a click action, the action is added as a click handler and no secondary text is
            // set. Without one, the secondary maintenance text is shown.
            if (onClick != null)
            {
                ErrorUI.Clicked += onClick;
            }
            else
            {
                ErrorUI.SecondaryText = "error-maintenance-secondary";
            }
            
            ErrorUI.Show();
        }

        private void HideError()
        {
            if (errorUI != null)
            {
                errorUI.Hide();
            }
        }

        #endregion

        #region Connection Handling

        private void OnConnectionStatusChange(object sender, ConnectionMonitor.ConnectionStatusChangedEventArgs e)
        {
            // Every status change cancels the pending timeout first, so a timer from an earlier
            // drop cannot fire after the status has changed again.
            DelayedCallController.CancelCall(OnNoConnectionTimeout);

            if (e.Status == ConnectionStatus.GameServer)
            {
                HideError();
            }
            else
            {
                ShowIconError();
                // Any status other than GameServer shows the icon at once. It escalates only if
                // the grace period passes with no further change.
                DelayedCallController.DelayCall(GlobalsManager.Opt<float>(CONNECTION_FAILURE_GRACE_PERIOD_GLOBAL_KEY, CONNECTION_FAILURE_GRACE_PERIOD_DEFAULT), OnNoConnectionTimeout);
            }
        }

        private void OnNoConnectionTimeout()
        {
            // Status is read again when the timer fires. No network shows the small no-internet
            // message. A network without the game server is tracked as an app error and shows the
            // large message, whose click reloads.
            if (connMon.CurrentStatus == ConnectionStatus.None)
            {
                ShowIntermediateError(ConnectionStatus.None);
            }
            else
            {
                ErrorCodeUtil.TrackAppError(ErrorCode.NoGameServerConnection);

                ShowMaintenanceError(ReloadGame);
            }
        }

        private void ReloadGame()
        {
            // Data is committed to disk before the state controller resets, so it survives the
            // reload.
            TalroraDataManager.ForceDiskCommit();

            TalroraGameStateController.Instance.Reset();
        }
        
        #endregion
    }
}
