/*
 * Shows one reward item with its icon and quantity, and a tooltip with its name. UpdateView
 * activates the row, stores the item id and hooks the tooltip receiver once. The tooltip handler
 * reads the stored id each time, and OnDestroy clears both the id and the hook.
 */
using gs;
using Talrora.DataModel;
using Talrora.UI;
using Talrora.Managers;
using Talrora.UI.Tooltips;
using System.Collections.Generic;
using UnityEngine;

namespace Talrora.Social.Competitions
{
    public class LeagueRewardVH : MonoBehaviour
    {
        [SerializeField]
        private UIAsyncTexture itemIcon;

        [SerializeField]
        private TMPro.TextMeshPro quantityLabel;

        [SerializeField]
        private TooltipReceiver tooltipReciever;

        private string itemId = null;

        private void OnDestroy()
        {
            itemId = null;
            tooltipReciever.ShowTooltipEvent = null;
        }

        public void UpdateView(LootEntry entry)
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            itemId = entry.Id;
            itemIcon.SetTextureAssetId(ItemManager.GetIconAssetKey(entry.Id));
            // The amount replaces {VALUE} in the quantity-prefix localization string, e.g. Amount
            // 5 fills {VALUE} with "5".
            this.quantityLabel.text = Utils.LocalizationUtils.Get("generic-quantity-prefix", new Dictionary<string, string> { {"{VALUE}", entry.Amount.ToString()} });
            
            // Subscribes only while no handler is set, so repeated UpdateView calls on the same
            // row don't add ShowToolTip again.
            if (tooltipReciever.ShowTooltipEvent == null)
            {
                tooltipReciever.ShowTooltipEvent += ShowToolTip;
            }
        }

        private void ShowToolTip(GameObject target)
        {
            // No tooltip appears before the first UpdateView sets an id.
            if (string.IsNullOrEmpty(itemId))
            {
                return;
            }

            var itemDef = ItemManager.GetItemDef(itemId);

            var paramContainer = new Core.PropertyContainer();
            paramContainer.Add("loc_id", itemDef.DisplayNameId);

            // The tooltip receives the item's display name id as loc_id and shows above the
            // target.
            TooltipManager.ShowTooltip(TooltipManager.TooltipType.BODY,
                                        TooltipManager.TooltipShowSide.TOP,
                                        target.transform,
                                        paramContainer);
        }
    }
}
