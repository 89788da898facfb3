/*
 * Runs a single timed order through a READY, ACTIVE, COOLDOWN, READY cycle kept in
 * TimedOrdersModel, held by a singleton created on first read of Instance. LoadDefs and LoadModels
 * must run first, since most public steps return early while the curve or model is null.
 * StartTimedOrder draws fresh order sets at the player's level, marks the order ACTIVE and arms a
 * duration timer. Completion or that timer's expiry then starts a cooldown timer. The model stores
 * one timer id at a time, swapped through SetTimer, and each change is announced through
 * TimedOrdersModifiedEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using gs.data;
using Talrora.DataModel;
using Talrora.Tracking;

namespace Talrora.Managers
{
	/// <summary>
	/// The timed orders (the truck): a started order holds order sets of cargos drawn from the timed orders curve
	/// (config "timedorderscurve") for the player's level; it runs for the global "timed-order-duration", then
	/// (filled or not) cools down for "timed-order-cooldown" before the next one can start.
	/// State: world "timedorder" (TimedOrdersModel).
	/// </summary>
	public class TimedOrdersManager
	{
		public const string CURVE_CONFIG_PATH = "timedorderscurve";
		public const string DURATION_GLOBAL_KEY = "timed-order-duration";
		public const string COOLDOWN_GLOBAL_KEY = "timed-order-cooldown";
		/// <summary>
		/// Each order set gets exactly this many cargos, or none when its entry's weighted curve is
		/// empty. The curve is not changed between draws, so a good can repeat within a set.
		/// </summary>
		private const int CARGOS_PER_ORDER_SET = 3;

		private static TimedOrdersManager instance;

		public static TimedOrdersManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new TimedOrdersManager();
				}
				return instance;
			}
		}

		public event Action TimedOrdersModifiedEvent;
		public event Action TimedOrdersStartedEvent;

		/// <summary>
		/// Null when the config has no curve; CreateTimedOrdersModel and StartTimedOrder then do
		/// nothing.
		/// </summary>
		private TimedOrdersCurveDef curveDef;

		public TimedOrdersModel TimedOrdersModel { get; private set; }

		public TimedOrdersCurveDef CurveDef
		{
			get { return curveDef; }
		}

		public void LoadDefs()
		{
			curveDef = Data.Has(TalroraDataManager.Config, CURVE_CONFIG_PATH) ? new TimedOrdersCurveDef(CURVE_CONFIG_PATH) : null;
		}

		public void LoadModels(IDictionary<string, object> worldState)
		{
			IDictionary<string, object> state = Data.GetOSD<IDictionary<string, object>>(worldState, TimedOrdersModel.STATE_PATH, new Dictionary<string, object>());
			TimedOrdersModel = new TimedOrdersModel(TimedOrdersModel.STATE_PATH, state);

			// Re-attach the running timer; one that ran out while away ends now
			if (TimedOrdersModel.TimedOrderState == TimedOrdersModel.TimedOrderStates.ACTIVE)
			{
				if (WorldTimerManager.StartTimer(TimedOrdersModel.TimerId, false, OnTimedOrderTimeUp) == null)
				{
					StartCooldown();
				}
			}
			else if (TimedOrdersModel.TimedOrderState == TimedOrdersModel.TimedOrderStates.COOLDOWN)
			{
				// A cooldown whose timer cannot be re-attached finishes at once, and the order
				// becomes READY.
				if (WorldTimerManager.StartTimer(TimedOrdersModel.TimerId, false, OnCooldownComplete) == null)
				{
					OnCooldownComplete(null);
				}
			}
		}

		public void UnloadModels()
		{
			TimedOrdersModel = null;
		}

		public void Dispose()
		{
			UnloadModels();
			curveDef = null;
		}

		/// <summary>Draws new order sets for the player's level, unless the model has some (or forced).</summary>
		public void CreateTimedOrdersModel(bool forceRecreateModel = false)
		{
			// Sets are not redrawn while the model already holds some, unless forced.
			// StartTimedOrder always forces, so each new order gets fresh sets.
			if (TimedOrdersModel == null || curveDef == null || (!forceRecreateModel && TimedOrdersModel.OrderSetModels.Count > 0))
			{
				return;
			}

			Dictionary<string, object> orderSetsData = new Dictionary<string, object>();
			List<TimedOrdersCurveDef.TimedOrdersOrderSetEntry> entries = curveDef.GetOrderSetEntries(PlayerModel.Instance.Level);
			for (int i = 0; i < entries.Count; i++)
			{
				// Keys follow the curve's entry order: three entries give order_set_1 to
				// order_set_3.
				orderSetsData.Add("order_set_" + (i + 1), CreateOrderSetData(entries[i]));
			}

			// The old sets are deleted and rebuilt inside TimedOrderStatesKeep, so an ACTIVE order
			// stays ACTIVE instead of falling back to READY.
			TimedOrderStatesKeep(() =>
			{
				Data.Del(TimedOrdersModel.State, TimedOrdersModel.ORDER_SETS_KEY);
				TimedOrdersModel.CreateStateData(Data.Obj("orderSetsData", orderSetsData));
			});
		}

		/// <summary>Starts a new timed order when one is ready: draws its order sets and starts its timer.</summary>
		public void StartTimedOrder()
		{
			if (TimedOrdersModel == null || curveDef == null || TimedOrdersModel.TimedOrderState != TimedOrdersModel.TimedOrderStates.READY)
			{
				return;
			}

			// The sets are drawn while the order is still READY. SetTimer then drops any leftover
			// timer before storing the duration timer's id.
			CreateTimedOrdersModel(true);
			TimedOrdersModel.TimedOrderState = TimedOrdersModel.TimedOrderStates.ACTIVE;
			SetTimer(WorldTimerManager.CreateTimer(GetGlobalSeconds(DURATION_GLOBAL_KEY), OnTimedOrderTimeUp));
			UpdateOrderSetStates();

			ActionTracker.Track("timed-order-started", 1);

			if (TimedOrdersStartedEvent != null)
			{
				TimedOrdersStartedEvent();
			}
			DispatchModified();
		}

		/// <summary>CreateStateData resets the order's state to READY; the current state is kept.</summary>
		private void TimedOrderStatesKeep(Action createStateData)
		{
			TimedOrdersModel.TimedOrderStates state = TimedOrdersModel.TimedOrderState;
			createStateData();
			TimedOrdersModel.TimedOrderState = state;
		}

		/// <summary>Marks the filled order set and opens the next one for loading.</summary>
		public void OrderSetFilled(TimedOrdersOrderSetModel orderSetModel)
		{
			// The set is marked Filled directly, whatever its cargos report, and
			// UpdateOrderSetStates moves Loading on to the next unfilled set. No completion check
			// runs here.
			orderSetModel.OrderSetState = TimedOrdersOrderSetModel.States.Filled;
			UpdateOrderSetStates();
			DispatchModified();
		}

		/// <summary>Ends the filled timed order: its cooldown starts.</summary>
		public void CompleteTimedOrder()
		{
			// The ACTIVE guard makes repeat calls and calls after time-up do nothing, so
			// completion is tracked once per order.
			if (TimedOrdersModel == null || TimedOrdersModel.TimedOrderState != TimedOrdersModel.TimedOrderStates.ACTIVE)
			{
				return;
			}
			ActionTracker.Track("timed-order-completed", 1);
			StartCooldown();
		}

		/// <summary>Ends the cooldown at once (the caller has paid for it).</summary>
		public void RushCooldown()
		{
			if (TimedOrdersModel != null && TimedOrdersModel.TimedOrderState == TimedOrdersModel.TimedOrderStates.COOLDOWN)
			{
				OnCooldownComplete(TimedOrdersModel.TimerId);
			}
		}

		/// <summary>Brings the order sets' states in line with their cargos; a fully filled order completes.</summary>
		public void CheckUpdateOrderSets()
		{
			if (TimedOrdersModel == null || TimedOrdersModel.TimedOrderState != TimedOrdersModel.TimedOrderStates.ACTIVE)
			{
				return;
			}
			UpdateOrderSetStates();
			// Filled is read after the set states are refreshed. When it is true, the order goes
			// straight into cooldown.
			if (TimedOrdersModel.Filled)
			{
				CompleteTimedOrder();
			}
		}

		private Dictionary<string, object> CreateOrderSetData(TimedOrdersCurveDef.TimedOrdersOrderSetEntry entry)
		{
			Dictionary<string, object> cargoData = new Dictionary<string, object>();
			Dictionary<string, int> weightedCurve = entry.GetWeightedCurve();
			for (int i = 1; i <= CARGOS_PER_ORDER_SET && weightedCurve.Count > 0; i++)
			{
				string goodId = PickWeighted(weightedCurve);
				TimedOrdersCurveDef.TimedOrdersOrderSetEntry.ItemEntry itemEntry = entry.GetEntryByItemId(goodId);
				// A good with no item entry gets a count of 1. Otherwise the count runs from
				// MinItems to MaxItems inclusive, because Unity's integer Random.Range excludes
				// its upper bound.
				int count = itemEntry != null ? UnityEngine.Random.Range(itemEntry.MinItems, itemEntry.MaxItems + 1) : 1;
				// Rewards are drawn per cargo. Math.Max keeps the upper bound at least the
				// minimum, so MinCoinReward 50 with MaxCoinReward 40 always gives 50.
				cargoData.Add("cargo_" + i, Data.Obj(
					"requiredGoodId", goodId,
					"requiredGoodCount", count,
					"coinReward", UnityEngine.Random.Range(entry.MinCoinReward, Math.Max(entry.MinCoinReward, entry.MaxCoinReward) + 1),
					"xpReward", UnityEngine.Random.Range(entry.MinXPReward, Math.Max(entry.MinXPReward, entry.MaxXPReward) + 1)));
			}
			return Data.Obj("rewardId", entry.RewardId, "rewardCount", entry.RewardCount, "orderSetCargoData", cargoData);
		}

		private string PickWeighted(Dictionary<string, int> weightedCurve)
		{
			// Example: weights a=2 and b=3 give a roll in 0..4. A roll of 3 drops to 1 after a and
			// to -2 after b, so b is picked.
			int roll = UnityEngine.Random.Range(0, weightedCurve.Values.Sum());
			foreach (KeyValuePair<string, int> pair in weightedCurve)
			{
				roll -= pair.Value;
				if (roll < 0)
				{
					return pair.Key;
				}
			}
			// Reached only when no subtraction goes below zero, as with all-zero weights, where
			// Range(0, 0) returns 0.
			return weightedCurve.Keys.Last();
		}

		private void UpdateOrderSetStates()
		{
			// Only the first unfilled set becomes Loading; later unfilled sets keep their state.
			// Example: sets filled, unfilled, unfilled end as Filled, Loading, unchanged.
			bool loadingSet = false;
			foreach (TimedOrdersOrderSetModel orderSetModel in TimedOrdersModel.OrderSetModels)
			{
				if (orderSetModel.Filled)
				{
					if (orderSetModel.OrderSetState != TimedOrdersOrderSetModel.States.Filled)
					{
						orderSetModel.OrderSetState = TimedOrdersOrderSetModel.States.Filled;
					}
				}
				else if (!loadingSet)
				{
					loadingSet = true;
					if (orderSetModel.OrderSetState != TimedOrdersOrderSetModel.States.Loading)
					{
						orderSetModel.OrderSetState = TimedOrdersOrderSetModel.States.Loading;
					}
				}
			}
		}

		private void StartCooldown()
		{
			// Called on completion, on time-up and from LoadModels. SetTimer swaps the duration
			// timer for the cooldown one.
			TimedOrdersModel.TimedOrderState = TimedOrdersModel.TimedOrderStates.COOLDOWN;
			SetTimer(WorldTimerManager.CreateTimer(GetGlobalSeconds(COOLDOWN_GLOBAL_KEY), OnCooldownComplete));
			DispatchModified();
		}

		private void OnTimedOrderTimeUp(string timerId)
		{
			// After completion the state is already COOLDOWN, so a late duration callback does
			// nothing.
			if (TimedOrdersModel != null && TimedOrdersModel.TimedOrderState == TimedOrdersModel.TimedOrderStates.ACTIVE)
			{
				StartCooldown();
			}
		}

		private void OnCooldownComplete(string timerId)
		{
			if (TimedOrdersModel == null)
			{
				return;
			}
			SetTimer(null);
			TimedOrdersModel.TimedOrderState = TimedOrdersModel.TimedOrderStates.READY;
			DispatchModified();
		}

		private void SetTimer(WorldTimerManager.WorldTimer timer)
		{
			// The previous timer is destroyed before its id is overwritten, so the model never
			// points at two timers.
			WorldTimerManager.DestroyTimer(TimedOrdersModel.TimerId);
			TimedOrdersModel.TimerId = timer != null ? timer.Id : string.Empty;
		}

		private static long GetGlobalSeconds(string key)
		{
			return TimeUtils.FormattedTimeToSeconds(GlobalsManager.Get<string>(key));
		}

		private void DispatchModified()
		{
			if (TimedOrdersModifiedEvent != null)
			{
				TimedOrdersModifiedEvent();
			}
		}
	}
}
