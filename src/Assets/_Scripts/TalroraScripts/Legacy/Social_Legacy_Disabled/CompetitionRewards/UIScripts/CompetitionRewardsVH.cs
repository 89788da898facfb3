/*
 * Drives a Unity panel that lists competition reward tiers in two modes: a preview that marks how
 * far the current score reaches, and a collection mode where the player selects rewards before
 * claiming. Both modes size a pooled list of reward group objects cloned from a template under the
 * layout, pass each tier's data to the group at the same index, then reposition the layout and
 * reset the scroll view. Preview mode places a marker beside the highest tier that is unlocked and
 * within the score. Collection mode compares reached tiers with selected ones to pick the button
 * state and fill the localized labels. Leaderboard and claim presses are forwarded as global
 * events with no payload.
 */
using System.Collections.Generic;
using Core;
using Talrora.Social.Competitions;
using Talrora.UI;
using Talrora.UI.State;
using Talrora.Utils;
using TMPro;
using UnityEngine;

namespace Talrora.Social
{
    public class CompetitionRewardsVH : MonoBehaviour
    {
        public const string ASSET_ID = "SocialCompetition_RewardsPanel";

        private const string CLAIM_N_REWARDS_LOC_ID = "clan-comp-rewards-claim-n";
        private const string REWARDS_SELECTED_LOC_ID = "clan-comp-rewards-selected-n-of-m";

        private const string BUTTON_ACTIVE = "ButtonActive";
        private const string SELECT_REWARDS = "SelectRewards";
        private const string PROGRESS_BAR = "ProgressBar";

        private const string ON = "On";
        private const string OFF = "Off";

        [SerializeField]
        public MenuTransition menuTransition;
        [SerializeField]
        private UIStateController rewardSC;

        [SerializeField]
        private UIScrollView scrollView;
        [SerializeField]
        private UILayout uiLayout;
        [SerializeField]
        private CompetitionRewardGroup rewardGroupTemplate;

        [Header("Header")]
        [SerializeField]
        private UIWidget backgroundWidget;
        [SerializeField]
        private UIStateController cyclistUC;
        [SerializeField]
        private float cyclistOffset;
        [SerializeField]
        private TextMeshPro scoreLabel;

        [Header("Reward Selection")]
        [SerializeField]
        private TextMeshPro selectionHeaderLabel;
        [SerializeField]
        private TextMeshPro numSelectedLabel;

        /// <summary>
        /// Pool of cloned groups, indexed like the tier arrays passed in; it only grows, and
        /// surplus entries are hidden rather than removed.
        /// </summary>
        private List<CompetitionRewardGroup> rewardGroups = new List<CompetitionRewardGroup>();

        void OnDestroy()
        {
            rewardGroups.Clear();
        }

        public void UpdateForPreview(int currentScore, RewardGroupVO[] rewardGroupVOs)
        {
            rewardSC.ChangeState(PROGRESS_BAR);
            CreateRequiredRewardGroups(rewardGroupVOs.Length);

            // Stays -1 when no tier qualifies; otherwise the loop keeps the last qualifying index,
            // so with tiers needing 100, 200 and 300, all unlocked, and a score of 250 it ends at
            // 1.
            int leagueSlot = -1;
            for (int i = 0; i < rewardGroupVOs.Length; i++)
            {
                rewardGroups[i].UpdateForPreview(currentScore, rewardGroupVOs[i]);

                if (rewardGroupVOs[i].unlocked && rewardGroupVOs[i].requiredScore <= currentScore)
                {
                    leagueSlot = i;
                }
            }

            uiLayout.Reposition();

            cyclistUC.ChangeState(leagueSlot == -1 ? OFF : ON);
            if (leagueSlot > -1)
            {
                Vector3 cyclistPos = Vector3.zero;
                // Converts the group's world position into the marker's local space and keeps only
                // x plus the offset; y and z stay zero.
                cyclistPos.x = cyclistUC.transform.InverseTransformPoint(rewardGroups[leagueSlot].transform.position).x + cyclistOffset;
                cyclistUC.transform.localPosition = cyclistPos;
            }

            scrollView.ResetPosition();

            scoreLabel.text = currentScore.ToString();
            // Read after the reposition so the background matches the layout's current width.
            backgroundWidget.width = this.uiLayout.GetComponent<UIWidget>().width;
        }

