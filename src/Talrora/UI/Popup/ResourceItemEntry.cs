/*
 * Displays one ResourceItem as an icon and quantity text with a loot tooltip, plus optional state
 * controllers for size and inventory readiness. Init stores the item, draws it at once and hooks
 * the tooltip. Dispose unhooks and releases the tooltip receiver and clears the icon texture.
 */
using UnityEngine;
using Talrora.Utils;
using Talrora.UI.Tooltips;
using Talrora.Managers;
using TMPro;
using Talrora.UI.State;

namespace Talrora.UI.Popup
{
    // Simple display container for a resource item
    public class ResourceItemEntry : MonoBehaviour
    {
        /// <summary>
        /// State names for the size state controller, chosen by the owning popup from how many
        /// entries it lists.
        /// </summary>
        public const string NORMAL = "Normal";
        public const string SMALL = "Small";

        [SerializeField]
        private TextMeshPro quantityLabel;

        [SerializeField]
        private UIAsyncTexture iconUITexture;

        [SerializeField]
        private UIStateController uiStateController;

        [SerializeField]
        private TooltipReceiver tooltipReceiver;

		[SerializeField]
		private UIStateController sizeStateController;

		[SerializeField]
		private UIStateController inventoryStateController;

		/// <summary>
		/// State names that SetInventoryState applies to the inventory state controller.
		/// </summary>
		public const string INVENTORY_STATE_READY = "Ready";
		public const string INVENTORY_STATE_MISSING = "Missing";

        private ResourceItem resourceItem;


        public void Init(ResourceItem resourceItem)
        {
            this.resourceItem = resourceItem;

            UpdateView();

            if (tooltipReceiver != null)
            {
                tooltipReceiver.Init();
                tooltipReceiver.ShowTooltipEvent += OnShowTooltip;
            }
        }

        public void Dispose()
        {
            if (iconUITexture != null)
            {
                iconUITexture.mainTexture = null;
            }

            // The receiver reference is cleared here, so a second Dispose skips this block.
            if (tooltipReceiver != null)
            {
                tooltipReceiver.ShowTooltipEvent -= OnShowTooltip;
                tooltipReceiver.Dispose();
                tooltipReceiver = null;
            }
        }

        public void UpdateView()
        {
            quantityLabel.text = resourceItem.QuantityDisplayString;
            // Both values come from the ResourceItem, so the quantity text reflects the inventory
            // count at the moment of the call.
            iconUITexture.TextureAssetId = resourceItem.IconAssetId;

        }

        private void OnShowTooltip(GameObject tooltipTarget)
        {
            Core.PropertyContainer tooltipData = LootManager.GetTooltipDataForLoot(resourceItem.LootId);
            if (tooltipData == null)
                return;

            // Nothing is shown when the loot manager has no tooltip data for the item, and the
            // tooltip is anchored to this entry.
            TooltipManager.ShowTooltip(TooltipManager.TooltipType.HEADER_BODY, TooltipManager.TooltipShowSide.TOP, transform, tooltipData);
        }

		public UIStateController SizeStateController { get { return sizeStateController; } }

		/// <summary>
		/// Skipped when no inventory state controller is assigned.
		/// </summary>
		public void SetInventoryState(bool hasEnoughInInventory)
		{
			if (inventoryStateController != null) {
				inventoryStateController.ChangeState(
					hasEnoughInInventory ?
					INVENTORY_STATE_READY :
					INVENTORY_STATE_MISSING);
			}
		}
    }
}
