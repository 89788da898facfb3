/*
 * Runs tasks one after another. StartTask copies Tasks into a queue, and StartNext subscribes to
 * the task at the head and starts it. A success dequeues that task and moves on; a failure records
 * the task, drops the queue and raises TaskError. When the queue is empty, IsRunning resets and
 * TaskCompleted fires. The running task stays at the head of the queue, which is how StopTask
 * finds the task to detach and stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using gs.log;

namespace Core.AsyncTasks
{
    public class AsyncTaskChain : IAsyncTask
    {
        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<AsyncTaskChain>();

        /// <summary>
        /// Null before the first start and after a stop or failure; the front element is the task
        /// that is currently running.
        /// </summary>
        protected Queue<IAsyncTask> remainingTasks;

        public List<IAsyncTask> Tasks { get; private set; }

        public IAsyncTask FirstFailedTask { get; protected set; }
    
        /// <summary>
        /// Initialised with empty handlers so TaskCompleted and TaskError can be invoked without a
        /// null check.
        /// </summary>
        public event Action<IAsyncTask> TaskCompleted = (a) => {
        };

        public event Action<IAsyncTask> TaskError = (a) => {
        };
    
        public bool IsRunning { get; private set; }

        public AsyncTaskChain()
        {
            Tasks = new List<IAsyncTask>();
        }

        public AsyncTaskChain(IEnumerable<IAsyncTask> tasks)
        {
            Tasks = tasks.ToList();
        }

        public AsyncTaskChain(params IAsyncTask[] tasks)
        {
            Tasks = tasks.ToList();
        }

        /// <summary>
        /// Adding is refused while running because the queue is copied from Tasks at start, so a
        /// task added mid-run would not take part in that run.
        /// </summary>
        public void AddTask(IAsyncTask task)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }

            if (IsRunning)
            {
                throw new InvalidOperationException("Cannot add a task to a started AsyncTaskChain");
            }

            if (Tasks.Contains(task))
            {
                throw new ArgumentException("Cannot add a task to an AsyncTaskChain more than once", "task");
            }

            Tasks.Add(task);
        }

        public void AddTasks(IEnumerable<IAsyncTask> tasks)
        {
            if (tasks == null)
            {
                throw new ArgumentNullException("tasks");
            }

            foreach (IAsyncTask task in tasks)
            {
                AddTask(task);
            }
        }

        public void AddTasks(params IAsyncTask[] tasks)
        {
            AddTasks((IEnumerable<IAsyncTask>)tasks);
        }

        public virtual void StartTask()
        {
            if (!IsRunning)
            {
                IsRunning = true;
                // Copying means later edits to Tasks do not change the run in progress, and each
                // restart runs the full list again; with no tasks, StartNext completes at once.
                this.remainingTasks = new Queue<IAsyncTask>(Tasks);
                StartNext();
            }
            else
            {
                logger.Warn("StartTask called on a started AsyncTaskChain");
            }
        }

        public virtual void StopTask()
        {
            if (IsRunning)
            {
                if (this.remainingTasks != null && this.remainingTasks.Count > 0)
                {
                    IAsyncTask task = this.remainingTasks.Peek();
                    task.TaskCompleted -= OnSubtaskSuccess;
                    task.TaskError -= OnSubtaskFailure;
                    task.StopTask();
                    this.remainingTasks = null;
                }

                IsRunning = false;
            }
            else
            {
                logger.Warn("StopTask called on a stopped AsyncTaskChain");
            }
        }

        protected void DispatchComplete()
        {
            TaskCompleted(this);
        }

        protected void DispatchError()
        {
            TaskError(this);
        }

        protected virtual void StartNext()
        {
            // An empty queue here means every task succeeded, including the case where the chain
            // had no tasks at all.
            if (this.remainingTasks.Any())
            {
                IAsyncTask nextTask = this.remainingTasks.Peek();
                nextTask.TaskCompleted += OnSubtaskSuccess;
                nextTask.TaskError += OnSubtaskFailure;
                nextTask.StartTask();
            }
            else
            {
                IsRunning = false;

                DispatchComplete();
            }
        }

        protected virtual void OnSubtaskSuccess(IAsyncTask task)
        {
            logger.Info("Chained task {0} succeeded", new object[] { task });

            // The head is removed only after it succeeds, so the front of the queue stays the task
            // that was running.
            this.remainingTasks.Dequeue();
            StartNext();
        }

        protected virtual void OnSubtaskFailure(IAsyncTask task)
        {
            logger.Error("IAsyncTask {0} errored out. Cancelling remaining tasks in chain.", new object[] { task });

            // Only the failure that ends the chain is kept, and AsyncTaskError forwards that
            // task's error.
            FirstFailedTask = task;
            task.TaskCompleted -= OnSubtaskSuccess;
            task.TaskError -= OnSubtaskFailure;
            this.remainingTasks = null;
            IsRunning = false;

            DispatchError();
        }

        /// <summary>
        /// Derived from FirstFailedTask, so it is null until a subtask fails.
        /// </summary>
        public AsyncTaskError AsyncTaskError
        {
            get { return FirstFailedTask != null ? FirstFailedTask.AsyncTaskError : null; }
            set { }
        }
    }
}
