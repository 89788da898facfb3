/*
 * Lays out level-up unlock entries in a fixed layout, or in a scrolling grid when they would not
 * fit. Init measures the template, picks one of the two containers, hides the other, and then
 * clones one entry per item into the chosen one. useScrollView is the shared switch: AddEntry uses
 * it to choose the parent and UpdateView uses it to choose which container to reposition. It must
 * therefore be set before any entry is added.
 */
using Core;
using System.Collections.Generic;
using UnityEngine;

namespace Talrora.UI.Popup
{
    // Simple display container for the level up unlocks
    public class LevelUpUnlocksView : MonoBehaviour
    {
        #region UI References

        [SerializeField, Tooltip("The ScrollView containing unlock entries."), Header("UI Variables")]
        private UIScrollView unlocksUIScrollView;

        [Tooltip("The UIGrid container for unlock entries."), SerializeField]
        private UIGrid unlocksUIGrid;

        [SerializeField, Tooltip("The UILayout container for unlock entries.")]
        private UILayout unlocksUILayout;

        [SerializeField, Tooltip("The unlock entry view template.")]
        private LevelUpUnlockEntryView unlockEntryViewTemplate;

        #endregion

        /// <summary>
        /// Set only in Init; true means entries live under the grid inside the scroll view.
        /// </summary>
        private bool useScrollView = false;
        private List<LevelUpUnlockEntryView> unlockEntryList = new List<LevelUpUnlockEntryView>();

        public void Init(List<LevelUpPopup.LevelUpItemVO> itemDefList)
        {
            if (unlockEntryViewTemplate != null)
            {
                unlockEntryViewTemplate.gameObject.SetActive(false);
            }

            ClearEntryList();

            // The template needs a UIWidget, and its width is taken as the width of every entry.
            float unlockEntryWidth = unlockEntryViewTemplate.GetComponent<UIWidget>().localSize.x;
            // Example: entries 200 wide and 4 items give 800, which exceeds a 700 wide panel, so
            // the scroll view is used; 3 items (600) would use the plain layout.
            useScrollView =  unlockEntryWidth * itemDefList.Count  > unlocksUIScrollView.panel.width;
            unlocksUILayout.gameObject.SetActive(!useScrollView);
            unlocksUIScrollView.gameObject.SetActive(useScrollView);


            for (int i = 0; i < itemDefList.Count; i++)
            {
                LevelUpPopup.LevelUpItemVO itemVO = itemDefList[i];
                AddEntry(itemVO);
            }
        }

        public void Dispose()
        {
            ClearEntryList();
        }

        public void UpdateView()
        {
            for (int i = 0; i < unlockEntryList.Count; i++)
            {
                unlockEntryList[i].UpdateView();
            }

            if (useScrollView)
            {
                unlocksUIGrid.Reposition();
                // ResetPosition after the grid reflows brings the scroll view back to its start
                // for the new content.
                unlocksUIScrollView.ResetPosition();
            }
            else
            {
                unlocksUILayout.Reposition();
            }
        }

        public void AddEntry(LevelUpPopup.LevelUpItemVO itemVO)
        {
            GameObject itemObject = GameObjectUtils.Instantiate(unlockEntryViewTemplate.gameObject);
            itemObject.SetActive(true);

            LevelUpUnlockEntryView levelUpRewardEntryView = itemObject.GetComponent<LevelUpUnlockEntryView>();
            levelUpRewardEntryView.Init(itemVO);

            unlockEntryList.Add(levelUpRewardEntryView);

            Transform parent = useScrollView ? unlocksUIGrid.transform : unlocksUILayout.transform;
            itemObject.transform.SetParent(parent, false);
            itemObject.transform.localScale = Vector3.one;

            // if using scroll view reposition and reset
            if (useScrollView)
            {
                unlocksUIGrid.Reposition();
                unlocksUIScrollView.ResetPosition();
            }
            else
            {
                unlocksUILayout.Reposition();
            }
        }

        public void ClearEntryList()
        {
            if (unlockEntryList != null)
            {
                for (int i = 0; i < unlockEntryList.Count; i++)
                {
                    LevelUpUnlockEntryView unlockEntryView = unlockEntryList[i];
                    unlockEntryView.Dispose();
                    // Detaching before Destroy, which only runs at the end of the frame, takes the
                    // entry out of its container straight away.
                    unlockEntryView.transform.SetParent(null);
                    Destroy(unlockEntryView.gameObject);
                }
                unlockEntryList.Clear();
            }
        }
    }
}
