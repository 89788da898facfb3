using Core;
using Core.AsyncTasks;
using Facebook.Unity;
using gs;
using gs.data;
using gs.log;
using System.Collections.Generic;

namespace Talrora.Social.Facebook
{
    /// <summary>   Request to log the local user into their Facebook account. </summary>
    public class FacebookLoginRequest : AsyncTask
    {
        /// <summary>   The format to use when creating the GS social ID from the user's Facebook ID. </summary>
        private const string GS_SOCIAL_ID_FORMAT = "fb{0}";

        /// <summary>   The logger. </summary>
        private static readonly gs.log.Logger logger = LoggerFactory.GetLogger<FacebookLoginRequest>();

        /// <summary>   Construct a new FacebookLoginRequest. </summary>
        public FacebookLoginRequest() : base(null)
        {
            // Read is the default. Set LoginType to Publish before starting to ask for publish
            // permissions.
            LoginType = FacebookLoginType.Read;
        }

        /// <summary>   Gets or sets the type of the login. </summary>
        /// <value> The type of the login. </value>
        public FacebookLoginType LoginType { get; set; }

        /// <summary>   Gets or sets the permissions. </summary>
        /// <value> The permissions. </value>
        public IEnumerable<string> Permissions { get; set; }

        /// <summary>   async task startTask. </summary>
        public override void StartTask()
        {
            // Permissions are passed to the SDK exactly as set, including when they were never
            // assigned.
            if (!FB.IsLoggedIn)
            {
                if (LoginType == FacebookLoginType.Publish)
                    FB.LogInWithPublishPermissions(Permissions, OnFacebookLoginComplete);
                else
                    FB.LogInWithReadPermissions(Permissions, OnFacebookLoginComplete);
            }
            else
            {
                // This branch completes synchronously, inside StartTask.
                logger.Info("User already logged in to Facebook--no login action taken");

                // This might happen when we come from another social network and have reverted to hash IDs; attempt to reconnect
                if (string.IsNullOrEmpty(GS.Api.SocialId))
                    GsSocialConnect(AccessToken.CurrentAccessToken);

                // Completes whether or not a reconnect was needed.
                Complete();
            }
        }

        /// <summary>   async task stopTask. </summary>
        public override void StopTask()
        {
            logger.Warn("Stopping FacebookLoginRequest will have no effect");
        }

        /// <summary>   Handle async task completion. </summary>
        /// <param name="result">   The result. </param>
        private void OnFacebookLoginComplete(ILoginResult result)
        {
            // Any result without an access token counts as failure, and result.Error becomes the
            // task error text.
            if (result.AccessToken != null)
            {
                logger.Info("Successfully logged into Facebook with user ID {0}", result.AccessToken.UserId);
                // The social ID is set before Complete, so completion listeners see it.
                GsSocialConnect(result.AccessToken);
                Complete();
            }
            else
            {
                AsyncTaskError = new AsyncTaskError(result.Error, AsyncTaskError.TaskError);
                Error();
            }
        }

        /// <summary>
        /// Builds the GS social ID from the Facebook user ID; user ID 12345 gives "fb12345".
        /// </summary>
        private void GsSocialConnect(AccessToken accessToken)
        {
            string gsSocialId = string.Format(GS_SOCIAL_ID_FORMAT, accessToken.UserId);
            logger.Info("Setting GS social ID to {0}", gsSocialId);
            // The ID is stored in GS state first, then set on the live API, then announced.
            // Listeners of the event therefore read the new value.
            global::gs.data.Data.Set(GS.Api.State, "mvcc.lsid", gsSocialId);
            GS.Api.SocialId = gsSocialId;
            GlobalEventDispatcher.DispatchEvent("SOCIAL_CONNECTED_STATE_CHANGED", true);
        }
    }
}
