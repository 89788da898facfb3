/*
 * Starts the Adjust SDK from the environment settings and registers callbacks that only log a
 * fixed message.
 */
using UnityEngine;
using Talrora.Utils;
using com.adjust.sdk;

namespace Talrora.Managers
{
	public static class AdjustManager
	{
        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger("Talrora.Managers.AdjustManager");


        public static void Start()
        {
            // Nothing is started unless the scene has a GameObject named Adjust; without one, an
            // error is logged.
            GameObject holder = GameObject.Find("Adjust");

            if (holder != null)
            {
                // Only an environment value equal to sandbox, ignoring case, selects the sandbox;
                // any other value selects production.
                AdjustEnvironment environment = Environment.Instance.AdjustEnvironment.ToLower() == "sandbox" ? AdjustEnvironment.Sandbox : AdjustEnvironment.Production;
                AdjustConfig config = new AdjustConfig(Environment.Instance.AdjustAppId, environment);

                // Lets the SDK send while the app is in the background and open deferred deeplinks
                // itself.
                config.setSendInBackground(true);
                config.setLaunchDeferredDeeplink(true);

                config.setAttributionChangedDelegate(AdjustManager.OnAttributionChanged, "Adjust");
                config.setEventSuccessDelegate(AdjustManager.OnEventSuccess, "Adjust");
                config.setEventFailureDelegate(AdjustManager.OnEventFailure, "Adjust");
                config.setSessionSuccessDelegate(AdjustManager.OnSessionSuccess, "Adjust");
                config.setSessionFailureDelegate(AdjustManager.OnSessionFailure, "Adjust");
                config.setDeferredDeeplinkDelegate(AdjustManager.OnDeferredDeeplink, "Adjust");
                config.setAttributionChangedDelegate(AdjustManager.OnAttributionChanged, "Adjust");

                // The session callback parameter is added after start and tags sessions with the
                // client app id.
                Adjust.start(config);
                Adjust.addSessionCallbackParameter("application_cd", Environment.Instance.ClientAppId);
            }
            else
            {
                logger.Error("Adjust GameObject not found in scene.");
            }
        }

        /// <summary>
        /// These handlers do not inspect the result they receive.
        /// </summary>
        private static void OnEventSuccess(AdjustEventSuccess result)
        {
            logger.Info("Adjust event success.");
        }

        private static void OnEventFailure(AdjustEventFailure result)
        {
            logger.Info("Adjust event failure.");
        }

        private static void OnSessionSuccess(AdjustSessionSuccess result)
        {
            logger.Info("Adjust session success.");
        }

        private static void OnSessionFailure(AdjustSessionFailure result)
        {
            logger.Info("Adjust session failure.");
        }

        private static void OnDeferredDeeplink(string result)
        {
            logger.Info("Adjust session failure.");
        }


        private static void OnAttributionChanged(AdjustAttribution result)
        {
            logger.Info("Adjust attribution changed.");
        }
	}
}
