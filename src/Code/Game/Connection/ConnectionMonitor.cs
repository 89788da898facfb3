/*
 * Tracks connectivity as a ConnectionStatus by combining the GS API's connection events with a
 * chain of asynchronous checks, and raises ConnectionStatusChanged when the status changes. At
 * most one check runs at a time, because every check starter and success handler first stops all
 * checks. A lost GS connection, an app resume or an idle ping timeout starts the maintenance-mode
 * check. If that fails, the status drops to None and an Internet check follows, whose success
 * raises the status to Internet. BeginMonitoring starts everything, and Dispose unsubscribes and
 * cancels the timer.
 */
using System;

using gs;
using gs.api;

using Talrora.AsyncTasks;
using Core;
using Core.AsyncTasks;

namespace Talrora.Connection
{
    /// <summary>
    /// Detects and keeps track of network connection status.
    /// </summary>
    public class ConnectionMonitor : IDisposable
    {
        #region Private members

        /// <summary>
        /// Logger.
        /// </summary>
        private static readonly gs.log.Logger logger = LoggerFactory.GetLogger<ConnectionMonitor>();

        /// <summary>
        /// Delay from nothing happening to forcing a connection check.
        /// </summary>
        private const float PING_DELAY_SECONDS = 30f;

        /// <summary>
        /// True if the monitor is running.
        /// </summary>
        private bool monitoring = false;

        /// <summary>
        /// Game server is pingable.
        /// </summary>
        private GameServerCheck currentGameServerCheck = null;

        /// <summary>
        /// Internet is responding.
        /// </summary>
        private InternetCheck currentInternetCheck = null;

        /// <summary>
        /// Maintenance mode is off.
        /// </summary>
        private MaintenanceModeCheck currentMaintenanceModeCheck = null;

        /// <summary>
        /// Makes the first UpdateStatus notify even when its status equals the GameServer value set
        /// in BeginMonitoring, so the first reported status reaches listeners.
        /// </summary>
        private bool dispatchedInitialStatus = false;

        #endregion

        #region Properties

        /// <summary>
        /// The current status.
        /// </summary>
        public ConnectionStatus CurrentStatus { get; private set; }

        /// <summary>
        /// True if any checks are in progress.
        /// </summary>
        private bool ChecksInProgress
        {
            // Each check field is nulled when its check stops, so a non-null field means that
            // check is still pending.
            get { return currentGameServerCheck != null || currentInternetCheck != null || currentMaintenanceModeCheck != null; }
        }

        #endregion

        #region Events

        public class ConnectionStatusChangedEventArgs : EventArgs
        {
            public ConnectionStatusChangedEventArgs(ConnectionStatus status)
            {
                Status = status;
            }

            public ConnectionStatus Status { get; private set; }
        }
        /// <summary>
        /// Starts with an empty delegate so the event can be invoked without a null check.
        /// </summary>
        public event EventHandler<ConnectionStatusChangedEventArgs> ConnectionStatusChanged = delegate{};

        #endregion
        
        #region Methods

        /// <summary>
        /// Start performing checks.
        /// </summary>
        public void BeginMonitoring()
        {
            // Repeated calls are ignored while monitoring.
            if (monitoring)
            {
                return;
            }

            monitoring = true;

            // Assumes a connection at the start; this assignment raises no event.
            CurrentStatus = ConnectionStatus.GameServer;
            MonitorGsConnectionStatus();            
            MonoBehaviourProxy.Instance.ApplicationResumeEvent += OnForeground;

            // Schedules OnPingTimeout for PING_DELAY_SECONDS later.
            DelayedCallController.DelayCall(PING_DELAY_SECONDS, OnPingTimeout, true);
        }

        /// <summary>
        /// Stop performing checks and unsubscribe all dependencies.
        /// </summary>
        public void Dispose()
        {
            StopAllChecks();
            DelayedCallController.CancelCall(OnPingTimeout);
            MonoBehaviourProxy.Instance.ApplicationResumeEvent -= OnForeground;
            StopGsConnectionStatusMonitoring();
        }
        
        private void MonitorGsConnectionStatus()
        {
            ConcreteAPI api = GS.Api as ConcreteAPI;

            if (api == null)
            {
                logger.Error("Failed to resolve GS API; connection monitoring will cease");
                // Clearing the flag lets a later BeginMonitoring call try again.
                monitoring = false;
                return;
            }

            api.OnConnectionStatusChange += OnGsConnectionStatusChange;
        }

        private void StopGsConnectionStatusMonitoring()
        {
            ConcreteAPI api = GS.Api as ConcreteAPI;

            if (api != null)
            {
                api.OnConnectionStatusChange -= OnGsConnectionStatusChange;
            }
        }

        #region Event handlers

        private void OnForeground()
        {
            CheckMaintenanceMode();
        }

        private void OnPingTimeout()
        {
            // Skips the forced check when one is already running.
            if (!ChecksInProgress)
            {
                CheckMaintenanceMode();
            }
        }

