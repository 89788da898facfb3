/*
 * Shows the inventory of one storage building as a grid of item tiles, with a details panel, a
 * capacity label and bar, and an upgrade button. EnableMenu stores the ShowArguments, sets the
 * title and building-type state from the building's storage item type, subscribes to inventory and
 * soft-currency changes, shows the menu and calls Refresh(true). Hide and Dispose remove those
 * subscriptions. Refresh reuses, creates and destroys tiles to match the inventory, then picks one
 * of six UI states from emptiness and upgrade status. Selection is kept as item ids, not tile
 * references, so it can be restored after tiles are rebuilt.
 */
namespace Talrora.GameStates.World
{
	using Talrora.GameStates.World.Buildings;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using Talrora.DataModel;
	using Talrora.DataModel.Inventory;
	using Talrora.Managers;
	using Talrora.UI;
	using Talrora.UI.State;
	using Talrora.Utils;

	/// <summary>
	/// Call Init once before any use; after that, EnableMenu and Hide can alternate, and Dispose
	/// ends the menu's life.
	/// </summary>
	public class StorageBuildingMenu : BaseMenu, IDisposable
	{
		public static readonly string ASSET_ID = "StorageBuildingUI";

		/// <summary>
		/// Refresh picks one of these six state names from two facts: whether any tile is shown,
		/// and whether the building is ready to upgrade, cannot be upgraded, or neither.
		/// </summary>
		public static readonly string STORAGE_EMPTY_STATE = "StorageEmpty";
		public static readonly string STORAGE_EMPTY_UPGRADE_READY = "StorageEmptyUpgradeReady";
		public static readonly string STORAGE_EMPTY_CANT_UPGRADE = "StorageEmptyCantUpgrade";
		public static readonly string STORAGE_NOT_EMPTY_STATE = "StorageNotEmpty";
		public static readonly string STORAGE_NOT_EMPTY_UPGRADE_READY = "StorageNotEmptyUpgradeReady";
		public static readonly string STORAGE_NOT_EMPTY_CANT_UPGRADE = "StorageNotEmptyCantUpgrade";

		[Header("UI Variables")]
		[Tooltip("The color the inventory count will use when over capacity.")]
		[SerializeField]
		private Color overCapacityColor;
		[Tooltip("The title of this menu.")]
		[SerializeField]
		private TMPro.TextMeshPro titleLabel;
		[Tooltip("The upgrade button.")]
		[SerializeField]
		private UIButton storageUpgradeButton;
		[Tooltip("The panel that will contain the items.")]
		[SerializeField]
		private UIPanel itemPanel;
		[Tooltip("The grid that will contain the items.")]
		[SerializeField]
		private UIGrid itemContainer;
		[Tooltip("Item object that will be duplicated for each owned item.")]
		[SerializeField]
		private GameObject itemPrefab;
		[Tooltip("Progress bar for item capacity.")]
		[SerializeField]
		private UISlider capacityProgressBar;
		[Tooltip("Label to display item capacity.")]
		[SerializeField]
		private TMPro.TextMeshPro capacityLabel;
		[Tooltip("Item Scroll View.")]
		[SerializeField]
		private UIScrollView itemScrollView;
		[Tooltip("Panel for buttons.")]
		[SerializeField]
		private UIPanel buttonsPanel;
		[SerializeField]
		private UIButton increaseStorageButton;
		[SerializeField]
		private StorageBuildingItemDetailsUI detailsUI;
		[SerializeField]
		private UIStateController stateController;
		[SerializeField]
		private UIStateController buildingTypeStateController;

