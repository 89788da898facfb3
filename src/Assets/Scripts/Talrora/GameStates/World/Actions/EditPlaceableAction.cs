/*
 * Lets the player move, rotate, store, confirm or cancel one placeable passed in stateData. A
 * "placeableShopItemDefId" entry marks a new shop purchase; without it, an existing object is
 * being moved. Drag events and camera bumps move the placeable over the world, and a drag end or
 * click tries to confirm it. Confirming charges coins or premium currency for purchases and can
 * hand off to ManageConstructingBuildingAction. Menu commands arrive through OnStateMachineEvent;
 * storing destroys the placeable, after a paid rush if the building is busy. OnExit undoes any
 * edit still open, which restores the object and, for newly created placeables, reopens the shop.
 */
namespace Talrora.GameStates.World.Actions
{
	using UnityEngine;
	using Core;
	using Talrora.DataModel;
	using Talrora.Managers;
	using Talrora.DataModel.Buildings;
	using Talrora.GameStates.World.Buildings;
	using Talrora.Utils;
	using Talrora.UI.Popup;
	using Talrora.UI;
	using Talrora.Analytics;
	
	public class EditPlaceableAction : BaseAction
	{
		private Placeable placeable;
		/// <summary>
		/// True while the placeable follows the pointer; while set, OnInputEvent keeps events from
		/// the base action so a drag does not also reach it.
		/// </summary>
		private bool movingPlaceable;
		/// <summary>
		/// Exposed through HandleClick so other code can stop clicks from confirming or cancelling
		/// the edit.
		/// </summary>
		private bool handleClick = true;
		
		/// <summary>
		/// Non-null only for shop purchases; null means an existing placeable is being moved and
		/// nothing is charged.
		/// </summary>
		private ShopItemDef shopItemDef;
		/// <summary>
		/// When true, a stored copy is being placed, so no purchase cost is charged and the
		/// building skips construction.
		/// </summary>
		private bool hasPlaceableInStorage;
		private BuildingDef buildingDef;
		
		public EditPlaceableAction() : base()
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();

			this.handlesWorldDrag				= true;
			this.handlesWorldZoom				= true;
			this.handlesBuildingSelection 		= false;
			this.handlesCellSelection 			= false;

			this.placeable = stateData.Get<Placeable>("placeable");
			// Paired with ConfirmEdit or CancelEdit; OnExit checks Editing to roll back an edit
			// that was never finished.
			this.placeable.BeginEditing();

			bool editComponentEnabled = false;
			
			// Storage is offered only for buildings that are not yet Constructed and whose
			// definition allows removal; non-building placeables and other cases disable it.
			if (this.placeable.Building != null && this.placeable.Building.Model.BuildingState != BaseBuildingModel.BuildingStates.Constructed)
			{
				this.buildingDef = ItemManager.GetItemDef<BuildingDef>(placeable.Building.Model.BuildingDefId);
				
				if (this.buildingDef != null)
				{
					if (this.buildingDef.CanBeRemoved)
					{
						editComponentEnabled = true;
					}
				}
			}

			Owner.Container.EditPlaceableMenu.EnablePlaceableStorage(editComponentEnabled);
			
			PropertyContainer.Property startPositionProperty;
			// The value is type-checked because the key may be absent: AddPlaceableAction omits it
			// when its grid raycast misses.
			if (this.stateData.TryGetProperty("startPosition", out startPositionProperty) && startPositionProperty.Value is Vector3)
			{
				var startPosition = (Vector3)startPositionProperty.Value;
				
				// do not change y position
				var movePosition = new Vector3(startPosition.x, this.placeable.transform.position.y, startPosition.z);
				
				this.placeable.MoveTo(movePosition, true);
			}
			
			if (this.stateData.ContainsKey("placeableShopItemDefId"))
			{
				string id = stateData.Get<string>("placeableShopItemDefId");
				this.shopItemDef = ShopManager.GetShopItemDef(id);
				// Replaces any buildingDef found above with the one named by the shop item;
				// TryConfirmPlaceableEdit passes its Id when spending.
				this.buildingDef = BuildingManager.GetBuildingDef(shopItemDef.BuildingId);
				
				if (this.stateData.ContainsKey("hasPlaceableInStorage"))
				{
					this.hasPlaceableInStorage = (bool)this.stateData["hasPlaceableInStorage"];
				}
				
				// New shop items play "Up", while existing objects play "PickUp" with a pickup
				// sound.
				this.placeable.SetAnimatorPlaceableAction("Up");
			}
			else
			{
				this.placeable.SetAnimatorPlaceableAction("PickUp");
				AudioManager.PlayAudio("sfx_building_pickup");
			}

