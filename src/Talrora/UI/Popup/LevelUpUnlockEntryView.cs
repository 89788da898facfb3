/*
 * Shows one unlocked item as an icon plus a localized name, and offers a loot tooltip for it. Init
 * stores the item and hooks the tooltip; UpdateView reads that stored item, so it must come after
 * Init.
 */
using Talrora.DataModel;
using Talrora.Managers;
using Talrora.UI.Tooltips;
using Talrora.Utils;
using TMPro;
using UnityEngine;

namespace Talrora.UI.Popup
{
    // Simple display container for a level up unlock
    public class LevelUpUnlockEntryView : MonoBehaviour
    {
        #region UI References

        [Header("UI Variables"), Tooltip("The icon representing the unlocked item."), SerializeField]
        private UIAsyncTexture unlockUIAsyncTexture;

        [SerializeField, Tooltip("Displays the name of the unlocked item.")]
        private TextMeshPro unlockNameLabel;

        [Tooltip("Tooltip receiver for unlocked item."), SerializeField]
        private TooltipReceiver unlockItemToolTipReceiver;

        #endregion

        private LevelUpPopup.LevelUpItemVO itemVO = null;

        public void Init(LevelUpPopup.LevelUpItemVO itemVO)
        {
            this.itemVO = itemVO;

            if (unlockItemToolTipReceiver != null)
            {
                unlockItemToolTipReceiver.Init();
                // Plain assignment replaces any handler set by an earlier Init instead of adding a
                // second one.
                unlockItemToolTipReceiver.ShowTooltipEvent = OnShowTooltip;
            }
        }

        public void Dispose()
        {
        }

        public void UpdateView()
        {
            unlockUIAsyncTexture.TextureAssetId = itemVO.ItemDef.IconAssetId;
            unlockNameLabel.text = string.Format("{0}", LocalizationUtils.Get(itemVO.ItemDef.DisplayNameId));
        }

        private void OnShowTooltip(GameObject tooltipTarget)
        {
            Core.PropertyContainer tooltipData = LootManager.GetTooltipDataForLoot(itemVO.ItemDef.Id);
            if (tooltipData == null)
                return;

            // The tooltip is anchored to this entry's own transform, not to the tooltipTarget
            // passed in. Nothing is shown when the loot manager returns no data for the item id.
            TooltipManager.ShowTooltip(TooltipManager.TooltipType.HEADER_BODY, TooltipManager.TooltipShowSide.TOP, transform, tooltipData);
        }
    }
}