		/// <summary>
		/// Assigned in EnableMenu and read by Refresh, UpdateUpgradeState, OnInventoryModified and
		/// OnHideComplete, so those members need EnableMenu to have run first.
		/// </summary>
		private ShowArguments showArgs;
		/// <summary>
		/// Holds the selected item's id rather than its tile, because Refresh can destroy and
		/// recreate tiles.
		/// </summary>
		private String currentlySelectedItemId;
		/// <summary>
		/// Id of the tile that followed the selected one in currentItems when it was selected;
		/// Refresh selects it if the selected item has left the inventory.
		/// </summary>
		private String fallbackSelectedItemId;
		/// <summary>
		/// Expected to be "goods" or "build-mat"; it picks the title, the inventory query and the
		/// capacity that Refresh divides by.
		/// </summary>
		private String storageType;
		/// <summary>
		/// Clip offset captured in Init and restored on each EnableMenu, so the list reopens at its
		/// starting scroll position.
		/// </summary>
		private Vector2 panelOffset;

		/// <summary>
		/// State names for buildingTypeStateController; other storage types change no state, so
		/// whatever state was set last stays.
		/// </summary>
		private readonly String GOODS_STORAGE = "GoodsStorage";
		private readonly String MATERIAL_STORAGE = "MaterialStorage";

		/// <summary>
		/// A light-weight representation of the data needed to show the
		/// <see cref="StorageBuildingMenu"/>.
		/// </summary>
		public struct ShowArguments
		{
			/// <summary>
			/// The building player is interacting with.
			/// </summary>
			public StorageBuilding Building { get; set; }

			/// <summary>
			/// Callback to be used if/when the player decides to upgrade the
			/// building.
			/// </summary>
			public Action<BaseBuilding> UpgradeBuildingCallback { get; set; }
			/// <summary>
			/// EnableMenu adds this to callbacksToCallOnHidden, and OnHideComplete removes it
			/// again.
			/// </summary>
			public Action CloseCallback { get; set; }
			/// <summary>
			/// Inventory changes whose item type is not in this collection do not trigger Refresh.
			/// </summary>
			public ICollection<ItemDef.ItemType> ItemTypes { get; set; }
		}

		/// <summary>
		/// Tiles shown right now; Refresh replaces this whole list on every call.
		/// </summary>
		private List<StorageBuildingItemUI> currentItems = new List<StorageBuildingItemUI>();

		/// <summary>
		/// Deactivates the prefab so it only acts as a template, destroys every other child of the
		/// grid, records the scroll offset and then hides the whole menu.
		/// </summary>
		public override void Init(Action onClosedCallback)
		{
			base.Init(onClosedCallback);

			itemPrefab.SetActive(false);

			// Destroy the template items.
			foreach (Transform child in itemContainer
				.GetChildList()
				.Where(x => x.gameObject != itemPrefab))
			{
				Destroy(child.gameObject);
			}

			panelOffset = itemScrollView.panel.clipOffset;

			detailsUI.Init();
			gameObject.SetActive(false);
		}

		/// <summary>
		/// Also removes the event handlers, in case the menu is disposed while it is still shown.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();

			PlayerModel.Instance.CurrencyChangedEvent -= OnPlayerCurrencyChanged;
			InventoryManager.OnInventoryModified -= OnInventoryModified;
			ClearItems();

			detailsUI.Dispose();
		}

		public void EnableMenu(ShowArguments showArgs)
		{
			// Removing the callback before adding it keeps it registered only once if EnableMenu
			// runs again before the menu has hidden.
			this.callbacksToCallOnHidden -= showArgs.CloseCallback;
			this.callbacksToCallOnHidden += showArgs.CloseCallback;

			GetComponent<BoxCollider>().enabled = true;
			ChildrenActive = true;

			this.showArgs = showArgs;
			// Building must not be null; its definition's storage item type drives everything
			// Refresh shows.
			storageType = showArgs.Building.Model.BuildingDef.StorageItemType;

			if (storageType == "goods")
			{
				titleLabel.text = LocalizationUtils.Get("goods-storage");

				buildingTypeStateController.ChangeState(GOODS_STORAGE);
			}
			else if (storageType == "build-mat")
			{
				titleLabel.text = LocalizationUtils.Get("building-materials-storage");

				buildingTypeStateController.ChangeState(MATERIAL_STORAGE);
			}
			else
			{
				titleLabel.text = LocalizationUtils.Get("generic-storage");
			}

			InventoryManager.OnInventoryModified += OnInventoryModified;
			PlayerModel.Instance.CurrencyChangedEvent += OnPlayerCurrencyChanged;

			Show();
			itemScrollView.panel.clipOffset = panelOffset;
			itemScrollView.transform.localPosition = Vector3.zero;

			// Only this call asks Refresh to sort tiles; refreshes from inventory or currency
			// events leave tile order as it is.
			Refresh(true);
		}

