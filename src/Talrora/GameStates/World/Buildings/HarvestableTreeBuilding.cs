/*
 * Runs a tree building whose fruit grows on a timer and is then picked one collectible at a time.
 * Growth state and start time live on the model, so Init and OnApplicationFocus recompute progress
 * from the server clock in FastForwardGrowth. LateUpdate moves the tree from not_grown to growing
 * at the halfway mark, and the world timer calls OnGrowthComplete at the end, which makes every
 * collectible pickable. TryCollectGood grants the good for each pick and restarts growth once no
 * pickable collectible is left. The growth timer is tracked only by its id on the model, and the
 * GrowthTimer setter destroys the old timer whenever that id changes.
 */
using System;
using System.Collections.Generic;
using Core;
using UnityEngine;
using Talrora.DataModel;
using Talrora.DataModel.Buildings;
using Talrora.Managers;
using Talrora.UI;
using Talrora.UI.State;
using Talrora.Analytics;
using Talrora.Tracking;

namespace Talrora.GameStates.World.Buildings
{
	public class HarvestableTreeBuilding : BaseBuilding
	{
		public const int NUM_HARVESTABLES = 5;
		private UIStateController uiStateController;
		private HarvestableTreeCollectible[] collectibles;
		private GoodsDef harvestableGoodDef;

		/// <summary>
		/// Last state sent to the UI controller, kept so repeated state changes can be skipped.
		/// </summary>
		private string currentUIState = null;
		/// <summary>
		/// Lets a newly placed tree run its growth logic only after construction has started
		/// growth.
		/// </summary>
		private bool startedGrowing = false;

		public Action GrowthCompleteEvent;
		public Action AllGoodsCollectedEvent;

		public override void Init(BaseBuildingModel model, string buildingType, bool isNewBuilding)
		{
			base.Init(model, buildingType, isNewBuilding);

			uiStateController = transform.FindChild("Meshes/Mesh/ExtraPrefabs").GetComponent<UIStateController>();

			// Includes inactive children. Their order must match the saved collectible models,
			// because the two are paired by index below.
			collectibles = GetComponentsInChildren<HarvestableTreeCollectible>(true);
			
			if(!isNewBuilding)
			{
				// On a count mismatch the collectibles keep a null model, so their view and state
				// calls do nothing.
				if(collectibles.Length != Model.CollectibleModels.Count)
				{
					logger.Error("Building {0} has an invalid amount of collectibles.", Model.Id);
				}
				else
				{
					for(int i = 0; i < collectibles.Length; ++i)
					{
						HarvestableTreeCollectibleModel model2 = Model.CollectibleModels[i];
						collectibles[i].Init(ref model2);
					}
				}
			}
			
			List<GoodsDef> goodsFromBuildingsGroup = GoodsManager.GetGoodsDefsForBuildingGroup(model.BuildingDef.GroupId);
			// A group with zero goods or several goods stops Init here. This leaves
			// harvestableGoodDef null and skips the view refresh and the fast-forward.
			if(goodsFromBuildingsGroup.Count != 1)
			{
				logger.Error("Tree {0} has an invalid number harvestable goods defined. There should only be 1", model.BuildingDef.Id);
				return;
			}
			else
			{
				harvestableGoodDef = goodsFromBuildingsGroup[0];
			}

			for(int i = 0; i < collectibles.Length; ++i)
			{
				collectibles[i].UpdateView();
			}

			// New buildings start growth from OnBuildingConstructed instead.
			if (!isNewBuilding)
			{
				FastForwardGrowth();
			}
		}

		/// <summary>
		/// Regaining focus catches up on growth that happened while the application was unfocused.
		/// </summary>
		void OnApplicationFocus(bool focus)
		{
			if(focus)
			{
				FastForwardGrowth();
			}
		}

		/// <summary>
		/// Restarts a full growth cycle from now: the timer gets the whole modified build time, and
		/// every collectible is hidden.
		/// </summary>
		private void StartGrowth()
		{
			startedGrowing = true;
			
			Model.GrowingState = HarvestableTreeBuildingModel.GrowingStates.not_grown;
			Model.StartTimestamp = ServerTimestampManager.NowTimestamp;

			DestroyGrowthTimer();
			CreateGrowthTimer(GetModifiedBuildTime(harvestableGoodDef.BaseTimeToBuild), OnGrowthComplete);
			UpdateCollectiblesState(HarvestableTreeCollectibleModel.CollectibleStates.NOT_COLLECTIBLE);
			UpdateUIState(Model.GrowingState.ToString());
		}

