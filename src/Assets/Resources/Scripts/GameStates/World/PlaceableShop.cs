/*
 * Builds a drag-to-place shop panel: one tab per shop category and, for the selected category, a
 * grid of item widgets whose placeables are available, with each stack group shown by a single
 * representative. Tabs are created in Init in ShopManager.Categories order, so a toggle's list
 * index is also its category index. Reset clears and rebuilds the grid when the tab changes,
 * currency changes or the player's level changes. Dragging an available item above the top edge of
 * the shop background raises ItemSelectedEvent. Close runs the callback, tears everything down and
 * destroys the parent object.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using gs;

using Talrora.DataModel;
using Talrora.Managers;
using Talrora.Utils;
using Talrora.NGUI;

using Core;
using gs.log;

namespace Talrora.GameStates.World
{
	public class PlaceableShop : MonoBehaviour
	{
		/// <summary>
		/// Raised from OnDragDropItemMoved once a dragged item crosses above the shop background,
		/// with the item widget and its placeable definition.
		/// </summary>
		public event Action<PlaceableShopItem, PlaceableDef> ItemSelectedEvent;

		public const string ASSET_ID = "PlaceableShop";

		[Header("UI Variables")]
		[SerializeField, Tooltip("Grid for shop items")] UIGrid shopItemGrid;
		[SerializeField, Tooltip("ScrollView for shop items")] UIScrollView shopItemScrollView;
		[SerializeField, Tooltip("Contains the tabs used to select the shop item category")] Transform shopItemCategoryTabContainer;
		[SerializeField, Tooltip("Shop background transform used to determine the drag out area.")] Transform backgroundTransform;
		[SerializeField, Tooltip("Shop item template used to make all shop items")] GameObject itemPrefab;
		[SerializeField, Tooltip("Shop tab template object.")] GameObject tabPrefab;

		private static gs.log.Logger logger = LoggerFactory.GetLogger<PlaceableShop>();

		// data
		private Action closeCompleteCallback;
		private SGNUIDragDropItem currentDragItem;
		private PlaceableShopItem currentPlaceableItem;
		private Bounds itemContainerBounds;
		private Transform centerOnShopTransform;
		private bool initialized = false;

		/// <summary>
		/// Static, so it is shared by every shop instance; Init sets or clears it, and OnTabChanged
		/// clears it after one use so a forced tab only wins the first rebuild.
		/// </summary>
		private static UIToggle lastSelectedTab = null;
		/// <summary>
		/// Filled in AddTab in ShopManager.Categories order; GetActiveCategory and
		/// GetTabContainingShopItem rely on index i matching Categories[i].
		/// </summary>
		private List<UIToggle> tabToggles = new List<UIToggle>();
		private List<PlaceableShopTab> shopTabs = new List<PlaceableShopTab>();
		private List<PlaceableShopItem> shopItems = new List<PlaceableShopItem>();
		private string centerOnShopItemDefId = String.Empty;

		/// <summary>
		/// Maps a stack group name to its shop item VOs, sorted so index 0 is the one to display;
		/// CreateItems empties a list once it has shown that entry.
		/// </summary>
		private Dictionary<string, List<ShopItemVO>> stackedItemMap = new Dictionary<string, List<ShopItemVO>>();
		#region drag show
		[SerializeField, Tooltip("Contains an object to show the user how to drag an item.")]
		private Transform dragItemNotificationTransform;
		[Tooltip ("Plays the effect to show the user how to drag an item"), SerializeField]
		private CinemaDirector.Cutscene dragItemNotificationCutscene = null;
		#endregion
		#region Init
		public void Init(PropertyContainer data = null)
		{
			// The grid sorts its children with ItemSort instead of its default ordering.
			shopItemGrid.onCustomSort = ItemSort;
			// The template is hidden and detached so it is never shown and is not a grid child
			// that Clear would destroy.
			itemPrefab.gameObject.SetActive(false);
            itemPrefab.transform.SetParent(null);
			tabPrefab.gameObject.SetActive(false);

			// Tabs must exist before GetTabContainingShopItem runs, because it searches
			// tabToggles.
			for(int i = 0; i < ShopManager.Categories.Count; i++)
			{
				ShopCategoryDef shopCategoryDef = ShopManager.Categories[i];
				AddTab(shopCategoryDef);
			}

			// When a centering id is given, its category tab is forced active; an unknown id gives
			// a null tab, which SetActiveTab ignores.
			if(data != null && data.ContainsKey("centerOnShopItemDefId"))
			{
				centerOnShopItemDefId = data["centerOnShopItemDefId"] as string;
				lastSelectedTab = GetTabContainingShopItem(centerOnShopItemDefId);
			}
			else
			{
				centerOnShopItemDefId = null;
				lastSelectedTab = null;
			}

			SetActiveTab(lastSelectedTab);

			PlayerModel.Instance.XpChangedEvent += OnPlayerXpChanged;
			PlayerModel.Instance.CurrencyChangedEvent += OnCurrencyChanged;

			// Must be set before Reset, which does nothing until initialized is true.
			initialized = true;
			Reset();

			GlobalEventDispatcher.DispatchEvent("PLACEABLE_SHOP_OPENED", null);
		}

		public void Dispose()
		{
			if(itemPrefab != null) Destroy(itemPrefab);
			if(tabPrefab != null) Destroy(tabPrefab);

            shopItemGrid.onCustomSort = null;

			Clear();
			DestroyTabs();
			// Without these unsubscriptions PlayerModel would keep calling Reset on a disposed
			// shop.
			PlayerModel.Instance.XpChangedEvent -= OnPlayerXpChanged;
			PlayerModel.Instance.CurrencyChangedEvent -= OnCurrencyChanged;
		}

		public void Close(bool shopItemSelected, Action onCloseCompleteCallback = null)
		{
			closeCompleteCallback = onCloseCompleteCallback;

			// Runs synchronously, so the callback, Dispose and the deferred Destroy are all issued
			// before the closed event is dispatched.
			OnCloseComplete();

			GlobalEventDispatcher.DispatchEvent("PLACEABLE_SHOP_CLOSED", shopItemSelected);
		}

		public void Hide()
		{
			// reset all shop item icons, then disable shop
			foreach(PlaceableShopItem shopItem in shopItems)
			{
				shopItem.ResetIcon();
			}

			gameObject.SetActive(false);
		}

		public void Unhide()
		{
			gameObject.SetActive(true);
		}
		#endregion
		#region Utils

		/// <summary>
		/// Resolution order: the forced lastSelectedTab, then the toggle currently firing onChange
		/// if it turned on, then any toggle whose value is on, else the first category. Example:
		/// with no forced tab and tab 2 just switched on, UIToggle.current is tabToggles[2] and
		/// Categories[2].Id is returned.
		/// </summary>
		private string GetActiveCategory()
		{
			if(lastSelectedTab != null)
			{
				return ShopManager.Categories[tabToggles.IndexOf(lastSelectedTab)].Id;
			}
			else if(UIToggle.current != null)
			{
				for(int i = 0; i < tabToggles.Count; i++)
				{
					if(tabToggles[i] == UIToggle.current
					&& UIToggle.current.value)
					{
						return ShopManager.Categories[i].Id;
					}
				}
			}

			int activeIndex = tabToggles.IndexOf(GetActiveTab());
			if(activeIndex >= 0)
			{
				return ShopManager.Categories[activeIndex].Id;
			}

			return ShopManager.Categories[0].Id; // return the first category by default
		}

		/// <summary>
		/// Returns null when the id has no ShopItemDef or when its category has no tab.
		/// </summary>
		private UIToggle GetTabContainingShopItem(string shopItemId)
		{
			ShopItemDef shopItemDef = ShopManager.GetShopItemDef(shopItemId);
			if(shopItemDef == null)
			{
				return null;
			}

			for(int i = 0; i < tabToggles.Count; i++)
			{
				string category = ShopManager.Categories[i].Id;
				if(shopItemDef.Category == category)
				{
					return tabToggles[i];
				}
			}

			return null;
		}
		
		/// <summary>
		/// Null leaves every toggle as it is; otherwise the matching toggle is turned on and every
		/// other toggle child of the container is turned off, skipping children without a UIToggle.
		/// </summary>
		private void SetActiveTab(UIToggle tab)
		{
			if(tab == null)
			{
				return;
			}

			foreach(Transform t in shopItemCategoryTabContainer)
			{
				UIToggle toggle = t.GetComponent<UIToggle>();
				if(toggle == null)
				{
					continue;
				}

				toggle.value = toggle == tab;
			}
		}

		/// <summary>
		/// Returns the first toggle child whose value is on, or null if none is.
		/// </summary>
		private UIToggle GetActiveTab()
		{
			foreach(Transform t in shopItemCategoryTabContainer)
			{
				UIToggle toggle = t.GetComponent<UIToggle>();
				if(toggle == null)
				{
					continue;
				}

				if(toggle.value)
				{
					return toggle;
				}
			}

			return null;
		}

		/// <summary>
		/// Grid order: available items first, sorted by AccountLevelToUnlock then localized name;
		/// unavailable items next, locked ones ahead of unlocked ones, each again by level then
		/// name. Example: two available items at levels 3 and 5 compare as -1, so the level 3 item
		/// comes first.
		/// </summary>
		private int ItemSort(Transform a, Transform b)
		{
			PlaceableShopItem shopItemA = a.GetComponent<PlaceableShopItem>();
			PlaceableShopItem shopItemB = b.GetComponent<PlaceableShopItem>();

			ShopItemVO shopItemVOA = shopItemA.ShopItemVO;
			ShopItemVO shopItemVOB = shopItemB.ShopItemVO;

			bool isItemAAvailable = shopItemVOA.Available;
			bool isItemBAvailable = shopItemVOB.Available;

			bool isItemAUnlocked = shopItemVOA.Unlocked;
			bool isItemBUnlocked = shopItemVOB.Unlocked;
			
			int nameComparison = 0;
			// Available
			if(isItemAAvailable && !isItemBAvailable) // AVAIL -> UNAVAILABLE
			{
				return -1;
			}
			else if(!isItemAAvailable && isItemBAvailable) // UNAVAILABLE -> AVAIL
			{
				return 1;
			}
			else if(isItemAAvailable && isItemBAvailable) // AVAIL -> AVAIL
			{
				nameComparison = SortItemsOnAccountLevelToUnlock(shopItemA, shopItemB);
				if(nameComparison != 0)
				{
					return nameComparison;
				}

				return SortItemsOnName(shopItemA, shopItemB);
			}

			// Unlocked
			if(isItemAUnlocked && !isItemBUnlocked) // UNAVAILABLE/UNLOCKED -> UNAVAILABLE/LOCKED
			{
				// Neither item is available here, so an unlocked A is placed after a locked B.
				return 1;
			}
			else if(!isItemAUnlocked && isItemBUnlocked) // UNAVAILABLE/LOCKED -> UNAVAILABLE/UNLOCKED
			{
				return -1;
			}

			// Both have the same unlock state, so the order falls back to level, then name.
			nameComparison = SortItemsOnAccountLevelToUnlock(shopItemA, shopItemB);
			if(nameComparison != 0)
			{
				return nameComparison;
			}

			return SortItemsOnName(shopItemA, shopItemB);
		}

		private int SortItemsOnAccountLevelToUnlock(PlaceableShopItem shopItemA, PlaceableShopItem shopItemB)
		{
			if(shopItemA.ShopItemVO.ShopItemDef.AccountLevelToUnlock < shopItemB.ShopItemVO.ShopItemDef.AccountLevelToUnlock)
			{
				return -1;
			}
			else if(shopItemA.ShopItemVO.ShopItemDef.AccountLevelToUnlock == shopItemB.ShopItemVO.ShopItemDef.AccountLevelToUnlock)
			{
				return 0;
			}
			return 1;
		}

		/// <summary>
		/// Compares localized display names with string.CompareTo; if either lookup returns null
		/// the pair counts as equal.
		/// </summary>
		private int SortItemsOnName(PlaceableShopItem shopItemA, PlaceableShopItem shopItemB)
		{
			string nameA = LocalizationUtils.Get(shopItemA.DisplayName);
			string nameB = LocalizationUtils.Get(shopItemB.DisplayName);

			if(nameA == null || nameB == null)
			{
				return 0;
			}
			return nameA.CompareTo(nameB);
		}

		private int SortItemsOnAccountLevelToUnlockThenName(PlaceableShopItem shopItemA, PlaceableShopItem shopItemB)
		{
			int comparisonResult = SortItemsOnAccountLevelToUnlock(shopItemA, shopItemB);
			if(comparisonResult != 0)
			{
				return comparisonResult;
			}

			return SortItemsOnName(shopItemA, shopItemB);
		}
		#endregion
		#region Reset
		/// <summary>
		/// Skipped before Init and while the shop is inactive in the hierarchy, so events that
		/// arrive while hidden do not rebuild it; a rebuild empties the grid, makes items for the
		/// active category and refreshes every tab view.
		/// </summary>
		public void Reset()
		{
			if(initialized && gameObject.activeInHierarchy)
			{
				Clear();
				CreateItems();
				UpdateTabs();
			}
		}

		private void OnCurrencyChanged(CurrencyDeltaContext context)
		{
			Reset();
		}

		private void OnPlayerXpChanged(XpDeltaContext context)
		{
			// Only a level change triggers a rebuild; XP gained within a level does not.
			if(context.DeltaLevel != 0)
			{
				Reset();
			}
		}

		public void Clear()
		{
			if(stackedItemMap != null) stackedItemMap.Clear();

            // DestroyItem detaches each child with SetParent(null) before Destroy, which Unity
            // defers to frame end; without the detach childCount would not drop and this loop
            // would not end.
            while(shopItemGrid.transform.childCount > 0)
            {
                DestroyItem(shopItemGrid.transform.GetChild(0).gameObject);
            }
		}
		#endregion
		#region Items
		/// <summary>
		/// The stack map is rebuilt first, then the active category's defs are filtered to those
		/// with an available placeable. A def without a stack group gets its own widget; for a
		/// grouped def, only the first time its group is met is the group's list[0] shown.
		/// </summary>
		public void CreateItems()
		{
            // RebuildStackedItemMap reads the unfiltered category list, so a group's
            // representative is chosen among all of its defs in the category.
            RebuildStackedItemMap();
			string shopCategory = GetActiveCategory();
			List<ShopItemDef> shopItemDefs = ShopManager.GetShopItemDefsByCategory(shopCategory);
			shopItemDefs = GetAvailableShopItemDefs(shopItemDefs);

			for(int i = 0; i < shopItemDefs.Count; i++)
			{
				ShopItemVO shopItemVO = new ShopItemVO(shopItemDefs[i]);
				if(string.IsNullOrEmpty(shopItemVO.ShopItemDef.StackGroup))
				{
					AddItem(shopItemVO);
				}
				else
				{
                    List<ShopItemVO> list;
                    if(stackedItemMap.TryGetValue(shopItemVO.ShopItemDef.StackGroup, out list) && list.Count > 0)
                    {
                        AddItem(list[0]);
                        list.Clear(); // Make sure that you do not mistakenly add another shop item with this group later.
                    }
                }
			}

            // The grid is enabled and repositioned to lay out the new children before the scroll
            // view is reset to its start.
            shopItemGrid.enabled = true;
            shopItemGrid.Reposition();
			shopItemScrollView.ResetPosition();

			// center on shop item if option is given
			if(shopItemScrollView.shouldMoveHorizontally)
			{
				// Only in horizontal scroll views, the first widget whose def id equals
				// centerOnShopItemDefId is centered; with no match the reset position stays.
				for(int i = 0; i < shopItems.Count; i++)
				{
					if(shopItems[i].ShopItemVO.ShopItemDef.Id == centerOnShopItemDefId)
					{
						UIScrollViewUtils.CenterScrollViewOnItem(shopItemScrollView, shopItems[i].transform);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Removes any shop item from the source list if it does not link correctly to a Placeable, or if the Placeable is not available.
		/// </summary>
		/// <returns>The available shop item defs.</returns>
		/// <param name="shopItemDefs">Shop item defs.</param>
		private List<ShopItemDef> GetAvailableShopItemDefs(List<ShopItemDef> shopItemDefs)
		{
			// Defs are dropped, with an error logged, when no placeable maps to their BuildingId
			// or PlaceableManager reports the placeable unavailable; the input list itself is not
			// changed.
			List<ShopItemDef> retval = new List<ShopItemDef>();
			foreach(ShopItemDef shopItemDef in shopItemDefs)
			{
				PlaceableDef placeableDef = PlaceableManager.GetPlaceableDefFromBuildingId(shopItemDef.BuildingId);
				if(placeableDef == null)
				{
					logger.Error("Could not find a matching PlaceableDef for Building with Id '{0}'!", shopItemDef.BuildingId);
					continue;
				}
				else if(!PlaceableManager.PlaceableAvailable(placeableDef))
				{
					logger.Error("Placeable with Id '{0}' is not available to create! It will not be available in the PlaceableShop!", placeableDef.Id);
					continue;
				}

				retval.Add(shopItemDef);
			}

			return retval;
		}

		private void OnDragDropItemStarted(GameObject item)
		{
			// The PlaceableShopItem is searched upward from the dragged object's original widget;
			// if none exists the drag continues without handlers.
			currentDragItem = item.GetComponent<SGNUIDragDropItem>();
			currentPlaceableItem = currentDragItem.OriginalGameObject.GetComponentInAncestors<PlaceableShopItem>();

			if(currentPlaceableItem == null)
			{
				return;
			}

			bool available = true;
			if(!currentPlaceableItem.ShopItemVO.Available)
			{
				available = false;
			}

			// Unavailable items cannot be dragged out, so the drag is stopped at once.
			if(!available)
			{
				currentDragItem.StopDragging(currentDragItem.gameObject);
				return;
			}
			
			// Background bounds are captured once per drag and used as the exit line in
			// OnDragDropItemMoved.
			itemContainerBounds = NGUIMath.CalculateAbsoluteWidgetBounds(backgroundTransform);

			currentDragItem.DragDropMovedEvent += OnDragDropItemMoved;
			currentDragItem.DragDropReleasedEvent += OnDragDropItemReleased;

			GlobalEventDispatcher.DispatchEvent("PLACEABLE_SHOP_ITEM_DRAG_STARTED", currentPlaceableItem.ShopItemVO.ShopItemDef.BuildingId);
		}

		private void OnDragDropItemMoved(Vector2 delta)
		{
			Bounds currentDragItemBounds = NGUIMath.CalculateAbsoluteWidgetBounds(currentDragItem.transform);

			// Fires when the drag item's center rises above the background's top edge. Example:
			// background center y 0.2 with extents y 0.3 gives a threshold of 0.5, so a drag
			// center at 0.6 selects the item.
			if(currentDragItemBounds.center.y > itemContainerBounds.center.y + itemContainerBounds.extents.y)
			{
				if(ItemSelectedEvent != null)
				{
					ItemSelectedEvent(currentPlaceableItem, currentPlaceableItem.ShopItemVO.PlaceableDef);
				}

				// The move handler is removed before stopping so the selection fires once per
				// drag; the release handler stays until OnDragDropItemReleased.
				currentDragItem.DragDropMovedEvent -= OnDragDropItemMoved;
				currentDragItem.StopDragging(currentDragItem.gameObject);
				GlobalEventDispatcher.DispatchEvent("PLACEABLE_SHOP_ITEM_DRAGGED_IN_", null);
			}
		}

		private void OnDragDropItemReleased(GameObject item)
		{
			// currentDragItem is replaced by the released item's drag component, and only the
			// release handler is removed here.
			currentDragItem = item.GetComponent<SGNUIDragDropItem>();
			if(currentDragItem != null)
			{
				currentDragItem.DragDropReleasedEvent -= OnDragDropItemReleased;
			}

			GlobalEventDispatcher.DispatchEvent("PLACEABLE_SHOP_ITEM_DRAG_RELEASED", null);
		}

		public void EnableScrolling(bool enable)
		{
			shopItemScrollView.enabled = enable;
		}

		/// <summary>
		/// Each widget is a copy of the hidden template, reactivated, parented to the grid keeping
		/// its world position, initialized with its VO and subscribed for drag start and
		/// unlocked-item clicks; DestroyItem removes these handlers.
		/// </summary>
		private void AddItem(ShopItemVO shopItemVO)
		{
			GameObject itemObj = GameObjectUtils.Instantiate<GameObject>(itemPrefab);
			itemObj.SetActive(true);
			PlaceableShopItem shopItem = itemObj.GetComponent<PlaceableShopItem>();
			itemObj.transform.SetParent(shopItemGrid.transform, true);
			shopItem.Init(shopItemVO);
			shopItem.DragDropItem.DragDropStartedEvent += OnDragDropItemStarted;
			shopItem.UnlockedItemClickedEvent += OnUnlockedItemClicked;
            shopItems.Add(shopItem);
		}

		private void OnUnlockedItemClicked(PlaceableShopItem item)
		{
			#region Set the position of the drag drop notification and show it playing.
            if(dragItemNotificationTransform != null && dragItemNotificationCutscene != null)
            {
                Bounds itemBounds = NGUIMath.CalculateAbsoluteWidgetBounds(item.transform);
                // The hint is centered horizontally on the item and placed halfway between its
                // center and top edge. Example: item center y 1.0 with extents y 0.4 puts the hint
                // at 1.2.
                dragItemNotificationTransform.position = new Vector3(
                    itemBounds.center.x,
                    itemBounds.center.y + itemBounds.extents.y * 0.5f,
                    itemBounds.center.z);
                dragItemNotificationCutscene.Play();
            }
            #endregion
		}

		private void DestroyItem(GameObject itemGO)
		{
			PlaceableShopItem item = itemGO.GetComponent<PlaceableShopItem>();

			// Handlers are removed before Destroy so the item's events no longer reach this shop.
			item.Dispose();
			shopItems.Remove(item);
			item.UnlockedItemClickedEvent -= OnUnlockedItemClicked;
			item.DragDropItem.DragDropStartedEvent -= OnDragDropItemStarted;
            item.DragDropItem.DragDropMovedEvent -= OnDragDropItemMoved;
            itemGO.transform.SetParent(null);
			Destroy(itemGO);
		}
		#endregion
		#region Events

		public void OnCloseComplete()
		{
			// The callback runs before Dispose, while the grid and tabs still exist.
			if(closeCompleteCallback != null)
			{
				closeCompleteCallback();
			}

			Dispose();

			// The whole parent object is destroyed, so the shop needs a parent transform.
			Destroy(transform.parent.gameObject);
		}
		#endregion

		#region Tabs

		public void OnTabChanged()
		{
			// onChange also fires for the toggle turning off; only the one turning on triggers a
			// rebuild, so a tab switch rebuilds once.
			if(UIToggle.current != null && UIToggle.current.value)
			{
				Reset();

				// this is to keep the previously selected tab selected only for one time
				lastSelectedTab = null;
			}
		}

		public void UpdateTabs()
		{
			for(int i = 0; i < shopTabs.Count; i++)
			{
				PlaceableShopTab shopTab = shopTabs[i];
				shopTab.UpdateView();
			}
		}

		/// <summary>
		/// Each tab is a template copy parented without keeping world position, initialized with
		/// its category and wired to OnTabChanged; its toggle is appended to tabToggles in call
		/// order, which keeps tab indices aligned with categories.
		/// </summary>
		public void AddTab(ShopCategoryDef shopCategoryDef)
		{
            GameObject go = GameObjectUtils.Instantiate<GameObject>(tabPrefab);
			go.SetActive(true);
			go.transform.SetParent(shopItemCategoryTabContainer, false);
			PlaceableShopTab shopTab = go.GetComponent<PlaceableShopTab>();
			shopTab.Init(shopCategoryDef);
			shopTabs.Add(shopTab);

			UIToggle tabToggle = shopTab.GetComponent<UIToggle>();
			tabToggles.Add(tabToggle);
			
			EventDelegate.Add(tabToggle.onChange, OnTabChanged);

			shopItemGrid.Reposition();
		}

		public void DestroyTabs()
		{
			for(int i = 0; i < tabToggles.Count; i++)
			{
				tabToggles[i].onChange = null;
				EventDelegate.Remove(tabToggles[i].onChange, OnTabChanged);
			}
			tabToggles.Clear();

			for(int i = 0; i < shopTabs.Count; i++)
			{
				PlaceableShopTab shopTab = shopTabs[i];
				shopTab.Dispose();
				shopTab.transform.SetParent(null);
				Destroy(shopTab.gameObject);
				shopTab = null;
			}

			shopTabs.Clear();
		}

		/// <summary>
		/// Linear search over the widgets currently built, which covers only the active category
		/// and one representative per stack group; returns null if none matches.
		/// </summary>
		public PlaceableShopItem GetShopItemById(string itemId)
		{
			foreach(PlaceableShopItem shopItem in shopItems)
			{
				if(shopItem.ShopItemVO.ShopItemDef.Id == itemId)
				{
					return shopItem;
				}
			}

			return null;
		}
		#endregion

        #region StackedItems
        /// <summary>
        /// Groups every stacked def of the active category by StackGroup, one new VO each, then
        /// sorts each group so its display choice sits at index 0.
        /// </summary>
        private void RebuildStackedItemMap()
        {
            stackedItemMap.Clear();

            string shopCategory = GetActiveCategory();
            List<ShopItemDef> shopItemDefs = ShopManager.GetShopItemDefsByCategory(shopCategory);

            // Add all stacked ShopItemVOs.
            for (int i = 0; i < shopItemDefs.Count; i++)
            {
                ShopItemDef shopItemDef = shopItemDefs[i];
                if (string.IsNullOrEmpty(shopItemDef.StackGroup))
                {
                    continue;
                }

                ShopItemVO shopItemVO = new ShopItemVO(shopItemDef);
                List<ShopItemVO> listOfVOs = null;
                if (!stackedItemMap.TryGetValue(shopItemVO.ShopItemDef.StackGroup, out listOfVOs))
                {
                    listOfVOs = new List<ShopItemVO>();
                    stackedItemMap.Add(shopItemVO.ShopItemDef.StackGroup, listOfVOs);
                }

                listOfVOs.Add(shopItemVO);
            }

            SortStackedItemMap();
        }
        private void SortStackedItemMap()
        {
            foreach (List<ShopItemVO> listOfShopItems in stackedItemMap.Values)
            {
                listOfShopItems.Sort(SortByStackGroup);
            }
        }
        /// <summary>
        /// Stack order: available entries first, those with TotalStoredNotPlaced above zero ahead
        /// of the rest, then by StackGroupIndex; among unavailable entries locked ones come before
        /// unlocked, then StackGroupIndex. Example: two available entries where index 2 has one
        /// stored copy and index 0 has none put index 2 first.
        /// </summary>
        public int SortByStackGroup(ShopItemVO a, ShopItemVO b)
        {
            bool isAAvailable = a.Available;
            bool isBAvailable = b.Available;

            if(isAAvailable && !isBAvailable)
            {
                return -1;
            }
            else if(!isAAvailable && isBAvailable)
            {
                return 1;
            }
            else if(isAAvailable && isBAvailable)
            {
                bool isAAtLeastOnOwned = (a.TotalStoredNotPlaced > 0);
                bool isBAtLeastOnOwned = (b.TotalStoredNotPlaced > 0);

                if(isAAtLeastOnOwned && !isBAtLeastOnOwned)
                {
                    return -1;
                }
                else if(!isAAtLeastOnOwned && isBAtLeastOnOwned)
                {
                    return 1;
                }

                return a.ShopItemDef.StackGroupIndex.CompareTo(b.ShopItemDef.StackGroupIndex);
            }

            bool isAUnlocked = a.Unlocked;
            bool isBUnlocked = b.Unlocked;
            if(isAUnlocked && !isBUnlocked)
            {
                return 1;
            }
            else if(!isAUnlocked && isBUnlocked)
            {
                return -1;
            }

            return a.ShopItemDef.StackGroupIndex.CompareTo(b.ShopItemDef.StackGroupIndex);
        }
        #endregion
    }
}