		public void DisableMenu()
		{
			Hide();
		}

		/// <summary>
		/// Clearing both selection ids means the next EnableMenu selects the first tile.
		/// </summary>
		public override void Hide(bool immediate = false)
		{
			PlayerModel.Instance.CurrencyChangedEvent -= OnPlayerCurrencyChanged;
			InventoryManager.OnInventoryModified -= OnInventoryModified;

			// We can clear this at the last possible second and not worry about
			// unexpected behavior.
			detailsUI.ClearConfirmedTrashedItems();
			currentlySelectedItemId = null;
			fallbackSelectedItemId = null;

			GetComponent<BoxCollider>().enabled = false;

			base.Hide(immediate);
		}

		/// <summary>
		/// Children are deactivated only after the hide has finished; the close callback is then
		/// removed so it does not carry over to the next show.
		/// </summary>
		protected override void OnHideComplete()
		{
			ChildrenActive = false;

			base.OnHideComplete();

			callbacksToCallOnHidden -= showArgs.CloseCallback;
		}

		protected void UpdateUpgradeState()
		{
			var canUpgrade = StorageBuildingUpgradeManager
				.IsStorageBuildingUpgradable(showArgs
				.Building
				.Model
				.BuildingDef
				.GroupId);

			// The button is toggled only when its active state differs from canUpgrade.
			if (storageUpgradeButton.gameObject.activeSelf != canUpgrade)
			{
				storageUpgradeButton.gameObject.SetActive(canUpgrade);
			}
		}

		private void OnInventoryModified(ItemDef.ItemType itemType, String itemId, Int64 itemQuantity, ItemDeltaContext context)
		{
			if (showArgs.ItemTypes.Contains(itemType))
			{
				// Refresh(false) updates quantities and states without reordering the tiles.
				Refresh(false);
			}
		}

		private void OnPlayerCurrencyChanged(CurrencyDeltaContext context)
		{
			// Other currency types are ignored.
			if (context.CurrencyType == "soft")
			{
				Refresh(false);
			}
		}

		/// <summary>
		/// The Selected handler is removed before each tile is disposed and destroyed.
		/// </summary>
		private void ClearItems()
		{
			foreach (var item in currentItems)
			{
				item.Selected -= OnItemSelected;
				item.Dispose();
				Destroy(item.gameObject);
			}

			currentItems.Clear();
		}

