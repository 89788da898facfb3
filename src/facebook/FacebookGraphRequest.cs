using Core.AsyncTasks;
using Facebook.Unity;
using gs;
using gs.data;
using gs.log;
using System.Collections.Generic;

namespace Talrora.Social.Facebook
{
    /// <summary>   Request of something to be fetched from the Facebook Graph API. </summary>
    public abstract class FacebookGraphRequest : AsyncTask
    {
        /// <summary>   A logger. </summary>
        private static Logger logger = LoggerFactory.GetLogger<FacebookGraphRequest>();

        /// <summary>   Construct a new FacebookGraphRequest. </summary>
        protected FacebookGraphRequest() : base(null)
        {
        }

        /// <summary>   Gets or sets the error result. </summary>
        /// <value> The error result. </value>
        public APIError ErrorResult { get; private set; }

        /// <summary>   Gets the HTTP method. </summary>
        /// <value> The HTTP method to use in the request. </value>
        protected virtual HttpMethod Method
        {
            // Defaults to GET. Subclasses that need another verb override this.
            get { return HttpMethod.GET; }
        }

        /// <summary>   Gets the form data. </summary>
        /// <value> The form data to be passed to FB as part of the request. </value>
        protected virtual IDictionary<string, string> FormData
        {
            // Null means no form data is sent with the request.
            get { return null; }
        }

        /// <summary>   Gets the endpoint. </summary>
        /// <value> The endpoint. </value>
        protected abstract string Endpoint { get; }

        /// <summary>   Executes the task action. </summary>
        public override void StartTask()
        {
            // Graph calls here need a user token, so the request fails before calling the API when
            // nobody is logged in.
            if (!FB.IsLoggedIn)
            {
                Error("Graph request requires user token and user is not logged in\nRequest: {0}", ToString());
                return;
            }

            // The outcome arrives later through OnFacebookResult, which is the only path to
            // Complete.
            FB.API(Endpoint, Method, OnFacebookResult, FormData);
        }

        /// <summary>   async task stopTask. </summary>
        public override void StopTask()
        {
            // The FB call cannot be withdrawn once made, so the callback may still fire after
            // this.
            logger.Warn("Stopping FacebookGraphRequest will have no effect");
        }

        /// <summary>
        /// Summary of the request for logs. "formdata" is null when the subclass sends no form
        /// data.
        /// </summary>
        public object ToJson()
        {
            return new Dictionary<string, object>()
            {
                { "query", Endpoint },
                { "method", Method.ToString() },
                { "formdata", FormData }
            };
        }

        /// <summary>   Handle async task completion. </summary>
        private void OnFacebookResult(IGraphResult result)
        {
            // Checks run in this order: cancellation, then the SDK error string, then the
            // subclass's own parsing. Complete is reached only when all three pass.
            if (result.Cancelled)
            {
                Error("Graph request cancelled\nRequest: {0}", ToString());
                return;
            }

            if (!string.IsNullOrEmpty(result.Error))
            {
                Error("Graph request failed: {0}\nRequest: {1}", result.Error, ToString());
                return;
            }

            // A null or empty string from HandleResult means success. Any other text is the
            // failure message.
            var handleResult = HandleResult(result);
            if (!string.IsNullOrEmpty(handleResult))
            {
                Error("Graph request failed: {0}\nRequest: {1}", handleResult, ToString());
                return;
            }

            logger.Info("Graph request succeeded\nRequest: {0}", ToString());
            Complete();
        }

        /// <summary>   Error. </summary>
        /// <param name="format">       Describes the format to use. </param>
        /// <param name="parameters">   Options for controlling the operation. </param>
        private void Error(string format, params object[] parameters)
        {
            // ErrorResult is set before Error() so listeners of the error outcome can read it.
            ErrorResult = new APIError(format, parameters);
            logger.Error(ErrorResult.Message);
            Error();
        }

        /// <summary>   Handles the result described by result. </summary>
        /// <param name="result">   The result. </param>
        /// <returns>   An error string. </returns>
        protected abstract string HandleResult(IGraphResult result);

        /// <summary>
        /// Adds endpoint, method and form data as JSON so the log lines above identify the request.
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + ", " + JSON.Stringify(ToJson());
        }
    }
}
