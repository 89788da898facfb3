/*
 * Base for asynchronous tasks: subclasses implement StartTask and call Complete or Error when
 * done, which raise TaskCompleted or TaskError with this task as the argument.
 */
using System;
using gs.log;

namespace Core.AsyncTasks
{
    public abstract class AsyncTask : IAsyncTask
    {
        protected PropertyContainer data;
        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<AsyncTask>();

        protected static gs.log.Logger Logger
        {
            get { return logger; }
        }

        public event Action<IAsyncTask> TaskCompleted;

        public event Action<IAsyncTask> TaskError;

        public abstract void StartTask();

        public virtual void StopTask()
        {
            Logger.Info("Stopping AsyncTask {0}", new object[] { ToString() });
        }

        /// <summary>
        /// The event is null when nobody subscribed, so the check keeps an unobserved completion
        /// from throwing.
        /// </summary>
        protected virtual void Complete()
        {
            if (TaskCompleted != null)
            {
                TaskCompleted(this);
            }
        }

        protected virtual void Error()
        {
            if (TaskError != null)
            {
                TaskError(this);
            }
        }

        /// <summary>
        /// The chain and group containers read this from a failed subtask.
        /// </summary>
        public AsyncTaskError AsyncTaskError { get; protected set; }

        protected AsyncTask(PropertyContainer data = null)
        {
            this.data = data;
        }
    }
}
