/*
 * Runs a building that turns queued goods into completed goods, one at a time, on a world timer.
 * QueueGood checks the good and spends its ingredients, then adds it to the model's queue.
 * ProduceNextGood starts a timer for the good at the head of the queue, and ActiveGoodProduced and
 * GoodProduced move the finished good into the completed list and start the next one.
 * FastForwardGoodsProduction rebuilds that chain from the server timestamp when the building
 * begins and when the app regains focus. Completed goods are shown in a spawned GoodsList UI and
 * granted to the inventory by CollectGood or CollectGoods. Rushing spends premium currency to
 * finish the whole queue at once.
 */
using UnityEngine;
using CinemaDirector;
using System.Collections.Generic;
using Core;
using Talrora.DataModel;
using Talrora.DataModel.Buildings;
using Talrora.Managers;
using Talrora.Tracking;
using Talrora.UI;
using Talrora.Utils;
using gs;

namespace Talrora.GameStates.World.Buildings
{
	public class ProductionBuilding : BaseBuilding {

		/// <summary>
		/// Outcomes of QueueGood; the method itself returns only Error, QueueFull,
		/// MissingIngredients or Success.
		/// </summary>
		public enum QueueResults {
			MissingIngredients,
			QueueFull,
			InventoryFull,
			Error,
			Success,
		}
		
		public const string ON_GOOD_QUEUED    = "OnGoodQueued";
		public const string ON_GOOD_COMPLETE = "OnGoodComplete";
		public System.Action<ProductionBuilding, string> OnGoodProduced;
		
		/// <summary>
		/// Id of the good whose timer is running; null while nothing is being timed.
		/// </summary>
		private string activeGoodId;
		/// <summary>
		/// Set when the queue empties while the placeable is being edited, so that
		/// ProductionComplete runs in Placed instead.
		/// </summary>
		private bool resolveProductionPostEditing = false;
		/// <summary>
		/// Spawned by InitCompletedGoodsUI; CanCollectItems and ForceCollectGood dereference it
		/// without a null check.
		/// </summary>
		private GoodsList completedGoodsList;
		
		public Cutscene ProducingCutscene;

		public ProductionBuilding() : base() {}
		
		new static gs.log.Logger logger = gs.LoggerFactory.GetLogger<ProductionBuilding>();
		
		public override void Init(BaseBuildingModel model, string buildingType, bool isNewBuilding)
		{
			base.Init(model, buildingType, isNewBuilding);
			// Registration and UI setup come after base.Init, because InitCompletedGoodsUI reads
			// Model.Id and Model.CompletedGoodIds.
			BuildingManager.RegisterProductionBuilding(this);
			InitCompletedGoodsUI();
		}
		
		public override void Begin()
		{
			base.Begin();
			TryFastForwardProduction();
		}
		
		/// <summary>
		/// Unity message; on regaining focus, production that elapsed meanwhile is replayed from
		/// the stored start timestamp.
		/// </summary>
		private void OnApplicationFocus(bool focus)
		{
			if (focus)
				TryFastForwardProduction();
		}
		
		private void TryFastForwardProduction()
		{
			if(Model != null)
				FastForwardGoodsProduction();
		}

		public override void Dispose()
		{
			// The click handler is removed before the list is disposed and destroyed, and the
			// field is nulled so that AddCompletedGood becomes a no-op afterwards.
			if (this.completedGoodsList != null)
			{
				this.completedGoodsList.GoodsIconClicked -= OnGoodsIconClicked;
				this.completedGoodsList.Dispose();
				GameObject.Destroy(this.completedGoodsList.gameObject);
				this.completedGoodsList = null;
			}
			
			base.Dispose();
		}
		
		public override bool HasItemsToCollect()
		{
			return HasGoodsToCollect();
		}
		
		public override bool CanCollectItems()
		{
			return completedGoodsList.CanCollectGoods();
		}

		
		public override bool TryCollectItems()
		{
			if (HasGoodsToCollect())
			{
				ForceCollectGood();
				return true;
			}
			return base.TryCollectItems();
		}
		
		private bool selected;
		
