/*
 * Lists one item cell per completion requirement of the current sub-quest inside a UILayout,
 * taking cells from the QuestDetailsView pools and giving them back in Cleanup. Init adds cells
 * without clearing the list, so Cleanup must run between two Inits; QuestDetailsView does this
 * through ResetReqViews before each Show.
 */
using UnityEngine;
using System.Collections.Generic;

using Talrora.DataModel;

namespace Talrora.GameStates.World
{
    /// <summary>
    /// List of item requirement cells in a UILayout.
    /// </summary>
    public class QuestReqItemTurnInView : MonoBehaviour, IQuestReqView
    {
        [SerializeField]
        private UILayout uiLayout = null;

        private QuestDetailsView questDetailsView;

        private List<QuestReqItemCell> itemCells = new List<QuestReqItemCell>();

        #region Initialization

        /// <summary>
        /// Requires questDetailsView.CurrentSubQuestDef to be set, since it drives how many cells
        /// are created.
        /// </summary>
        public void Init(QuestDetailsView questDetailsView)
        {
            this.questDetailsView = questDetailsView;

            for (int i = 0; i < questDetailsView.CurrentSubQuestDef.CompletionReqList.Count; i++)
            {
                QuestReqItemCell itemCell = questDetailsView.GetQuestReqItemCell();
                this.itemCells.Add(itemCell);

                // Passing false keeps the cell's local transform under the layout instead of its
                // world position.
                itemCell.transform.SetParent(this.uiLayout.transform, false);
                itemCell.gameObject.SetActive(true);

                itemCell.Init(this.questDetailsView, questDetailsView.CurrentSubQuestDef.CompletionReqList[i]);
            }

            // Flags the layout to rearrange the newly added cells.
            this.uiLayout.repositionNow = true;
        }

        /// <summary>
        /// Calling it twice is harmless, since the list is empty after the first call.
        /// </summary>
        public void Cleanup()
        {
            // Free all
            for (int i = 0; i < this.itemCells.Count; ++i)
            {
                this.questDetailsView.FreeQuestReqItemCell(this.itemCells[i]);
            }

            this.itemCells.Clear();
        }

        /// <summary>
        /// Cleanup needs questDetailsView, so the reference is cleared only after it.
        /// </summary>
        public void Dispose()
        {
            this.Cleanup();

            this.questDetailsView = null;
        }

        #endregion

        #region Update UI 

        public void UpdateView()
        {
            for (int i = 0; i < itemCells.Count; ++i)
            {
                this.itemCells[i].UpdateView();
            }
        }

        #endregion
    }
}
