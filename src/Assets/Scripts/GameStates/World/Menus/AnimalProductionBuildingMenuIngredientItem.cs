using Talrora.NGUI;
using Talrora.DataModel;
using Talrora.UI;
using UnityEngine;

namespace Talrora.GameStates.World
{
    /// <summary>
    /// Animal production building menu ingredient item.
    /// </summary>
    public class AnimalProductionBuildingMenuIngredientItem : MonoBehaviour
    {
        /// <summary>
        /// The texture displaying the good icon and handles loading it.
        /// </summary>
        [Tooltip("Texture that is replaced with the good icon")]
        [Header("UI Variables")]
        [SerializeField]
        private UIAsyncTexture texture;

        private SGNUIDragDropItem dragDropItem;

        public void Init(GoodsDef ingredientGoodDef)
        {
            // The asset id is cleared before the new icon id is set.
            texture.TextureAssetId = null;
            texture.SetTextureAssetId(ingredientGoodDef.IconAssetId);
        }

        /// <summary>
        /// Gets the drag drop item.
        /// </summary>
        /// <value>The drag drop item.</value>
        public SGNUIDragDropItem DragDropItem
        {
            get
            {
                // The component is looked up once and cached. Unity's null check means a destroyed
                // component is looked up again.
                if (dragDropItem == null)
                {
                    dragDropItem = gameObject.GetComponent<SGNUIDragDropItem>();
                }
                return dragDropItem;
            }
        }

        public UIAsyncTexture Texture
        {
            get { return texture; }
        }
    }
}
