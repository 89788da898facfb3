/*
 * Holds train definitions and per-train models in static maps, and draws car orders and rewards
 * from the curves at the player's current level. LoadDefs fills the definitions, and LoadModels
 * builds a model for each train already in the world state. Begin creates newly unlocked trains
 * and repeats that check on each XP change until End. CreateTrainModel writes a new train into the
 * shared trains state and model map, while RefreshTrainCarModel redraws one car in place. Both
 * destroy the car cooldown timers they replace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using gs.data;
using Talrora.DataModel;

namespace Talrora.Managers
{
	/// <summary>
	/// The untimed orders (the trains): train defs (config "trains"), the orders of each car drawn from the untimed
	/// orders curve (config "untimedorderscurve") and their rewards from the rewards curve (config
	/// "untimedorderrewardscurve"), both at the player's level. A train unlocks at its def's level (-1: only by a
	/// command). State: world "trains.<id>" (TrainModel).
	/// </summary>
	public static class UntimedOrdersManager
	{
		public const string CURVE_CONFIG_PATH = "untimedorderscurve";
		public const string REWARDS_CURVE_CONFIG_PATH = "untimedorderrewardscurve";

		private static Dictionary<string, TrainDef> trainDefMap = new Dictionary<string, TrainDef>();
		private static Dictionary<string, TrainModel> trainModelMap = new Dictionary<string, TrainModel>();
		private static UntimedOrdersCurveDef curveDef;
		private static UntimedOrderRewardsCurveDef rewardsCurveDef;
		/// <summary>
		/// The world-state dictionary under TrainModel.STATE_PATH, which CreateTrainModel writes
		/// new trains into. While it is null, before LoadModels or after UnloadModels, no train is
		/// stored or unlocked.
		/// </summary>
		private static IDictionary<string, object> trainsState;

		public static void LoadDefs()
		{
			trainDefMap.Clear();
			foreach (string id in Data.Opt<IDictionary<string, object>>(TalroraDataManager.Config, TrainDef.CONFIG_PATH, new Dictionary<string, object>()).Keys)
			{
				trainDefMap.Add(id, new TrainDef(id));
			}
			// Null when the config lacks the path. Draws then fall back to one car, a count of 1
			// and zero rewards.
			curveDef = Data.Has(TalroraDataManager.Config, CURVE_CONFIG_PATH) ? new UntimedOrdersCurveDef(CURVE_CONFIG_PATH) : null;
			rewardsCurveDef = Data.Has(TalroraDataManager.Config, REWARDS_CURVE_CONFIG_PATH) ? new UntimedOrderRewardsCurveDef(REWARDS_CURVE_CONFIG_PATH) : null;
		}

		public static void LoadModels(IDictionary<string, object> worldState)
		{
			trainModelMap.Clear();
			trainsState = Data.GetOSD<IDictionary<string, object>>(worldState, TrainModel.STATE_PATH, new Dictionary<string, object>());
			foreach (KeyValuePair<string, object> pair in trainsState)
			{
				// An entry that is not a dictionary reaches TrainModel as null through the as
				// cast.
				trainModelMap.Add(pair.Key, new TrainModel(pair.Key, pair.Value as IDictionary<string, object>));
			}
		}

		public static void UnloadModels()
		{
			trainModelMap.Clear();
			trainsState = null;
		}

		/// <summary>Creates the trains unlocked at the player's level, now and at each level up.</summary>
		public static void Begin()
		{
			CreateUnlockedTrains();
			PlayerModel.Instance.XpChangedEvent += OnPlayerXpChanged;
		}

		public static void End()
		{
			PlayerModel.Instance.XpChangedEvent -= OnPlayerXpChanged;
		}

		public static void Dispose()
		{
			UnloadModels();
			trainDefMap.Clear();
			curveDef = null;
			rewardsCurveDef = null;
		}

		public static TrainDef GetTrainDef(string id)
		{
			TrainDef trainDef;
			if (string.IsNullOrEmpty(id) || !trainDefMap.TryGetValue(id, out trainDef))
			{
				return null;
			}
			return trainDef;
		}

		public static List<TrainDef> GetTrainDefs()
		{
			return trainDefMap.Values.ToList();
		}

		public static List<TrainModel> GetTrainModels()
		{
			return trainModelMap.Values.ToList();
		}

		public static TrainModel GetTrainModel(string id)
		{
			TrainModel trainModel;
			if (string.IsNullOrEmpty(id) || !trainModelMap.TryGetValue(id, out trainModel))
			{
				return null;
			}
			return trainModel;
		}

		/// <summary>
		/// Creates the train's next request: the given cars' orders, or as many drawn orders as the curve gives.
		/// A train not kept in the state (addToState false) only shows what an order would be.
		/// </summary>
		public static TrainModel CreateTrainModel(string id, bool addToState = true, List<Dictionary<string, object>> trainCarsData = null)
		{
			if (trainCarsData == null)
			{
				trainCarsData = new List<Dictionary<string, object>>();
				UntimedOrdersCurveDef.UntimedOrderEntry entry = GetOrderEntry();
				// Cars run from MinOrders to MaxOrders inclusive. Math.Max keeps the upper bound
				// at least the minimum, so MinOrders 3 with MaxOrders 2 gives Range(3, 4): always
				// 3 cars.
				int count = entry != null ? UnityEngine.Random.Range(entry.MinOrders, Math.Max(entry.MinOrders, entry.MaxOrders) + 1) : 1;
				for (int i = 0; i < count; i++)
				{
					trainCarsData.Add(GetSingleOrderRequirementsAndRewardData());
				}
			}

			// The model is built on a fresh dictionary, so with addToState false neither the world
			// state nor the model map changes.
			Dictionary<string, object> state = new Dictionary<string, object>();
			TrainModel trainModel = new TrainModel(id, state);
			trainModel.CreateStateData(Data.Obj("trainCarsData", trainCarsData));

			if (addToState && trainsState != null)
			{
				// The replaced train's car cooldown timers are destroyed first. The new model then
				// takes the same id in both the state and the map.
				TrainModel oldModel = GetTrainModel(id);
				if (oldModel != null)
				{
					foreach (TrainModel.TrainCarModel car in oldModel.TrainCarModels)
					{
						WorldTimerManager.DestroyTimer(car.CooldownTimerId);
					}
				}
				trainsState[id] = state;
				trainModelMap[id] = trainModel;
			}
			return trainModel;
		}

		/// <summary>Gives the car a new order in place of its trashed one.</summary>
		public static TrainModel.TrainCarModel RefreshTrainCarModel(TrainModel.TrainCarModel trainCarModel)
		{
			// The same car object is returned with its order rewritten. Its cooldown timer is
			// destroyed and the id cleared first.
			WorldTimerManager.DestroyTimer(trainCarModel.CooldownTimerId);
			trainCarModel.CooldownTimerId = null;
			trainCarModel.CreateStateData(GetSingleOrderRequirementsAndRewardData());
			return trainCarModel;
		}

		/// <summary>One car's order at the player's level: requiredGoodId, requiredGoodCount, coinReward, xpReward, rewardId.</summary>
		public static Dictionary<string, object> GetSingleOrderRequirementsAndRewardData()
		{
			// These defaults stand when a curve is missing: count 1, no rewards, rewardCollected
			// false. requiredGoodId is set only when the entry's weighted curve has goods, and
			// rewardId only when a reward entry has item rewards.
			Dictionary<string, object> data = Data.Obj("requiredGoodCount", 1, "coinReward", 0, "xpReward", 0, "rewardCollected", false);
			UntimedOrdersCurveDef.UntimedOrderEntry entry = GetOrderEntry();
			if (entry != null)
			{
				Dictionary<string, int> weightedCurve = entry.GetWeightedCurve();
				if (weightedCurve.Count > 0)
				{
					string goodId = PickWeighted(weightedCurve.Keys.ToList(), weightedCurve.Values.ToList());
					UntimedOrdersCurveDef.UntimedOrderEntry.ItemEntry itemEntry = entry.GetEntryByItemId(goodId);
					data["requiredGoodId"] = goodId;
					data["requiredGoodCount"] = itemEntry != null ? UnityEngine.Random.Range(itemEntry.MinItems, Math.Max(itemEntry.MinItems, itemEntry.MaxItems) + 1) : 1;
				}
				data["coinReward"] = UnityEngine.Random.Range(entry.MinCoinReward, Math.Max(entry.MinCoinReward, entry.MaxCoinReward) + 1);
				data["xpReward"] = UnityEngine.Random.Range(entry.MinXPReward, Math.Max(entry.MinXPReward, entry.MaxXPReward) + 1);
			}

			UntimedOrderRewardsCurveDef.UntimedOrderRewardEntry rewardEntry = rewardsCurveDef != null ? GetForLevel(rewardsCurveDef.UntimedOrderRewardEntries) : null;
			if (rewardEntry != null && rewardEntry.ItemRewards.Length > 0)
			{
				// Reward ids and their weights are matched by index.
				data["rewardId"] = PickWeighted(rewardEntry.ItemRewards.ToList(), rewardEntry.ItemRewardWeights.ToList());
			}
			return data;
		}

		private static UntimedOrdersCurveDef.UntimedOrderEntry GetOrderEntry()
		{
			return curveDef != null ? GetForLevel(curveDef.UntimedOrderEntries) : null;
		}

		/// <summary>The entry of the highest level up to the player's, else the lowest.</summary>
		private static T GetForLevel<T>(Dictionary<int, T> entries) where T : class
		{
			// Example: entries at levels 1, 5 and 10 give the level 5 entry for a player at 7,
			// level 10 at 12, and level 1 for a player at 0.
			if (entries.Count == 0)
			{
				return null;
			}
			int level = PlayerModel.Instance.Level;
			List<int> levels = entries.Keys.Where(l => l <= level).ToList();
			return entries[levels.Count > 0 ? levels.Max() : entries.Keys.Min()];
		}

		private static string PickWeighted(List<string> ids, List<int> weights)
		{
			// Example: ids [a, b] with weights [1, 4] and a roll of 2 give b. A zero total rolls 0
			// and falls through to the last id.
			int roll = UnityEngine.Random.Range(0, weights.Sum());
			for (int i = 0; i < ids.Count; i++)
			{
				roll -= weights[i];
				if (roll < 0)
				{
					return ids[i];
				}
			}
			return ids[ids.Count - 1];
		}

		private static void CreateUnlockedTrains()
		{
			if (trainsState == null)
			{
				return;
			}
			foreach (TrainDef trainDef in trainDefMap.Values)
			{
				// Trains with the invalid unlock level are skipped, and a train already in the
				// model map is never redrawn. Repeated calls therefore only add newly reached
				// trains.
				if (trainDef.UnlockLevel != TrainDef.INVALID_UNLOCK_LEVEL && trainDef.UnlockLevel <= PlayerModel.Instance.Level && GetTrainModel(trainDef.Id) == null)
				{
					CreateTrainModel(trainDef.Id);
				}
			}
		}

		/// <summary>
		/// Runs on every XP change, not only on level ups; the checks in CreateUnlockedTrains make
		/// the extra calls add nothing.
		/// </summary>
		private static void OnPlayerXpChanged(XpDeltaContext context)
		{
			CreateUnlockedTrains();
		}
	}
}
