using System;

namespace Core.AsyncTasks
{
    /// <summary>
    /// A unit of asynchronous work: started with StartTask, it ends by raising either
    /// TaskCompleted or TaskError (with AsyncTaskError describing the failure).
    /// </summary>
    public interface IAsyncTask
    {
        event Action<IAsyncTask> TaskCompleted;

        event Action<IAsyncTask> TaskError;

        void StartTask();

        void StopTask();

        AsyncTaskError AsyncTaskError { get; }
    }
}
