using gs.data;

using Core.AsyncTasks;
using Talrora.Managers;
using Talrora.Utils;
using Talrora.Versioning;

namespace Talrora.Connection
{
    /// <summary>
    /// Checks to see if the game is in maintenance mode.
    /// </summary>
    public class MaintenanceModeCheck : HttpFileTask
    {
        #region Consts

        /// <summary>
        /// Filename on CDN that stores maintenance mode information.
        /// </summary>
        private const string FILENAME = "appstatus.json";

        /// <summary>
        /// JSON path to check that game is up.
        /// </summary>
        private const string STATUS_PATH = "up";

        /// <summary>
        /// JSON path to maintenance start time.
        /// </summary>
        private const string DOWN_WINDOW_START_PATH = "down.start";

        /// <summary>
        /// JSON path to maintenance end time.
        /// </summary>
        private const string DOWN_WINDOW_END_PATH = "down.end";

        /// <summary>
        /// JSON path to minimum version required to be under maintenance mode.
        /// </summary>
        private const string DOWN_WINDOW_MIN_VERSION_PATH = "down.minVersion";

        /// <summary>
        /// JSON path to maximum version required to be under maintenance mode.
        /// </summary>
        private const string DOWN_WINDOW_MAX_VERSION_PATH = "down.maxVersion";

        #endregion

        #region Constructors

        public MaintenanceModeCheck() : base(Url)
        {
        }

        #endregion

        #region Properties

        private static string Url
        {
            // An empty CDN root leaves only the bare file name as the URL.
            get { return Environment.Instance.DLCCDNRoot + FILENAME; }
        }

        private static BundleVersion CurrentVersion
        {
            get { return BundleVersion.Parse(Environment.Instance.BundleVersion, false); }
        }

        #endregion

        #region Overrides

        protected override void OnResponse(string error, string contents)
        {
            // Without a CDN root the game is treated as up, whatever the download returned.
            if (string.IsNullOrEmpty(Environment.Instance.DLCCDNRoot))
            {
                Complete();
                return;
            }

            bool shouldComplete = false;

            try
            {
                // Check for maintenance mode flag
                shouldComplete = (error == null && contents != null && IsUp(JSON.Parse(contents)));
            }
            catch (System.Exception e)
            {
                error = e.Message;
            }

            if (shouldComplete)
            {
                Complete();
            }
            else
            {
                AsyncTaskError = new AsyncTaskError(error ?? "Maintenance mode check failed",
                    6, "error-maintenance-primary");
                Error();
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Check the JSON descriptor to see if we are in a valid response time window.
        /// </summary>
        /// <param name="descriptor">JSON.</param>
        /// <returns>True if a valid response.</returns>
        private bool IsUp(object descriptor)
        {
            // Check time bounds
            long startTime = Data.Opt(descriptor, "android." + DOWN_WINDOW_START_PATH, 0L);
            // Only the "android" block of the descriptor is read.
            long endTime = Data.Opt(descriptor, "android." + DOWN_WINDOW_END_PATH, 0L);
            long now = ServerTimestampManager.NowTimestamp;

            // A zero bound leaves that side open; both zero means no time window. With start 100,
            // end 0 and now 150, validTime is true.
            bool hasTime = (startTime != 0 || endTime != 0);
            bool validTime = hasTime && (startTime == 0 || startTime <= now) && (endTime == 0 || now <= endTime);

            // Check version bounds
            BundleVersion minVersion = BundleVersion.Parse(Data.Opt(descriptor, "android." + DOWN_WINDOW_MIN_VERSION_PATH,
                (string)null), false);
            BundleVersion maxVersion = BundleVersion.Parse(Data.Opt(descriptor, "android." + DOWN_WINDOW_MAX_VERSION_PATH,
                (string)null), false);
            BundleVersion currentVersion = CurrentVersion;

            // A missing or unparsable bound leaves that side open; without a current version the
            // version window never counts.
            bool hasVersions = (currentVersion != null) && (minVersion != null || maxVersion != null);
            bool validVersion = hasVersions && (minVersion == null || currentVersion >= minVersion) &&
                                (maxVersion == null || currentVersion <= maxVersion);

            // Down if every defined window (time and/or version) matches right now
            if ((hasTime || hasVersions) && (hasTime == validTime) && (hasVersions == validVersion))
            {
                return (false);
            }

            // Otherwise report the "up" flag
            return (Data.Opt(descriptor, "android." + STATUS_PATH, false));
        }

        #endregion
    }
}