		/// <summary>
		/// The selected flag stops ProductionComplete from switching the animator to "Collectible"
		/// while the player has the building selected.
		/// </summary>
		public override void Selected()
		{
			base.Selected();
			selected = true;
		}
		
		public override void Deselected()
		{
			base.Deselected();
			selected = false;
		}

		public override void Placed()
		{
			base.Placed();
			
			if(resolveProductionPostEditing == true)
			{
				ProductionComplete();
				resolveProductionPostEditing = false;
			}
		}
		
		/// <summary>
		/// Reads the head of the queue without removing it; GoodProduced dequeues it once the timer
		/// fires. If the good has no definition, it returns false and leaves the state and timer
		/// untouched.
		/// </summary>
		private bool ProduceNextGood()
		{
			if(Model.QueuedGoodIds.Count > 0)
			{
				Model.ProductionStartedTimestamp = ServerTimestampManager.NowTimestamp;
				activeGoodId = Model.QueuedGoodIds[0];
				GoodsDef goodsDef = GoodsManager.GetGoodsDef(activeGoodId);
				if(goodsDef == null)
				{
					activeGoodId = null;
					return false;
				}
				Model.BuildingState = BaseBuildingModel.BuildingStates.Working;
				
				// The timer length is the bonus-adjusted build time, not the base time.
				CreateTimer(GetModifiedGoodsBuildTime(goodsDef), ActiveGoodProduced);
				logger.Info("Producing {0} from building with ID {1}", activeGoodId, Model.Id);
			}
			else
			{
				// With an empty queue, production is closed now, or after editing ends if the
				// placeable is in edit mode.
				if(placeable.Editing)
				{
					resolveProductionPostEditing = true;
				}
				else
				{
					ProductionComplete();
				}
			}
			
			return true;
		}
		
		public bool CanQueueGoods()
		{
			return Model.CanEnqueueGoods();
		}
		
		public override bool IsProducingGoods()
		{
			return model.BuildingState == BaseBuildingModel.BuildingStates.Working;
		}

		public QueueResults QueueGood(string goodsId)
		{
			// Checks run in this order, so a good this building can't make reports Error even when
			// the queue is also full.
			if(Model.ProducableGoodsIds.IndexOf(goodsId) == -1) 
				return QueueResults.Error;
			
			if(!Model.CanEnqueueGoods()) 
				return QueueResults.QueueFull;

			if(!GoodsManager.GoodMeetsIngredientRequirements(goodsId)) 
				return QueueResults.MissingIngredients;

			Model.EnqueueGood(goodsId);
			
			// Ingredients are consumed only after every check has passed and the good is enqueued.
			GoodsManager.ConsumeIngredientsForGood(goodsId, Model.BuildingDef.BuildingType, Model.BuildingDef.Id);
			
			// A count of 1 means the queue was empty before, so no timer is running and one must
			// be started. Otherwise the running chain reaches this good through GoodProduced.
			if(Model.QueuedGoodIds.Count == 1)
				ProduceNextGood();
			
			ActionTracker.Track(ActionTracker.ConstructPath(goodsId, "goodproductionstarted"));
			
			return QueueResults.Success;
		}
		
		/// <summary>
		/// Drops the queue and the completed-goods icons without granting anything, and then idles
		/// the building.
		/// </summary>
		public void ClearQueuedGoods()
		{
			activeGoodId = null;
			Model.QueuedGoodIds = new List<string>();
			completedGoodsList.ClearAllGoods();
			ProductionComplete();
		}
		
		/// <summary>
		/// Timer callback; the timerId argument is ignored. activeGoodId is cleared before
		/// GoodProduced so that ProduceNextGood can set the next one.
		/// </summary>
		private void ActiveGoodProduced(string timerId)
		{
			if(string.IsNullOrEmpty(activeGoodId))
			{
				logger.Warn("Attempting to complete active good when none is active");
				return;
			}
			
			logger.Info("Attempting to complete active good when none is active");
			string producedGoodId = activeGoodId;
			activeGoodId = null;
			
			GoodProduced(producedGoodId);
		}
		
		private bool activeGoodRushed = false;