        private void OnGsConnectionStatusChange(object sender, EventArgs e)
        {
            // Cancel all checks
            StopAllChecks();

            // The cast assumes the GS checker's event args; any other EventArgs type would throw
            // an InvalidCastException here.
            gs.connection.checker.ConnectionStatusEventArgs args = (gs.connection.checker.ConnectionStatusEventArgs)e;

            logger.Debug("GS connection is now {0}, previous status is {1}", args.ConnectionAvailable, CurrentStatus);

            // Statuses are compared by enum order. Example: at Internet, an available event raises
            // the status to GameServer, and at GameServer a further available event changes
            // nothing. An unavailable event at Internet or GameServer drops the status to None and
            // starts the maintenance check.
            if (args.ConnectionAvailable && CurrentStatus < ConnectionStatus.GameServer)
            {
                UpdateStatus(ConnectionStatus.GameServer);
            }
            else if (!args.ConnectionAvailable && CurrentStatus > ConnectionStatus.None)
            {
                UpdateStatus(ConnectionStatus.None);
                CheckMaintenanceMode();
            }
        }

        #endregion

        /// <summary>
        /// Stop all currently running checks.
        /// </summary>
        private void StopAllChecks()
        {
            StopInternetCheck();
            StopMaintenanceModeCheck();
            StopGameServerCheck();
        }
        
        private void CheckGameServer()
        {
            // Stopping first keeps only one check alive and detaches the handlers of any earlier
            // check.
            StopAllChecks();

            currentGameServerCheck = new GameServerCheck();
            currentGameServerCheck.TaskCompleted += OnGameServerCheckSuccess;
            currentGameServerCheck.TaskError += OnGameServerCheckFailure;
            currentGameServerCheck.StartTask();
        }

        private void StopGameServerCheck()
        {
            if (currentGameServerCheck != null)
            {
                // Handlers are removed before StopTask so the stopped check can't report back into
                // the monitor.
                currentGameServerCheck.TaskCompleted -= OnGameServerCheckSuccess;
                currentGameServerCheck.TaskError -= OnGameServerCheckFailure;
                currentGameServerCheck.StopTask();
                currentGameServerCheck = null;
            }
        }

        private void OnGameServerCheckSuccess(IAsyncTask task)
        {
            StopAllChecks();
            UpdateStatus(ConnectionStatus.GameServer);
        }

        private void OnGameServerCheckFailure(IAsyncTask task)
        {
            // A failed ping moves on to the maintenance check rather than lowering the status
            // directly.
            CheckMaintenanceMode();
        }

        private void CheckMaintenanceMode()
        {
            StopAllChecks();

            currentMaintenanceModeCheck = new MaintenanceModeCheck();
            // A passed maintenance check goes to the same handler as a passed Internet check.
            currentMaintenanceModeCheck.TaskCompleted += OnVerifiedInternetConnectivity;
            currentMaintenanceModeCheck.TaskError += OnMaintenanceModeCheckFailure;
            currentMaintenanceModeCheck.StartTask();
        }

        private void StopMaintenanceModeCheck()
        {
            if (currentMaintenanceModeCheck != null)
            {
                currentMaintenanceModeCheck.TaskCompleted -= OnVerifiedInternetConnectivity;
                currentMaintenanceModeCheck.TaskError -= OnMaintenanceModeCheckFailure;
                currentMaintenanceModeCheck.StopTask();
                currentMaintenanceModeCheck = null;
            }
        }

        private void OnVerifiedInternetConnectivity(IAsyncTask task)
        {
            StopAllChecks();
            // Only raises the status, so a monitor already at GameServer stays there when this
            // check passes.
            if (CurrentStatus < ConnectionStatus.Internet)
            {
                UpdateStatus(ConnectionStatus.Internet);
            }
        }

        private void OnMaintenanceModeCheckFailure(IAsyncTask task)
        {
            // Reports None before the Internet check begins, so listeners see the drop while that
            // check runs.
            UpdateStatus(ConnectionStatus.None);
            CheckInternetConnectivity();
        }

        private void CheckInternetConnectivity()
        {
            StopAllChecks();

            currentInternetCheck = new InternetCheck();
            currentInternetCheck.TaskCompleted += OnVerifiedInternetConnectivity;
            currentInternetCheck.TaskError += OnInternetCheckFailure;
            currentInternetCheck.StartTask();
        }

        private void StopInternetCheck()
        {
            if (currentInternetCheck != null)
            {
                currentInternetCheck.TaskCompleted -= OnVerifiedInternetConnectivity;
                currentInternetCheck.TaskError -= OnInternetCheckFailure;
                currentInternetCheck.StopTask();
                currentInternetCheck = null;
            }
        }

        private void OnInternetCheckFailure(IAsyncTask task)
        {
            StopAllChecks();
            // If the maintenance failure already set None, this call raises no further event.
            UpdateStatus(ConnectionStatus.None);
        }

        /// <summary>
        /// Update our current status and notify any listeners.
        /// </summary>
        /// <param name="status">Status.</param>
        private void UpdateStatus(ConnectionStatus status)
        {
            // Notifies only on a real change, except for the first call, which always notifies.
            if (status != CurrentStatus || !dispatchedInitialStatus)
            {
                dispatchedInitialStatus = true;
                CurrentStatus = status;
                ConnectionStatusChanged(this, new ConnectionStatusChangedEventArgs(status));
            }
        }

        #endregion
    }
}
