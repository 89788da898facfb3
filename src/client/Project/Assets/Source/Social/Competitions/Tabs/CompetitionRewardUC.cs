/*
 * Runs the rewards tab of the competition screen. Show makes the reward view active, subscribes to
 * three reward events and draws either a preview or a collection view, depending on whether the
 * competition has ended; Hide removes the subscriptions and drops the cached reward groups.
 * Pressing an entry opens a tooltip whose confirm action selects that entry in its group. Pressing
 * claim gathers the selected entry of each reachable group, claims them, finalizes state and
 * switches to the first tab.
 */
using Core;
using Talrora.Managers;
using Talrora.Social.Competitions;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Talrora.Social
{
  public class CompetitionRewardUC : IEventHandler, ICompetitionUC
  {
    private CompetitionVH competitionVH;
    private CompetitionRewardsVH rewardVH;

    /// <summary>
    /// Cached on the first UpdateView after Show and reused until Hide clears it, so every redraw
    /// and handler works on the same group objects.
    /// </summary>
    private RewardGroupVO[] rewardGroupVOs;

    public CompetitionRewardUC() { }

    public void Init(CompetitionVH competitionVH)
    {
      this.competitionVH = competitionVH;
      rewardVH = competitionVH.RewardContent;
    }

    public void Dispose()
    {
      this.competitionVH = null;
    }

    public void Show()
    {
      competitionVH.SetActiveContent(rewardVH.gameObject);

      GlobalEventDispatcher.Subscribe("CLAN_COMP_REWARD_CLAIM_PRESSED", this, true);
      GlobalEventDispatcher.Subscribe("CLAN_COMP_REWARD_CHOSEN", this, true);
      GlobalEventDispatcher.Subscribe("CLAN_COMP_REWARD_ENTRY_PRESSED", this, true);

      UpdateView();
    }

    public void Hide()
    {
      rewardGroupVOs = null;

      competitionVH.SetActiveContent(null);
      competitionVH.Tooltip.Hide();

      GlobalEventDispatcher.Unsubscribe("CLAN_COMP_REWARD_ENTRY_PRESSED", this);
      GlobalEventDispatcher.Unsubscribe("CLAN_COMP_REWARD_CHOSEN", this);
      GlobalEventDispatcher.Unsubscribe("CLAN_COMP_REWARD_CLAIM_PRESSED", this);
    }

    public void Update()
    {
    }

    public void UpdateView()
    {
      var data = CompetitionDataManager.Instance;

      if (rewardGroupVOs == null)
      {
        rewardGroupVOs = data.RewardGroupVOs;
      }

      // After the end, rewards are shown for collection only while checkpoint rewards are
      // uncollected; once they are collected, the reward view is deactivated. Before the end, a
      // preview against the current clan score is shown.
      if (data.CompetitionEnded)
      {
        if (!data.State.CollectedCheckpointRewards)
        {
          rewardVH.UpdateForCollection(data.ClientClanScore, rewardGroupVOs);
        }
        else
        {
          this.rewardVH.gameObject.SetActive(false);
        }
      }
      else
      {
        rewardVH.UpdateForPreview(data.ClientClanScore, rewardGroupVOs);
      }
    }

    public bool HandlesTabClick(int tabIndex, ref int targetTab)
    {
      // The reward tab index is fixed at 3, and clicking while that tab is already current returns
      // false at once.
      targetTab = 3;
      var currentTab = competitionVH.TabContainer.CurrentTab;

      if (targetTab == currentTab)
      {
        return false;
      }

      var data = CompetitionDataManager.Instance;

      // When this is true, a collect-rewards message is shown along with the current tab index,
      // and true is returned.
      bool show = data.ClientRewardsReady && data.State.CollectedLeagueRewards;

      if (show)
      {
        competitionVH.ShowTabClickRejectedMessage(
          Utils.LocalizationUtils.Get("clan-comp-collect-rewards"), currentTab);
      }

      return show;
    }

    public void HandleEvent(string eventType, object eventData)
    {
      var data = CompetitionDataManager.Instance;

      switch (eventType)
      {
        case "CLAN_COMP_REWARD_CLAIM_PRESSED":
          {
            List<RewardEntryVO> claimList = new List<RewardEntryVO>();

            // Walks the groups in array order and stops at the first one that is locked or whose
            // required score exceeds the clan score, so later groups are never claimed. If any
            // reachable group has no selected entry, the handler returns and nothing is claimed.
            foreach (RewardGroupVO groupVO in rewardGroupVOs)
            {
              if (groupVO.unlocked && groupVO.requiredScore <= data.ClientClanScore)
              {
                var rewardEntryVO = groupVO.SelectedEntry;

                if (rewardEntryVO == null)
                {
                  return;
                }

                claimList.Add(rewardEntryVO);
              }
              else
              {
                break;
              }
            }

            data.ClaimCheckpointRewards(claimList);
            data.FinalizeState();
            competitionVH.TabContainer.SelectTab(0, true);
          }
          break;
        case "CLAN_COMP_REWARD_ENTRY_PRESSED":
          {
            // Entry presses are ignored unless checkpoint rewards are ready to collect. The
            // tooltip opens for the first reachable group holding an entry with the pressed guid,
            // and its confirm callback selects that entry, hides the tooltip and redraws.
            if (!CompetitionDataManager.Instance.ReadyToCollectCheckpointRewards)
            {
              return;
            }

            var entry = (CompetitionRewardEntry)eventData;

            foreach (var groupVO in rewardGroupVOs)
            {
              if (groupVO.unlocked && groupVO.requiredScore <= data.ClientClanScore)
              {
                var entryVO = groupVO.entries.FirstOrDefault(x => x.Guid == entry.EntryVOGuid);

                if (entryVO != null)
                {
                  competitionVH.Tooltip.UpdateForRewards(entryVO, data.CompetitionEnded, entry.transform.position, () =>
                  {
                    groupVO.SelectEntry(entry.EntryVOGuid);
                    competitionVH.Tooltip.Hide();
                    UpdateView();
                  });

                  return;
                }
              }
            }
          }
          break;
        default:
          break;
      }
    }
  }
}
