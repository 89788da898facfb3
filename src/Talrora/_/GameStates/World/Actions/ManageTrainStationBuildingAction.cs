/*
 * Runs the train-station interaction: it selects a train car, focuses the camera on it, and shows
 * a loading panel through which the player fills, trashes or refreshes that car's order or steps
 * to another car with arrow buttons. Tapping a car on a non-REQUEST train collects its reward into
 * goods or building-materials storage instead, unless that would overflow storage.
 * SelectedTrainCar is the shared state; its setter deselects the old car and unhooks its cooldown
 * event before selecting the new one. Filling a car starts a crate animation whose completion
 * spawns reward doobers and sends the train off once it is filled and no fill animation remains.
 * Station-arrival handlers subscribed in OnEnter are removed in OnExit.
 */
using Talrora.Characters;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using Talrora.Utils;
using Talrora.DataModel;
using Talrora.Analytics;
using UnityEngine;
using System.Collections.Generic;
using System;
using Core;
using Core.AssetManager;

namespace Talrora.GameStates.World.Actions
{
	/// Handles behavior for a train station; fulfilling open orders and the like
	public class ManageTrainStationBuildingAction : ManageBuildingAction
	{
		/// <summary>
		/// Null when the managed building is not a TrainStationBuilding, because the cast uses as.
		/// </summary>
		public TrainStationBuilding Building { get { return building as TrainStationBuilding; } }

		private WorldTrainCar selectedTrainCar;
		private NewOrderSystemLoadingPanel loadingPanel;
		/// <summary>
		/// Every car of every train, in WorldTrains enumeration order; arrow navigation walks it as
		/// a ring.
		/// </summary>
		private List<WorldTrainCar> allTrainCars = new List<WorldTrainCar>();
		/// <summary>
		/// Used both when first placing the panel and when overlaying it on a crate position.
		/// </summary>
		private Vector3 loadingPanelOffset = new Vector3(0f, 0.4f);

		private float carTargetCameraDuration;
		
		public ManageTrainStationBuildingAction() : base() { }
		
		#region ManageBuildingAction overrides
		
		public override void OnEnter()
		{
			// Cleared before base.OnEnter runs; the camera here goes to the selected car rather
			// than the building.
			focusCameraOnBuilding = false;
			handlesBuildingSelection = false;
			
			base.OnEnter();

			carTargetCameraDuration = WorldCamera.ActiveInstance.DefaultTweenDuration;
			// Assigning through the property calls Selected() on the car passed in stateData.
			SelectedTrainCar = stateData.Get<WorldTrainCar>("trainCar");

			foreach (WorldTrain worldTrain in WorldTrainsManager.Instance.WorldTrains.Values)
			{
				// Matched by the unsubscribe loop in OnExit.
				worldTrain.ReachedTrainStationEvent += OnTrainReachedStation;
			}

			// if there are no trains visible, complete yourself. This should never happen from 2d, but can happen from a notification from the push push orb
			if( UntimedOrdersManager.GetTrainModels().Count == 0 )
			{
				Complete();
				return;
			}

			if (SelectedTrainCar != null)
			{
				// A car on a REWARD train cannot be loaded, so the action ends after either a
				// jiggle or a collection attempt.
				if (SelectedTrainCar.ParentTrain.TrainModel.TrainState == TrainModel.TrainStates.REWARD)
				{
					// we're tapping on a train that's leaving with a reward, so either...
					if (SelectedTrainCar.ParentTrain.TrainCarFillAnimsInProgress > 0)
					{
						// ...play an anim if the car is still jumping into view
						SelectedTrainCar.Crate.PlayAnimation("Jiggle");
						Complete();
						return;
					}
					else
					{
						// ...or collect the reward/complete the action
						TryHandleRewardCollection();
						Complete();
						return;
					}
				}
				else if (SelectedTrainCar.ParentTrain.TrainModel.TrainState == TrainModel.TrainStates.REQUEST)
				{
					// we're tapping on a train that's leaving with an order, so just jiggle the car to indicate that it cannot be selected
					if (SelectedTrainCar.TrainCarModel.Filled)
					{
						SelectedTrainCar.Crate.PlayAnimation("Jiggle");
						Complete();
						return;
					}
				}
			}
			else
			{
				Complete();
			}
			
			// For a car that can still be loaded, the HUD is hidden, the camera moves to the car,
			// the panel is built for its order, and the car ring is cached for arrow navigation.
			Owner.Container.HideHud(false, true, false);
			
			TargetSelectedTrainCar();
			
			InitializeLoadingPanel();

			CacheAllTrainCars();
		}
		
