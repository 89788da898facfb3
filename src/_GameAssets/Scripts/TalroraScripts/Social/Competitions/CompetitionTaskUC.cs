/*
 * Runs the task tab of the clan competition screen. Show subscribes to the task-related global
 * events, activates the task content and draws it; Hide removes the countdown, the subscriptions
 * and the active content. UpdateView reads the CompetitionDataManager singleton, picks a named
 * state for the task content's state controller and fills that state's view. Data calls
 * (StartTask, AbortTasks, CompleteTask, StartBonusTask, FillBucket), popups, animations and the
 * shared countdown all pass UpdateView back as their completion step, so the tab is redrawn after
 * each change. completeAnimsInProgress holds the task win animation back until crate fill
 * animations finish.
 */
#region Using Directives
using System;
using System.Collections;

using Core;
using Core.AssetManager;
using Talrora.Characters;
using Talrora.DataModel;
using Talrora.Events;
using Talrora.GameStates;
using Talrora.Managers;
using Talrora.Social.Competitions;
using Talrora.UI;
using Talrora.UI.Popup;
using Talrora.Utils;
#endregion

namespace Talrora.Social
{
    public class CompetitionTaskUC : IEventHandler, ICompetitionUC
    {
        /// <summary>
        /// Key of the single countdown this tab uses; CreateTimer and Hide both look it up by this
        /// name, so at most one such timer runs at a time.
        /// </summary>
        const string TASK_UC_TIMER = "TASK_UC_TIMER";

        private CompetitionVH competitionVH;
        private TaskContentVH taskContent;

        /// <summary>
        /// Number of crate fill animations still playing; HandleCrateFillVisuals increments it
        /// before each animation and decrements it in the animation's callback, and UpdateView does
        /// not start the win animation while it is above zero.
        /// </summary>
        private int completeAnimsInProgress;

        public CompetitionTaskUC()
        {
        }

        public void Init(CompetitionVH competitionVH)
        {
            this.competitionVH = competitionVH;
            this.taskContent = competitionVH.TaskContent;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            competitionVH = null;
        }

        #region ICompetitionUC members

        public void Show()
        {
            // Reset on each Show so the win animation check starts from zero whenever the tab
            // opens.
            completeAnimsInProgress = 0;

            // Hide removes each of these seven subscriptions, so HandleEvent receives them between
            // Show and Hide.
            GlobalEventDispatcher.Subscribe(GlobalEvents.CLAN_COMP_ON_TASK_SELECT_PRESSED, this, true);
            GlobalEventDispatcher.Subscribe(GlobalEvents.CLAN_COMP_GET_NEW_TASK, this, true);
            GlobalEventDispatcher.Subscribe(GlobalEvents.CLAN_COMP_BUCKET_PRESSED, this, true);
            GlobalEventDispatcher.Subscribe(GlobalEvents.CLAN_COMP_TRASH_PRESSED, this, true);
            GlobalEventDispatcher.Subscribe(GlobalEvents.CLAN_COMP_GET_TASK_NOW_PRESSED, this, true);
            GlobalEventDispatcher.Subscribe(GlobalEvents.CLAN_COMP_CURRENT_TASK_EXPIRED, this, true);
            GlobalEventDispatcher.Subscribe(GlobalEvents.CLAN_COMP_PREVIEW_NEXT_TASK_PRESSED, this, true);

            this.competitionVH.SetActiveContent(this.taskContent.gameObject);

            UpdateView();
        }

        public void Hide()
        {
            // Destroying the countdown keeps its completion callback from calling UpdateView after
            // the tab is hidden, and lets the next Show create a fresh timer, since CreateTimer
            // skips creation while one is active.
            if( CountdownController.IsCountdownActive(TASK_UC_TIMER) )
            {
                CountdownController.DestroyCountdown(TASK_UC_TIMER);
            }

            GlobalEventDispatcher.Unsubscribe(GlobalEvents.CLAN_COMP_PREVIEW_NEXT_TASK_PRESSED, this);
            GlobalEventDispatcher.Unsubscribe(GlobalEvents.CLAN_COMP_CURRENT_TASK_EXPIRED, this);
            GlobalEventDispatcher.Unsubscribe(GlobalEvents.CLAN_COMP_GET_TASK_NOW_PRESSED, this);
            GlobalEventDispatcher.Unsubscribe(GlobalEvents.CLAN_COMP_TRASH_PRESSED, this);
            GlobalEventDispatcher.Unsubscribe(GlobalEvents.CLAN_COMP_BUCKET_PRESSED, this);
            GlobalEventDispatcher.Unsubscribe(GlobalEvents.CLAN_COMP_GET_NEW_TASK, this);
            GlobalEventDispatcher.Unsubscribe(GlobalEvents.CLAN_COMP_ON_TASK_SELECT_PRESSED, this);

            this.competitionVH.SetActiveContent(null);
        }

