/*
 * Initializes the PopupManager and loads its data, completing when the load succeeds or raising a
 * LOAD-type error with the message from the load.
 */
using Core.AsyncTasks;
using Talrora.Managers;
using Core;

namespace Talrora.AsyncTasks
{
    public class PopupManagerInitAsyncTask : AsyncTask
    {
        public PopupManagerInitAsyncTask() : base(null)
        {
        }

        public override void StartTask()
        {
            // Init runs before Load within the same call.
            PopupManager.Init();
            PopupManager.Load(LoadComplete, LoadFailed);
        }

        private void LoadComplete()
        {
            TimerUtils.Record("PROFILE:7");
            Complete();
        }

        private void LoadFailed(string error)
        {
            AsyncTaskError = new AsyncTaskError(error, (int) AsyncTaskError.ErrorType.LOAD);
            Error();
        }

        public override void StopTask()
        {
        }
    }
}
