/*
 * Base class for tasks that download a text file with Unity's WWW and pass the outcome to a
 * subclass through OnResponse. StartTask reads the overall and no-progress timeouts from the GS
 * config when an API is available. It then runs the request as a coroutine on a temporary
 * MonoBehaviourProxy GameObject. The coroutine gives up when either timeout passes, destroys the
 * proxy and reports either an error string or the downloaded text. StopTask destroys the proxy,
 * which stops the coroutine before OnResponse is called.
 */
using System.Collections;
using gs;
using gs.data;
using Core.AsyncTasks;
using UnityEngine;

namespace Talrora.Connection
{
    /// <summary>
    /// An async task that GETs a file over HTTP.
    /// 
    /// Subclasses should call this constructor and then implement the OnResponse method.
    /// </summary>
    public abstract class HttpFileTask : AsyncTask
    {
        #region Private members

        /// <summary>
        /// Config keys that override the default timeouts, in seconds.
        /// </summary>
        private const string DEFAULT_TIMEOUT_KEY = "globals.ic-timeout.value";
        private const string DEFAULT_PROGRESS_TIMEOUT_KEY = "globals.ic-prog-timeout.value";
        private const float DEFAULT_TIMEOUT = 30f;
        private const float DEFAULT_PROGRESS_TIMEOUT = 15f;

        private MonoBehaviourProxy currentProxy;

        private readonly string url;

        private float timeout = DEFAULT_TIMEOUT;
        private float progressTimeout = DEFAULT_PROGRESS_TIMEOUT;
        /// <summary>
        /// Highest combined download and upload progress seen so far; the request counts as stalled
        /// while this value stops rising.
        /// </summary>
        private float lastKnownProgress = 0f;

        #endregion

        #region Constructors

        protected HttpFileTask(string url) : base(null)
        {
            this.url = url;
        }

        #endregion

        #region Abstract members

        /// <summary>
        /// Called when the download completes.
        /// </summary>
        /// <param name="error">Error description; if null, contents holds the download.</param>
        /// <param name="contents">Contents; defined when error is null.</param>
        protected abstract void OnResponse(string error, string contents);

        #endregion
        
        #region Methods

        public override void StartTask()
        {
            // Load timeout configs if GS is initialized
            Client gs = GS.GetAPI((string)null);

            if (gs != null)
            {
                timeout = Data.Opt<float>(gs.Config, DEFAULT_TIMEOUT_KEY, DEFAULT_TIMEOUT);
                progressTimeout = Data.Opt<float>(gs.Config, DEFAULT_PROGRESS_TIMEOUT_KEY, DEFAULT_PROGRESS_TIMEOUT);
            }
            else
            {
                timeout = DEFAULT_TIMEOUT;
                progressTimeout = DEFAULT_PROGRESS_TIMEOUT;
            }

            // A new GameObject hosts the coroutine so that destroying it stops the request.
            currentProxy = new GameObject("HttpFileTask").AddComponent<MonoBehaviourProxy>();
            currentProxy.StartCoroutine(DoWebRequest());
        }

        public override void StopTask()
        {
            if (currentProxy != null)
            {
                Object.Destroy(currentProxy.gameObject);
            }
        }

        private IEnumerator DoWebRequest()
        {
            WWW www = new WWW(url);

            // Example: with the defaults, a request that starts at 100 s expires at 130 s overall,
            // or at 115 s if progress does not rise before then.
            float expirationTime = Time.time + timeout;
            float progressExpirationTime = Time.time + progressTimeout;

            while (!www.isDone)
            {
                // Check for total timeout
                if (Time.time >= expirationTime)
                {
                    break;
                }

                // Check for progress timeout
                float progressSum = www.progress + www.uploadProgress;

                // Each progress value runs from 0 to 1, so the sum ranges from 0 to 2; any
                // increase restarts the stall timer.
                if (progressSum > lastKnownProgress)
                {
                    lastKnownProgress = progressSum;
                    progressExpirationTime = Time.time + progressTimeout;
                }
                else if (Time.time > progressExpirationTime)
                {
                    break;
                }

                // Polls once per frame.
                yield return 0;
            }

            if (currentProxy != null)
            {
                // Unity delays Destroy until the end of the frame, and nothing below yields, so
                // OnResponse still runs.
                Object.Destroy(currentProxy.gameObject);
            }

            // Assess the results
            string error = null;
            string contents = null;

            // A request abandoned by either timeout is not done, so it reports "Request cancelled"
            // unless WWW set its own error.
            if (!www.isDone || !string.IsNullOrEmpty(www.error))
            {
                error = string.IsNullOrEmpty(www.error) ? "Request cancelled" : www.error;
            }
            else
            {
                contents = www.text;
            }

            // Dispatch contents to subclass
            OnResponse(error, contents);
        }
        
        #endregion
    }
}
