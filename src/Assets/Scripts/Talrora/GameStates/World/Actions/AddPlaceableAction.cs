/*
 * Opens the placeable shop in the world view, hides the HUD buttons and quest log, and waits for
 * the player to pick an item. When an item is chosen, it creates the placeable and records where
 * the pointer ray meets the grid. It then hands the placeable, the shop item id and a storage flag
 * to EditPlaceableAction. A click reaching this action, or the back button, closes the shop with
 * no selection and completes once the close finishes. On exit it unsubscribes from the shop,
 * closes or only hides the shop depending on the chosen item, and shows the HUD again.
 */
namespace Talrora.GameStates.World.Actions
{
	using UnityEngine;
	using Core;
	using Talrora.Utils;
	using Talrora.DataModel;
	using Talrora.Managers;
	using Talrora.GameStates.World.Buildings;

	public class AddPlaceableAction : BaseAction
	{
		/// <summary>
		/// Set when a non-decoration item is chosen, so OnExit closes the shop with a selection.
		/// </summary>
		private bool closePlaceableShopOnExit;
		/// <summary>
		/// Set when a decoration item is chosen, so OnExit only hides the shop instead of closing
		/// it.
		/// </summary>
		private bool hidePlaceableShopOnExit;

		public AddPlaceableAction() : base()
		{
			this.handlesWorldDrag				= true;
			this.handlesWorldZoom				= true;
			this.handlesPlaceableSelection	 	= false;
			this.handlesBuildingSelection 		= false;
			this.handlesCellSelection 			= false;
		}

		public override void OnEnter()
		{
			base.OnEnter();

			Owner.Container.HideButtons();
			Owner.Container.HideQuestLog();
			// Bit mask that selects only the "Grid" layer, so the raycast in
			// OnPlaceableItemSelected ignores every other collider.
			gridLayerMask = 1 << LayerMask.NameToLayer("Grid");

			Owner.Container.ShowPlaceableShop(stateData);
			// Removed again in OnExit, so the shop stops calling into this action once it has
			// ended.
			Owner.Container.PlaceableShop.ItemSelectedEvent += OnPlaceableItemSelected;
		}

		private void OnPlaceableItemSelected(PlaceableShopItem placeableShopItem, PlaceableDef placeableDef)
		{
			Placeable placeable;
			PlaceableModel placeableModel;

			PlaceableManager.CreatePlaceable(placeableDef, out placeable, out placeableModel, null);
			// If creation fails, this action is popped and no edit state is started.
			if (placeable == null)
			{
				this.stateMachine.PopState();
				return;
			}
			
			placeable.Init(placeableModel, null);
			
			PropertyContainer propertyContainer = new PropertyContainer();

			InputManager.Instance.Focus();
			
			Ray ray = WorldCamera.ActiveInstance.Camera.ScreenPointToRay(InputManager.Instance.LastPosition);

			RaycastHit rayCastHit;
			// 1u << 31 gives 2147483648, an effectively unbounded ray length.
			const float RAY_CAST_MAX_DISTANCE = 1u << 31;
			// On a miss no "startPosition" is added, and EditPlaceableAction leaves the placeable
			// where it was created.
			if (Physics.Raycast(ray, out rayCastHit, RAY_CAST_MAX_DISTANCE, this.gridLayerMask))
			{
				propertyContainer.Add("startPosition", rayCastHit.point);
			}
			
			// Only the exact type string "decoration" takes the hide path; every other building
			// type closes the shop.
			if (placeableDef.BuildingType == "decoration")
			{
				this.hidePlaceableShopOnExit = true;
			}
			else
			{
				this.closePlaceableShopOnExit = true;
			}
			
			// True when the player already owns at least one stored, unplaced copy, which makes
			// EditPlaceableAction skip the purchase charge.
			bool hasPlaceableInStorage = placeableShopItem.ShopItemVO.TotalStoredNotPlaced > 0;
			    
			propertyContainer.Add("placeable", placeable);
			propertyContainer.Add("placeableShopItemDefId", placeableShopItem.ShopItemVO.ShopItemDef.Id);
			propertyContainer.Add("hasPlaceableInStorage", hasPlaceableInStorage);
			
			this.stateMachine.ChangeState(new Talrora.GameStates.World.Actions.EditPlaceableAction(), propertyContainer, false);
		}

		public override void OnInputEvent(InputEvents inputEvent, InputManager.InputEventInfo inputEventInfo)
		{
			base.OnInputEvent(inputEvent, inputEventInfo);
			
			if ( ! handlesInput)
				return;
			
			switch (inputEventInfo.EventType)
			{
				case InputEvents.Clicked:
					// Complete runs from the close callback, so the action ends only after the
					// shop has finished closing.
					this.Owner.Container.ClosePlaceableShop(shopItemSelected: false, onCloseCompleteCallback: () => this.Complete());
					break;
			}
		}
		
		public override bool HandleBackButton()
		{
			// The back press is consumed only while this action handles input; otherwise false
			// lets other handlers see it.
			if (handlesInput)
			{
				this.Owner.Container.ClosePlaceableShop(shopItemSelected: false, onCloseCompleteCallback: () => this.Complete());
				return true;
			}
			
			return false;
		}

		public override void Resume()
		{
			base.Resume();
			
			// Hides the HUD again when this action becomes active after another action.
			Owner.Container.HideButtons();
			Owner.Container.HideQuestLog();
		}

		public override void OnExit()
		{
			this.Owner.Container.PlaceableShop.ItemSelectedEvent -= OnPlaceableItemSelected;

			// The close flag is checked first. When no item was chosen, neither flag is set, and
			// the shop is left to the close already started by a click or the back button.
			if (this.closePlaceableShopOnExit)
			{
				Owner.Container.ClosePlaceableShop(shopItemSelected: this.closePlaceableShopOnExit);
			}
			else if (this.hidePlaceableShopOnExit)
			{
				Owner.Container.HidePlaceableShop();
			}
			
			Owner.Container.ShowButtons();
			Owner.Container.ShowQuestLog();
			
			base.OnExit();
		}
	}
}
