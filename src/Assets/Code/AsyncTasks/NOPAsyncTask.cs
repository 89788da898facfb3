/*
 * A task that completes synchronously the moment it is started.
 */
using Core.AsyncTasks;

namespace Talrora.AsyncTasks
{
    public class NOPAsyncTask : AsyncTask
    {
        public NOPAsyncTask() : base(null)
        {
        }

        public override void StartTask()
        {
            Complete();
        }
    }
}
