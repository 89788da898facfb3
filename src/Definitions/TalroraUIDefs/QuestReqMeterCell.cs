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
    /// Dumb view to show a quest item requirement with a progress bar.
    /// Use when Quest's item requirement is 1.
    /// </summary>
    public class QuestReqMeterCell : MonoBehaviour, System.IDisposable, IPoolable
    {
        #region Members

        private const string STATE_NOICON_INPROGRESS = "NoIcon_InProgress";
        private const string STATE_NOICON_READY = "NoIcon_Ready";

        private const string STATE_ICON_INPROGRESS = "Icon_InProgress";
        private const string STATE_ICON_READY = "Icon_Ready";

        private const string STATE_SEARCHANDFIND_ACTIVE = "SearchAndFindActive";
        private const string STATE_SEARCHANDFIND_INACTIVE = "SearchAndFindInactive";

        [SerializeField]
        private UIStateController meterCellSC = null;

        [SerializeField]
        private UIStateController searchAndFindSC = null;

        [SerializeField]
        private UIAsyncTexture asyncTexture = null;

        [SerializeField]
        private UIProgressBar progressBar = null;

        [SerializeField]
        private TextMeshPro progressText = null;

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
        /// Only stores references. The tooltip is hooked up in UpdateView, and only when an icon
        /// exists.
        /// </summary>
        public void Init(QuestDetailsView questDetailsView, BaseQuestDef.CompletionReqDef itemReq)
        {
            this.questDetailsView = questDetailsView;
            this.itemReq = itemReq;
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

            // hasIcon picks between the Icon and NoIcon state pairs and decides whether a texture
            // and tooltip are set. Unlike the item cell, there is no fallback to the item id.
            bool hasIcon = false;
            string iconId = ItemManager.GetIconAssetKey(this.itemReq.ItemId);
            if (!String.IsNullOrEmpty(iconId))
            {
                hasIcon = true;
            }

            // Cache important values
            int reqTarget = this.itemReq.Target;
            int reqProgress = TalroraQuestManager.GetCompletionReqProgressValue(this.questDetailsView.CurrentSubQuestDef.Id, this.itemReq.Id);

            // Based on required target progress, we should show we are complete or we are in progress
            if (reqProgress >= reqTarget)
            {
                // Ready once progress reaches Target.
                this.meterCellSC.ChangeState(hasIcon ? STATE_ICON_READY : STATE_NOICON_READY);
            }
            else
            {
                this.meterCellSC.ChangeState(hasIcon ? STATE_ICON_INPROGRESS : STATE_NOICON_INPROGRESS);
            }

            // Configure if we should show if might find this item by opening a chest
            searchAndFindSC.ChangeState(this.questDetailsView.CurrentSubQuestDef.SearchAndFind ? STATE_SEARCHANDFIND_ACTIVE : STATE_SEARCHANDFIND_INACTIVE);

            // Configure Icon and TooltipReceiver, if applicable.
            if (hasIcon)
            {
                asyncTexture.TextureAssetId = iconId;

                if (this.tooltipReceiver != null)
                {
                    // Unsubscribing first keeps one handler however often UpdateView runs.
                    this.tooltipReceiver.ShowTooltipEvent -= OnShowTooltip;
                    this.tooltipReceiver.ShowTooltipEvent += OnShowTooltip;
                }
            }

            // Configure text.
            string reqCurText = LocalizationUtils.Get("n-of-m", new System.Collections.Generic.Dictionary<string, string>() { { "{NUMERATOR}", reqProgress.ToString() }, { "{DENOMINATOR}", this.itemReq.ItemValue.ToString() } });
            // The text uses ItemValue as the denominator, while the bar below uses Target.
            this.progressText.text = reqCurText;

            // Set progress
            float progress = 0.0f;
            // A Target of zero or less leaves the bar at 0 instead of dividing by zero. For
            // example, 3 of 4 gives 0.75. Progress above Target gives a value over 1.
            if (reqTarget > 0)
            {
                progress = (float)reqProgress / (float)reqTarget;
            }
            this.progressBar.value = progress;
        }

        private void OnShowTooltip(GameObject tooltipTarget)
        {
            // guard
            PropertyContainer itemDef = LootManager.GetTooltipDataForLoot(itemReq.ItemId);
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
        /// Clears the icon so a reused cell starts without the previous texture.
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
