/*
 * Checks the game server by sending a named "Ping" operation whose payload carries msg set to
 * "verified", and accepts only a reply that echoes that same value. A matching reply completes the
 * task. A failed operation or any other reply records an APIError, sets an AsyncTaskError keyed
 * "error-cannot-reach-server" and raises the error.
 */
using System.Collections.Generic;

using gs;
using gs.data;

using Talrora.AsyncTasks;
using Core.AsyncTasks;

namespace Talrora.Connection
{
    /// <summary>
    /// See if the game server is reachable.
    /// </summary>
    public class GameServerCheck : AsyncTask
    {
        #region Private members

        /// <summary>
        /// The ping in progress; StopTask clears it.
        /// </summary>
        private NamedAsyncOpTask currentOpTask;

        #endregion

        #region Constants

        private const string MESSAGE_PATH = "msg";
        private const string VERIFIED_MSG = "verified";

        #endregion

        #region Constructors

        public GameServerCheck() : base(null)
        {
        }

        #endregion

        #region Methods

        public override void StartTask()
        {
            // The payload holds the value that the server must send back for the check to pass.
            currentOpTask = new NamedAsyncOpTask("Ping", (Dictionary<string, object>)Data.Obj(MESSAGE_PATH, VERIFIED_MSG));
            currentOpTask.OperationSucceeded += OnOpSuccess;
            currentOpTask.OperationFailed += OnOpFailure;
            currentOpTask.StartTask();
        }

        public override void StopTask()
        {
            if (currentOpTask != null)
            {
                currentOpTask.OperationSucceeded -= OnOpSuccess;
                currentOpTask.OperationFailed -= OnOpFailure;
                // Only the handlers are detached, so a late reply no longer reaches this task.
                currentOpTask = null;
            }
        }

        private void OnOpSuccess(IDictionary<string, object> res)
        {
            // A null response, or a reply whose msg differs, is treated as a failure.
            if (res != null && Data.Opt<string>(res, MESSAGE_PATH, null) == VERIFIED_MSG)
            {
                Complete();
            }
            else
            {
                OnOpFailure(new APIError("Verification message mismatch"));
            }
        }

        private void OnOpFailure(APIError err)
        {
            // ErrorResult keeps the original APIError alongside the generic task error.
            ErrorResult = err;
            AsyncTaskError = new AsyncTaskError(err.Message, 0,
                "error-cannot-reach-server");
            Error();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The error (only set when there is an error).
        /// </summary>
        public APIError ErrorResult { get; private set; }

        #endregion
    }
}