        public void Update()
        {

        }

        public void UpdateView()
        {
            var data = CompetitionDataManager.Instance;

            bool taskStarted = false;

            // An expired task takes priority: the fail animation plays, then AbortTasks runs and
            // calls UpdateView again. The early return leaves the state controller unchanged until
            // that redraw.
            if( data.StartedTaskIsExpired )
            {
                taskContent.TaskWinAC.Play( "UI_GuildComp_TaskFinish_Fail", delegate()
                {
                    data.AbortTasks(UpdateView);
                });

                return;
            }
            else if( data.StartTaskIsComplete )
            {
                if( completeAnimsInProgress == 0 )
                {
                    taskContent.TaskWinAC.Play( "UI_GuildComp_TaskFinish_Win", delegate()
                    {
                        data.CompleteTask(UpdateView);
                    });
                }

                return;
            }

            Task  startedTask = data.StartedTask;

            int clientTasksRemaining = data.ClientTasksRemaining;
            string  state;

            // The checks run in order (not started, ended, opted out, task in progress, cooldown,
            // remaining counts) and the first match wins. Before the start, a ready competition
            // shows task selection, otherwise the ended view.
            if( !data.CompetitionStarted )
            {
                state = ( data.CompetitionReady ) ? "SelectTask" : "CompetitionEnded";
            }
            else if( data.CompetitionEnded )
            {
                state = "CompetitionEnded";
            }
            else if( data.HasClientOptedOut )
            {
                state = "OptedOut";
            }
            else if (startedTask != null)
            {
                // State: TaskInProgress - we have a task 
                taskStarted = true;

                TaskDef taskDef = ClanDataManager.GetTaskDef(startedTask.DefId);
                bool isBonus = taskDef.Difficulty == TaskDifficulty.Bonus;
                // With a task in progress, a remaining count of zero picks the "Final" variant of
                // the turn-in or non-turn-in state; bonus tasks use their own states whatever the
                // count.
                bool isFinal = clientTasksRemaining == 0;

                if (taskDef.Type == TaskType.TurnIn)
                {
                    if( isBonus )
                    {
                        state = "BonusTurnInTask";
                    }
                    else
                    {
                        state = isFinal ? "TurnInTaskFinal" : "TurnInTask";
                    }
                }
                else
                {
                    if( isBonus )
                    {
                        state = "BonusNonTurnInTask";
                    }
                    else
                    {
                        state = isFinal ? "NonTurnInTaskFinal" : "NonTurnInTask";
                    }
                }
            }
            else if( data.PlayerOnTaskCooldown )
            {
                state = "Cooldown";
            }
            else if( clientTasksRemaining <= 0 )
            {
                state = "TasksComplete";

                if( !data.BonusTaskComplete )
                {
                    ShowBonusPopup( ()=>{
                        data.StartBonusTask(UpdateView);
                    });
                }
            }
            else if( clientTasksRemaining == 1 )
            {
                state = "SelectTaskFinal";
            }
            else
            {
                state = "SelectTask";
            }

            // These names must match states on the task content's state controller;
            // HandlesTabClick reads the same names back.
            this.taskContent.stateController.ChangeState(state);

            // Only the states matched below get their panel data filled; OptedOut changes the
            // controller state alone.
            if( taskStarted )
            {
                this.taskContent.UpdateTaskProgress(startedTask, data.TaskProgress, data.ClientTasksRemaining, ClanDataManager.LeagueDefs[data.ClientLeagueId]);
            }
            else if( state == "SelectTask" || state == "SelectTaskFinal" )
            {
                // Each draw of a selection state replays the all-new animation, with an empty
                // completion callback.
                taskContent.selectableAnimator.Play("UI_GuildComp_Task_AllNew", delegate()
                {

                });

                this.taskContent.UpdateAvailableTasks(data.GetTaskChoices(), data.ClientTasksRemaining, ClanDataManager.LeagueDefs[data.ClientLeagueId], data.CompetitionStarted);
            }
            else if( state == "Cooldown" )
            {
                // Shows the skip price, then counts down to State.TaskCooldown, feeding
                // UpdateCooldownTimer and calling UpdateView when the countdown ends.
                this.taskContent.UpdateForCooldown(data.SkipCooldownCost);

                CreateTimer(data.State.TaskCooldown, taskContent.UpdateCooldownTimer);
            }
            else if( state == "TasksComplete" )
            {
                this.taskContent.UpdateTaskComplete(ClanDataManager.LeagueDefs[data.ClientLeagueId].TaskCount);
            }
            else if( state == "CompetitionEnded" )
            {
                // Counts down to the next competition start; UpdateView runs again when it ends.
                CreateTimer(data.NextCompetitionStartTime, taskContent.UpdateCompetitionEnded);
            }

        }

