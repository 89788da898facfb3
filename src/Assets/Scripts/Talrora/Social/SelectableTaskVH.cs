/*
 * Displays one selectable task through its TaskRenderer and broadcasts the Task it last displayed
 * when it is chosen.
 */
using Talrora.UI;
using Talrora.Utils;
using Talrora.Managers;
using Talrora.Social.Competitions;
using UnityEngine;

namespace Talrora.Social
{
    public class SelectableTaskVH : MonoBehaviour
    {
        [SerializeField]
        private TaskRenderer taskRenderer;

        private Task task;

        public void UpdateView(Task task)
        {
            this.task = task;
            taskRenderer.UpdateFromTask(task, false);
        }

        public void OnChoosePressed()
        {
            // Sends null if UpdateView has not run yet.
            Core.GlobalEventDispatcher.DispatchEvent("CLAN_COMP_ON_TASK_SELECT_PRESSED", task); 
        }
    }
}
