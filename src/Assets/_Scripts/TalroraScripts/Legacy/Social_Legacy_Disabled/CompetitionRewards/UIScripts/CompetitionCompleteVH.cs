/*
 * Shows the end-of-competition result panel. ShowLeagueMovement picks one UI state from the clan's
 * league movement, whether it sits in the top league, and whether checkpoint rewards are pending,
 * then fills in the rank text and the old and new league icons. ShowBonusRewards switches to the
 * bonus state and fills a list of reward views cloned from a hidden template. The button handlers
 * only dispatch global events, so the response lives with whoever listens. Each state constant is
 * passed by name to the state controller, so it must match a state defined on that controller.
 */
using System.Collections.Generic;
using Core;
using Talrora.DataModel;
using Talrora.Managers;
using Talrora.Social.Competitions;
using Talrora.UI;
using Talrora.UI.State;
using TMPro;
using UnityEngine;

namespace Talrora.Social
{
    public class CompetitionCompleteVH : MonoBehaviour
    {
        public const string ASSET_ID = "SocialCompetition_FundraiserComplete";

        private const string MOVE_UP = "MoveUp";
        private const string MOVE_DOWN_REWARD = "MoveDownReward";
        private const string MOVE_DOWN_NO_REWARD = "MoveDownNoReward";
        private const string STAY_THE_SAME_NOT_TOP_LEAUGE = "StayTheSameNotTopLeauge";
        private const string EARN_AT_LEAST_ONE_TO_MOVE_UP = "EarnAtLeastOneToMoveUp";
        private const string TOP_LEAUGE_NO_BONUS = "TopLeaugeNoBonus";
        private const string TOP_LEAUGE_WITH_BONUS = "TopLeaugeWithBonus";
        private const string SHOWING_BONUS_REWARD = "ShowingBonusReward";

        [SerializeField]
        private TextMeshPro finishRankLabel;
        [SerializeField]
        private UIStateController stateController;

        [SerializeField]
        private UILayout rewardLayout;
        [SerializeField]
        private LeagueRewardVH leagueRewardTemplate;

        [SerializeField]
        private UIAsyncTexture leagueOneTexture;
        [SerializeField]
        private UIAsyncTexture leagueTwoTexture;

        /// <summary>
        /// Clones made by ShowBonusRewards, kept between calls and reused by index, so slot i
        /// always shows bonusRewards[i] and a clone is only made when the list is shorter than the
        /// reward array.
        /// </summary>
        List<LeagueRewardVH> rewardVHs = new List<LeagueRewardVH>();

        void OnDestroy()
        {
            rewardVHs = null;
        }

        public void ShowLeagueMovement(FinalizationResult results, bool pendingCheckpointRewards)
        {
            // Movement > 0 gives MoveUp. Movement < 0 gives MoveDownReward or MoveDownNoReward,
            // depending on pending checkpoint rewards. Movement == 0 is split further below.
            string stateLabel = null;
            if (results.Movement > 0)
            {
                stateLabel = MOVE_UP;
            }
            else if (results.Movement < 0)
            {
                stateLabel = pendingCheckpointRewards ? MOVE_DOWN_REWARD : MOVE_DOWN_NO_REWARD;
            }
            else
            {
                // Only a zero movement consults the top league; for example, Movement 0, NewLeague
                // equal to TopLeagueDefId and DoesClanGetBonus false gives TopLeaugeNoBonus.
                if (results.NewLeague == ClanDataManager.TopLeagueDefId)
                {
                    stateLabel = results.DoesClanGetBonus ? TOP_LEAUGE_WITH_BONUS : TOP_LEAUGE_NO_BONUS;
                }
                else
                {
                    // A clan staying outside the top league gets StayTheSameNotTopLeauge when
                    // checkpoint rewards are pending, otherwise EarnAtLeastOneToMoveUp.
                    if (pendingCheckpointRewards)
                    {
                        stateLabel = STAY_THE_SAME_NOT_TOP_LEAUGE;
                    }
                    else
                    {
                        stateLabel = EARN_AT_LEAST_ONE_TO_MOVE_UP;
                    }
                }
            }

            stateController.ChangeState(stateLabel);

            finishRankLabel.text = results.DisplayRank;
            // The old league goes into the first icon and the new league into the second; an empty
            // or unknown id leaves that icon's texture as it was.
            SetLeagueTexture(results.OldLeague, leagueOneTexture);
            SetLeagueTexture(results.NewLeague, leagueTwoTexture);
        }

        public void ShowBonusRewards(LootEntry[] bonusRewards)
        {
            stateController.ChangeState(SHOWING_BONUS_REWARD);
            // The template only serves as the source for clones and is kept hidden itself.
            leagueRewardTemplate.gameObject.SetActive(false);
            for (int i = 0; i < bonusRewards.Length; i++)
            {
                if (i >= rewardVHs.Count)
                {
                    LeagueRewardVH leagueReward = Instantiate(leagueRewardTemplate);
                    // Passing false keeps the clone's local transform, so it sits beside the
                    // template under the same parent.
                    leagueReward.transform.SetParent(leagueRewardTemplate.transform.parent, false);

                    rewardVHs.Add(leagueReward);
                }

                rewardVHs[i].UpdateView(bonusRewards[i]);
            }
        }

        /// <summary>
        /// Looks the id up in ClanDataManager.LeagueDefs and assigns that league's icon asset id;
        /// it returns without change for a null or empty id or an id with no definition.
        /// </summary>
        private void SetLeagueTexture(string leagueId, UIAsyncTexture texture)
        {
            if (string.IsNullOrEmpty(leagueId))
                return;

            if (ClanDataManager.LeagueDefs.ContainsKey(leagueId))
            {
                texture.TextureAssetId = ClanDataManager.LeagueDefs[leagueId].LeagueIconId;
            }

        }

        public void OnGotoBonusPressed()
        {
            // No event data is attached; listeners only learn that the button was pressed.
            GlobalEventDispatcher.DispatchEvent("CLAN_COMP_LEAGUE_BONUS_CLAIM_PRESSED", null);
        }

        public void OnDismiss()
        {
            GlobalEventDispatcher.DispatchEvent("CLAN_COMP_LEAGUE_RESULT_DIMISS_PRESSED", null);
        }
    }
}
