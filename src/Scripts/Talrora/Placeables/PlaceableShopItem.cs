using System;
using UnityEngine;
using System.Collections.Generic;

using Core;
using Talrora.UI.State;
using Talrora.UI.Tooltips;
using Talrora.NGUI;
using Talrora.Managers;
using Talrora.Utils;
using Talrora.UI;

namespace Talrora.GameStates.World
{
    /// <summary>
    /// This class is a view controller for placeable items that appear in the placeable shop.
    /// </summary>
    public class PlaceableShopItem : MonoBehaviour {

        /// <summary>
        /// Raised only for clicks on items that are Available.
        /// </summary>
        public event Action<PlaceableShopItem> UnlockedItemClickedEvent;

        private const float LOWEST_RENDERABLE_ALPHA = 0.003922f;
        private const string BARK_TECH_SHOP_ITEM_LOCKED = "bark-tech-shop-locked-{0}";
        private const string ANIMATION_DRAG_START_UP = "UI_Anim_Shop_DragStartUp";
        private const string ANIMATION_DRAG_CANCEL = "UI_Anim_Shop_DragCancel";
        private const string STATE_ACTIVE = "Active";
        private const string STATE_INACTIVE = "Inactive";

        [Header("UI Variables")]
        [SerializeField]
        private UIStateController uiStateController;

        [SerializeField]
        private UIStateController badgeUIStateController;

        [SerializeField]
        private TMPro.TextMeshPro badgeText;

        [SerializeField]
        private UIAsyncTexture itemUIAsyncTexture;

        [SerializeField]
        private Animation itemAnimation;

        [Tooltip("The rich text field representing the current requirement of the shop item.")]
        [SerializeField]
        private TMPro.TextMeshPro requirementText;

        [SerializeField]
        private TooltipReceiver tooltipReceiver;

        [SerializeField]
        private SGNUIDragDropItem dragDropItem;

        [SerializeField]
        private TMPro.TextMeshPro itemNameLabel;

        [SerializeField]
        private UI2DSprite badgeBackgroundSprite;


        private Vector3 originalIconPosition;
        private Transform cachedTransform;

        private ShopItemVO shopItemVO;
        private string displayName;
        private bool selected;
        private bool locked;
        private string popupDescription = string.Empty;

