/*
 * Sends analytics events through the GS API, limits a few start-up hooks to a single send, and
 * logs each sent event with its values. The typed overload validates and finalizes an
 * AnalyticsTracking payload before passing it to the hook-and-values overload. ShouldTrackCommands
 * reads a quest whitelist from config.
 */
using System;
using System.Collections.Generic;
using gs;
using gs.log;
using Core;
using Talrora.Analytics;

namespace Talrora.Managers
{
    public static class AnalyticsManager
    {
        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger("Talrora.Managers.AnalyticsManager");
        /// <summary>
        /// Hooks listed here are sent at most once; the flag turns true only after a send, so a
        /// call made while the API is missing does not use it up.
        /// </summary>
        private static Dictionary<string, bool> OneTimeHookMap = new Dictionary<string, bool>()
        {
            { "APP_INIT_START", false },
            { "APP_INIT_END", false },
        };

        #region Public methods

        public static void TrackEvent(string hook, Dictionary<string, System.Object> values = null)
        {
            // Without an API the event is dropped, not queued.
            if (GS.GetAPI() == null)
            {
                return;
            }

            if (OneTimeHookMap.ContainsKey(hook) && OneTimeHookMap[hook])
            {
                return;
            }

            GS.Api.Analytics.TrackEvent(hook, values);

            string valuesString = hook;

            if (values != null)
            {
                foreach (string key in values.Keys)
                {
                    // Each value is logged on its own line as key -> value.
                    valuesString += string.Format("\n{0} -> {1}", key, values[key]);
                }
            }

            logger.Info(valuesString);

            if (OneTimeHookMap.ContainsKey(hook))
            {
                OneTimeHookMap[hook] = true;
            }
        }

        public static void TrackEvent(AnalyticsTracking tracking)
        {
            if (tracking == null || !tracking.IsPayloadValid)
            {
                return;
            }

            // Finalized before Hook and HookData are read.
            tracking.FinalizePayload();

            TrackEvent(tracking.Hook, tracking.HookData);
        }

        public static void Flush()
        {
            if (GS.GetAPI() != null)
            {
                GS.Api.Analytics.Flush();
            }
        }

        public static bool ShouldTrackCommands(string questId)
        {
            // Defaults to an empty list, so a missing config entry tracks no quests; matching is
            // exact and case-sensitive.
            string[] questWhitelist = GSUtils.OptArray<string>(TalroraDataManager.Config, "analytics.quest_tracking_whitelist", v => (string)v, new string[0]);

            foreach (string whitelistedQuest in questWhitelist)
            {
                if (questId == whitelistedQuest)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