			Owner.Container.HideButtons();
			Owner.Container.HideQuestLog();

			// Starts in moving mode so the placeable follows the pointer at once, before any
			// DragBegin arrives.
			this.movingPlaceable = true;
		}

		public override void OnExit()
		{
			AudioManager.PlayAudio("sfx_building_placement", 0.25f);
			
			this.Owner.Container.HideEditPlaceablePanel();

			// Editing still being true means neither confirm nor store finished the edit, so the
			// change is rolled back.
			if (this.placeable.Editing)
			{
				this.CancelPlaceableEdit();
			}

			base.OnExit();
		}

		public override void Update(float elapsed)
		{
			base.Update(elapsed);
			
			// DragUpdate moves the placeable only when Bump returns false; this per-frame check
			// covers the true case, keeping the placeable under the pointer.
			if (movingPlaceable && WorldCamera.ActiveInstance.Bump(InputManager.Instance.LastPosition))
			{
				DragPlacable(InputManager.Instance.LastPosition, false);
			}
		}

		public override void OnInputEvent(InputEvents inputEvent, InputManager.InputEventInfo inputEventInfo)
		{
			switch (inputEvent)
			{
				case InputEvents.DragBegin:
					this.Owner.Container.HideEditPlaceablePanel();

					// A drag that starts on this placeable turns moving back on; a drag elsewhere
					// leaves the flag as it was.
					Placeable p = Utils.RaycastUtils.RaycastPlaceable(inputEventInfo.Position);

					if (p == this.placeable)
					{
						this.movingPlaceable = true;
					}

					break;

				case InputEvents.DragEnd:
					// dragEnd true is passed for the final position, unlike the intermediate drag
					// updates.
					this.DragPlacable(inputEventInfo.Position, true);

					this.movingPlaceable = false;

					// Only shop purchases confirm on drag end. An invalid spot, and also any
					// placeable without a shop item, dispatches the invalid-location event and
					// shows the edit panel with the current validity.
					if (this.placeable.IsValid && this.shopItemDef != null)
					{
						this.TryConfirmPlaceableEdit();
					}
					else
					{
						GlobalEventDispatcher.DispatchEvent("BUILDING_PLACED_IN_INVALID_LOCATION", placeable.Id);
						this.Owner.Container.ShowEditPlaceablePanel(this.placeable.transform, this.placeable.IsValid);
					}

					break;

				case InputEvents.TouchEnd:

					this.movingPlaceable = false;

					// A moved existing object gets its edit panel on release; shop purchases are
					// confirmed through drag end or click instead.
					if (this.shopItemDef == null)
					{
						this.Owner.Container.ShowEditPlaceablePanel(this.placeable.transform, this.placeable.IsValid);
					}
				
					break;
				
				case InputEvents.DragUpdate:
				
					// Handles only the case where Bump returns false; Update handles the true
					// case.
					if (this.movingPlaceable && !WorldCamera.ActiveInstance.Bump(inputEventInfo.Position))
					{
						this.DragPlacable(inputEventInfo.Position, false);
					}
				
					break;

				case InputEvents.Clicked:

					if (this.handleClick)
					{
						if (this.placeable.IsValid)
						{
							// Confirm the buying if the placeable position is valid
							this.TryConfirmPlaceableEdit();
						}
						else
						{
							// Cancel buying if the placeable position is invalid
							this.CancelPlaceableEditAndExitState();
						}
					}

					break;
			}

			// While moving, the base action gets no events, so the drag moves the placeable rather
			// than being handled there as well.
			if ( ! this.movingPlaceable)
			{
				base.OnInputEvent(inputEvent, inputEventInfo);
			}
		}

		private void DragPlacable(Vector3 screenPosition, bool dragEnd)
		{
			var newPosition = CameraManager.ActiveCamera.Raycast(screenPosition, Vector3.zero);

			// do not change y position
			newPosition.y = this.placeable.transform.position.y;

			this.placeable.MoveTo(newPosition, dragEnd);
		}