		public override void OnExit()
		{
			base.OnExit ();
			
			DestroyLoadingPanel();
			SelectedTrainCar = null;

			foreach (WorldTrain worldTrain in WorldTrainsManager.Instance.WorldTrains.Values)
			{
				worldTrain.ReachedTrainStationEvent -= OnTrainReachedStation;
			}
		}

		/// <summary>
		/// Deselects the car and drops its cooldown subscription; OnExit reaches this by assigning
		/// SelectedTrainCar = null.
		/// </summary>
		private void CleanupSelectedTrainCar()
		{
			if (selectedTrainCar != null)
			{
				selectedTrainCar.Deselected();
				selectedTrainCar.TrashedOrderCooldownCompleteEvent -= OnTrashedOrderCooldownComplete;
				selectedTrainCar = null;
			}
		}

		public override void OnInputEvent( InputEvents inputEvent, InputManager.InputEventInfo inputEventInfo )
		{
			// When handlesInput is false, the event is ignored entirely, the base handler
			// included.
			if (!handlesInput) return;
			
			switch (inputEvent)
			{
			case InputEvents.Clicked:
				RaycastHit raycastHit;
				// Only colliders on the TrainStation layer count; a tap hitting none of them ends
				// the action.
				if (!RaycastUtils.TryRaycastLayer(1 << LayerMask.NameToLayer("TrainStation"), inputEventInfo.Position, out raycastHit))
				{
					Complete();
					return;
				}
				
				WorldTrainCar trainCar = raycastHit.transform.GetComponent<WorldTrainCar>();
				// A hit without a WorldTrainCar, or a car without an order model, also ends the
				// action.
				if (trainCar == null || trainCar.TrainCarModel == null)
				{
					Complete();
					return;
				}

				// if we tap on a train that's waiting for orders...
				if(trainCar.ParentTrain.TrainModel.TrainState == TrainModel.TrainStates.REQUEST)
				{
					// ...and it hasn't already been filled...
					if (!trainCar.TrainCarModel.Filled)
					{
						// ...select the train car and show the loading panel
						SelectedTrainCar = trainCar;
						TargetSelectedTrainCar();
						InitializeLoadingPanel();
						return;
					}
					else
					{
						// ...or jiggle it if it's already been filled
						trainCar.Crate.PlayAnimation("Jiggle");
					}
				}
				// or if we tap on one waiting for rewards, and it's not in the process of filling...
				else if (trainCar.ParentTrain.TrainCarFillAnimsInProgress == 0 && !trainCar.TrainCarModel.RewardCollected)
				{
					// try to collect the reward
					SelectedTrainCar = trainCar;
					TryHandleRewardCollection();
					Complete();
					return;
				}
				// A jiggle or an ignored tap breaks out so the base handler still sees the click.
				break;
			}
			
			base.OnInputEvent (inputEvent, inputEventInfo);
		}

		private void UpdateLoadingPanelArrowButtons()
		{
			if( loadingPanel == null )
				return;
			
			// Arrows need at least two unfilled cars; this count covers every train, whether or
			// not it is stopped at the station.
			if( GetNumFillableTrainCars() > 1 )
			{
				loadingPanel.EnableArrowButtons( true );
			}
			else
			{
				loadingPanel.EnableArrowButtons( false );
			}
		}
		
		#endregion
		
		private void TargetSelectedTrainCar()
		{
			if (SelectedTrainCar == null)
			{
				return;
			}

			// Removing before adding keeps one subscription per car when the same car is targeted
			// repeatedly.
			SelectedTrainCar.TrashedOrderCooldownCompleteEvent -= OnTrashedOrderCooldownComplete;
			SelectedTrainCar.TrashedOrderCooldownCompleteEvent += OnTrashedOrderCooldownComplete;

			WorldCamera.ActiveInstance.FocusOnTarget(SelectedTrainCar.Crate.transform.position, -1f, carTargetCameraDuration);
		}
		
		private WorldTrainCar GetFirstSelectableTrainCar()
		{
			foreach (WorldTrain worldTrain in WorldTrainsManager.Instance.WorldTrains.Values)
			{
				if (worldTrain.TrainModel.TrainState == TrainModel.TrainStates.REWARD)
				{
					continue;
				}

				foreach (WorldTrainCar trainCar in worldTrain.TrainCars)
				{
					if (IsTrainCarAutoSelectable(trainCar))
					{
						return trainCar;
					}
				}
			}
			return null;
		}