		/// <summary>
		/// Matches tiles to the inventory. Example: tiles [A, B] and inventory A=5, C=2: A's tile
		/// is reused with quantity 5, a tile is made for C, B's tile is destroyed, the new list is
		/// [A, C] and totalItems is 7.
		/// </summary>
		public void Refresh(bool sortItems = false)
		{
			itemScrollView.ResetPosition();

			// Despite its name, this list gathers the tiles to keep; it becomes currentItems.
			var itemsToDelete = new List<StorageBuildingItemUI>();

			var items = InventoryManager.GetInventoryItemsByStorageType(storageType);
			long totalItems = 0;

			foreach (var inventoryItem in items)
			{
				ItemDef itemDef = ItemManager.GetItemDef(inventoryItem.Id);

				// Only worry about items with a definition and quantity above 0.
				if (itemDef == null || inventoryItem.Count <= 0) continue;

				// Check to see if the current list of items contains this one.
				var itemExists = currentItems
					.FirstOrDefault(currentItem => currentItem.Item == itemDef);

				if (itemExists != null)
				{
					// If it exists, update UI to show new quantity...
					itemExists.Quantity = inventoryItem.Count;
					// ... and move it into the "used" list.
					itemsToDelete.Add(itemExists);
					currentItems.Remove(itemExists);
				}
				else
				{
					// Otherwise, create a new UI element for the item.
					itemsToDelete.Add(CreateItemUI(itemDef, inventoryItem.Count));
				}

				// Add to the count of items the player has.
				totalItems += inventoryItem.Count;
			}

			// Tiles still in currentItems had no matching inventory entry and are destroyed.
			foreach (var item in currentItems)
			{
				item.Selected -= OnItemSelected;
				item.Dispose();
				NGUITools.Destroy(item.gameObject);
			}

			currentItems.Clear();
			currentItems = itemsToDelete;
			bool isUpgradable = StorageBuildingUpgradeManager.IsStorageBuildingUpgradable(showArgs.Building.Model.BuildingDef.GroupId);
			bool isReadyToUpgrade = StorageBuildingUpgradeManager.IsStorageBuildingReadyToUpgrade(showArgs.Building.Model.BuildingDef.GroupId);

			if (currentItems.Any())
			{
				if (sortItems)
				{
					SortAndAttachItems();
				}

				// Ready-to-upgrade takes priority over the cannot-upgrade check.
				if (isReadyToUpgrade)
				{
					stateController.ChangeState(STORAGE_NOT_EMPTY_UPGRADE_READY);
				}
				else if (!isUpgradable)
				{
					stateController.ChangeState(STORAGE_NOT_EMPTY_CANT_UPGRADE);
				}
				else
				{
					stateController.ChangeState(STORAGE_NOT_EMPTY_STATE);
				}

				itemContainer.Reposition();

				// Example: tiles [A, B, C] with B selected gives fallback C; if B runs out, C is
				// selected. If C is gone too, the selection clears and the block below picks the
				// first tile.
				if (!String.IsNullOrEmpty(currentlySelectedItemId))
				{
					var item = currentItems.FirstOrDefault(
						it => currentlySelectedItemId.Equals(it.Item.Id));

					if (item == null && !String.IsNullOrEmpty(fallbackSelectedItemId))
					{
						SelectItem(currentItems.FirstOrDefault(
							it => fallbackSelectedItemId.Equals(it.Item.Id)));
					}
					else
					{
						SelectItem(item);
					}
				}

				if (String.IsNullOrEmpty(currentlySelectedItemId))
				{
					SelectItem(currentItems[0]);
				}
			}
			else
			{
				if (isReadyToUpgrade)
				{
					stateController.ChangeState(STORAGE_EMPTY_UPGRADE_READY);
				}
				else if (!isUpgradable)
				{
					stateController.ChangeState(STORAGE_EMPTY_CANT_UPGRADE);
				}
				else
				{
					stateController.ChangeState(STORAGE_EMPTY_STATE);
				}

				// With no tiles, the details panel is cleared.
				SelectItem(null);
			}

			// Stays 0 for storage types other than goods and building materials.
			long storageCapacity = 0;

			if (storageType == "goods")
			{
				storageCapacity = PlayerModel.Instance.GoodsStorageCapacity;
			}
			else if (storageType == "build-mat")
			{
				storageCapacity = PlayerModel.Instance.BuildingMaterialsStorageCapacity;
			}

			// Example: 12 items with capacity 10 wraps "12" in a red rich-text tag, so the label
			// reads 12 of 10 with the count in red.
			String totalItemsString = totalItems > storageCapacity ? String.Format("<color=red>{0}</color>", totalItems) : totalItems.ToString();

			capacityLabel.text = LocalizationUtils.Get(
				"n-of-m", new Dictionary<string, string>
				{
					{ "{NUMERATOR}", totalItemsString },
					{ "{DENOMINATOR}", storageCapacity.ToString() }
				});

			// Min caps the fill at 1: 12 of 10 gives 1.0, and 5 of 10 gives 0.5.
			capacityProgressBar.value = (float)Math.Min(totalItems, storageCapacity) / storageCapacity;

			detailsUI.Refresh();

			itemScrollView.ResetPosition();

			UpdateUpgradeState();
		}

