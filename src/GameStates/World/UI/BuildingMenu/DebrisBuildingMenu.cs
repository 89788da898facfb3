/*
 * Runs the menu for clearing a debris building by dragging a clearer item onto a drop area.
 * EnableMenu looks up the clearer definition, shows the held-versus-required count and arms the
 * drag item. The drag handlers recolor the building's selection ring as the item moves. A release
 * on the drop area either spends clearers from inventory or, when the player is short, opens a
 * purchase popup. Either path invokes the destroy callback once, and disabling the menu drops that
 * callback.
 */
using gs;
using Talrora.Analytics;
using Talrora.DataModel;
using Talrora.DataModel.Buildings;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using Talrora.NGUI;
using Talrora.UI.DataBinding;
using Talrora.UI.Popup;
using Talrora.UI.State;
using Talrora.UI.Tooltips;
using Talrora.Utils;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Core;
using Talrora.UI;

namespace Talrora.GameStates.World
{
	public class DebrisBuildingMenu : BaseBuildingMenu
	{
		#region Constants and Consts
		public const string ASSET_ID = "debrisbuildingmenu";
		private const string IN_INVENTORY = "InInventory";
		private const string NOT_IN_INVENTORY = "NotInInventory";
		#endregion

		#region Exposed Public Parameters
		[Header("UI Variables")]
		[Tooltip("The main container")]
		[SerializeField] private GameObject container;
		[Tooltip("Container used for centering items.")]
		[SerializeField] private GameObject itemContainer;
		[Tooltip("The texture for the debris clearer")]
		[SerializeField] private UIAsyncTexture debrisClearerTexture;
		[Tooltip("The drop area for depris clearers")]
		[SerializeField] private Transform dropTransform;
		[Tooltip("The drag drop item for the debris clearer")]
		[SerializeField] private SGNUIDragDropItem dragDropItem;
		[Tooltip("The area used for spawning tooltips")]
		[SerializeField] private TooltipReceiver tooltipReceiver;
		[Tooltip("The color of text used when missing a debris clearer")]
		[SerializeField] private Color missingClearerColor;
		[Tooltip("The color of text used when debris clearers are available")]
		[SerializeField] private Color availableClearerColor;

		[Tooltip("The data binder")]
		[SerializeField] private DataBinding dataBinding;
		[Tooltip("Controls color of count text")]
		[SerializeField] private UIStateController missingClearersStateController;
		[Tooltip("The label that shows the current count of debris clearers.")]
		[SerializeField] private TextMeshPro countLabel;
		#endregion

		#region Public Properties
		public DebrisBuilding Building
		{
			get { return building as DebrisBuilding; }
			set { building = value; }
		}
		#endregion

		#region Private Variables
		private Action destroyDebrisCallback;
		private SGNUIDragDropItem currentDragItem;
		private bool draggedItemOverHandled;
		private bool draggedItemOutHandled;
		private DebrisClearerDef debrisClearerDef;
		#endregion

		#region Parsing/Init Functions
		/// <summary>
		/// Subscribes to the drag-start and tooltip events, then hides the menu immediately so it
		/// stays closed until EnableMenu is called.
		/// </summary>
		public override void Init()
		{
			base.Init();
			dragDropItem.DragDropStartedEvent += OnDragDropStarted;

			if (tooltipReceiver != null)
			{
				tooltipReceiver.Init();
				tooltipReceiver.ShowTooltipEvent += OnShowTooltip;
			}

			DisableMenu(true);
		}

		/// <summary>
		/// Removes the handlers Init added. The tooltip receiver is nulled after disposal, so a
		/// second Dispose skips it.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();

			if (dragDropItem != null)
			{
				dragDropItem.DragDropStartedEvent -= OnDragDropStarted;
			}

			if (tooltipReceiver != null)
			{
				tooltipReceiver.ShowTooltipEvent -= OnShowTooltip;
				tooltipReceiver.Dispose();
				tooltipReceiver = null;
			}
		}
		#endregion

		/// <summary>
		/// If the building def names no known clearer, the menu closes at once through
		/// OnMenuDisabled and the rest of the setup, including the opened event, is skipped. The
		/// label shows held over required, for example 1 of 3, and the state controller picks
		/// InInventory only when held is at least required.
		/// </summary>
		public void EnableMenu(DebrisBuilding building, Transform placeableTransform, Action destroyDebrisCallback)
		{
			base.EnableMenu(building, placeableTransform);
			this.destroyDebrisCallback = destroyDebrisCallback;

			debrisClearerDef = BuildingManager.GetDebrisClearerDef(Building.Model.BuildingDef.DebrisClearerId);

			if (debrisClearerDef == null)
			{
				this.OnMenuDisabled();
				return;
			}

			dragDropItem.gameObject.SetActive(true);
			dropTransform.gameObject.SetActive(false);

			missingClearersStateController.ChangeState(CurrentDebrisClearerCount >= RequiredDebrisClearerCount ? IN_INVENTORY : NOT_IN_INVENTORY);

			dataBinding.dataReference.UpdateSource(debrisClearerDef.Id);
			countLabel.text = LocalizationUtils.Get(
				"n-of-m",
				new Dictionary<string, string>()
				{
					{"{NUMERATOR}",CurrentDebrisClearerCount.ToString()},
					{"{DENOMINATOR}",RequiredDebrisClearerCount.ToString()}
				}
				);
			UpdateDragDropState();
			container.SetActive(true);

			GlobalEventDispatcher.DispatchEvent("DEBRIS_BUILDING_MENU_OPENED", building);
		}