		private int GetNumFillableTrainCars()
		{
			int count = 0;
			foreach (WorldTrain worldTrain in WorldTrainsManager.Instance.WorldTrains.Values)
			{
				foreach (WorldTrainCar trainCar in worldTrain.TrainCars)
				{
					if( trainCar.TrainCarModel != null && !trainCar.TrainCarModel.Filled )
					{
						count++;
					}
				}
			}
			return count;
		}

		private bool IsTrainCarAutoSelectable(WorldTrainCar trainCar)
		{
			// Arrow navigation accepts a car only if it has an order, its train is not in REWARD
			// state, the order is unfilled, and the train is stopped at the station.
			if (trainCar.TrainCarModel == null || trainCar.ParentTrain.TrainModel.TrainState == TrainModel.TrainStates.REWARD || trainCar.TrainCarModel.Filled || !trainCar.ParentTrain.StoppedAtTrainStation)
			{
				return false;
			}

			return true;
		}

		/// Tries to give the player their reward for the passed in train car order
		private void TryHandleRewardCollection()
		{
			if (SelectedTrainCar == null)
			{
				return;
			}

			// The reward item's storage type picks the capacity: "goods" maps to goods storage,
			// and every other type maps to building-materials storage.
			ItemDef item = ItemManager.GetItemDef<ItemDef>(SelectedTrainCar.TrainCarModel.RewardId);
			int inventoryCount = (int)InventoryManager.GetStorageInventoryCount(item.StorageType);
			int numRewards = 1;

			int buildingStorageMax;
			StorageBuilding storageBuilding;
			Transform storageIconTransform;
			Action reshowStorageIconAction;

			if (item.StorageType == "goods")
			{
				buildingStorageMax = PlayerModel.Instance.GoodsStorageCapacity;
				storageBuilding = BuildingManager.GoodsStorageBuilding;
				storageIconTransform = WorldUI.Instance.GoodsStorageIcon;
				reshowStorageIconAction = WorldUI.Instance.ShowGoodsStorageIcon;
			}
			else
			{
				buildingStorageMax = PlayerModel.Instance.BuildingMaterialsStorageCapacity;
				storageBuilding = BuildingManager.BuildingMaterialsStorageBuilding;
				storageIconTransform = WorldUI.Instance.BuildingMaterialsStorageIcon;
				reshowStorageIconAction = WorldUI.Instance.ShowBuildingMaterialsStorageIcon;
			}

			// check to see if you gain more items than you can store
			if (inventoryCount + numRewards > buildingStorageMax)
			{
				StorageBuildingUpgradeManager.ShowStorageFullWidget(SelectedTrainCar.Crate.transform.position, storageBuilding, null);
				return;
			}

			// reshow the storage icon just in case it was hidden
			reshowStorageIconAction();

			// Setting the flag makes later taps on this car fail the RewardCollected check in
			// OnInputEvent.
			SelectedTrainCar.TrainCarModel.RewardCollected = true;
			SelectedTrainCar.Crate.CollectReward();

			IDeltaContext deltaContext = InventoryManager.AddTrainOrderInventoryItem(SelectedTrainCar.TrainCarModel.RewardId, numRewards, BuildingManager.TrainStationBuilding.Model.BuildingDef, selectedTrainCar.TrainCarModel.GetTrackingSource());

			Vector3 doobersStartPosition = DooberManager.WorldSpaceToUISpace(SelectedTrainCar.Crate.transform.position);

			// show a doober for each item
			Dictionary<string, object> doobersData = new Dictionary<string, object>
			{
				{ "itemid", SelectedTrainCar.TrainCarModel.RewardId }
			};
			DooberManager.Instance.AddGoodsDoober(item.Id, deltaContext, doobersData, item.IconAssetId, doobersStartPosition, storageIconTransform, null, -1);

			// tell the train to transit out
			if (SelectedTrainCar.TrainCarModel.TrainModel.AllRewardsAccepted)
			{
				SelectedTrainCar.ParentTrain.SendOffRewardTrain();
			}
		}

