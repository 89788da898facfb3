/*
 * Runs all tasks at once and waits for each to report. StartTask copies Tasks into remainingTasks,
 * attaches handlers and starts every task. Each success or failure detaches that task's handlers
 * and moves it from remainingTasks into CompletedTasks or FailedTasks. Once none remain,
 * OnAllSubtasksComplete stops the group and chooses TaskError or TaskCompleted from
 * SubtaskFailureBehavior. The first subtask error seen becomes the group's AsyncTaskError.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using gs.log;

namespace Core.AsyncTasks
{
    public class AsyncTaskGroup : IAsyncTask
    {
        /// <summary>
        /// With three tasks where two fail and one succeeds, OnAny raises an error, OnAll completes
        /// because one task succeeded, and Never completes.
        /// </summary>
        public enum FailureBehavior {
            /// <summary>
            /// Dispatches complete if all tasks complete successfully.
            /// If any task fails, error will be dispatched.
            /// </summary>
            OnAny,

            /// <summary>
            /// Only dispatches error if all tasks failed.
            /// </summary>
            OnAll,

            /// <summary>
            /// Ignores individual task failures, instead
            /// marking the group as complete once *all* tasks 
            /// have either succeeded or failed.
            /// </summary>
            Never
        };

        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<AsyncTaskGroup>();

        public FailureBehavior SubtaskFailureBehavior { get; set; }

        public List<IAsyncTask> Tasks { get; private set; }
        /// <summary>
        /// Holds the tasks still awaited in the current run; it is null before start and after
        /// stop, while CompletedTasks and FailedTasks are recreated on each start and stay null
        /// until the first.
        /// </summary>
        private List<IAsyncTask> remainingTasks;
        public List<IAsyncTask> FailedTasks { get; private set; }
        public List<IAsyncTask> CompletedTasks { get; private set; }

        /// <summary>
        /// Empty default handlers allow both events to be invoked without a null check.
        /// </summary>
        public event Action<IAsyncTask> TaskCompleted = (a) => {
        };

        public event Action<IAsyncTask> TaskError = (a) => {
        };

        public bool IsRunning { get; private set; }

        public AsyncTaskGroup()
        {
            Tasks = new List<IAsyncTask>();
        }

        public AsyncTaskGroup(IEnumerable<IAsyncTask> tasks)
        {
            Tasks = tasks.ToList();
        }

        public AsyncTaskGroup(params IAsyncTask[] tasks)
        {
            Tasks = tasks.ToList();
        }

        public void AddTask(IAsyncTask task)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }

            if (IsRunning)
            {
                throw new InvalidOperationException("Cannot add a task to a started AsyncTaskGroup");
            }

            if (Tasks.Contains(task))
            {
                throw new ArgumentException("Cannot add a task to an AsyncTaskGroup more than once", "task");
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
                // With no tasks, IsRunning stays false and TaskCompleted fires immediately,
                // whatever the failure behavior.
                if (Tasks.Any())
                {
                    IsRunning = true;

                    this.CompletedTasks = new List<IAsyncTask>();
                    this.FailedTasks = new List<IAsyncTask>();

                    // A copy, so removing finished tasks leaves Tasks intact for later restarts.
                    remainingTasks = new List<IAsyncTask>(Tasks);

                    // Listeners are attached before each StartTask, so a task that finishes
                    // synchronously inside StartTask is still counted.
                    foreach (IAsyncTask task in Tasks)
                    {
                        AddTaskEventListeners(task);
                        task.StartTask();
                    }
                }
                else
                {
                    // An empty group is trivially complete
                    TaskCompleted(this);
                }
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
                // Only unfinished tasks are stopped, and their handlers come off first so a
                // stopped task's own report does not reach the group.
                foreach (IAsyncTask task in remainingTasks)
                { 
                    RemoveTaskEventListeners(task);
                    task.StopTask();
                }

                // OnSubtaskFailure checks for this null before it updates the result lists.
                this.remainingTasks = null;
                IsRunning = false;
            }
            else
            {
                logger.Warn("StopTask called on a stopped AsyncTaskChain");
            }
        }

        private void AddTaskEventListeners(IAsyncTask task)
        {
            task.TaskCompleted += OnSubtaskSuccess;
            task.TaskError += OnSubtaskFailure;
        }

        private void RemoveTaskEventListeners(IAsyncTask task)
        {
            task.TaskCompleted -= OnSubtaskSuccess;
            task.TaskError -= OnSubtaskFailure;
        }

        private void OnSubtaskSuccess(IAsyncTask task)
        {
            logger.Info("Grouped task {0} succeeded", new object[] { task });

            // Detaching per task means a task that reports twice is counted only once.
            RemoveTaskEventListeners(task);

            CompletedTasks.Add(task);

            remainingTasks.Remove(task);
            if (!remainingTasks.Any())
            {
                OnAllSubtasksComplete();
            }
        }

        private void OnSubtaskFailure(IAsyncTask task)
        {
            logger.Error("IAsyncTask {0} failed", new object[] { task });

            RemoveTaskEventListeners(task);

            // Keeps the first subtask error; later failures do not overwrite it.
            if (this.AsyncTaskError == null)
            {
                this.AsyncTaskError = task.AsyncTaskError;
            }

            // The membership test ignores a failure from a task that is no longer awaited, such as
            // one already counted or one reported after the group stopped.
            if (this.remainingTasks != null && this.remainingTasks.Contains(task))
            {
                this.remainingTasks.Remove(task);
                this.FailedTasks.Add(task);

                if (!this.remainingTasks.Any())
                {
                    OnAllSubtasksComplete();
                }
            }
        }

        private void OnAllSubtasksComplete()
        {
            // StopTask finds remainingTasks empty here, so it only nulls the list and resets
            // IsRunning before the final event fires; a listener of that event may therefore
            // restart the group.
            StopTask();

            // Never matches neither condition, so it ends in TaskCompleted.
            if ((SubtaskFailureBehavior == FailureBehavior.OnAny && FailedTasks.Any()) 
                || (SubtaskFailureBehavior == FailureBehavior.OnAll && !CompletedTasks.Any()))
            {
                logger.Error("Group failure behavior {0} triggered", new object[] { SubtaskFailureBehavior });
                TaskError(this);
            }
            else
            {
                TaskCompleted(this);
            }
        }

        public AsyncTaskError AsyncTaskError { get; private set; }
    }
}
