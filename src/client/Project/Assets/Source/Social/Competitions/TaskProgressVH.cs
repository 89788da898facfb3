/*
 * Renders the progress of the current task in one of two layouts. Turn-in tasks fill a row of
 * crates from the task's bucket states. Other tasks show a progress bar, a quantity text and a
 * description, and the bar animates forward from the last value this view showed. The
 * remaining-tasks label is updated for every task except bonus tasks.
 */
using Core;
using Talrora.Managers;
using Talrora.Social.Competitions;
using Talrora.UI;
using Talrora.UI.State;
using Talrora.Utils;
using TMPro;
using UnityEngine;

namespace Talrora.Social
{
  public class TaskProgressVH : MonoBehaviour
  {
    private const float PROGRESS_TWEEN_TIME = 1.5f;

    [Header("Task Info")]
    [SerializeField]
    private TaskRenderer turnInTaskRenderer;
    [SerializeField]
    private TaskRenderer nonTurnInTaskRenderer;
    [SerializeField]
    private TextMeshPro tasksRemainingLabel;

    [Header("Turn In")]
    [SerializeField]
    private UILayout crateLayout;
    [SerializeField]
    private TaskCrateVH[] taskCrates;

    [Header("Non Turn In")]
    [SerializeField]
    private TextMeshPro actionLabel;
    [SerializeField]
    private TextMeshPro quantityLabel;
    [SerializeField]
    private UIProgressBar nonTurnInProgress;
    [SerializeField]
    private TextMeshPro nonTurnInExtraLabel;

    [Header("Misc")]
    [SerializeField]
    private UIStateController trashButtonSC;

    /// <summary>
    /// -1 means no progress has been shown yet; after that, it holds the last fraction drawn on the
    /// bar.
    /// </summary>
    private float lastSeenProgress = -1;

    public void OnTrashPressed()
    {
      GlobalEventDispatcher.DispatchEvent("CLAN_COMP_TRASH_PRESSED", null);
    }

    public void OnNextTaskButtonPressed()
    {
      GlobalEventDispatcher.DispatchEvent("CLAN_COMP_PREVIEW_NEXT_TASK_PRESSED", null);
    }

    public void UpdateView(Task currentTask, float taskProgress, int tasksRemaining, LeagueDef currentLeague)
    {
      if (currentTask == null)
      {
        return;
      }

      var taskDef = currentTask.Def;

      if (taskDef.Type == TaskType.TurnIn)
      {
        turnInTaskRenderer.UpdateFromTask(currentTask, true);

        // Crates beyond the task's bucket count get a null bucket, which hides them; for example,
        // four crates and two buckets leave crates 2 and 3 hidden.
        for (int i = 0; i < taskCrates.Length; i++)
        {
          if (i < currentTask.BucketStates.Length)
          {
            taskCrates[i].UpdateView(i, currentTask.BucketStates[i], taskDef.Bucket.Argument);
          }
          else
          {
            taskCrates[i].UpdateView(i, null, null);
          }
        }

        crateLayout.Reposition();
      }
      else
      {
        nonTurnInTaskRenderer.UpdateFromTask(currentTask, true);

        float totalProgress = currentTask.TotalSize;
        // Progress is a fraction of TotalSize, so 3 of 12 gives 0.25.
        float progress = taskProgress / totalProgress;

        // Any tween running on this object is cancelled so a new update never competes with an
        // older one.
        LeanTween.cancel(gameObject);

        // The first update and any drop in progress set the bar directly. A rise tweens over 1.5
        // seconds, for example from 0.25 to 0.5.
        if (lastSeenProgress == -1 || progress < lastSeenProgress)
        {
          nonTurnInProgress.value = progress;
        }
        else
        {
          LeanTween.value(gameObject, lastSeenProgress, progress, PROGRESS_TWEEN_TIME)
            .setOnUpdate((float x) => { nonTurnInProgress.value = x; })
            .setEase(LeanTweenType.easeInOutSine);
        }

        lastSeenProgress = progress;

        this.quantityLabel.text = LocalizationUtils.Get("n-of-m",
          taskProgress.ToString(), totalProgress.ToString());

        nonTurnInExtraLabel.text = ClanDataManager.GetTaskDescription(currentTask);
      }

      if (taskDef.Difficulty != TaskDifficulty.Bonus)
      {
        this.tasksRemainingLabel.text = LocalizationUtils.Get("clan-comp-tasks-remaining-n-of-m",
          tasksRemaining.ToString(), currentLeague.TaskCount.ToString());
      }
    }
  }
}