		private void InitializeLoadingPanel()
		{
			if (SelectedTrainCar == null)
			{
				return;
			}

			// The panel is created once and reused; later calls only re-init it for the current
			// car.
			if (loadingPanel == null)
			{
				GameObject loadingPanelGO = AssetManager.Instance.Instantiate<GameObject>(NewOrderSystemLoadingPanel.ASSET_ID);
				loadingPanel = loadingPanelGO.GetComponent<NewOrderSystemLoadingPanel>();
				
				loadingPanel.CachedTransform.SetParent(WorldUI.Instance.transform, false);
				Vector3 loadingPanelLocalPos = loadingPanel.CachedTransform.position + loadingPanelOffset;
				loadingPanel.CachedTransform.position = loadingPanelLocalPos;
			}
			
			// Each Init binds the panel's fill, trash, refresh and arrow callbacks to this action
			// and targets the car that is selected at that moment.
			NewOrderSystemLoadingPanel.OrderRequirements orderRequirements = new NewOrderSystemLoadingPanel.OrderRequirements();
			orderRequirements.LoadTarget = SelectedTrainCar.gameObject;
			orderRequirements.OrderModel = SelectedTrainCar.TrainCarModel;
			orderRequirements.OrderFilledCallback = OnTrainCarFilled;
			orderRequirements.OrderTrashedCallback = OnTrainCarOrderTrashed;
			orderRequirements.OrderRefreshedCallback = OnTrainCarOrderRefreshed;
			orderRequirements.LeftArrowClickedCallback = OnSelectPreviousTrainCar;
			orderRequirements.RightArrowClickedCallback = OnSelectNextTrainCar;

			loadingPanel.Init(orderRequirements);

			UpdateLoadingPanelArrowButtons();
		}
		
		/// <summary>
		/// Disposes the panel before destroying its GameObject, then clears the field so
		/// InitializeLoadingPanel builds a new one if called again.
		/// </summary>
		private void DestroyLoadingPanel()
		{
			if (loadingPanel != null)
			{
				loadingPanel.Dispose();
				
				UnityEngine.Object.Destroy(loadingPanel.gameObject);
				loadingPanel = null;
			}
		}

		private void CacheAllTrainCars()
		{
			foreach (WorldTrain worldTrain in WorldTrainsManager.Instance.WorldTrains.Values)
			{
				foreach (WorldTrainCar trainCar in worldTrain.TrainCars)
				{
					allTrainCars.Add(trainCar);
				}
			}
		}

		/// <summary>
		/// Steps through allTrainCars as a ring in searchDirection (+1 or -1) and returns the first
		/// auto-selectable car, or null after a full lap. Example with 4 cars, current at 0,
		/// direction -1: -1 wraps to 3, then 2, then 1, and reaching 0 again returns null.
		/// </summary>
		private WorldTrainCar GetNextSelectableTrainCar(int searchDirection)
		{
			if (selectedTrainCar == null)
			{
				return null;
			}

			int selectedTrainCarIndex = allTrainCars.IndexOf(SelectedTrainCar);

			while (true)
			{
				selectedTrainCarIndex += searchDirection;
				// C#'s % keeps the sign of the left operand, so -1 is wrapped to the last index by
				// hand.
				if (selectedTrainCarIndex < 0)
				{
					selectedTrainCarIndex = allTrainCars.Count - 1;
				}
				else
				{
					selectedTrainCarIndex %= allTrainCars.Count;
				}

				// we've looped back to the same index and didn't find any other possible selections; stay with our current selection
				if (allTrainCars[selectedTrainCarIndex] == SelectedTrainCar)
				{
					return null;
				}

				if (IsTrainCarAutoSelectable(allTrainCars[selectedTrainCarIndex]))
				{
					return allTrainCars[selectedTrainCarIndex];
				}
			}
		}

		private void OnCameraTargetedTrainCar()
		{
			if (loadingPanel == null)
			{
				return;
			}

			NGUIMath.OverlayPosition(loadingPanel.transform, SelectedTrainCar.Crate.transform.position + loadingPanelOffset, WorldCamera.ActiveInstance.Camera, TalroraUICamera.ActiveInstance);
			Vector3 loadingPanelLocalPos = loadingPanel.transform.position;
			loadingPanelLocalPos.z = 0f;
			loadingPanel.transform.position = loadingPanelLocalPos;
			
			loadingPanel.gameObject.SetActive(true);
		}

		/// <summary>
		/// Called by the panel when an order is filled. If this completes the whole train, the
		/// train switches to REWARD at once, before the animation ends; this is why REWARD taps
		/// check TrainCarFillAnimsInProgress.
		/// </summary>
		private void OnTrainCarFilled(GameObject trainCarGO, List<IDeltaContext> rewardContextsToApply)
		{
			WorldTrainCar trainCar = trainCarGO.GetComponent<WorldTrainCar>();

			trainCar.TrainCarModel.Filled = true;
			trainCar.RewardContextsToApply = rewardContextsToApply;
			// Decremented in OnTrainCarFillAnimationComplete; while above zero, taps on a REWARD
			// train jiggle instead of collecting.
			trainCar.ParentTrain.TrainCarFillAnimsInProgress++;

			trainCar.Crate.FillAnimationCompleteEvent += OnTrainCarFillAnimationComplete;
			trainCar.Crate.PlayFillSequence();

			if (trainCar.ParentTrain.TrainModel.Filled)
			{
				trainCar.ParentTrain.TrainModel.TrainState = TrainModel.TrainStates.REWARD;
			}

			Complete();
		}