        public bool HandlesTabClick(int tabIndex, ref int targetTab)
        {
            // targetTab is always set to 0, whatever tabIndex holds; when tab 0 is already current
            // the click is not handled here.
            int current = this.competitionVH.TabContainer.CurrentTab;
            targetTab = 0;

            if( current == targetTab )
            {
                return false;
            }

            var data = CompetitionDataManager.Instance;
            string state = this.taskContent.stateController.CurrentStateName;

            // While the competition has ended, or is ready but not started, the click is consumed
            // with a message. Example: state CompetitionEnded with CompetitionReady false shows
            // the "clan-comp-wait-for-comp" text and returns true.
            if( state == "CompetitionEnded" ||
                ( !data.CompetitionStarted && data.CompetitionReady ) )
            {
                string message = String.Empty;
                if( data.CompetitionReady )
                {
                    message = LocalizationUtils.Get("clan-comp-select-task-cta");
                }
                else
                {
                    message = LocalizationUtils.Get("clan-comp-wait-for-comp");
                }

                competitionVH.ShowTabClickRejectedMessage( message, current );

                return true;
            }

            return false;
        }

        #endregion

        private void CreateTimer( DateTime endTime, CountdownController.UpdateTimeDelegate onUpdate )
        {
            // An active timer is kept as it is even if endTime differs; its completion callback
            // ignores its argument and calls UpdateView.
            if( !CountdownController.IsCountdownActive(TASK_UC_TIMER) )
            {
                CountdownController.CreateCountdown(TASK_UC_TIMER, endTime, onUpdate, delegate(object obj) {  UpdateView();  } );
            }
        }

        private void ShowBonusPopup(Action onClose)
        {
            // Both callbacks handed to the popup queue run onClose, so onClose runs from whichever
            // of the two is invoked.
            PopupManager.Queue.Push("generic", (BasePopup basePopup) => {
                onClose();
            }, (BasePopup basePopup) => {
                onClose();
            }, new PropertyContainer(new object[]
            {
                "numButtons",  1,
                "titleText",   LocalizationUtils.Get("clan-comp-bonus-task-header"),
                "bodyText",    LocalizationUtils.Get("clan-comp-bonus-task-body"),
                "button1Text", LocalizationUtils.Get("ok")
            }), string.Empty);
        }

        private void ShowAbortTaskPopup()
        {
            // Confirming aborts the current task and redraws through the callback; no second
            // callback is given.
            PopupManager.Queue.Push("generic", (BasePopup basePopup) => {
                CompetitionDataManager.Instance.AbortTasks(UpdateView);
            }, null, new PropertyContainer(new object[]
            {
                "numButtons",  1,
                "titleText",   LocalizationUtils.Get("clan-comp-trash-task-header"),
                "bodyText",    LocalizationUtils.Get("clan-comp-trash-task-body"),
                "button1Text", LocalizationUtils.Get("yes")
            }), string.Empty);
        }

        private void ShowGetNewTaskPopup()
        {
            // TrashTasks takes no callback, so the view is redrawn right after it.
            PopupManager.Queue.Push("generic", (BasePopup basePopup) => {
                CompetitionDataManager.Instance.TrashTasks();
                UpdateView();
            }, null, new PropertyContainer(new object[]
            {
                "numButtons",  1,
                "titleText",   LocalizationUtils.Get("clan-comp-new-task-header"),
                "bodyText",    LocalizationUtils.Get("clan-comp-new-task-body"),
                "button1Text", LocalizationUtils.Get("yes")
            }), string.Empty);
        }

        private void ShowTaskCooldownBuyThrough()
        {
            long premium = CompetitionDataManager.Instance.SkipCooldownCost;

            // When the premium currency check fails, nothing more happens here.
            if( UIUtil.PremiumCurrencyAvailable( premium ) )
            {
                BuyThroughTaskCooldown();
            }
        }