		public override void OnStateMachineEvent(string e, PropertyContainer propertyContainer)
		{
			base.OnStateMachineEvent(e, propertyContainer);

			switch (e)
			{
				case "rotate_placeable_event":
					RotatePlaceable();
					break;
				
				case "store_placeable_event":
					StorePlaceable();
					break;

				// CancelPlaceableEditAndExitState dispatches an event with this same name through
				// Owner.Container.
				case "cancel_placeable_edit_event":
					this.CancelPlaceableEdit();
					this.Complete();
					break;

				case "confirm_placeable_edit_event":
					this.TryConfirmPlaceableEdit();
					break;
			}
		}

		private void RotatePlaceable()
		{
			this.placeable.Rotate();
		}
		
		private void StorePlaceable()
		{
			// A busy building must be rushed with premium currency before storing; each rush path
			// returns early and stores only from its popup callback.
			int rushCost = 0;

			if (this.placeable.Building != null && this.placeable.Building.Model.BuildingState == BaseBuildingModel.BuildingStates.Constructing)
			{
				rushCost = this.GetRushConstructingCost(this.placeable.Building);
				
				if (rushCost > 0)
				{
					string buildLocId = "dialog-finish-constructing-building-storage";
					
					if (this.placeable.Building.Model.BuildingState == BaseBuildingModel.BuildingStates.Constructing)
					{
						buildLocId = "dialog-finish-constructing-building-storage";
					}
					else
					{
						buildLocId = "dialog-finish-upgrading-building-storage";
					}
	
					UIUtil.ShowRushToContinuePopup(rushCost,
						LocalizationUtils.Get("building-is-busy"), 
						LocalizationUtils.Get(buildLocId), 
						"finish-now-value-icon", 
						this.OnSpendToRushConstructionForStorage
					);
					
					return;
				}
			}
			
			if (this.placeable.Building is ProductionBuilding)
			{ 
				var productionBuilding = this.placeable.Building as ProductionBuilding;

				// A production building counts as busy only when it has a timer and
				// BuildingManager reports it producing goods.
				if (productionBuilding.Timer != null && BuildingManager.IsBuildingProducingGoods(productionBuilding))
				{
					// check if this can be rushed, and charge for it
					rushCost = this.GetRushProductionCost(productionBuilding);

					if (rushCost > 0)
					{
						UIUtil.ShowRushToContinuePopup(rushCost,
							LocalizationUtils.Get("building-is-busy"), 
							LocalizationUtils.Get("dialog-finish-producing-items-storage"), 
							"finish-now-value-icon", 
							this.OnSpendToRushProductionForStorage
						);
						
						return;
					}
				}
			}
			
			// Reached when no rush was needed, either because the building was not busy or because
			// its rush cost was 0.
			this.ConfirmStorePlaceable();
		}
		
		private void ConfirmStorePlaceable(Placeable overridePlaceable = null)
		{
			// Rushing construction can return a new placeable, which is passed in here in place of
			// this.placeable.
			var placeableToStore = overridePlaceable == null ? this.placeable : overridePlaceable;
			
			if (placeableToStore == null)
			{
				return;
			}
			
			AnalyticsManager.TrackEvent(new InventoryItemAddTracking(
			   	placeableToStore.Building.Model.BuildingDef.Id, 
				1, 
				"Building Storage", 
				"Store in building storage", 
				""
			));

			// Clearing Editing first makes OnExit skip CancelPlaceableEdit after Complete runs.
			placeableToStore.Editing = false;

			// cache parent grid and bounds before destroying placeable
			Grid grid = placeableToStore.ParentGrid;
			Bounds meshBounds = placeableToStore.MeshBounds;
			Rect cellBounds = placeableToStore.CellBounds;

			// Remove from World
			PlaceableManager.DestroyPlaceable(placeableToStore.Id);

			// Update and remove from Grid
			grid.GridGraphController.UpdateGridGraphWalkability(cellBounds, meshBounds);

			Complete();
		}
		
		private int GetRushProductionCost(BaseBuilding building)
		{
			if (building is ProductionBuilding)
			{
				return (building as ProductionBuilding).GetRushProductionCost();
			}
			else
			{
				return 0;
			}
		}
		
