/*
 * Draws a task's definition and state into whichever labels and icon the prefab has assigned,
 * skipping unassigned ones. For the active task with a time limit, it starts a coroutine that
 * rewrites the time label once per real-time second and dispatches a task-expired event when time
 * runs out.
 */
using Talrora.Managers;
using Talrora.Social.Competitions;
using Talrora.UI;
using Talrora.Utils;
using System;
using System.Collections;
using TMPro;
using UnityEngine;

namespace Talrora.Social
{
  public class TaskRenderer : MonoBehaviour
  {
    [SerializeField]
    private TextMeshPro taskDesc;
    [SerializeField]
    private TextMeshPro taskAction;
    [SerializeField]
    private UIAsyncTexture taskIcon;
    [SerializeField]
    private TextMeshPro timeLabel;
    [SerializeField]
    private TextMeshPro pointsLabel;

    private void UpdateFromDef(TaskDef taskDef)
    {
      if (taskDef == null)
      {
        gameObject.SetActive(false);
        return;
      }

      if (taskAction != null)
      {
        taskAction.text = ClanDataManager.GetTaskTypeName(taskDef.Id);
      }

      if (taskIcon != null)
      {
        taskIcon.SetTextureAssetId(ClanDataManager.GetTaskIcon(taskDef.Id));
      }

      if (timeLabel != null)
      {
        // A zero duration means no time limit, so a fixed text is shown instead of a countdown.
        if (taskDef.Duration.Ticks == 0)
        {
          timeLabel.text = LocalizationUtils.Get("GuildCompetitionComplete_No_Time_Limit");
        }
        else
        {
          timeLabel.text = LocalizationUtils.Get("(countdown_timer_dynamic_2fig_trim)", taskDef.Duration);
        }
      }

      if (pointsLabel != null)
      {
        pointsLabel.text = ClanDataManager.GetTaskPoints(taskDef.Id).ToString();
      }

      if (!gameObject.activeSelf)
      {
        gameObject.SetActive(true);
      }
    }

    public void UpdateFromTask(Task task, bool activeTask)
    {
      // Stopping coroutines first keeps at most one countdown running, even across repeated calls
      // or a null task.
      StopAllCoroutines();

      if (task == null)
      {
        gameObject.SetActive(false);
        return;
      }

      UpdateFromDef(task.Def);

      if (taskDesc != null)
      {
        taskDesc.text = LocalizationUtils.Get(ClanDataManager.GetTaskDescription(task), null);
      }

      if (activeTask && task.Def.Duration.Ticks > 0)
      {
        // The countdown ends at StartedTs plus the definition's Duration. It is started by name,
        // which matches the private method below.
        StartCoroutine("CountdownTimer", task.StartedTs.Add(task.Def.Duration));
      }
    }

    private IEnumerator CountdownTimer(DateTime endTime)
    {
      for (; ; )
      {
        TimeSpan timeLeft = endTime - DateTime.UtcNow;
        timeLabel.text = LocalizationUtils.Get("(countdown_timer_dynamic_2fig)", timeLeft);

        // Once the remaining time reaches zero or goes negative, the loop exits, so the expired
        // event is dispatched once per countdown. A countdown stopped early dispatches nothing.
        if (timeLeft.Ticks > 0)
        {
          yield return new WaitForSecondsRealtime(1);
        }
        else
        {
          break;
        }
      }

      Core.GlobalEventDispatcher.DispatchEvent("CLAN_COMP_CURRENT_TASK_EXPIRED", null);
    }
  }
}
