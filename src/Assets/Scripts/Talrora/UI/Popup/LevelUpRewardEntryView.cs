/*
 * Displays one level-up item. Init stores the LevelUpItemVO and hooks an optional tooltip
 * receiver. UpdateView fills the amount label from the localized "value_icon" template. A tooltip
 * request shows header and body data, looked up by the item's id, above this entry.
 */
namespace Talrora.UI.Popup
{
	using System.Collections.Generic;

	using Talrora.Managers;
	using Talrora.Utils;

	using UnityEngine;

	/// <summary>
	/// Manages and holds a reference to a Level up item
	/// </summary>
	public class LevelUpRewardEntryView : MonoBehaviour
	{
		[SerializeField]
		[Header("UI Variables")]
		[Tooltip("Displays the reward amount.")]
		private TMPro.TextMeshPro rewardAmountLabel;

		[SerializeField]
		[Tooltip("Tooltip receiver for reward item.")]
		private Talrora.UI.Tooltips.TooltipReceiver rewardItemToolTipReceiver;

		// the level up item VO that defines this entry
		private LevelUpPopup.LevelUpItemVO itemVO;


		public void Init(LevelUpPopup.LevelUpItemVO itemVO)
		{
			// UpdateView and OnShowTooltip both read this VO, so Init has to run before either of
			// them.
			this.itemVO = itemVO;

			// setup tooltip, if present
			if (this.rewardItemToolTipReceiver != null)
			{
				this.rewardItemToolTipReceiver.Init();
				this.rewardItemToolTipReceiver.ShowTooltipEvent = this.OnShowTooltip;
			}
		}

		public void Dispose()
		{
		}

		public void UpdateView()
		{
			// The template's {VALUE} token gets the amount and {ICON} gets the icon asset id; an
			// amount of 5 fills {VALUE} with "5".
			this.rewardAmountLabel.text = LocalizationUtils.Get("value_icon", new Dictionary<string, string>() { { "{VALUE}", this.itemVO.Amount.ToString() }, { "{ICON}", this.itemVO.ItemDef.IconAssetId } });
		}

		private void OnShowTooltip(GameObject tooltipTarget)
		{
			Core.PropertyContainer propertyContainer = LootManager.GetTooltipDataForLoot(this.itemVO.ItemDef.Id);

			// When there is no tooltip data for the item, no tooltip is shown.
			if (propertyContainer == null)
			{
				return;
			}

			TooltipManager.ShowTooltip(TooltipManager.TooltipType.HEADER_BODY, TooltipManager.TooltipShowSide.TOP, this.transform, propertyContainer);
		}
	}
}