		private int GetRushConstructingCost(BaseBuilding building)
		{
			// Without a timer there is no remaining time to pay for, so the cost is 0.
			if (building.Timer == null)
			{
				return 0;
			}
			else
			{
				// The cost comes from the seconds left on the construction timer, so the same
				// building costs less to rush later.
				return EconomyManager.GetRushCost("building-construction", building.Timer.SecondsRemaining);
			}
		}
		
		public void OnSpendToRushProductionForStorage(BasePopup popup)
		{
			// The cost is recomputed when the popup is confirmed, because the timer has moved on
			// since the popup opened.
			if (UIUtil.PremiumCurrencyAvailable(this.GetRushProductionCost(this.placeable.Building)))
			{
				// Storing happens only if the rush succeeds; otherwise the action stays in edit
				// mode.
				if ((this.placeable.Building as ProductionBuilding).TryRushAllGoodsProduction())
				{
					(this.placeable.Building as ProductionBuilding).CollectGoods();
					
					this.ConfirmStorePlaceable();
				}
			}
		}
		
		public void OnSpendToRushConstructionForStorage(BasePopup popup)
		{
			if (UIUtil.PremiumCurrencyAvailable(this.GetRushConstructingCost(this.placeable.Building)) && BuildingManager.TryCompleteBuildingConstruction(this.placeable.Building))
			{
				// FinishConstruction receives Complete as its callback and returns a replacement
				// placeable, which is the one stored.
				Placeable newPlaceable = this.placeable.Building.FinishConstruction(Complete);
				this.ConfirmStorePlaceable(newPlaceable);
			}
		}

		private void CancelPlaceableEdit()
		{
			this.placeable.CancelEdit();

			if (this.placeable.Building != null)
			{
				this.placeable.Building.Placed();
			}

			if (this.shopItemDef != null)
			{
				GlobalEventDispatcher.DispatchEvent("PLACEABLE_SHOP_ITEM_CANCELED", this.shopItemDef.BuildingId);
			}
			
			// Cancelling a newly created placeable queues AddPlaceableAction, keyed to the shop
			// item id, so the shop opens again.
			if (this.placeable.IsNewlyCreated())
			{
				this.Owner.QueueAction(new Talrora.GameStates.World.Actions.AddPlaceableAction(), new PropertyContainer("centerOnShopItemDefId", this.shopItemDef.Id));
			}
		}

		private void TryConfirmPlaceableEdit()
		{
			// This check is needed because the method is also passed to TrySpendResources as its
			// retry callback and can run after the placeable has moved.
			if ( ! this.placeable.IsValid)
				return;
			// Free paths: an existing object being moved, or a stored copy being placed.
			if (this.shopItemDef == null || this.hasPlaceableInStorage)
			{
				this.ConfirmPlaceableEdit();
				return;
			}
			
			// Both costs are adjusted by ShopManager for the item's category before they are
			// checked.
			var coinCost    = ShopManager.GetModifiedCost(this.shopItemDef.CoinCost, this.shopItemDef.Category);
			var premiumCost = ShopManager.GetModifiedCost(this.shopItemDef.PremiumCurrencyCost, this.shopItemDef.Category);
			
			// Coin cost wins: premium cost alone is checked only when the coin cost is 0. For
			// example, coins 0 and premium 5 with only 3 premium available cancels the edit.
			if (coinCost > 0)
			{
				// The two trailing callbacks are the retry path (this method again) and the cancel
				// path.
				if (!UIUtil.TrySpendResources(
					coinCost,
					premiumCost,
					null,
					UIUtil.MissingResourceIntention.BUY_MISSING,
					this.shopItemDef.Category,
					this.buildingDef.Id,
					null,
					this.TryConfirmPlaceableEdit,
					this.CancelPlaceableEditAndExitState
				))
				{
					// wait for response (Either cancel or try again when resources were added if there are were not enough resources when making a purchase)
					return;
				}
			}
			else 
			{
				if (premiumCost > 0)
				{
					if (!UIUtil.PremiumCurrencyAvailable(premiumCost))
					{
						this.CancelPlaceableEditAndExitState();
						return; 
					}
				}
			}

			this.ConfirmPlaceableEdit();
		}