        public void UpdateForCollection(int currentScore, RewardGroupVO[] rewardGroupVOs)
        {
            int numUnlocked = 0;
            int numSelected = 0;

            for (int i = 0; i < rewardGroupVOs.Length; i++)
            {
                if (rewardGroupVOs[i].unlocked && rewardGroupVOs[i].requiredScore <= currentScore)
                {
                    ++numUnlocked;
                    if (rewardGroupVOs[i].EntrySelected)
                    {
                        ++numSelected;
                    }
                }
            }

            // Zero reached tiers also counts as all selected, since 0 equals 0.
            rewardSC.ChangeState(numUnlocked == numSelected ? BUTTON_ACTIVE : SELECT_REWARDS);

            CreateRequiredRewardGroups(rewardGroupVOs.Length);
            // Ends as one past the last selected index, or 0 when nothing is selected; selections
            // at 0 and 1 give 2.
            int firstSelectedIndex = 0;
            for (int i = 0; i < rewardGroupVOs.Length; i++)
            {
                if (rewardGroupVOs[i].EntrySelected)
                {
                    firstSelectedIndex = i + 1;
                }
            }
            for (int i = 0; i < rewardGroupVOs.Length; i++)
            {
                // With 3 reached tiers and firstSelectedIndex 2, group 0 gets true, true, false,
                // group 2 gets true, true, true, and group 3 gets false for all three flags.
                rewardGroups[i].UpdateForCollection(rewardGroupVOs[i], (i < numUnlocked), (i <= firstSelectedIndex), ((i == firstSelectedIndex) && (i < numUnlocked)));
            }

            uiLayout.Reposition();
            scrollView.ResetPosition();

            selectionHeaderLabel.text = LocalizationUtils.Get(CLAIM_N_REWARDS_LOC_ID, new Dictionary<string, string>
            {
                { "{N}", numUnlocked.ToString() },
            });
            numSelectedLabel.text = LocalizationUtils.Get(REWARDS_SELECTED_LOC_ID, numSelected.ToString(), numUnlocked.ToString());

            cyclistUC.ChangeState(OFF);
        }

        private void CreateRequiredRewardGroups(int amount)
        {
            // Clones copy the template's active state, so deactivating it first makes new clones
            // start inactive.
            if (this.rewardGroupTemplate.gameObject.activeSelf)
            {
                this.rewardGroupTemplate.gameObject.SetActive(false);
            }

            for (int i = rewardGroups.Count; i < amount; i++)
            {
                if (i >= rewardGroups.Count)
                {
                    GameObject entryGO = GameObject.Instantiate(this.rewardGroupTemplate.gameObject);
                    // Passing false keeps the clone's local position, rotation and scale from the
                    // template instead of preserving its world placement.
                    entryGO.transform.SetParent(this.uiLayout.transform, false);

                    rewardGroups.Add(entryGO.GetComponent<CompetitionRewardGroup>());
                }
            }
            // Extra groups left over from a longer earlier list are hidden so stale tiers do not
            // show.
            if (rewardGroups.Count > amount)
            {
                for (int i = amount; i < rewardGroups.Count; i++)
                {
                    rewardGroups[i].Hide();
                }
            }
        }

        public void OnGlobalLeaderboardPressed()
        {
            GlobalEventDispatcher.DispatchEvent("CLAN_COMP_OPEN_LEADERBOARD_PRESSED", null);
        }

        public void OnClaimPressed()
        {
            GlobalEventDispatcher.DispatchEvent("CLAN_COMP_REWARD_CLAIM_PRESSED", null);
        }
    }
}
