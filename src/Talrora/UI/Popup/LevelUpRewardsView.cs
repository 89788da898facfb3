/*
 * Builds the list of level-up reward rows from a cloned template inside a layout container, and
 * shows a label when the soft currency cap rises. Init hides the template, clears rows left from
 * earlier calls, then adds one row per item in list order. UpdateView refreshes every row and
 * repositions the layout. Dispose and ClearEntryList tear the rows down. rewardEntryList holds
 * every clone, and it is the only record used to destroy them.
 */
using Core;
using Talrora.DataModel;
using UnityEngine;
using System.Collections.Generic;

namespace Talrora.UI.Popup
{
    // Simple display container for the level up rewards
    public class LevelUpRewardsView : MonoBehaviour
    {
        #region UI References

        [Header("UI Variables"), Tooltip("The UILayout container for reward entries."), SerializeField]
        private UILayout rewardsUILayout;

        [Tooltip("The reward entry view template."), SerializeField]
        private LevelUpRewardEntryView rewardEntryViewTemplate;

        [SerializeField]
        private GameObject currencyCapIncreasedLabel;

        #endregion
       
        private List<LevelUpRewardEntryView> rewardEntryList = new List<LevelUpRewardEntryView>();

        public void Init(List<LevelUpPopup.LevelUpItemVO> itemDefList)
        {
            // The template stays in the hierarchy as the source for clones, so it is hidden here;
            // each clone is switched on in AddEntry.
            if (rewardEntryViewTemplate != null)
            {
                rewardEntryViewTemplate.gameObject.SetActive(false);
            }

            // Clearing first means a repeated Init replaces the rows rather than appending to
            // them.
            ClearEntryList();

            for(int i = 0; i < itemDefList.Count; i++)
            {
                LevelUpPopup.LevelUpItemVO itemVO = itemDefList[i];
                AddEntry(itemVO);
            }

            currencyCapIncreasedLabel.SetActive( PlayerModel.Instance.SoftCurrencyCapCurve.SoftCurrencyCapIncreasedForLevel());
        }

        public void Dispose()
        {
            ClearEntryList();
        }

        public void UpdateView()
        {
            for (int i = 0; i < rewardEntryList.Count; i++)
            {
                rewardEntryList[i].UpdateView();
            }

            rewardsUILayout.Reposition();
        }

        public void AddEntry(LevelUpPopup.LevelUpItemVO itemVO)
        {
            GameObject itemObject = GameObjectUtils.Instantiate(rewardEntryViewTemplate.gameObject);
            itemObject.SetActive(true);

            LevelUpRewardEntryView levelUpRewardEntryView = itemObject.GetComponent<LevelUpRewardEntryView>();
            levelUpRewardEntryView.Init(itemVO);

            rewardEntryList.Add(levelUpRewardEntryView);

            // With worldPositionStays false the clone keeps the template's local layout, and the
            // scale reset undoes any scale picked up from the new parent.
            itemObject.transform.SetParent(rewardsUILayout.transform, false);
            itemObject.transform.localScale = Vector3.one;

            rewardsUILayout.Reposition();
        }

        public void ClearEntryList()
        {
            if (rewardEntryList != null)
            {
                for (int i = 0; i < rewardEntryList.Count; i++)
                {
                    LevelUpRewardEntryView levelUpRewardEntryView = rewardEntryList[i];
                    levelUpRewardEntryView.Dispose();
                    // Destroy only takes effect at the end of the frame, so detaching first takes
                    // the row out of the layout's children at once.
                    levelUpRewardEntryView.transform.SetParent(null);
                    Destroy(levelUpRewardEntryView.gameObject);
                }
                rewardEntryList.Clear();
            }
        }
    }
}