        /// <summary>
        /// Set up the shop UI element with view object info.
        /// </summary>
        /// <param name="shopItemVO">ShopItemVO for the shop UI element.</param>
        public void Init(ShopItemVO shopItemVO)
        {
            cachedTransform = base.transform;

            this.shopItemVO = shopItemVO;
            // Appending the def id gives each instance a distinct name. Each call to Init appends
            // the id again.
            cachedTransform.name = base.transform.name + "_" + shopItemVO.PlaceableDef.Id;

            if (tooltipReceiver != null)
            {
                tooltipReceiver.Init();
                tooltipReceiver.ShowTooltipEvent += OnShowTooltip;
                tooltipReceiver.HideOnDragOut = true;

                // Locked items show their tooltip without the long-press delay. Unlocked items
                // keep the delay.
                if (!shopItemVO.Unlocked)
                {
                    tooltipReceiver.UseLongPressDelay = false;
                }
            }

            // Available requires Unlocked, so locked items always get the Inactive state.
            uiStateController.ChangeState(shopItemVO.Available ? STATE_ACTIVE : STATE_INACTIVE);

            // The alpha set in the prefab becomes the tween ceiling before the texture id starts
            // loading.
            itemUIAsyncTexture.MaxTweenAlpha = itemUIAsyncTexture.alpha;
            itemUIAsyncTexture.TextureAssetId = shopItemVO.PlaceableDef.IconAssetId;

            displayName = Utils.LocalizationUtils.Get(shopItemVO.BuildingDef.DisplayNameId);
            itemNameLabel.text = displayName;

            // If the item is locked, then only display the locked text and then
            // disable the badge.
            if (!shopItemVO.Unlocked)
            {
                badgeBackgroundSprite.gameObject.SetActive(false);
                badgeText.gameObject.SetActive(false);
                requirementText.text = LocalizationUtils.Get("locked-icon-text");

                locked = true;
            }
            else
            {
                // If the player can own infinite of this item, set the badge to tell
                // them that if they don't already own one or don't have any in their
                // storage. If they already own one, don't display anything.
                if (shopItemVO.CanOwnInfinite)
                {
                    if (shopItemVO.TotalOwned == 0)
                    {
                        badgeText.text = LocalizationUtils.Get("new");
                    }
                    else
                    {
                        badgeBackgroundSprite.gameObject.SetActive(false);
                        badgeText.gameObject.SetActive(false);
                    }
                }
                else if (shopItemVO.OwnMax && shopItemVO.TotalStoredNotPlaced <= 0)
                {
                    badgeBackgroundSprite.gameObject.SetActive(false);
                    badgeText.gameObject.SetActive(false);
                }
                else
                {
                    // With zero contribution, the text takes the background colour and the
                    // background becomes nearly transparent. The badge text is still filled in
                    // below.
                    if (GetBadgingContribution() == 0)
                    {
                        badgeText.color = badgeBackgroundSprite.color;
                        badgeBackgroundSprite.alpha = LOWEST_RENDERABLE_ALPHA;
                    }

                    badgeText.text = GetBadgeText();
                }

                // Set up the text that tells the player what they need to unlock this item.
                int totalStoredNotPlaced = 0;

                // For a stack group, the stored count sums every unlocked member. With two members
                // holding 1 and 2 in storage, the text shows 3.
                if (!string.IsNullOrEmpty(shopItemVO.ShopItemDef.StackGroup))
                {
                    List<ShopItemVO> stackGroupItemDefs = GetUnlockedStackGroupItems();

                    for (int i = 0; i < stackGroupItemDefs.Count; ++i)
                    {
                        ShopItemVO stackGroupItemDef = stackGroupItemDefs[i];

                        // Get count of items owned or can be placed in the world.
                        totalStoredNotPlaced += stackGroupItemDef.TotalStoredNotPlaced;
                    }
                }
                else
                {
                    // Get count of items owned or can be placed in the world.
                    totalStoredNotPlaced = shopItemVO.TotalStoredNotPlaced;
                }

                // Both costs go through the category modifier before being displayed.
                int requirementValue = ShopManager.GetModifiedCost(shopItemVO.ShopItemDef.CoinCost,
                                                                   shopItemVO.ShopItemDef.Category);
                int requirementPremiumValue = ShopManager.GetModifiedCost(shopItemVO.ShopItemDef.PremiumCurrencyCost,
                                                                          shopItemVO.ShopItemDef.Category);

                // Text priority is: own max with none stored, then storage, then coin cost, then
                // premium cost, then free. When both costs are above 0, only the coin cost is
                // shown. This check uses the item's own stored count, not the group total.
                if (shopItemVO.OwnMax && shopItemVO.TotalStoredNotPlaced <= 0)
                {
                    requirementText.text = LocalizationUtils.Get("shop-own-max");
                }
                else if (totalStoredNotPlaced > 0)
                {
                    requirementText.text = LocalizationUtils.Get("shop-item-in-storage",
                                                                 new Dictionary<string, string>()
                        {
                            { "{NUM_ITEMS}", totalStoredNotPlaced.ToString() }
                        });
                }
                else if (requirementValue > 0)
                {
                    // The currency item defs supply the icon placed next to the value.
                    DataModel.ItemDef softItemDef = ItemManager.GetItemDef("soft");
                    requirementText.text = LocalizationUtils.Get("value_icon",
                                                                 new Dictionary<string, string>()
                        {
                            { "{VALUE}", requirementValue.ToString() },
                            { "{ICON}", softItemDef.IconAssetId }
                        });
                }
                else if (requirementPremiumValue > 0)
                {
                    DataModel.ItemDef premiumItemDef = ItemManager.GetItemDef("premium");
                    requirementText.text = LocalizationUtils.Get("value_icon",
                                                                 new Dictionary<string, string>()
                        {
                            { "{VALUE}", requirementPremiumValue.ToString() },
                            { "{ICON}", premiumItemDef.IconAssetId }
                        });
                }
                else
                {
                    requirementText.text = LocalizationUtils.Get("free");
                }
            }

            Transform iconTransform = itemUIAsyncTexture.transform;
            // Recorded at the end of Init as the position ResetIcon returns to.
            originalIconPosition = iconTransform.localPosition;
        }

        /// <summary>
        /// Clean up the object.
        /// </summary>
        public void Dispose()
        {
            if (tooltipReceiver != null)
            {
                tooltipReceiver.ShowTooltipEvent -= OnShowTooltip;
                tooltipReceiver.Dispose();
                // Nulling the receiver makes a second Dispose a no-op.
                tooltipReceiver = null;
            }
        }

