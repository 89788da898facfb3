#region

using Talrora.AsyncTasks;
using Core.AsyncTasks;
using UnityEngine;

#endregion

namespace Talrora.Connection
{
    /// <summary>
    /// Uses a cross-domain policy file hosted by a CDN to detect an Internet connection.
    /// </summary>
    public class InternetCheck : HttpFileTask
    {
        #region Private members

        /// <summary>
        /// URL for checking the Internet status.
        /// </summary>
        private const string URL = "http://status-cdn.example/crossdomain.xml";

        /// <summary>
        /// Valid contents of the crossdomain.xml file.
        /// </summary>
        private const string EXPECTED_CONTENTS = "cross-domain-policy";

        #endregion

        #region Constructors

        public InternetCheck() : base(URL)
        {
        }

        #endregion

        #region Overrides

        protected override void OnResponse(string error, string contents)
        {
            // Check for validity
            if (error == null && contents.Contains(EXPECTED_CONTENTS))
            {
                Complete();
            }
            else
            {
                string err = (error ?? "Internet check failed");
                // Code 4 with the "error-connection-issue" key marks a failed Internet check.
                AsyncTaskError = new AsyncTaskError(err, 4,
                    "error-connection-issue");
                Error();
            }
        }

        #endregion
    }
}
