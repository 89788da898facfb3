/*
 * Brings the Facebook SDK up as one async step. It calls FB.Init only when the SDK is not already
 * initialized, then activates the app. If a Facebook session already exists, it runs a
 * FacebookLoginRequest with the standard login permissions and finishes with that request's
 * outcome; otherwise it completes immediately.
 */
using Core.AsyncTasks;
using Core.Profiling;
using Talrora.Analytics;
using Talrora.Social.Facebook;
using Facebook.Unity;

namespace Talrora.AsyncTasks
{
    public class FacebookInitAsyncTask : AsyncTask
    {
        public FacebookInitAsyncTask() : base(null)
        {
        }

        public override void StartTask()
        {
            SessionProfiler.RecordSample(string.Empty);
            if (FB.IsInitialized)
            {
                OnFacebookInitialized();
            }
            else
            {
                // FB.Init reports back through the callback, so completion of this task happens in
                // OnFacebookInitialized.
                FB.Init(OnFacebookInitialized);
            }
        }

        private void OnFacebookInitialized()
        {
            FB.ActivateApp();
            if (FB.IsLoggedIn)
            {
                FacebookLoginRequest facebookLoginRequest = new FacebookLoginRequest();
                facebookLoginRequest.Permissions = Permissions.LoginPermissions;
                facebookLoginRequest.TaskCompleted += delegate(IAsyncTask _)
                {
                    Complete();
                };
                facebookLoginRequest.TaskError += delegate(IAsyncTask asyncTask)
                {
                    // The inner request's error is copied onto this task so listeners see the real
                    // cause, not an empty error.
                    this.AsyncTaskError = asyncTask.AsyncTaskError;
                    Error();
                };
                facebookLoginRequest.StartTask();
                // Tracking happens right after the request starts, before its success or failure
                // is known.
                SocialConnectUtils.TrackFBConnect("auto_connect");
            }
            else
            {
                Complete();
            }
            // On the logged-in path this sample is taken before the login request has finished.
            SessionProfiler.RecordSample(string.Empty);
        }

        public override void StopTask()
        {
        }
    }
}
