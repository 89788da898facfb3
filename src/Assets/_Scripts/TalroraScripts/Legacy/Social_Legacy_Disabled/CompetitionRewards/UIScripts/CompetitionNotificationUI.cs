/*
 * Drives a small competition status notification from CompetitionDataManager.Instance. Init hides
 * it and subscribes to four competition events. Every one of those events leads through
 * HandleEvent to UpdateView, and Dispose removes the same four subscriptions. UpdateView
 * recomputes everything on each call: it hides the notification when the player opted out, data
 * isn't loaded, the competition isn't ready, or it has ended and been finalized. Otherwise it sets
 * the icon, quantity and checkmark state controllers and the label, then makes sure the object is
 * active. The order of the checks decides which case wins, so an ended competition is handled
 * before any started task.
 */
using Core;
using Talrora.Managers;
using Talrora.UI;
using Talrora.UI.State;
using Talrora.Utils;
using TMPro;
using UnityEngine;

namespace Talrora.Social
{
    public class CompetitionNotificationUI : MonoBehaviour, IEventHandler
    {
        public const string COMPLETE_LOC_ID = "complete";

        private const string I_DEFAULT = "Default";
        private const string I_TASK_AVAILABLE = "TaskAvailable";
        private const string I_START_MARKER = "StartMarker";
        private const string Q_DEFAULT = "Default";
        private const string Q_DIMMED = "Dimmed";
        private const string Q_NEW_TASK = "NewTask";
        private const string Q_START = "Start!";
        private const string Q_COMPLETE = "Complete";
        private const string C_ON = "On";
        private const string C_OFF = "Off";

        [SerializeField]
        private UIStateController iconSC;
        [SerializeField]
        private UIStateController quantitySC;
        [SerializeField]
        private UIStateController checkmarkSC;

        [SerializeField]
        private UIAsyncTexture iconTexture;
        [SerializeField]
        private TextMeshPro quantityLabel;

        /// <summary>
        /// Call before relying on event-driven updates, and pair it with Dispose; the object stays
        /// hidden until an event or Show triggers UpdateView.
        /// </summary>
        public void Init()
        {
            Hide();
            GlobalEventDispatcher.Subscribe("CLAN_COMP_MANAGER_RELOADED", this, true);
            GlobalEventDispatcher.Subscribe("CLAN_COMP_COMPETITION_STARTED", this, true);
            GlobalEventDispatcher.Subscribe("CLAN_COMP_COMPETITION_UPDATED", this, true);
            GlobalEventDispatcher.Subscribe("CLAN_COMP_COMPETITION_ENDED", this, true);
        }

        public void Dispose()
        {
            GlobalEventDispatcher.Unsubscribe("CLAN_COMP_COMPETITION_ENDED", this);
            GlobalEventDispatcher.Unsubscribe("CLAN_COMP_COMPETITION_UPDATED", this);
            GlobalEventDispatcher.Unsubscribe("CLAN_COMP_COMPETITION_STARTED", this);
            GlobalEventDispatcher.Unsubscribe("CLAN_COMP_MANAGER_RELOADED", this);
        }

        public void Show()
        {
            // Activating first does not guarantee visibility, because UpdateView may hide the
            // object again when the manager state calls for it.
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
            UpdateView();
        }

        public void Hide()
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }

        private void UpdateView()
        {
            CompetitionDataManager manager = CompetitionDataManager.Instance;

            // Opt-out and unloaded data take priority over every other case.
            if (manager.HasClientOptedOut || !manager.IsLoaded)
            {
                Hide();
                return;
            }

            // Read before the branches but used only in the started-task case below.
            var task = manager.StartedTask;
            if (!manager.CompetitionReady)
            {
                Hide();
                return;
            }
            else if (manager.CompetitionEnded)
            {
                // An ended competition that is not yet finalized shows the start-marker icon with
                // the Complete state, the checkmark on and the localized complete text; once
                // finalized the notification hides.
                if (!manager.State.Finalized)
                {
                    iconSC.ChangeState(I_START_MARKER);
                    quantitySC.ChangeState(Q_COMPLETE);
                    checkmarkSC.ChangeState(C_ON);
                    quantityLabel.text = LocalizationUtils.Get(COMPLETE_LOC_ID);
                }
                else
                {
                    Hide();
                    return;
                }
            }
            else if (task != null)
            {
                // A started task shows the checkmark only when it is complete, a dimmed quantity
                // when it has expired, and the default look otherwise.
                if (manager.StartTaskIsComplete)
                {
                    iconSC.ChangeState(I_DEFAULT);
                    quantitySC.ChangeState(Q_COMPLETE);
                    checkmarkSC.ChangeState(C_ON);
                }
                else if (manager.StartedTaskIsExpired)
                {
                    iconSC.ChangeState(I_DEFAULT);
                    quantitySC.ChangeState(Q_DIMMED);
                    checkmarkSC.ChangeState(C_OFF);
                }
                else
                {
                    iconSC.ChangeState(I_DEFAULT);
                    quantitySC.ChangeState(Q_DEFAULT);
                    checkmarkSC.ChangeState(C_OFF);
                }
                // The icon and progress text are set in all three task sub-states. For example,
                // TaskProgress 3 and TotalSize 10 fill the n-of-m text with 3 and 10.
                iconTexture.SetTextureAssetId(ClanDataManager.GetTaskIcon(task.DefId));
                quantityLabel.text = LocalizationUtils.Get("n-of-m", manager.TaskProgress.ToString(), task.TotalSize.ToString());
            }
            else if (manager.BonusTaskComplete)
            {
                // With no active task but the bonus task complete, the label reads complete while
                // the checkmark stays off.
                iconSC.ChangeState(I_START_MARKER);
                quantitySC.ChangeState(Q_DEFAULT);
                checkmarkSC.ChangeState(C_OFF);
                quantityLabel.text = LocalizationUtils.Get(COMPLETE_LOC_ID);
            }
            else if (manager.TotalTasksTaken == 0)
            {
                // A player who has taken no task yet sees the Start! prompt; the label text is
                // left unchanged here.
                iconSC.ChangeState(I_START_MARKER);
                quantitySC.ChangeState(Q_START);
                checkmarkSC.ChangeState(C_OFF);
            }
            else
            {
                // Tasks were taken before but none is active now, so a new task is offered.
                iconSC.ChangeState(I_TASK_AVAILABLE);
                quantitySC.ChangeState(Q_NEW_TASK);
                checkmarkSC.ChangeState(C_OFF);
            }
            // Re-activates the object at the end, so an event that arrives while it was hidden can
            // bring it back.
            if (!this.gameObject.activeSelf)
            {
                this.gameObject.SetActive(true);
            }
        }

        public void HandleEvent(string eventType, object eventData)
        {
            // The event type and data are ignored; any subscribed event triggers a full recompute.
            UpdateView();
        }
    }
}