		/// <summary>
		/// Sets full white and opaque only when enough clearers are held. When the player is short,
		/// it leaves the texture's color and alpha unchanged.
		/// </summary>
		private void UpdateDragDropState()
		{
			if (CanClearDebris())
			{
				debrisClearerTexture.color = Color.white;
				debrisClearerTexture.alpha = 1f;
			}
		}

		/// <summary>
		/// Hides the resting drag item, shows the drop area and resets both flags so the first move
		/// event always sets the ring. It then subscribes to the dragged object's move and release
		/// events; target must carry an SGNUIDragDropItem.
		/// </summary>
		private void OnDragDropStarted(GameObject target)
		{
			dragDropItem.gameObject.SetActive(false);
			building.SetBuildingSelectedRingState(CanClearDebris() ?
				BuildingSelectedRing.States.ReadyForMove
				: BuildingSelectedRing.States.Blocked);

			dropTransform.gameObject.SetActive(true);
			draggedItemOverHandled = false;
			draggedItemOutHandled = false;

			currentDragItem = target.GetComponent<SGNUIDragDropItem>();
			currentDragItem.DragDropMovedEvent += OnDragDropMoved;
			currentDragItem.DragDropReleasedEvent += OnDragDropReleased;
		}

		/// <summary>
		/// Tests whether the dragged widget's center lies inside the drop area's bounds. The flags
		/// limit ring updates to transitions: entering sets Active (or Blocked when short) once,
		/// leaving sets ReadyForMove (or Blocked) once, and each branch re-arms the other.
		/// </summary>
		private void OnDragDropMoved(Vector2 delta)
		{
			Bounds dragBounds = NGUIMath.CalculateAbsoluteWidgetBounds(currentDragItem.transform);
			Bounds dropBounds = NGUIMath.CalculateAbsoluteWidgetBounds(dropTransform);

			if (dropBounds.Contains(dragBounds.center))
			{
				if (!draggedItemOverHandled)
				{
					building.SetBuildingSelectedRingState(CanClearDebris() ?
						BuildingSelectedRing.States.Active
					    : BuildingSelectedRing.States.Blocked);
					draggedItemOverHandled = true;
				}
				draggedItemOutHandled = false;
			}
			else
			{
				if (!draggedItemOutHandled)
				{
					building.SetBuildingSelectedRingState(CanClearDebris() ?
						BuildingSelectedRing.States.ReadyForMove
						: BuildingSelectedRing.States.Blocked);
					draggedItemOutHandled = true;
				}
				draggedItemOverHandled = false;
			}

		}

		/// <summary>
		/// Restores the resting layout and unsubscribes before acting, so the next drag starts
		/// clean. A release on any other surface does nothing beyond this reset.
		/// </summary>
		private void OnDragDropReleased(GameObject surface)
		{
			dragDropItem.gameObject.SetActive(true);
			dropTransform.gameObject.SetActive(false);
			building.SetBuildingSelectedRingState(BuildingSelectedRing.States.Active);

			if (currentDragItem != null)
			{
				currentDragItem.DragDropMovedEvent -= OnDragDropMoved;
				currentDragItem.DragDropReleasedEvent -= OnDragDropReleased;

				// Send our item back to the item container
				currentDragItem.transform.SetParent(itemContainer.transform, false);
				currentDragItem.transform.localPosition = Vector3.zero;

				currentDragItem = null;
			}

			// if we released the drag item on top of the drop area, we clear the debris
			// otherwise we do nothing.
			if (surface == dropTransform.gameObject)
			{
				// check if we have enough
				if (!CanClearDebris())
				{
					// Asks only for the shortfall: with 1 held and 3 required, the item requests
					// 2.
					List<ResourceItem> resourceItems = new List<ResourceItem>()
						{
							new ResourceItem(debrisClearerDef.Id, RequiredDebrisClearerCount - CurrentDebrisClearerCount, true, "{0}/{1}", "{1}", "{2}")
						};

					// The cost covers the full required count, not the shortfall: at a price of 5
					// with 3 required it is 15 even when 1 is held. OnConfirmPurchase runs on
					// confirmation.
					UIUtil.ShowMissingResourcesPopup(PremiumCurrencyCost, resourceItems,
													LocalizationUtils.Get("dialog-missing-resources"),
													OnConfirmPurchase);
				}
				else
				{
					// remove and animate removal of debris clearer
					InventoryManager.RemoveInventoryItem(ItemDef.ItemType.DebrisClearer, debrisClearerDef.Id, RequiredDebrisClearerCount);

					// remove the debris
					DestroyDebris();
				}


			}

			// update our state
			UpdateDragDropState();
		}

