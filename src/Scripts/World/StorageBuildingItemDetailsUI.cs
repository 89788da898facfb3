/*
 * Shows the name, description and sell or trash buttons for one storage item, and carries out the
 * sale. Item and quantity live on the sibling StorageBuildingItemUI, and setting either one calls
 * Refresh. Button clicks go to Sell or Trash, which build a SellContext. The context caps the coin
 * payout to the space left under CoinCapacity, may confirm through a popup, then removes the
 * items, credits coins and raises Finished. Init must run before use, because it fetches the
 * sibling component and subscribes to the buttons.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Talrora.DataModel;
using Talrora.Managers;
using Talrora.Analytics;
using Talrora.Utils;
using Talrora.UI.Popup;
using Core;

namespace Talrora.GameStates.World
{

[RequireComponent(typeof(StorageBuildingItemUI))]
public class StorageBuildingItemDetailsUI : MonoBehaviour, IDisposable {

	// ==================================================
	// Properties
	// ==================================================

	public static readonly long SELL_OR_TRASH_MANY_COUNT = 10L;

	/// <summary>
	/// A null value is ignored rather than passed on, because StorageBuildingItemUI.Item throws on
	/// null. Refresh still runs and redraws the previous item.
	/// </summary>
	public ItemDef Item
	{
		get
		{
			return iconAndQuantity.Item;
		}
		set
		{
			if (value != null)
			{
				iconAndQuantity.Item = value;
			}
			Refresh();
		}
	}

	public long Quantity
	{
		get
		{
			return iconAndQuantity.Quantity;
		}
		set
		{
			iconAndQuantity.Quantity = value;
			Refresh();
		}
	}

	/// <summary>
	/// Toggles every direct child, so a zero quantity or missing item blanks the whole panel.
	/// </summary>
	private bool ChildrenActive
	{
		set
		{
			foreach (Transform child in transform)
			{
				child.gameObject.SetActive (value);
			}
		}
	}

	// ==================================================
	// Unity UI Stuff
	// ==================================================

	#region UI Variables

	[SerializeField]
	[Tooltip("Label for the item name.")]
	[Header("UI Variables")]
	private TMPro.TextMeshPro itemName;

	[SerializeField]
	[Tooltip("Label for the item description.")]
	private TMPro.TextMeshPro itemDescription;

	[SerializeField]
	[Tooltip("Button to sell one item")]
	private StorageBuildingSellTrashButton sellTrashOneButton;

	[SerializeField]
	[Tooltip("Button to sell more than one item")]
	private StorageBuildingSellTrashButton sellTrashManyButton;

	#endregion UI Variables

	#region Variables

	private StorageBuildingItemUI iconAndQuantity;
	/// <summary>
	/// Count acted on by the many button, recomputed by each Refresh as the smaller of Quantity and
	/// SELL_OR_TRASH_MANY_COUNT.
	/// </summary>
	private long currentManyCount;
	/// <summary>
	/// Ids of items whose trash confirmation was accepted; later trashes of those ids skip the
	/// popup until ClearConfirmedTrashedItems is called.
	/// </summary>
	private IList<string> confirmedTrashedItems = new List<string>();

	#endregion Variables

	// ==================================================
	// Loading Methods
	// ==================================================

	#region Loading

	public void Init()
	{
		iconAndQuantity = GetComponent<StorageBuildingItemUI> ();
		iconAndQuantity.Init ();

		sellTrashOneButton.SellClicked += OnSellOneClicked;
		sellTrashOneButton.TrashClicked += OnTrashOneClicked;
		sellTrashManyButton.SellClicked += OnSellManyClicked;
		sellTrashManyButton.TrashClicked += OnTrashManyClicked;
	}

	public void Dispose()
	{
		iconAndQuantity.Dispose ();

		sellTrashOneButton.SellClicked -= OnSellOneClicked;
		sellTrashOneButton.TrashClicked -= OnTrashOneClicked;
		sellTrashManyButton.SellClicked -= OnSellManyClicked;
		sellTrashManyButton.TrashClicked -= OnTrashManyClicked;
	}

	public void ClearConfirmedTrashedItems ()
	{
		confirmedTrashedItems.Clear ();
	}

	/// <summary>
	/// A negative SellPrice hides both buttons. When the coin balance is at or above capacity, or
	/// the price is 0, both buttons show the Trash state instead of Sell. For example, with 4 items
	/// at price 25 the many button gets quantity -1, count 4 and value 100; with 30 items it gets
	/// quantity 10, count 10 and value 250.
	/// </summary>
	public void Refresh()
	{
		bool isValidItem = Item != null && Quantity > 0L;
		ChildrenActive = isValidItem;

		if (isValidItem)
		{
			itemName.text = LocalizationUtils.Get (Item.DisplayNameId);

			string description = ItemManager.GetItemDescription(Item);
			if(!string.IsNullOrEmpty(description))
			{
				itemDescription.text = description;
				itemDescription.gameObject.SetActive(true);
			}
			else
			{
				itemDescription.gameObject.SetActive(false);
			}

			if (Item.SellPrice >= 0)
			{
				bool bankAtCapacity = PlayerModel.Instance.CurrencyBalance("soft") >= PlayerModel.Instance.CoinCapacity || Item.SellPrice == 0;
				sellTrashOneButton.gameObject.SetActive (true);
				sellTrashOneButton.CurrentState = bankAtCapacity ? StorageBuildingSellTrashButton.State.Trash : StorageBuildingSellTrashButton.State.Sell;
				sellTrashOneButton.Quantity = 1L;
				sellTrashOneButton.SellValue = Item.SellPrice;

				sellTrashManyButton.gameObject.SetActive (true);
				sellTrashManyButton.CurrentState = bankAtCapacity ? StorageBuildingSellTrashButton.State.Trash : StorageBuildingSellTrashButton.State.Sell;
				sellTrashManyButton.Quantity = Quantity < SELL_OR_TRASH_MANY_COUNT ? -1L : SELL_OR_TRASH_MANY_COUNT;
				currentManyCount = Math.Min (Quantity, SELL_OR_TRASH_MANY_COUNT);
				sellTrashManyButton.SellValue = currentManyCount * Item.SellPrice;
			}
			else
			{
				sellTrashOneButton.gameObject.SetActive (false);
				sellTrashManyButton.gameObject.SetActive (false);
			}
		}
	}
	#endregion Loading

	// ==================================================
	// Delegated Methods
	// ==================================================

	#region Delegated Methods

	private void OnSellOneClicked (StorageBuildingSellTrashButton button)
	{
		Sell (1L, button.transform.position);
	}

	private void OnTrashOneClicked (StorageBuildingSellTrashButton button)
	{
		Trash (1L);
	}

	private void OnSellManyClicked (StorageBuildingSellTrashButton button)
	{
		Sell (currentManyCount, button.transform.position);
	}

	private void OnTrashManyClicked (StorageBuildingSellTrashButton button)
	{
		Trash (currentManyCount);
	}

	#endregion Delegated Methods

	// ==================================================
	// Private Methods
	// ==================================================

	#region Private Methods

	private void Sell (long amount, Vector3 buttonPosition)
	{
		// Selling always goes through confirmation checks and spawns a coin doober from the
		// clicked button's position.
		var context = new SellContext
		{
			ValuePer = Item.SellPrice,
			Quantity = amount,
			ItemId = Item.Id,
			Confirm = true,
			SpawnDoober = true,
			DooberSpawnPosition = buttonPosition,
		};
		context.Run ();
	}

	private void Trash (long amount)
	{
		// Trash uses the same sale path and the same per-item price, so any payout that still fits
		// under capacity is credited. No doober is spawned.
		var context = new SellContext
		{
			ValuePer = Item.SellPrice,
			Quantity = amount,
			ItemId = Item.Id,
			Confirm = !confirmedTrashedItems.Contains (Item.Id),
		};
		// The id is captured now because Item may change before the popup is answered.
		var itemId = Item.Id;
		context.Finished += delegate(bool confirmed) {
			if (confirmed)
			{
				confirmedTrashedItems.Add(itemId);
			}
		};
		context.Run ();
	}

	private class SellContext
	{
		public long ValuePer { get; set; }
		public long Quantity { get; set; }
		public string ItemId { get; set; }
		public bool Confirm { get; set; }

		public bool SpawnDoober { get; set; }
		public Vector3 DooberSpawnPosition { get; set; }

		private long finalSaleAmount;

		public event Action<bool> Finished;

		/// <summary>
		/// Trace with capacity 1000, balance 950, price 20 and quantity 10: the 200 total exceeds
		/// the 50 of space, so the payout becomes 50 and, when Confirm is set, the reduced-sale
		/// popup shows. With a balance of 1000 or more, the payout clamps to 0 and the trash popup
		/// shows instead.
		/// </summary>
		public void Run ()
		{
			int availableSpaceForCoins = PlayerModel.Instance.CurrencyBalance("soft");
			int maxCoins = PlayerModel.Instance.CoinCapacity;
			finalSaleAmount = ValuePer * Quantity;

			bool bankAtCapacity = maxCoins - availableSpaceForCoins < finalSaleAmount;
			if (bankAtCapacity)
			{
				finalSaleAmount = Math.Max (0L, (long)(maxCoins - availableSpaceForCoins));
			}

			// When Confirm is false, or the full amount fits, the sale completes immediately.
			if (Confirm && finalSaleAmount > 0L && bankAtCapacity)
			{
				string bodyText = Quantity == 1L ? LocalizationUtils.Get("dialog-confirm-reduced-sale-one", new Dictionary<string, string>{{ "{QUANTITY}", finalSaleAmount.ToString() }}) : LocalizationUtils.Get("dialog-confirm-reduced-sale-many", new Dictionary<string, string>{{ "{QUANTITY}", finalSaleAmount.ToString() }});
				string buttonText = LocalizationUtils.Get("proceed-with-sale");
				PopupManager.Queue.Push ("generic", OnConfirm, null, GetConfirmProperties(bodyText, buttonText));
			}
			else if (Confirm && finalSaleAmount == 0L)
			{
				string bodyText = Quantity == 1L ? LocalizationUtils.Get("dialog-confirm-trash-one") : LocalizationUtils.Get("dialog-confirm-trash-many");
				if (ValuePer > 0L)
				{
					bodyText = LocalizationUtils.Get("dialog-bank-storage-full") + "\n\n" + bodyText;
				}
				string buttonText = LocalizationUtils.Get("continue");
				PopupManager.Queue.Push ("generic", OnConfirm, null, GetConfirmProperties(bodyText, buttonText));
			}
			else
			{
				FinalizeSale();
			}
		}

		/// <summary>
		/// The dialog has a single button and cannot be dismissed by clicking the veil. The only
		/// outcomes are therefore the button, which finalizes, or the close button, which raises
		/// Finished(false).
		/// </summary>
		private PropertyContainer GetConfirmProperties (string bodyText, string buttonText)
		{
			PropertyContainer properties = new PropertyContainer();
			properties.Add("titleText", LocalizationUtils.Get("dialog-hold-on"));
            properties.Add("bodyText", bodyText);
            properties.Add("closeButtonCallback", new Action(OnCancel));
			properties.Add("closeOnVeilClick", false);
			properties.Add("button1Text", buttonText);
			properties.Add("numButtons", 1);
            return properties;
        }

		private void OnConfirm (BasePopup popup)
		{
			FinalizeSale();
		}

		private void OnCancel ()
		{
			if (Finished != null)
			{
				Finished (false);
			}
		}

		/// <summary>
		/// All Quantity items are removed even when the coin payout was reduced. Coins are credited
		/// and tracked only when the payout is positive. With a doober, the delta context goes to
		/// LootManager; without one, it is applied directly.
		/// </summary>
		private void FinalizeSale ()
		{
			InventoryManager.RemoveStorageInventoryItem(ItemId, (int)Quantity, "Coins", (int)finalSaleAmount);

			if (finalSaleAmount > 0L)
			{
				AnalyticsManager.TrackEvent(new EarnCurrencyTracking(ItemId, (int)Quantity, "Coins", (int)finalSaleAmount, "Storage", "Sell"));
				IDeltaContext context = PlayerModel.Instance.CurrencyAdd("soft", (int)finalSaleAmount, "soft", false, null);
				if (SpawnDoober)
				{
					LootManager.CreateTweeningLootDoober(context, "soft", (int)finalSaleAmount, DooberManager.RandomizeUIStartPoint(DooberSpawnPosition));
				}
				else
				{
					context.Apply();
				}
			}

			// Finished(true) is raised on every completed sale, including unconfirmed ones, so
			// Trash records the id either way.
			if (Finished != null)
			{
				Finished(true);
			}
		}
	}

	#endregion Private Methods
}
}