		/// <summary>
		/// The tile is parented under the prefab's parent (the grid) with worldPositionStays false,
		/// then activated, because the prefab itself is inactive.
		/// </summary>
		private StorageBuildingItemUI CreateItemUI(ItemDef itemDef, long quantity)
		{
			var itemUI = Instantiate(itemPrefab).GetComponent<StorageBuildingItemUI>();
			itemUI.Selected += OnItemSelected;
			itemUI.transform.SetParent(itemPrefab.transform.parent, false);
			itemUI.Init();

			itemUI.Item = itemDef;
			itemUI.Quantity = quantity;

			itemUI.gameObject.SetActive(true);
			return itemUI;
		}


		/// <summary>
		/// The list order and the sibling order must agree, because SelectItem takes the fallback
		/// from the list order.
		/// </summary>
		private void SortAndAttachItems()
		{
			// Sort Items by quantity descending, then item name.
			currentItems.Sort(SortItemsOnQuantityThenName);

			// Attach items to container
			// First, set the sibling indices of the items so they follow the order of the list.
			for (var i = 0; i < currentItems.Count; i++)
			{
				currentItems[i].transform.SetSiblingIndex(i);
			}

			// Then flag the grid to update its sorting the next time it does its thing.
			itemContainer.repositionNow = true;
		}

		/// <summary>
		/// Sorts by quantity, highest first (b is compared with a), and breaks ties with the
		/// localized display names. Example: quantity 5 sorts before quantity 3.
		/// </summary>
		private int SortItemsOnQuantityThenName(StorageBuildingItemUI a, StorageBuildingItemUI b)
		{
			var cmp = b.Quantity.CompareTo(a.Quantity);

			if (cmp != 0)
				return cmp;

			// Quantity is same, do alphabetical sorting.
			var nameA = LocalizationUtils.Get(a.Item.DisplayNameId);
			var nameB = LocalizationUtils.Get(b.Item.DisplayNameId);

			return nameA.CompareTo(nameB);
		}

		private void OnItemSelected(StorageBuildingItemUI item)
		{
			SelectItem(item);
		}

		/// <summary>
		/// Sets both ids, updates the details panel and marks only the matching tile as selected.
		/// Passing null, or the last tile, leaves fallbackSelectedItemId null.
		/// </summary>
		private void SelectItem(StorageBuildingItemUI item)
		{
			currentlySelectedItemId = item != null ? item.Item.Id : null;
			fallbackSelectedItemId =
				item != null && currentItems.IndexOf(item) < currentItems.Count - 1
				? currentItems[currentItems.IndexOf(item) + 1].Item.Id
				: null;

			detailsUI.Item = item != null ? item.Item : null;
			detailsUI.Quantity = item != null ? item.Quantity : 0;

			foreach (var it in currentItems)
			{
				it.IsSelected = (item == it);
			}
		}

		public void OnIncreaseStorageButtonClicked()
		{
			// UpgradeBuildingCallback must have been set in the ShowArguments.
			showArgs.UpgradeBuildingCallback(showArgs.Building);
		}

		/// <summary>
		/// Refreshes without sorting whenever the popup reports a change.
		/// </summary>
		private void OnStorageCapacityChanged(Talrora.UI.Popup.BasePopup popup)
		{
			Refresh(false);
		}

		/// <summary>
		/// The menu hides only when closeOnVeilClick is set.
		/// </summary>
		public void OnFauxVeilClicked()
		{
			if (closeOnVeilClick)
				Hide();
		}

		/// <summary>
		/// Write-only; toggles the direct children of this transform, not deeper descendants.
		/// </summary>
		private bool ChildrenActive
		{
			set
			{
				foreach (Transform child in transform)
				{
					child.gameObject.SetActive(value);
				}
			}
		}
	}
}