		private bool CanClearDebris()
		{
			return CurrentDebrisClearerCount >= RequiredDebrisClearerCount;
		}

		/// <summary>
		/// Read live from inventory on each access, so checks reflect removals made since the menu
		/// opened. It needs debrisClearerDef, which EnableMenu sets.
		/// </summary>
		private long CurrentDebrisClearerCount
		{
			get { return InventoryManager.InventoryItemCount(ItemDef.ItemType.DebrisClearer, debrisClearerDef.Id); }
		}

		private int RequiredDebrisClearerCount
		{
			get { return Building.Model.BuildingDef.DebrisClearerCount; }
		}


		private int PremiumCurrencyCost
		{
			get
			{
				return debrisClearerDef.PremiumCurrencyCost * RequiredDebrisClearerCount;
			}
		}

		/// <summary>
		/// Spends the currency and clears the debris only when the player can afford the cost;
		/// otherwise this handler does nothing.
		/// </summary>
		private void OnConfirmPurchase(BasePopup popup)
		{
			if (UIUtil.PremiumCurrencyAvailable(PremiumCurrencyCost))
			{
				PlayerModel.Instance.CurrencyConsume("premium", PremiumCurrencyCost).Apply();
				DestroyDebris();
			}
		}

		/// <summary>
		/// Builds a header/body tooltip with the clearer's name and the held-of-required count,
		/// colored with missingClearerColor when short. If no building def maps back to this
		/// clearer id, it returns without showing a tooltip.
		/// </summary>
		private void OnShowTooltip(GameObject tooltipTarget)
		{
			string headerLocId = string.Empty;
			string bodyLocId = string.Empty;
			Dictionary<string, string> headerLocIdReplacements = null;
			Dictionary<string, string> bodyLocIdReplacements = null;

			headerLocId = debrisClearerDef.DisplayNameId;
			bodyLocId = "n-of-m";

			BuildingDef building = BuildingManager.GetBuildingDefByDebrisClearerId(debrisClearerDef.Id);

			if (building != null)
			{
				bodyLocIdReplacements = new Dictionary<string, string>()
				{
					{"{NUMERATOR}",CurrentDebrisClearerCount.ToString()},
					{"{DENOMINATOR}",RequiredDebrisClearerCount.ToString()}
				};
			}
			else
			{
				// Invalid id. Don't show a tooltip since we can't look up the form information.
				return;
			}

			PropertyContainer propertyContainer = new PropertyContainer();
			propertyContainer.Add(new PropertyContainer.Property("header_loc_id", headerLocId));
			propertyContainer.Add(new PropertyContainer.Property("header_loc_replacements", headerLocIdReplacements));
			propertyContainer.Add(new PropertyContainer.Property("body_loc_id", bodyLocId));
			propertyContainer.Add(new PropertyContainer.Property("body_loc_replacements", bodyLocIdReplacements));

			// If missing a resource we display the number in a warning color
			if (CurrentDebrisClearerCount < RequiredDebrisClearerCount)
			{
				propertyContainer.Add(new PropertyContainer.Property("body_label_color", missingClearerColor));
			}
			else
			{
				propertyContainer.Add(new PropertyContainer.Property("body_label_color", availableClearerColor));
			}

			TooltipManager.ShowTooltip(TooltipManager.TooltipType.HEADER_BODY,
										TooltipManager.TooltipShowSide.TOP,
										dragDropItem.transform,
										propertyContainer);
		}

		/// <summary>
		/// Nulls the callback after calling it, so debris is destroyed at most once per EnableMenu
		/// even if both a drop and a purchase confirmation reach here.
		/// </summary>
		private void DestroyDebris()
		{
			if (destroyDebrisCallback != null)
			{
				destroyDebrisCallback();
				destroyDebrisCallback = null;
			}
		}

		/// <summary>
		/// Dropping the callback means a purchase confirmed after the menu closes no longer
		/// destroys the debris.
		/// </summary>
		public override void DisableMenu(bool immediate = false)
		{
			base.DisableMenu(immediate);
			destroyDebrisCallback = null;
		}

		protected override void OnMenuDisabled()
		{
			base.OnMenuDisabled();

			container.SetActive(false);

			GlobalEventDispatcher.DispatchEvent("DEBRIS_BUILDING_MENU_CLOSED", building);
		}
	}
}