		public void ForceCompleteActiveGood()
		{
			// Raising the flag around the call stops ProductionComplete from showing "Collectible"
			// if this was the last queued good.
			activeGoodRushed = true;
			ActiveGoodProduced(null);
			activeGoodRushed = false;
			
			if(Model.QueuedGoodIds.Count == 0)
			{
				placeable.SetAnimatorPlaceableAction("Celebrate");
			}
		}
		
		/// <summary>
		/// Order matters here: the good is dequeued before ProduceNextGood reads the new head, and
		/// listeners hear about it only after the next good has started.
		/// </summary>
		private void GoodProduced(string goodId)
		{
			Model.DequeueGood();
			Model.AddCompletedGood(goodId);
			AddCompletedGood(goodId);
			ProduceNextGood();
			
			if(OnGoodProduced != null)
				OnGoodProduced(this, goodId);
		}
		
		private void ProductionComplete()
		{
			Model.BuildingState = BaseBuildingModel.BuildingStates.Idling;
			// A zero start timestamp marks the building as not timing anything.
			Model.ProductionStartedTimestamp = 0;
			DestroyTimer();
			if (!activeGoodRushed && !selected)
			{
				placeable.SetAnimatorPlaceableAction("Collectible");
			}
		}
		
		public bool HasGoodsToCollect()
		{
			return Model.CompletedGoodIds.Count > 0;
		}
			
		public void ForceCollectGood(Transform startTransform=null)
		{
			completedGoodsList.ForceCollectGood(startTransform);
		}

		/// <summary>
		/// Grants ProducedItemsGranted units and returns the inventory context without applying it,
		/// so the caller must apply it. It returns null for an unknown good.
		/// </summary>
		public IDeltaContext CollectGood(string goodsId)
		{
			GoodsDef goodsDef = GoodsManager.GetGoodsDef(goodsId);
			if(goodsDef == null)
				return null;
			ActionTracker.Track(ActionTracker.ConstructPath(goodsId, "goodsproducedcollected"), goodsDef.ProducedItemsGranted);
			ActionTracker.Track("totalgoodscollected", goodsDef.ProducedItemsGranted);
			IDeltaContext context = InventoryManager.AddCollectedInventoryItem(goodsId, goodsDef.ProducedItemsGranted, Model.BuildingDef);
			Model.RemoveCompletedGood(goodsId);
			
			// The animation is cleared only when nothing is left to collect and no good is still
			// in production.
			if(!this.HasGoodsToCollect() && Model.BuildingState != BaseBuildingModel.BuildingStates.Working)
				placeable.SetAnimatorPlaceableAction(null);
			
			return context;
		}
		
		/// <summary>
		/// Unlike CollectGood, this grants one unit per completed entry and applies each context at
		/// once. The model's completed list is cleared only after the loop.
		/// </summary>
		public List<string> CollectGoods()
		{
			List<string> collectedGoods = new List<string>();
			for(int i = 0; i < Model.CompletedGoodIds.Count; i++)
			{
				ActionTracker.Track(ActionTracker.ConstructPath(Model.CompletedGoodIds[i], "goodsproducedcollected"));
				ActionTracker.Track("totalgoodscollected", 1);
				IDeltaContext context = InventoryManager.AddCollectedInventoryItem(Model.CompletedGoodIds[i], 1, Model.BuildingDef);
				if (context != null)
				{
					context.Apply();
				}

				collectedGoods.Add(Model.CompletedGoodIds[i]);
			}
			Model.RemoveCompletedGoods();
			placeable.SetAnimatorPlaceableAction(null);
			return collectedGoods;
		}

        public int GetModifiedGoodsBuildTime(string goodId)
        {
            GoodsDef goodsDef = ItemManager.GetItemDef<GoodsDef>(goodId);

			return GetModifiedGoodsBuildTime(goodsDef);
        }

