/*
 * Holds the scene references for the competition tasks panel and turns task data into text and
 * sub-views. The button handlers only dispatch global events for other code to act on. The update
 * methods fill the task-choice slots, send the current task to either the basic or the bonus
 * progress panel, and render the cooldown cost and countdown texts. The win and fail animation
 * coordinators are exposed read-only through the properties at the end.
 */
using Core;
using Talrora.Managers;
using Talrora.Social.Competitions;
using Talrora.UI;
using Talrora.UI.State;
using Talrora.Utils;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Talrora.Social
{
  public class TaskContentVH : MonoBehaviour
  {
    public const string ASSET_ID = "SocialCompetition_TasksPanel";
    private const string COMP_NOT_STARTED_LOC_ID = "clan-comp-tasks-not-started";
    public const string TASK_WIN_ANIM = "UI_GuildComp_TaskFinish_Win";
    public const string TASK_WIN_OUT_ANIM = "UI_GuildComp_TaskFinish_Win_TransOut";
    public const string TASK_FAIL_ANIM = "UI_GuildComp_TaskFinish_Fail";
    public const string TASK_FAIL_OUT_ANIM = "UI_GuildComp_TaskFinish_Fail_TransOut";

    [Header("State")]
    [SerializeField]
    public MenuTransition menuTransition;
    [SerializeField]
    public UIStateController stateController;

    [Header("Task Selection")]
    [SerializeField]
    private TextMeshPro tasksRemainingLabel;
    [SerializeField]
    private SelectableTaskVH[] selectableTasks;
    [SerializeField]
    private UILayout selectableTaskLayout;
    [SerializeField]
    public SelectableTaskAnimator selectableAnimator;

    [Header("Cooldown")]
    [SerializeField]
    private TextMeshPro newTaskTimerLabel;
    [SerializeField]
    private TextMeshPro getTaskNowLabel;

    [Header("All Tasks Complete")]
    [SerializeField]
    private TextMeshPro allTaskCompleteLabel;

    [Header("Task Progress")]
    [SerializeField]
    private TaskProgressVH basicTaskProgress;
    [SerializeField]
    private TaskProgressVH bonusTaskProgress;

    [Header("Competition End")]
    [SerializeField]
    private TextMeshPro nextCompetitionTimer;

    [SerializeField]
    private AnimationCoordinator taskWinAC;
    [SerializeField]
    private AnimationCoordinator taskFailAC;

    /// <summary>
    /// The three handlers below send no event data, so listeners decide what each press means.
    /// </summary>
    public void OnGetNewTaskPressed()
    {
      GlobalEventDispatcher.DispatchEvent("CLAN_COMP_GET_NEW_TASK", null);
    }

    public void OnGetTaskNowPressed()
    {
      GlobalEventDispatcher.DispatchEvent("CLAN_COMP_GET_TASK_NOW_PRESSED", null);
    }

    public void OnGoToSettingsPressed()
    {
      GlobalEventDispatcher.DispatchEvent("CLAN_COMP_GO_TO_SETTINGS_PRESSED", null);
    }

    /// <summary>
    /// Looks up the task definition by DefId and sends bonus-difficulty tasks to the bonus panel
    /// and every other difficulty to the basic panel, so only one panel is refreshed per call.
    /// </summary>
    public void UpdateTaskProgress(Task currentTask, float taskProgress,
      int tasksRemaining, LeagueDef currentLeague)
    {
      var taskDef = ClanDataManager.GetTaskDef(currentTask.DefId);

      if (taskDef.Difficulty == TaskDifficulty.Bonus)
      {
        this.bonusTaskProgress.UpdateView(currentTask, taskProgress, tasksRemaining, currentLeague);
      }
      else
      {
        basicTaskProgress.UpdateView(currentTask, taskProgress, tasksRemaining, currentLeague);
      }
    }

    public void UpdateAvailableTasks(Task[] taskChoices, int tasksRemaining, LeagueDef currentLeague, bool competitionStarted)
    {
      // Every slot is refreshed. Slot i gets taskChoices[i] when it exists and null otherwise, so
      // with three slots and two choices the third is cleared. The layout is then repositioned so
      // the changed slots are laid out again.
      for (int i = 0; i < selectableTasks.Length; i++)
      {
        if (taskChoices != null && i < taskChoices.Length)
        {
          selectableTasks[i].UpdateView(taskChoices[i]);
        }
        else
        {
          selectableTasks[i].UpdateView(null);
        }
      }

      selectableTaskLayout.Reposition();

      // Before the competition starts, the label shows a fixed message instead of the count, so
      // currentLeague is read only once it has started.
      if (competitionStarted)
      {
        this.tasksRemainingLabel.text = LocalizationUtils.Get("clan-comp-tasks-remaining-n-of-m",
          tasksRemaining.ToString(), currentLeague.TaskCount.ToString());
      }
      else
      {
        this.tasksRemainingLabel.text = LocalizationUtils.Get(COMP_NOT_STARTED_LOC_ID);
      }
    }

    public void UpdateTaskComplete(int taskCount)
    {
      var countStr = taskCount.ToString();

      // Fills both the numerator and the denominator with the same count, so five completed tasks
      // render as five of five.
      this.allTaskCompleteLabel.text = LocalizationUtils.Get("clan-comp-tasks-remaining-n-of-m",
        new Dictionary<string, string>()
        {
          { "{NUMERATOR}", countStr},
          { "{DENOMINATOR}", countStr},
        });
    }

    public void UpdateForCooldown(long premiumCurrencyCost)
    {
      // A cost of zero or less is shown as free rather than as a premium price.
      if (premiumCurrencyCost > 0)
      {
        this.getTaskNowLabel.text = RichTextUtils.GetItNowValueIcon("premium", premiumCurrencyCost);
      }
      else
      {
        this.getTaskNowLabel.text = LocalizationUtils.Get("cost-free");
      }
    }

    public void UpdateCooldownTimer(object key, TimeSpan timeLeft)
    {
      // Re-reads the skip cost from the data manager on every call, so the price stays current
      // while the countdown runs.
      UpdateForCooldown(CompetitionDataManager.Instance.SkipCooldownCost);

      this.newTaskTimerLabel.text = LocalizationUtils.Get("(countdown_timer_dynamic_2fig)", timeLeft);
    }

    public void UpdateCompetitionEnded(object key, TimeSpan timeLeft)
    {
      nextCompetitionTimer.text = LocalizationUtils.Get("(countdown_timer_dynamic_2fig)", timeLeft);
    }

    public AnimationCoordinator TaskWinAC { get { return taskWinAC; } }
    public AnimationCoordinator TaskFailAC { get { return taskFailAC; } }
  }
}
