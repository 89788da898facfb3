/*
 * Drives one shop category tab. Init starts an asynchronous load of the category icon.
 * OnIconLoaded puts the loaded sprite on both the icon and its shadow, but only while that load is
 * still the current one. UpdateView sets the tab state from the toggle, reapplies the cached
 * sprite and refreshes the badge from the category's badging contribution in ShopManager. Dispose
 * unloads the icon and drops the load handle.
 */
using UnityEngine;
using Talrora.UI;
using Talrora.UI.State;
using Talrora.Managers;

namespace Talrora.GameStates.World
{
    /// <summary>
    /// This class is a view controller for placeable shop tab element.
    /// </summary>
    public class PlaceableShopTab : MonoBehaviour
    {
        /// <summary>
        /// The Active and Inactive names drive badgeUIStateController, while the Tab names drive
        /// the whole tab's uiStateController.
        /// </summary>
        public const string STATE_ACTIVE = "Active";
        public const string STATE_INACTIVE = "Inactive";
        public const string STATE_TAB_ACTIVE = "TabActive";
        public const string STATE_TAB_INACTIVE = "TabInactive";

        [Tooltip("State controller for entire tab.")]
        [SerializeField]
        [Header("UI Variables")]
        private UIStateController uiStateController;

        [Tooltip("State controller for the notification badge.")]
        [SerializeField]
        private UIStateController badgeUIStateController;

        [Tooltip("Shop category icon.")]
        [SerializeField]
        private UI2DSprite iconSprite;

        [Tooltip("Shop category shadow icon.")]
        [SerializeField]
        private UI2DSprite iconShadowSprite;

        [Tooltip("Notification amount for badge.")]
        [SerializeField]
        private TMPro.TextMeshPro badgeText;

        [Tooltip("UI Toggle component for controlling active/inactive states.")]
        [SerializeField]
        private UIToggle uiToggle;

        private DataModel.ShopCategoryDef shopCategoryDef;
        /// <summary>
        /// Stays null until OnIconLoaded runs, so calling UpdateView before then assigns null to
        /// both sprites.
        /// </summary>
        private Sprite loadedIconSprite;
        private Core.AssetManager.AssetLoadProxy assetLoadProxy;

        /// <summary>
        /// Initializes the behavior.
        /// </summary>
        /// <param name="shopCategoryDef">Shop category def.</param>
        public void Init(DataModel.ShopCategoryDef shopCategoryDef) {
            this.shopCategoryDef = shopCategoryDef;

            // The proxy is kept so that Dispose can unload by its LoadId and OnIconLoaded can tell
            // whether a finished load is still wanted.
            assetLoadProxy = Core.AssetManager.AssetManager.Instance.LoadAssetAsync(shopCategoryDef.IconAssetId, OnIconLoaded);
        }

        /// <summary>
        /// Called when swapping views.
        /// </summary>
        public void Dispose() {
            if (assetLoadProxy != null) {
                Core.AssetManager.AssetManager.Instance.UnloadAssets(assetLoadProxy.LoadId);
                // Once the proxy is null, any load callback that arrives later returns early in
                // OnIconLoaded.
                assetLoadProxy = null;
            }
        }

        /// <summary>
        /// Updates view.
        /// </summary>
        public void UpdateView() {
            uiStateController.ChangeState(uiToggle.value ? STATE_TAB_ACTIVE : STATE_TAB_INACTIVE);

            // This chained assignment gives the icon and its shadow the same sprite.
            iconSprite.sprite2D =
                iconShadowSprite.sprite2D = loadedIconSprite;

            UpdateBadgeView();
        }

        /// <summary>
        /// Update badge.
        /// </summary>
        public void UpdateBadgeView()
        {
            int badgeContribution = ShopManager.GetBadgingContributionByCategory(shopCategoryDef.Id);

            // With a zero contribution the badge is hidden and badgeText keeps its previous value;
            // otherwise the count is shown, for example a contribution of 3 shows "3".
            if (badgeContribution == 0)
            {
                badgeUIStateController.ChangeState(STATE_INACTIVE);
            }
            else
            {
                badgeUIStateController.ChangeState(STATE_ACTIVE);
                badgeText.text = badgeContribution.ToString();
            }
        }

        /// <summary>
        /// Called when the icon is successfully loaded.
        /// </summary>
        /// <param name="assetLoadProxy">The loaded asset from the AssetManager.</param>
        private void OnIconLoaded(Core.AssetManager.AssetLoadProxy assetLoadProxy)
        {
            // Ignores a callback after Dispose, or one from an earlier Init whose proxy has since
            // been replaced.
            if (this.assetLoadProxy == null ||
                this.assetLoadProxy.LoadId != assetLoadProxy.LoadId)
            {
                return;
            }

            GameObject assetRoot = Core.AssetManager.AssetManager.Instance.Get<GameObject>(shopCategoryDef.IconAssetId);
            if (assetRoot == null)
            {
                logger.Error("Could not load Dynamic Sprite Prefab with id '{0}'", shopCategoryDef.IconAssetId);
                return;
            }

            // The icon asset is a prefab, and the sprite comes from the SpriteRenderer on its
            // root.
            loadedIconSprite = assetRoot.GetComponent<SpriteRenderer>().sprite;

            iconSprite.sprite2D =
                iconShadowSprite.sprite2D = loadedIconSprite;
        }

        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<PlaceableShopTab>();
    }
}
