/*
 * Fills one recipe ingredient row: it picks the row's state from whether the inventory covers the
 * required amount, loads the item icon and shows the quantity text.
 */
using UnityEngine;
using TMPro;
using Talrora.UI.Popup;
using Talrora.UI.State;

namespace Talrora.UI.Tooltips
{
    public class RecipeItemEntry : MonoBehaviour
    {
        [SerializeField] private UIAsyncTexture itemTexture;
        [SerializeField] private TextMeshPro quantityLabel;
        [SerializeField] private UIStateController recipeEntrySC;

        public readonly string STATE_HAS_ITEM = "HasItem";
        public readonly string STATE_MISSING_ITEM = "MissingItem";

        public void Init(ResourceItem item) {
            // A shortfall must be strict: needing 3 with 2 held gives MissingItem, while needing 3
            // with exactly 3 gives HasItem.
            if (item.Amount > item.AmountInInventory)
            {
                recipeEntrySC.ChangeState(STATE_MISSING_ITEM);
            } else {
                recipeEntrySC.ChangeState(STATE_HAS_ITEM);
            }

            itemTexture.SetTextureAssetId (item.IconAssetId);
            quantityLabel.text = item.QuantityDisplayString;
        }

        public void Dispose() {
            itemTexture.mainTexture = null;
        }
    }
}