        private void BuyThroughTaskCooldown()
        {
            // The skip cost is read again here and cast from long to int for consumption.
            PlayerModel.Instance.CurrencyConsume("premium", (int)CompetitionDataManager.Instance.SkipCooldownCost).Apply();

            // Moving the cooldown end to now lets the following UpdateView re-evaluate
            // PlayerOnTaskCooldown.
            CompetitionDataManager.Instance.State.TaskCooldown = DateTime.UtcNow;

            UpdateView();
        }

        #region IEventHandler implementation

        public void HandleEvent(string eventType, object eventData)
        {
            switch (eventType)
            {
                case GlobalEvents.CLAN_COMP_ON_TASK_SELECT_PRESSED:
                {
                    // eventData is cast to Task; its index in TaskChoices picks the matching
                    // select animation, and StartTask runs only after that animation ends. A task
                    // not found in TaskChoices is ignored.
                    var startedTask = (Task)eventData;
                    if (startedTask != null)
                    {
                        var startedTaskIndex = ObjectUtils.IndexOf(CompetitionDataManager.Instance.State.TaskChoices, startedTask);
                        if (startedTaskIndex != -1)
                        {
                            var animName = this.taskContent.selectableAnimator.GetTaskSelectAnim(startedTaskIndex);
                            this.taskContent.selectableAnimator.Play(animName, delegate()
                            {
                                CompetitionDataManager.Instance.StartTask(startedTask, UpdateView);
                            });
                        }
                    }
                    break;
                }
                case GlobalEvents.CLAN_COMP_GET_NEW_TASK:
                {
                    ShowGetNewTaskPopup();
                    break;
                }
                case GlobalEvents.CLAN_COMP_TRASH_PRESSED:
                {
                    ShowAbortTaskPopup();
                    break;
                }
                case GlobalEvents.CLAN_COMP_GET_TASK_NOW_PRESSED:
                {
                    ShowTaskCooldownBuyThrough();
                    break;
                }
                // Expiry aborts at once, without the confirmation popup the trash button uses.
                case GlobalEvents.CLAN_COMP_CURRENT_TASK_EXPIRED:
                {
                    CompetitionDataManager.Instance.AbortTasks(UpdateView);
                    break;
                }
                case GlobalEvents.CLAN_COMP_BUCKET_PRESSED:
                {
                    // eventData must be the pressed crate's TaskCrateVH.
                    ShowBucketLoadingPanel((TaskCrateVH)eventData);

                    break;
                }
                case GlobalEvents.CLAN_COMP_PREVIEW_NEXT_TASK_PRESSED:
                {
                    this.competitionVH.ShowComingSoon();
                    break;
                }
            }
        }

        private void ShowBucketLoadingPanel(TaskCrateVH crateVH)
        {
            var compData = CompetitionDataManager.Instance;
            var task = compData.StartedTask;

            // crateVH.Index is the crate's position in the started task's BucketStates.
            TaskBucket bucket = task.BucketStates[crateVH.Index];

            // The tooltip shows the task icon, how many of the bucket's required item the
            // inventory holds and the bucket size, placed at the crate; its confirm callback hides
            // the tooltip, asks the data manager to fill that bucket, then plays the crate
            // visuals.
            this.competitionVH.Tooltip.UpdateForBucketFill(ClanDataManager.GetTaskIcon(task.DefId), (int)InventoryManager.InventoryItemCount(task.Def.Bucket.Argument), bucket.Size, crateVH.transform.position, delegate()
            {
                this.competitionVH.Tooltip.Hide();

                CompetitionDataManager.Instance.FillBucket(crateVH.Index, delegate()
                {
                    HandleCrateFillVisuals(crateVH);
                });
            }, null);
        }


        private void HandleCrateFillVisuals(TaskCrateVH crateVH)
        {
            var compData = CompetitionDataManager.Instance;
            var task = compData.StartedTask;

            // The crate is refreshed from its filled bucket state before the animation plays.
            crateVH.UpdateView(crateVH.Index, task.BucketStates[crateVH.Index], task.Def.Bucket.Argument);

            // Incremented before the animation starts so any UpdateView run meanwhile holds back
            // the win animation.
            completeAnimsInProgress++;
            crateVH.PlayFillAnimation(delegate()
            {
                completeAnimsInProgress--;

                // Every finished animation redraws; only the one that brings the count to zero
                // lets the win animation play.
                UpdateView();
            });
        }
        #endregion
    }
}
