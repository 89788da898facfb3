/*
 * Lets a caller start a task with inline callbacks. A private wrapper attaches its own handlers,
 * starts the task and, on the first outcome, detaches both handlers before passing the task to
 * onComplete or onError. The wrapper is referenced only through the task's events, so it stays
 * reachable until that outcome.
 */
using System;

namespace Core.AsyncTasks
{
    public static class IAsyncTaskExtensions 
    {
        public static void StartTask(this IAsyncTask task, Action<IAsyncTask> onComplete, Action<IAsyncTask> onError = null)
        {
            InlineWrapper inlineHandler = new InlineWrapper(task, onComplete, onError);
            inlineHandler.Start();
        }

        private class InlineWrapper
        {
            private readonly IAsyncTask task;
            private readonly Action<IAsyncTask> onComplete;
            private readonly Action<IAsyncTask> onError;

            public InlineWrapper(IAsyncTask task, Action<IAsyncTask> onComplete, Action<IAsyncTask> onError = null)
            {
                this.task = task;
                this.onComplete = onComplete;
                this.onError = onError;
            }

            public void Start()
            {
                // Handlers are attached before StartTask so a task that finishes synchronously
                // still triggers the callbacks.
                task.TaskCompleted += OnComplete;
                task.TaskError += OnError;
                task.StartTask();
            }

            private void OnComplete(IAsyncTask t)
            {
                task.TaskCompleted -= OnComplete;
                task.TaskError -= OnError;

                // Either callback may be null; the outcome is then dropped after the handlers are
                // detached.
                if (onComplete != null)
                {
                    onComplete(this.task);
                }
            }

            private void OnError(IAsyncTask t)
            {
                task.TaskCompleted -= OnComplete;
                task.TaskError -= OnError;

                if (onError != null)
                {
                    onError(this.task);
                }

            }
        }
    }
}
