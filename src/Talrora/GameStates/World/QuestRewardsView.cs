/*
 * Fills the reward slots from a sub-quest's reward list, hides unused slots, and picks a layout
 * state depending on whether any reward is an item rather than xp or soft currency.
 */
using Talrora.DataModel;
using Talrora.UI.State;
using System.Collections.Generic;
using UnityEngine;

namespace Talrora.GameStates.World
{
    public class QuestRewardsView : MonoBehaviour
    {
        public const string STATE_NO_ITEM = "NoItem";
        public const string STATE_HAS_ITEM = "HasItem";

        [SerializeField]
        private UILayout uiLayout;
        [SerializeField]
        private UIStateController rewardViewStateController;

        [SerializeField]
        private List<QuestRewardItemView> questRewardItems = new List<QuestRewardItemView>();
        public List<QuestRewardItemView> QuestRewardItems
        {
            get { return questRewardItems; }
        }

        public void Init(SubQuestDef questDef)
        {
            bool hasItemReward = false;
            int count = questRewardItems.Count;
            // Rewards fill slots in order. With 3 slots and 2 rewards, the third slot is hidden;
            // rewards beyond the number of slots are not shown.
            for (int i = 0; i < count; ++i)
            {
                if (i < questDef.RewardDefList.Count)
                {
                    questRewardItems[i].Init(questDef.RewardDefList[i]);
                    // Any reward type other than "soft" or "xp" counts as an item and selects the
                    // HasItem state.
                    if (questDef.RewardDefList[i].Type != "soft" && questDef.RewardDefList[i].Type != "xp")
                    {
                        hasItemReward = true;
                    }
                }
                else
                {
                    questRewardItems[i].gameObject.SetActive(false);
                }
            }

            if (hasItemReward)
            {
                rewardViewStateController.ChangeState(STATE_HAS_ITEM);
            }
            else
            {
                rewardViewStateController.ChangeState(STATE_NO_ITEM);
            }

            // Requests a layout pass so the visible slots are rearranged after hiding and state
            // changes.
            uiLayout.repositionNow = true;
        }

        public void Dispose()
        {

        }
    }
}