        /// <summary>
        /// Starts from the base time. A kitten bonus, if one exists for the building's bonus type,
        /// replaces it with a value computed from the base time, and the building's
        /// "production-decreased-time" bonus is then applied. The result is clamped at 0 and
        /// truncated to int. A null definition gives 0.
        /// </summary>
        public int GetModifiedGoodsBuildTime(GoodsDef goodsDef)
        {
            if (goodsDef == null)
                return 0;

            float modifiedTime = (float)goodsDef.BaseTimeToBuild;

            // Apply kitten bonus to modify time
            KittenBonusDef bonusDef = KittenBonusManager.GetBonusDefForProductionBuilding(Model.BuildingDef.BonusType);
            if (bonusDef != null)
            {
                modifiedTime = KittenBonusManager.GetBonusModifiedItemValue((float)goodsDef.BaseTimeToBuild, bonusDef.Id);
            }

            // Apply activity bonuses to modify time
            modifiedTime = BuildingBonusManager.GetBonusModifiedValue(Id, "production-decreased-time", modifiedTime);

            return (int)System.Math.Max(modifiedTime, 0f);
        }
		
		/// <summary>
		/// The head good contributes its live timer's remaining seconds, and each later queued good
		/// adds its full modified build time. Example: 40s left on the head good plus a queued good
		/// of 120s gives 160. Without a timer, the result is 0.
		/// </summary>
		public int GetCurrentProductionTimeRemaining()
		{
			int remainder = 0;
			
			WorldTimerManager.WorldTimer productionTimer = WorldTimerManager.GetTimer(model.TimerId);
			if(productionTimer == null)
				return 0;
			
			remainder += (int)productionTimer.SecondsRemaining;
			
			for(int i = 1; i < Model.QueuedGoodIds.Count; i++)
				remainder += GetModifiedGoodsBuildTime(Model.QueuedGoodIds[i]);
			
			return remainder;
		}
		
		/// <summary>
		/// Walks the queue, adding up build times since the stored start. Every good whose
		/// cumulative end is at or before now is produced. The first unfinished good gets a timer
		/// for the rest. Example: started at 1000, now 1250, goods of 100s, 120s and 90s. The first
		/// two finish (ends at 100 and 220 ≤ 250), the third's start becomes 1000+310-90=1220, and
		/// its timer is 60s.
		/// </summary>
		private void FastForwardGoodsProduction()
		{
			long timeToComplete = 0;
			long now = ServerTimestampManager.NowTimestamp;
			// These values are read before the loop because GoodProduced calls ProduceNextGood,
			// which overwrites Model.ProductionStartedTimestamp.
			long timeElapsed = now - Model.ProductionStartedTimestamp;
			long startTimestamp = Model.ProductionStartedTimestamp;
			
			if(Model.QueuedGoodIds.Count == 0 && HasGoodsToCollect())
			{
				placeable.SetAnimatorPlaceableAction("Collectible");
				return;
			}
			
			while(Model.QueuedGoodIds.Count > 0)
			{
				string queuedGoodId = Model.QueuedGoodIds[0];
				GoodsDef goodsDef = GoodsManager.GetGoodsDef(queuedGoodId);
				// Goods with no definition are dropped from the queue and add no time.
				if(goodsDef == null)
				{
					Model.DequeueGood();
					continue;
				}
				timeToComplete += GetModifiedGoodsBuildTime(goodsDef);

				if(timeElapsed >= timeToComplete)
				{
					GoodProduced(queuedGoodId);
				}
				else
				{
					activeGoodId = queuedGoodId;
					Model.ProductionStartedTimestamp = startTimestamp + timeToComplete - GetModifiedGoodsBuildTime(goodsDef);
					Model.BuildingState = BaseBuildingModel.BuildingStates.Working;
					CreateTimer(timeToComplete - timeElapsed, ActiveGoodProduced);
					logger.Info("Producing {0} from building with ID {1}", activeGoodId, Model.Id);
					return;
				}
			}
			
			activeGoodId = null;
		}

		protected override void SyncAnimatorProperties()
		{
			base.SyncAnimatorProperties();

			if (Model.QueuedGoodIds.Count == 0 && HasGoodsToCollect())
			{
				placeable.SetAnimatorPlaceableAction("Collectible");
			}
		}
		
		public ProductionBuildingModel Model
		{
			get
			{
				// Null when the base model isn't a ProductionBuildingModel.
				return model as ProductionBuildingModel;
			}
		}
		
		public long ActiveGoodSecondsToCompletion
		{
			get
			{
				// Reports 0 when there is no timer or nothing is queued.
				if(Timer == null || Model.QueuedGoodIds.Count == 0) return 0;
				return Timer.SecondsRemaining;
			}
		}
		
