/*
 * Creates one meter cell for each completion requirement of the details view's current sub-quest
 * and parents it onto a scene anchor. Cells are borrowed from the QuestDetailsView, and Cleanup
 * returns them. Init must run before UpdateView, and Dispose also drops the details view
 * reference.
 */
using gs;
using Talrora.DataModel;
using UnityEngine;
using System.Collections.Generic;

namespace Talrora.GameStates.World
{
    public class QuestReqMeteredView : MonoBehaviour, IQuestReqView
    {
        private static readonly gs.log.Logger logger = LoggerFactory.GetLogger<QuestReqMeteredView>();

        [SerializeField]
        private List<Transform> meterCellAnchors = new List<Transform>();
        
        private QuestDetailsView questDetailsView;
        private List<QuestReqMeterCell> meterCells = new List<QuestReqMeterCell>();

        public void Init(QuestDetailsView questDetailsView)
        {
            this.questDetailsView = questDetailsView;
            // A mismatch is logged but does not stop setup. The loop runs over the anchors, so
            // with 3 requirements and 2 anchors only 2 cells are built, and with more anchors than
            // requirements the extra anchors stay empty.
            if(questDetailsView.CurrentSubQuestDef.CompletionReqList.Count != meterCellAnchors.Count)
            {
                logger.Error("There is a complete requirement and UI anchor mismatch! Completion Requirements : '{0}' Anchors : '{1}'", questDetailsView.CurrentSubQuestDef.CompletionReqList.Count, meterCellAnchors.Count);
            }

            int count = meterCellAnchors.Count;
            for(int i = 0; i < count; ++i)
            {
                if (i < questDetailsView.CurrentSubQuestDef.CompletionReqList.Count)
                {
                    Transform meterCellAnchor = meterCellAnchors[i];
                    // A null anchor is logged and skipped, so that requirement gets no cell. The
                    // cells that are built each still use their own requirement.
                    if (meterCellAnchor == null)
                    {
                        logger.Error("Found a null meter anchor transform!");
                    }
                    else 
                    {
                        QuestReqMeterCell meterCell = questDetailsView.GetQuestReqMeterCell();
                        meterCells.Add(meterCell);

                        meterCell.transform.SetParent(meterCellAnchor, false);
                        meterCell.gameObject.SetActive(true);

                        // Each cell is bound to the requirement at the same index as its anchor.
                        meterCell.Init(questDetailsView, questDetailsView.CurrentSubQuestDef.CompletionReqList[i]);
                    }
                }
            }
        }

        public void Cleanup()
        {
            for (int i = 0; i < meterCells.Count; ++i)
            {
                // Every borrowed cell goes back to the details view. Clearing the list afterwards
                // means a second Cleanup returns nothing.
                questDetailsView.FreeQuestReqMeterCell(meterCells[i]);
            }

            meterCells.Clear();
        }

        public void Dispose()
        {
            Cleanup();
            questDetailsView = null;
        }

        /// <summary>
        /// Refreshes every cell built in Init, in anchor order.
        /// </summary>
        public void UpdateView()
        {
            int count = meterCells.Count;
            for (int i = 0; i < count; ++i)
            {
                meterCells[i].UpdateView();
            }
        }
    }
}