		private void FastForwardGrowth()
		{
			// Also returns on a new tree whose construction has not started growth yet.
			if (Model == null || (isNewBuilding && !startedGrowing))
			{
				return;
			}

			if(Model.GrowingState == HarvestableTreeBuildingModel.GrowingStates.ready_to_harvest)
			{
				UpdateUIState(Model.GrowingState.ToString());
				return;
			}

			long buildTime = GetModifiedBuildTime(harvestableGoodDef.BaseTimeToBuild);
			long timeSinceStart = ServerTimestampManager.NowTimestamp - Model.StartTimestamp;
			// Example: a build time of 600 with 450 elapsed gives 0.75. The state becomes growing,
			// and a timer for the remaining 150 is created.
			float growthProgress = (float)timeSinceStart / (float)buildTime;

			// When elapsed time reaches or passes the build time, growth completes at once without
			// creating a timer.
			if(growthProgress >= 1f)
			{
				OnGrowthComplete(null);
				return;
			}

			if(growthProgress >= 0.5f)
			{
				Model.GrowingState = HarvestableTreeBuildingModel.GrowingStates.growing;
			}
			else
			{
				Model.GrowingState = HarvestableTreeBuildingModel.GrowingStates.not_grown;
			}
			
			UpdateUIState(Model.GrowingState.ToString());

			// The old timer is replaced, so the model references only one growth timer.
			DestroyGrowthTimer();
			CreateGrowthTimer(buildTime - timeSinceStart, OnGrowthComplete);
		}

		private void UpdateCollectiblesState(HarvestableTreeCollectibleModel.CollectibleStates state)
		{
			foreach(HarvestableTreeCollectible collectible in collectibles)
			{
				collectible.UpdateCollectedState(state);
			}
		}

		private void CreateGrowthTimer(long interval, Action<string> completeCallback)
		{
			GrowthTimer = WorldTimerManager.CreateTimer(interval, completeCallback);
		}

		private void DestroyGrowthTimer()
		{
			GrowthTimer = null;
		}

		/// <summary>
		/// Skips the remaining time by completing growth at once; OnGrowthComplete destroys the
		/// timer.
		/// </summary>
		public void RushGrowth()
		{
			OnGrowthComplete(null);
		}

		//This returns true when it should trigger animations/states
		public bool TryCollectGood(HarvestableTreeCollectible collectible)
		{
			if (collectible.CollectibleModel.CollectibleState == HarvestableTreeCollectibleModel.CollectibleStates.NOT_COLLECTIBLE)
				return false;

			//Check if storage is full
			if(InventoryManager.GetStorageInventoryCount("goods") + harvestableGoodDef.ProducedItemsGranted > PlayerModel.Instance.GoodsStorageCapacity)
			{
				// Storage counts as full when the grant would push the goods count past capacity.
				// For example, 48 stored plus 3 granted against a capacity of 50 is 51, so the
				// storage-full widget opens and nothing is collected.
				StorageBuildingUpgradeManager.ShowStorageFullWidget(collectible.transform.position, BuildingManager.GoodsStorageBuilding);
				return false;
			}
			
			// The inventory grant, both tracking calls and the doober flying from the collectible
			// to the storage icon all use ProducedItemsGranted.
			IDeltaContext delta = InventoryManager.AddInventoryItem(harvestableGoodDef.Id, harvestableGoodDef.ProducedItemsGranted, new InventoryItemAddTracking(harvestableGoodDef.Id, harvestableGoodDef.ProducedItemsGranted, Model.BuildingDef.BuildingType, "Collect"));
			ActionTracker.Track(ActionTracker.ConstructPath(new string[] { harvestableGoodDef.Id, "harvestablegoodcollected" }), harvestableGoodDef.ProducedItemsGranted);
			ActionTracker.Track("totalcropsharvested", harvestableGoodDef.ProducedItemsGranted);
			DooberManager.Instance.AddGoodsDoober(harvestableGoodDef.Id, delta, new Dictionary<string, object>() { { "itemid", harvestableGoodDef.Id }, { "itemquantity", harvestableGoodDef.ProducedItemsGranted } }, harvestableGoodDef.IconAssetId, DooberManager.WorldSpaceToUISpace(collectible.transform.position), WorldUI.Instance.GoodsStorageIcon);

			//Set that collectible as Not Collectible, but keep state as it was.
			//Reset the branch state (will be fixed after all goods are collected.
			collectible.UpdateCollectedState(HarvestableTreeCollectibleModel.CollectibleStates.NOT_COLLECTIBLE);

			// StartGrowth runs before the event fires, so listeners already see the new growth
			// cycle.
			if(AllCollectiblesCollected())
			{
				StartGrowth();

				if(AllGoodsCollectedEvent != null)
				{
					AllGoodsCollectedEvent();
				}
			}

			return true;
		}