		public string ActiveGoodId
		{
			get
			{
				return activeGoodId;
			}
		}
		
		public bool CanProduceGoods()
		{
			return model.BuildingState == BaseBuildingModel.BuildingStates.Idling || model.BuildingState == BaseBuildingModel.BuildingStates.Working;
		}

		private void InitCompletedGoodsUI()
		{
			if (this.completedGoodsList == null)
			{
				// The prefab instance is parented to the shared UI root, not to the building.
				GameObject go = (GameObject)GameObject.Instantiate(Resources.Load<GameObject>("GameStates/World/UI/ProductionBuilding/GoodsList"));
				if (go == null)
				{
					return;
				}
				
				go.name = "Goods List - " + Model.Id;
				go.transform.SetParent(TalroraGameStateController.Instance.UIRootTransform);
				go.transform.localScale = Vector3.one;
				this.completedGoodsList = go.transform.GetComponentInChildren<GoodsList>();
				this.completedGoodsList.Init(this);
				this.completedGoodsList.GoodsIconClicked += OnGoodsIconClicked;

				// Seeds the list with goods completed before this session. The second argument is
				// i divided by the count, so four goods get 0, 0.25, 0.5 and 0.75.
				for (int i = 0; i < Model.CompletedGoodIds.Count; i++)
				{
					completedGoodsList.AddGood(Model.CompletedGoodIds[i], ((float)i / Model.CompletedGoodIds.Count));
				}
			}
		}

		private void AddCompletedGood(string goodId)
		{
			if (completedGoodsList == null)
				return;

			completedGoodsList.AddGood(goodId, 0f);
		}
		
		/// <summary>
		/// Sums a separate rush cost for each good instead of pricing the total time. When a timer
		/// is running, the head good is priced by its remaining seconds and the loop starts at
		/// index 1.
		/// </summary>
		public int GetRushProductionCost()
		{
			if (Model.QueuedGoodIds.Count == 0)
				return 0;
					
			int cost = 0;
			
			int startingIndex = 0;
			if (Timer != null)
			{
				cost = EconomyManager.GetRushCost("production", Timer.SecondsRemaining);
				startingIndex++;
			}
			
			for (int i = startingIndex; i < Model.QueuedGoodIds.Count; i++)
			{
				cost += EconomyManager.GetRushCost("production", GetModifiedGoodsBuildTime(GoodsManager.GetGoodsDef(Model.QueuedGoodIds[i])));
			}
			
			return cost;
		}
		
		public bool TryRushAllGoodsProduction()
		{
			int cost = GetRushProductionCost();
			// The whole price is charged before any good is finished. If the queue is empty or the
			// balance is short, nothing changes and false is returned.
			if (Model.QueuedGoodIds.Count > 0 && PlayerModel.Instance.CurrencyBalance("premium") >= cost)
			{
				PlayerModel.Instance.CurrencyConsume("premium", cost).Apply();
				
				while(Model.QueuedGoodIds.Count > 0)
				{
					string queuedGoodId = Model.QueuedGoodIds[0];
					GoodsDef goodsDef = GoodsManager.GetGoodsDef(queuedGoodId);
					if(goodsDef == null)
					{
						Model.DequeueGood();
						continue;
					}
					
					// The analytics cost uses each good's full build time, even for the head good
					// that is partly done.
					int rushCost = EconomyManager.GetRushCost("production", GetModifiedGoodsBuildTime(goodsDef));
					AnalyticsManager.TrackEvent(new Analytics.ItemHurryTracking(queuedGoodId, 1, "Gems", rushCost, Model.BuildingDef.BuildingType, Model.BuildingDef.Id));
					// Each call also runs ProduceNextGood, so the last good leaves the building
					// idle through ProductionComplete.
					GoodProduced(queuedGoodId);
				}

				return true;
			}
			return false;
		}

		private void OnGoodsIconClicked(object sender, System.EventArgs e)
		{
			GlobalEventDispatcher.DispatchEvent("PRODUCTION_GOOD_COLLECTED", this);
		}
	}
}
