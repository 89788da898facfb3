/*
 * Shows one reward group: a header plus a row of reward cells for one score threshold.
 * UpdateForPreview and UpdateForCollection each set their own body and checkmark states, then call
 * UpdateView_Internal with a callback for their mode. That shared method activates the group and
 * fills the header, either with the required points or, for a group not yet unlocked, with the
 * league that unlocks it. It then grows a pool of cells cloned from the template, updates one cell
 * per entry through the callback, and hides the rest.
 */
using System;
using System.Collections.Generic;
using Talrora.Managers;
using Talrora.Social.Competitions;
using Talrora.UI;
using Talrora.UI.State;
using Talrora.Utils;
using TMPro;
using UnityEngine;

namespace Talrora.Social
{
    public class CompetitionRewardGroup : MonoBehaviour
    {
        private const string LEAGUE_NAME = "LeagueName";
        private const string POINTS_VIEW = "PointsView";
        private const string POINTS_NO_NOSE = "PointsNoNose";
        private const string LEAGUE_NO_NOSE = "LeagueNoNose";
        private const string LEAGUE_NAME_ONLY = "LeagueNameOnly";

        private const string HIGHLIGHT_ON = "HighlightOn";
        private const string HIGHLIGHT_OFF = "HighlightOff";
        private const string COMPLETE = "Complete";
        private const string INCOMPLETE = "Incomplete";
        public const string CHECKMARK_OFF = "CheckmarkOff";

        [SerializeField]
        private UIStateController headerSC;
        [SerializeField]
        private UIStateController bodySC;

        [SerializeField]
        private TextMeshPro requiredPointsLabel;
        [SerializeField]
        private TextMeshPro leagueNameLabel;
        [SerializeField]
        private UIAsyncTexture leagueIcon;

        [SerializeField]
        private UILayout rewardLayout;
        [SerializeField]
        private CompetitionRewardEntry entryTemplate;

        [SerializeField]
        private UIStateController checkmarkCircle;

        /// <summary>
        /// Pool of cloned cells, reused by index across updates.
        /// </summary>
        private List<CompetitionRewardEntry> entries = new List<CompetitionRewardEntry>();

        void OnDestroy()
        {
            entries.Clear();
        }

        public void Hide()
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// UpdateEntry applies the mode-specific update to one cell; showNose picks the header
        /// variant with the nose.
        /// </summary>
        void UpdateView_Internal(RewardGroupVO groupVO, Action<CompetitionRewardEntry, RewardEntryVO> UpdateEntry, bool showNose)
        {
            if (!this.gameObject.activeSelf)
            {
                this.gameObject.SetActive(true);
            }

            // The template is kept hidden so only clones appear in the row.
            if (this.entryTemplate.gameObject.activeSelf)
            {
                this.entryTemplate.gameObject.SetActive(false);
            }


            // An unlocked group shows its required score. Otherwise it shows the name and icon of
            // the league that unlocks it, which requires groupVO.unlockedLeagueId to be a key of
            // ClanDataManager.LeagueDefs.
            if (groupVO.unlocked)
            {
                headerSC.ChangeState(showNose ? POINTS_VIEW : POINTS_NO_NOSE);
                requiredPointsLabel.text = groupVO.requiredScore.ToString();
            }
            else
            {
                headerSC.ChangeState(showNose ? LEAGUE_NAME : LEAGUE_NO_NOSE);

                LeagueDef leagueDef = ClanDataManager.LeagueDefs[groupVO.unlockedLeagueId];
                leagueNameLabel.text = LocalizationUtils.Get(leagueDef.LeagueNameId);
                leagueIcon.TextureAssetId = leagueDef.LeagueIconId;
            }

            // Clones are added only when the pool is shorter than the entry array, and are
            // parented under rewardLayout.
            for (int i = 0; i < groupVO.entries.Length; i++)
            {
                if (i >= entries.Count)
                {
                    GameObject entryGO = GameObject.Instantiate(this.entryTemplate.gameObject);
                    entryGO.transform.SetParent(rewardLayout.transform, false);

                    entries.Add(entryGO.GetComponent<CompetitionRewardEntry>());
                }

                RewardEntryVO entryVO = groupVO.entries[i];
                UpdateEntry(entries[i], entryVO);
            }
            // Hides pooled cells beyond the current entries. For example, 5 pooled cells and 3
            // entries hide cells 3 and 4; they reappear on a later update because each cell's
            // update activates it.
            for (int i = groupVO.entries.Length; i < entries.Count; i++)
            {
                entries[i].Hide();
            }
        }

        public void UpdateForPreview(int currentScore, RewardGroupVO groupVO)
        {
            bodySC.ChangeState(HIGHLIGHT_OFF);
            UpdateView_Internal(groupVO, (entryUI, entryVO) => entryUI.UpdateForPreview(entryVO), true);
            // Compares the group's threshold with the score: required 100 with score 100 gives
            // Complete, while required 101 gives Incomplete.
            checkmarkCircle.ChangeState (groupVO.requiredScore > currentScore ? INCOMPLETE : COMPLETE);
        }

        public void UpdateForCollection(RewardGroupVO groupVO, bool unlocked, bool collectable, bool highlight)
        {
            checkmarkCircle.ChangeState(CHECKMARK_OFF);
            bodySC.ChangeState(highlight ? HIGHLIGHT_ON : HIGHLIGHT_OFF);
            // The lambda captures the group flags, so every cell in the group receives the same
            // unlocked, collectable and highlight values.
            UpdateView_Internal(groupVO, (entryUI, entryVO) => entryUI.UpdateForCollection(entryVO, unlocked, collectable, highlight), false);
        }
    }
}