		private void OnTrainReachedStation()
		{
			// Re-evaluates the arrow buttons each time a train arrives.
			UpdateLoadingPanelArrowButtons();
		}

		private void OnTrainCarFillAnimationComplete(WorldTrainCar trainCar)
		{
			trainCar.Crate.FillAnimationCompleteEvent -= OnTrainCarFillAnimationComplete;

			Vector3 doobersStartPosition = DooberManager.WorldSpaceToUISpace(trainCar.Crate.transform.position);
			
			// XP and soft-currency contexts each get a doober from a randomized start near the
			// crate, and other types get none. Clearing the list keeps the same rewards from being
			// shown twice.
			if (trainCar.RewardContextsToApply != null)
			{
				foreach (IDeltaContext rewardContext in trainCar.RewardContextsToApply)
				{
					if (rewardContext is XpDeltaContext)
					{
						DooberManager.Instance.AddXPDoober(rewardContext, null, "xp-icon", DooberManager.RandomizeUIStartPoint(doobersStartPosition));
					}
					else if (rewardContext is CurrencyDeltaContext)
					{
						DooberManager.Instance.AddSoftCurrencyDoober(rewardContext, null, "soft-currency-icon", DooberManager.RandomizeUIStartPoint(doobersStartPosition), WorldUI.Instance.GetSoftCurrencyIconTransform());
					}
				}

				trainCar.RewardContextsToApply.Clear();
			}

			// The prefix decrement already stores the lowered value, and Math.Max clamps it at
			// zero. Example: 1 becomes 0, and the train is sent off only if its model is also
			// filled.
			trainCar.ParentTrain.TrainCarFillAnimsInProgress = Math.Max(0, --trainCar.ParentTrain.TrainCarFillAnimsInProgress);
			if (trainCar.ParentTrain.TrainModel.Filled && trainCar.ParentTrain.TrainCarFillAnimsInProgress == 0)
			{
				trainCar.ParentTrain.SendOffRequestTrain();
			}
		}

		private void OnTrainCarOrderTrashed(GameObject trainCarGO)
		{
			WorldTrainCar trainCar = trainCarGO.GetComponent<WorldTrainCar>();
			trainCar.TrashedOrderCooldownCompleteEvent += OnTrashedOrderCooldownComplete;
			trainCar.TrashOrder();
			// The panel is re-inited now and again when the trash cooldown ends, through
			// OnTrashedOrderCooldownComplete.
			InitializeLoadingPanel();
		}

		private void OnTrashedOrderCooldownComplete(WorldTrainCar trainCar)
		{
			// Only a cooldown ending on the still-selected car refreshes the panel, and then the
			// handler unhooks itself.
			if (trainCar == SelectedTrainCar)
			{
				trainCar.TrashedOrderCooldownCompleteEvent -= OnTrashedOrderCooldownComplete;
				InitializeLoadingPanel();
			}
		}

		private void OnTrainCarOrderRefreshed(GameObject trainCarGO)
		{
			WorldTrainCar trainCar = trainCarGO.GetComponent<WorldTrainCar>();
			trainCar.RefreshOrder();
			InitializeLoadingPanel();
		}

		private void OnSelectNextTrainCar(GameObject trainCarGO)
		{
			SelectNextTrainCar(1);
		}

		private void OnSelectPreviousTrainCar(GameObject trainCarGO)
		{
			SelectNextTrainCar(-1);
		}

		private void SelectNextTrainCar(int searchDirection)
		{
			WorldTrainCar nextTrainCar = GetNextSelectableTrainCar(searchDirection);
			// When no other car qualifies, the camera and panel stay on the current car.
			if (nextTrainCar == null)
			{
				return;
			}

			SelectedTrainCar = nextTrainCar;
			TargetSelectedTrainCar();
			InitializeLoadingPanel();
		}

		protected override bool ShouldJiggle { get { return false; } }

		public WorldTrainCar SelectedTrainCar
		{
			get { return selectedTrainCar; }
			set
			{
				// Cleanup runs first, so assigning the same car deselects and then reselects it,
				// and assigning null only clears the selection.
				CleanupSelectedTrainCar();

				selectedTrainCar = value;

				if (selectedTrainCar != null)
				{
					selectedTrainCar.Selected();
				}
			}
		}
	}
}