        /// <summary>
        /// Get a collection of unlocked items from this object's stack group.
        /// </summary>
        /// <returns>The list of unlocked items from a stack group.</returns>
        private List<ShopItemVO> GetUnlockedStackGroupItems()
        {
            List<ShopItemVO> items = new List<ShopItemVO>();

            if (!string.IsNullOrEmpty(shopItemVO.ShopItemDef.StackGroup))
            {
                // Get the list of items that are stacked with the
                // current item.
                List<DataModel.ShopItemDef> stackGroupItemDefs = ShopManager.GetShopItemDefsByStackGroup(shopItemVO.ShopItemDef.StackGroup);

                for (int i = 0; i < stackGroupItemDefs.Count; ++i)
                {
                    DataModel.ShopItemDef stackGroupItemDef = stackGroupItemDefs[i];

                    // A new VO is built for each def, so Unlocked is evaluated against current
                    // player state.
                    ShopItemVO stackGroupItemVO = new ShopItemVO(stackGroupItemDef);

                    // Get count of unlocked items in stack group.
                    if (stackGroupItemVO.Unlocked)
                    {
                        items.Add(stackGroupItemVO);
                    }
                }
            }

            // This is empty when the item has no stack group.
            return items;
        }

        /// <summary>
        /// Reset the icon to its original values.
        /// </summary>
        public void ResetIcon()
        {
            Transform iconTransform = itemUIAsyncTexture.transform;

            // Reset the drag icon's position.
            iconTransform.localPosition = originalIconPosition;
            iconTransform.localScale = Vector3.one;
        }

        /// <summary>
        /// Retrieve the integer that represents how much this item will
        /// contribute to the badge. This value depends on if the item is
        /// stackable with other items.
        /// </summary>
        /// <returns>The badging contribution.</returns>
        private int GetBadgingContribution()
        {
            if (!string.IsNullOrEmpty(shopItemVO.ShopItemDef.StackGroup))
            {
                return ShopManager.GetBadgingContributionByStackGroup(shopItemVO.ShopItemDef.StackGroup);
            }

            return ShopManager.GetBadgingContribution(shopItemVO);
        }

        /// <summary>
        /// Calculates the string format for the badge text.
        /// </summary>
        /// <returns>The badge text.</returns>
        private string GetBadgeText()
        {
            int totalOwned = 0;

            int totalStoredNotPlaced = 0;

            int maxCap = 0;

            if (!string.IsNullOrEmpty(shopItemVO.ShopItemDef.StackGroup))
            {
                List<ShopItemVO> stackGroupItemDefs = GetUnlockedStackGroupItems();

                for (int i = 0; i < stackGroupItemDefs.Count; ++i)
                {
                    ShopItemVO stackGroupItemDef = stackGroupItemDefs[i];

                    totalOwned += stackGroupItemDef.TotalOwned;
                    totalStoredNotPlaced += stackGroupItemDef.TotalStoredNotPlaced;
                    maxCap += stackGroupItemDef.ShopItemDef.MaxCap;
                }
            }
            else
            {
                totalOwned += shopItemVO.TotalOwned;
                totalStoredNotPlaced += shopItemVO.TotalStoredNotPlaced;
                maxCap += shopItemVO.ShopItemDef.MaxCap;
            }

            // The numerator is owned minus stored, which is the number placed. Owning 3 with 1
            // stored and a cap of 5 gives "2 of 5". For a stack group, counts and caps are summed
            // across unlocked members.
            return Utils.LocalizationUtils.Get("n-of-m",
                                               new Dictionary<string, string>() {
                                                    { "{NUMERATOR}", (totalOwned - totalStoredNotPlaced).ToString() },
                                                    { "{DENOMINATOR}", maxCap.ToString() }
                                                });
        }

        /// <summary>
        /// Handle when the shop item view is clicked.
        /// </summary>
        private void OnClick()
        {
            if (shopItemVO.Available && UnlockedItemClickedEvent != null)
            {
                UnlockedItemClickedEvent(this);
            }
        }

        /// <summary>
        /// Called when object is pressed or released.
        /// </summary>
        /// <param name="isDown">Is down.</param>
        private void OnPress(bool isDown)
        {
            // The drag-drop item receives the same press notifications as this view.
            UICamera.Notify(dragDropItem.gameObject, "OnPress", isDown);

            if (isDown)
            {
                Pressed();
            }
            else
            {
                Released();
            }
        }

        /// <summary>
        /// Called when the object is first pressed.
        /// </summary>
        private void Pressed()
        {
            // The start-up animation plays only when the item goes from unselected to selected.
            if (!selected && shopItemVO.Available && itemAnimation != null)
            {
                itemAnimation.Play(ANIMATION_DRAG_START_UP);
            }

            selected = true;
        }

