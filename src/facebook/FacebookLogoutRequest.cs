using Core;
using Core.AsyncTasks;
using Facebook.Unity;
using System.IO;
using gs;
using gs.log;

namespace Talrora.Social.Facebook
{
    /// <summary>   Request to log the local user out of Facebook. </summary>
    public class FacebookLogoutRequest : AsyncTask
    {
        /// <summary>   The logger. </summary>
        private static readonly gs.log.Logger logger = LoggerFactory.GetLogger<FacebookLogoutRequest>();

        /// <summary>   Construct a new FacebookLogoutRequest. </summary>
        public FacebookLogoutRequest() : base(null)
        {
        }

        /// <summary>   async task startTask. </summary>
        public override void StartTask()
        {
            // Logging out of Facebook and clearing the GS social ID are independent. Each runs
            // based on its own state.
            if (FB.IsLoggedIn)
            {
                logger.Info("Logging user out of Facebook");
                FB.LogOut();
            }
            else
            {
                logger.Info("User already logged out of Facebook--no logout action taken");
            }

            // Clears a social ID even when Facebook was already logged out.
            if (!string.IsNullOrEmpty(GS.Api.SocialId))
            {
                logger.Info("Resetting GS social ID");
                // Creates an empty marker file, or empties an existing one. Close releases the
                // handle straight away. The marker is written before the ID is cleared.
                File.Create(Talrora.MVCC.MvccConsts.SOCIAL_DISCONNECTING_FILE_PATH).Close();
                GS.Api.SocialId = null;
                GlobalEventDispatcher.DispatchEvent("SOCIAL_CONNECTED_STATE_CHANGED", false);
            }
            // Always completes, including when there was nothing to undo.
            Complete();
        }

        /// <summary>   async task stopTask. </summary>
        public override void StopTask()
        {
            logger.Warn("Stopping FacebookLogoutRequest will have no effect");
        }
    }
}