		/// <summary>
		/// Returns true once no collectible is in the COLLECTIBLE state, and also when there are no
		/// collectibles at all.
		/// </summary>
		private bool AllCollectiblesCollected()
		{
			foreach(HarvestableTreeCollectible collectible in collectibles)
			{
				if(collectible.CollectibleModel.CollectibleState == HarvestableTreeCollectibleModel.CollectibleStates.COLLECTIBLE)
					return false;
			}
			return true;
		}

		/// <summary>
		/// A new tree first gets its collectible models here, when construction ends. The models
		/// must exist before StartGrowth updates the collectibles.
		/// </summary>
		protected override void OnBuildingConstructed(string timerId)
		{
			FinishConstruction();
			InitializeCollectibles();
			StartGrowth();
		}

		private void InitializeCollectibles()
		{
			foreach(HarvestableTreeCollectible collectible in collectibles)
			{
				// Each collectible's model is created from its object name.
				HarvestableTreeCollectibleModel model = Model.CreateCollectibleModel(collectible.name);
				collectible.Init(ref model);
			}
		}

		/// <summary>
		/// Only the step from not_grown to growing is checked each frame; the end of growth is left
		/// to the timer callback.
		/// </summary>
		void LateUpdate()
		{
			if (Model == null || (isNewBuilding && !startedGrowing))
			{
				return;
			}

			if(Model.GrowingState != HarvestableTreeBuildingModel.GrowingStates.not_grown)
			{
				return;
			}
			
			long buildTime = GetModifiedBuildTime(harvestableGoodDef.BaseTimeToBuild);
			long timeSinceStart = ServerTimestampManager.NowTimestamp - Model.StartTimestamp;
			float growthProgress = (float)timeSinceStart / (float)buildTime;

			if(growthProgress >= 0.5f)
			{
				Model.GrowingState = HarvestableTreeBuildingModel.GrowingStates.growing;
				UpdateUIState(Model.GrowingState.ToString());
			}
		}

		private void UpdateUIState(string newState)
		{
			// Skips repeated states. The state is stored only when a controller exists, so without
			// one every call retries.
			if(currentUIState == newState)
			{
				return;
			}
			if(uiStateController != null)
			{
				uiStateController.ChangeState(newState);
				currentUIState = newState;
			}
		}

		/// <summary>
		/// The timer id is not used, which is why RushGrowth and FastForwardGrowth pass null.
		/// </summary>
		private void OnGrowthComplete(string timerId)
		{
			DestroyGrowthTimer();
			Model.GrowingState = HarvestableTreeBuildingModel.GrowingStates.ready_to_harvest;
			UpdateCollectiblesState(HarvestableTreeCollectibleModel.CollectibleStates.COLLECTIBLE);
			UpdateUIState(Model.GrowingState.ToString());

			if(GrowthCompleteEvent != null)
			{
				GrowthCompleteEvent();
			}
		}

		/// <summary>
		/// True only while a growth timer exists and the fruit is not yet ready.
		/// </summary>
		public bool IsGrowing
		{
			get
			{
				return GrowthTimer != null &&
					(Model.GrowingState == HarvestableTreeBuildingModel.GrowingStates.not_grown || Model.GrowingState == HarvestableTreeBuildingModel.GrowingStates.growing);
			}
		}

		public int GetModifiedBuildTime(int baseBuildTime)
		{
			// The bonus-modified time is clamped so it never goes below zero.
			return Math.Max(0, KittenBonusManager.GetCeiledBonusModifiedItemValue(baseBuildTime, "kitten-bonus-prod-farm-tree"));
		}

		// PROPERTIES
		public HarvestableTreeBuildingModel Model
		{
			get
			{
				return model as HarvestableTreeBuildingModel;
			}
		}

		public GoodsDef HarvestableGoodDef
		{
			get
			{
				return harvestableGoodDef;
			}
		}

		public HarvestableTreeCollectible[] Collectibles
		{
			get
			{
				return collectibles;
			}
		}

		public WorldTimerManager.WorldTimer GrowthTimer
		{
			// Resolves the timer through the id stored on the model.
			get { return WorldTimerManager.GetTimer(Model.GrowthTimerId); }
			set
			{
				// Setting null, or a timer with a different id, destroys the stored timer first.
				// The model then keeps the new id, or an empty string for null.
				if(!string.IsNullOrEmpty(Model.GrowthTimerId) && (value == null || value.Id != Model.GrowthTimerId))
				{
					WorldTimerManager.DestroyTimer(Model.GrowthTimerId);
				}

				Model.GrowthTimerId = value != null ? value.Id : string.Empty;
			}
		}
	}
}
