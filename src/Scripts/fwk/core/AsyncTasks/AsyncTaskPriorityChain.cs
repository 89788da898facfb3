/*
 * Tries tasks in order until one succeeds. Each failure is recorded and dequeued, and the next
 * task starts. The first success stores CompletedTask, stops the chain and raises TaskCompleted.
 * If every task fails, StartNext finds the queue empty and raises TaskError instead.
 */
using System.Collections.Generic;
using System.Linq;

using gs.log;

namespace Core.AsyncTasks
{
    public class AsyncTaskPriorityChain : AsyncTaskChain
    {
        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<AsyncTaskPriorityChain>();

        public IAsyncTask CompletedTask { get; private set; }
        public IList<IAsyncTask> FailedTasks { get; private set; }

        public AsyncTaskPriorityChain() : base() {}

        public AsyncTaskPriorityChain(IEnumerable<IAsyncTask> tasks) : base(tasks) {}

        public AsyncTaskPriorityChain(params IAsyncTask[] tasks) : base(tasks) {}

        protected override void StartNext()
        {
            if (this.FailedTasks == null)
            {
                this.FailedTasks = new List<IAsyncTask>();
            }

            // Reached once failures have emptied the queue, or immediately when the chain has no
            // tasks, so an empty priority chain ends in error rather than completion.
            if (!this.remainingTasks.Any())
            {
                string msg = "All tasks failed in priority chain";
                logger.Error(msg);
                this.AsyncTaskError = new AsyncTaskError("All tasks failed in priority chain", 2);
                
                StopTask();
                DispatchError();
            }
            else
            {
                base.StartNext();
            }
        }

        protected override void OnSubtaskSuccess(IAsyncTask task)
        {
            logger.Info("Priority chain task {0} succeeded", new object[] { task });

            CompletedTask = task;

            // Nulling the queue first makes StopTask skip stopping the task that just finished.
            this.remainingTasks = null;

            StopTask();
            DispatchComplete();
        }

        protected override void OnSubtaskFailure(IAsyncTask task)
        {
            logger.Info("Priority chain task {0} failed", new object[] { task });

            // FirstFailedTask keeps the earliest failure, while FailedTasks lists every one in
            // order.
            if (FirstFailedTask == null)
            {
                FirstFailedTask = task;
            }

            FailedTasks.Add(task);
            task.TaskCompleted -= OnSubtaskSuccess;
            task.TaskError -= OnSubtaskFailure;

            this.remainingTasks.Dequeue();
            StartNext();
        }
    }
}
