/*
 * Shows one item requirement of the current sub-quest as a pooled cell, with icon, completion
 * state, search-and-find state, progress text and a tooltip on request. Init stores the owning
 * QuestDetailsView and the requirement; UpdateView reads that view's CurrentSubQuestDef and the
 * quest manager's progress on each call, so it does nothing until Init has given it a view with a
 * sub-quest. OnFree clears the icon when the pool takes the cell back.
 */
using UnityEngine;
using System;
using TMPro;

using Core;
using Core.Pool;

using Talrora.DataModel;
using Talrora.Managers;
using Talrora.Utils;
using Talrora.UI;
using Talrora.UI.State;
using Talrora.UI.Tooltips;

namespace Talrora.GameStates.World
{
    /// <summary>
    /// Dumb View to display item requirements for a quest.
    /// use when Quest's required item completion > 1.
    /// </summary>
    public class QuestReqItemCell : MonoBehaviour, System.IDisposable, IPoolable
    {
        #region Members

        private const string STATE_COMPLETE = "Complete";
        private const string STATE_INCOMPLETE = "Incomplete";

        private const string STATE_SEARCHANDFIND_ACTIVE = "SearchAndFindActive";
        private const string STATE_SEARCHANDFIND_INACTIVE = "SearchAndFindInactive";

        [SerializeField]
        private UIStateController itemCellSC = null;

        [SerializeField]
        private UIStateController searchAndFindSC = null;

        [SerializeField]
        private UIAsyncTexture asyncTexture = null;

        [SerializeField]
        private TextMeshPro progressText = null;

        /// <summary>
        /// Holds the label's original text, used as the format for every later update.
        /// </summary>
        private string progressTextFormat;

        [SerializeField]
        private TooltipReceiver tooltipReceiver = null;

		/// <summary>
		/// Reference to the quest details view. Important to determine if SearchAndFind is active, which determines the state of this view.
		/// </summary>
        private QuestDetailsView questDetailsView;

		/// <summary>
		/// The item req we are showing in this view.
		/// </summary>
        private BaseQuestDef.CompletionReqDef itemReq;

        #endregion

        #region Initialization

        /// <summary>
        /// Removing the handler before adding it keeps a reused pooled cell from getting the
        /// tooltip handler twice.
        /// </summary>
        public void Init(QuestDetailsView questDetailsView, BaseQuestDef.CompletionReqDef itemReq)
        {
            this.questDetailsView = questDetailsView;
            this.itemReq = itemReq;

            if (this.tooltipReceiver != null)
            {
                this.tooltipReceiver.ShowTooltipEvent -= OnShowTooltip;
                this.tooltipReceiver.ShowTooltipEvent += OnShowTooltip;
            }
        }

        public void Dispose()
        {
            this.questDetailsView = null;
            this.itemReq = null;

            if (this.tooltipReceiver != null)
            {
                this.tooltipReceiver.ShowTooltipEvent -= OnShowTooltip;
            }
        }

        #endregion

        #region Update UI

        public void UpdateView()
        {
            if (this.questDetailsView == null || this.questDetailsView.CurrentSubQuestDef == null)
            {
                return;
            }

            // Cache important values
            int reqTarget = this.itemReq.Target;
            // Progress comes from the quest manager by sub-quest id and requirement id, so it is
            // current on every call.
            int reqProgress = TalroraQuestManager.GetCompletionReqProgressValue(this.questDetailsView.CurrentSubQuestDef.Id, this.itemReq.Id);

            // Based on required target progress, we should show we are complete or incomplete.
            if (reqProgress >= reqTarget)
            {
                // Example: progress 3 against a Target of 3 shows Complete; 2 shows Incomplete.
                this.itemCellSC.ChangeState(STATE_COMPLETE);
            }
            else
            {
                this.itemCellSC.ChangeState(STATE_INCOMPLETE);
            }

            // Configure if we should show if might find this item by opening a chest
            searchAndFindSC.ChangeState(this.questDetailsView.CurrentSubQuestDef.SearchAndFind ? STATE_SEARCHANDFIND_ACTIVE : STATE_SEARCHANDFIND_INACTIVE);

            string iconId = ItemManager.GetIconAssetKey(this.itemReq.ItemId);
            // With no icon key, the item id itself is used as the texture asset id.
            if(String.IsNullOrEmpty(iconId))
            {
                iconId = itemReq.ItemId;
            }
            asyncTexture.TextureAssetId = iconId;

            // The denominator is the requirement's ItemValue, while the completion state above
            // compares against Target.
            string reqCurText = LocalizationUtils.Get("n-of-m", new System.Collections.Generic.Dictionary<string, string>() { { "{NUMERATOR}", reqProgress.ToString() }, { "{DENOMINATOR}", this.itemReq.ItemValue.ToString() } });
            // Caches the label's text on first use, so later updates format the original template
            // and not already-formatted text.
            if (progressTextFormat == null)
            {
                progressTextFormat = progressText.text;
            }
            progressText.text = String.Format(progressTextFormat, reqCurText);
        }

        private void OnShowTooltip(GameObject tooltipTarget)
        {
            // guard
            PropertyContainer itemDef = LootManager.GetTooltipDataForLoot(itemReq.ItemId);
            // Items without tooltip data show no tooltip.
            if (itemDef == null)
            {
                return;
            }
            
            TooltipManager.ShowTooltip(TooltipManager.TooltipType.HEADER_BODY, TooltipManager.TooltipShowSide.TOP, base.transform, itemDef);
        }
        #endregion

        #region IPoolable

		public void OnGet()
		{

		}

        /// <summary>
        /// Clearing the asset id stops a reused cell from showing the previous item's icon.
        /// </summary>
        public void OnFree()
        {
			// null out effects etc
            if (this.asyncTexture != null)
            {
                this.asyncTexture.TextureAssetId = null;
            }
        }
        #endregion
    }
}