		private void ConfirmPlaceableEdit()
		{
			// If the placeable refuses the confirm, nothing is charged and the action stays
			// active.
			if ( ! this.placeable.ConfirmEdit(stateData))
				return;

			// spend shop item purchase cost
			if (this.shopItemDef != null && !this.hasPlaceableInStorage)
			{
				PurchaseShopItemTracking tracking;
				
				var coinCost    = ShopManager.GetModifiedCost(this.shopItemDef.CoinCost, this.shopItemDef.Category);
				var premiumCost = ShopManager.GetModifiedCost(this.shopItemDef.PremiumCurrencyCost, this.shopItemDef.Category);
				
				// Only one currency is charged: coins when positive, otherwise premium.
				if (coinCost > 0)
				{
					tracking = new PurchaseShopItemTracking(
						this.placeable.Building.Model.BuildingDef.Id,
						1,
						"Coins",
						coinCost,
						this.shopItemDef.Category
					);
					
					PlayerModel.Instance.CurrencyConsume("soft", coinCost, tracking).Apply();
				}
				else if (premiumCost > 0)
				{
					tracking = new PurchaseShopItemTracking(
						this.placeable.Building.Model.BuildingDef.Id,
						1,
						"Gems",
						premiumCost,
						this.shopItemDef.Category
					);
					
					PlayerModel.Instance.CurrencyConsume("premium", premiumCost, tracking).Apply();
				}
				
				// Each purchase also adds a building-storage inventory entry for this building
				// definition.
				InventoryManager.AddBuildingStorageInventoryItem(this.placeable.Building.Model.BuildingDef.Id).Apply();
			}

			if (this.placeable.Building != null)
			{
				// A stored copy goes straight to Idling instead of starting construction.
				if (this.hasPlaceableInStorage)
				{
					this.placeable.Building.Model.BuildingState = BaseBuildingModel.BuildingStates.Idling;
				}
				
				this.placeable.Building.Placed();

				if (this.shopItemDef != null && this.placeable.Building != null)
				{
					// A purchase with build time hands off to ManageConstructingBuildingAction and
					// does not complete here; other shop placements queue the shop to open again.
					if (!this.hasPlaceableInStorage && this.placeable.Building.Model.BuildingDef.BuildTimeRequirement > 0)
					{
						this.stateMachine.ChangeState(
							new Talrora.GameStates.World.Actions.ManageConstructingBuildingAction(), 
							new PropertyContainer("building", this.placeable.Building), false
						);

						GlobalEventDispatcher.DispatchEvent("BUILDING_PLACED_IN_WORLD", placeable.Building.Model.Id);

						return; // do not complete. Handling by ManageConstructingBuildingAction
					}
					else if (this.shopItemDef != null)
					{
						this.Owner.QueueAction(new Talrora.GameStates.World.Actions.AddPlaceableAction(), new PropertyContainer("centerOnShopItemDefId", this.shopItemDef.Id));
					}
				
					GlobalEventDispatcher.DispatchEvent("BUILDING_PLACED_IN_WORLD", placeable.Building.Model.Id);
				}
			}

			this.Complete();
		}

		private void CancelPlaceableEditAndExitState()
		{
			if (this.shopItemDef != null)
			{
				GlobalEventDispatcher.DispatchEvent("PLACEABLE_SHOP_ITEM_CANCELED", this.shopItemDef.BuildingId);
			}
			
			// Ends the edit by dispatching the same event name that OnStateMachineEvent handles
			// with cancel and Complete.
			this.Owner.Container.DispatchEvent("cancel_placeable_edit_event");
		}

		/// <summary>
		/// Same body as CancelPlaceableEditAndExitState, with a BasePopup parameter so it fits a
		/// popup callback signature.
		/// </summary>
		private void CancelPlaceableEditAndExitStateFromPopup(BasePopup popup = null)
		{
			if (this.shopItemDef != null)
			{
				GlobalEventDispatcher.DispatchEvent("PLACEABLE_SHOP_ITEM_CANCELED", this.shopItemDef.BuildingId);
			}
			
			this.Owner.Container.DispatchEvent("cancel_placeable_edit_event");
		}

		/// <summary>
		/// Setting this to false makes Clicked events neither confirm nor cancel the edit.
		/// </summary>
		public bool HandleClick
		{
			get { return this.handleClick; }
			set { this.handleClick = value; }
		}
	}
}