        /// <summary>
        /// Called when the object is released.
        /// </summary>
        private void Released()
        {
            // The cancel animation plays only if a press selected the item.
            if (selected && shopItemVO.Available && itemAnimation != null)
            {
                itemAnimation.Play(ANIMATION_DRAG_CANCEL);
            }

            selected = false;
        }

        /// <summary>
        /// Called when a drag starts on this item.
        /// </summary>
        private void OnDragStart()
        {
            // Cancelling the press first stops the pressed state even when the drag turns out to
            // be a scroll.
            Released();

            // Ignore this callback if we are scrolling the scroll view.
            Vector2 totalTouchDelta = UICamera.currentTouch.totalDelta;

            // A drag that is mostly horizontal is left to the scroll view. A total delta of (30,
            // 10) scrolls, while (10, 30) picks up the item.
            if (Mathf.Abs(totalTouchDelta.x) > Mathf.Abs(totalTouchDelta.y))
            {
                return;
            }

            dragDropItem.DragDropStartedEvent += OnIconDragStarted;

            // The current touch is pointed at the drag-drop item so that NGUI sends the following
            // drag events to it.
            UICamera.currentTouch.pressed = dragDropItem.gameObject;
            UICamera.currentTouch.current = dragDropItem.gameObject;

            UICamera.Notify(dragDropItem.gameObject, "OnDragStart", false);
        }

        /// <summary>
        /// Prepare the icon for dragging.
        /// </summary>
        /// <param name="go">Game object.</param>
        private void OnIconDragStarted(GameObject go)
        {
            // Unsubscribing here keeps the handler to one call per drag start.
            dragDropItem.DragDropStartedEvent -= OnIconDragStarted;

            // Need to make sure the scale of the current object is good while
            // dragging since it is sometimes parented to another element.
            go.transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Show tooltip body.
        /// </summary>
        /// <param name="tooltipTarget">Tooltip target.</param>
        private void OnShowTooltip(GameObject tooltipTarget)
        {
            PropertyContainer parameters;

            // Tell the player that this item can be unlocked via bark tech if they are locked.
            if (locked)
            {
                string locId = string.Format(BARK_TECH_SHOP_ITEM_LOCKED, shopItemVO.BuildingDef.Id);

                parameters = new PropertyContainer("loc_id", locId);

                TooltipManager.ShowTooltip(TooltipManager.TooltipType.BODY,
                                           TooltipManager.TooltipShowSide.TOP,
                                           transform,
                                           parameters);
            }
            else if (shopItemVO.BuildingDef.BuildTimeRequirement > 0)
            {
                parameters = new PropertyContainer("shopItemDef", shopItemVO.ShopItemDef,
                                                   "constructionTime", shopItemVO.BuildingDef.BuildTimeRequirement,
                                                   "header_loc_id", LocalizationUtils.Get(shopItemVO.BuildingDef.DisplayNameId),
                                                   "body_loc_id", LocalizationUtils.Get(shopItemVO.BuildingDef.DisplayNameId + "-description"));

                TooltipManager.ShowTooltip(TooltipManager.TooltipType.BUILDING_SHOP_ITEM,
                                           TooltipManager.TooltipShowSide.TOP,
                                           transform,
                                           parameters);
            }
            else
            {
                parameters = new PropertyContainer("header_loc_id", LocalizationUtils.Get(shopItemVO.BuildingDef.DisplayNameId),
                                                   "body_loc_id", LocalizationUtils.Get(shopItemVO.BuildingDef.DisplayNameId + "-description"));

                TooltipManager.ShowTooltip(TooltipManager.TooltipType.HEADER_BODY,
                                           TooltipManager.TooltipShowSide.TOP,
                                           transform,
                                           parameters);
            }
        }

        /// <summary>
        /// Gets the shop item view object.
        /// </summary>
        /// <value>The shop item V.</value>
        public ShopItemVO ShopItemVO
        {
            get { return shopItemVO; }
        }

        /// <summary>
        /// Gets the display name of the shop item.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName
        {
            get { return displayName; }
        }

        /// <summary>
        /// Gets the popup description for the shop item.
        /// </summary>
        /// <value>The description for the item popup.</value>
        public string PopupDescription
        {
            get { return popupDescription; }
        }

        /// <summary>
        /// Gets the drag and drop item component.
        /// </summary>
        /// <value>The drag and drop component.</value>
        public SGNUIDragDropItem DragDropItem
        {
            get { return dragDropItem; }
        }
    }
}
