using System.Collections.Generic;
using System.Linq;
using gs.data;
using Talrora.DataModel;
using Talrora.DataModel.Buildings;
using Talrora.Managers;
using Talrora.Tracking;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.Managers
{
	public class OrdersTests : ManagersTest
	{
		/// <summary>
		/// Looked up from the state on every get, so it follows whatever the managers have written
		/// since.
		/// </summary>
		static IDictionary<string, object> WorldState
		{
			get { return Data.Get<IDictionary<string, object>>(TalroraDataManager.State, "world"); }
		}

		/// <summary>
		/// The models are loaded from the world state before an order is started on them.
		/// </summary>
		static TimedOrdersModel StartTimedOrder()
		{
			Start();
			TimedOrdersManager.Instance.LoadModels(WorldState);
			TimedOrdersManager.Instance.StartTimedOrder();
			return TimedOrdersManager.Instance.TimedOrdersModel;
		}

		[Fact]
		public void ATimedOrderIsStartedFilledAndCompleted()
		{
			TimedOrdersModel model = StartTimedOrder();
			Assert.Equal(TimedOrdersModel.TimedOrderStates.ACTIVE, model.TimedOrderState);
			// ACTIVE is saved as 1 under world.timedorder.timedorderstate.
			Assert.Equal(1L, Data.Get<long>(WorldState, "timedorder.timedorderstate"));

			// The order sets and their cargos, with the rewards drawn from the curve at the player's level
			Assert.Equal(new[] { "box", "plank" }, model.OrderSetModels.Select(set => set.RewardId));
			// The second set comes from the curve's second entry: bread ×1 at 30 coins and 8 xp,
			// with 2 plank on completion.
			Assert.Equal(new[] { 1, 2 }, model.OrderSetModels.Select(set => set.RewardCount));
			TimedOrdersCargoModel cargo = model.OrderSetModels[1].CargoModels[0];
			Assert.Equal(3, model.OrderSetModels[0].CargoModels.Count);
			Assert.Equal(new object[] { "bread", 1, 30, 8 }, new object[] { cargo.RequiredGoodId, cargo.RequiredGoodCount, cargo.CoinReward, cargo.XpReward });
			Assert.Equal(TimedOrdersOrderSetModel.States.Loading, model.OrderSetModels[0].OrderSetState);
			Assert.Equal(TimedOrdersOrderSetModel.States.WaitingToLoad, model.OrderSetModels[1].OrderSetState);

			// Filling every cargo of the first set opens the next
			foreach (TimedOrdersCargoModel crate in model.OrderSetModels[0].CargoModels)
			{
				crate.Filled = true;
			}
			// The manager is told the set was filled, and only then does the second set move to
			// Loading while the order stays active.
			TimedOrdersManager.Instance.OrderSetFilled(model.OrderSetModels[0]);
			Assert.Equal(TimedOrdersOrderSetModel.States.Loading, model.OrderSetModels[1].OrderSetState);
			Assert.Equal(TimedOrdersModel.TimedOrderStates.ACTIVE, model.TimedOrderState);

			// The filled order completes, cools down, then a new one can start
			foreach (TimedOrdersCargoModel crate in model.OrderSetModels[1].CargoModels)
			{
				crate.Filled = true;
			}
			// With the last set filled, this check completes the order, starts its cooldown and
			// tracks timed-order-completed once.
			TimedOrdersManager.Instance.CheckUpdateOrderSets();
			Assert.Equal(TimedOrdersModel.TimedOrderStates.COOLDOWN, model.TimedOrderState);
			Assert.Equal(1, ActionTracker.GetTrackCount("timed-order-completed"));
			// The cooldown is 0:00:30: still cooling at 29 s, ready at 30.
			Wait(29);
			Assert.Equal(TimedOrdersModel.TimedOrderStates.COOLDOWN, model.TimedOrderState);
			Wait(1);
			Assert.Equal(TimedOrdersModel.TimedOrderStates.READY, model.TimedOrderState);
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void ATimedOrderNotFilledInTimeCoolsDownAndKeepsItsTimerOverARestart()
		{
			TimedOrdersModel model = StartTimedOrder();
			string timerId = model.TimerId;
			// Starting again while an order runs keeps its timer.
			TimedOrdersManager.Instance.StartTimedOrder();
			Assert.Equal(timerId, model.TimerId);

			// A restart takes up the running order and its timer from the state
			WorldTimerManager.Dispose();
			TimedOrdersManager.Instance.LoadModels(WorldState);
			model = TimedOrdersManager.Instance.TimedOrdersModel;
			Assert.Equal(TimedOrdersModel.TimedOrderStates.ACTIVE, model.TimedOrderState);
			Assert.Equal(2, model.OrderSetModels.Count);
			TimedOrdersManager.Instance.CheckUpdateOrderSets();
			Assert.Equal(TimedOrdersModel.TimedOrderStates.ACTIVE, model.TimedOrderState);

			// The 0:01:00 duration runs out unfilled: the order cools down and its timer is gone.
			Wait(60);
			Assert.Equal(TimedOrdersModel.TimedOrderStates.COOLDOWN, model.TimedOrderState);
			Assert.Null(WorldTimerManager.GetTimer(timerId));
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void ATrainOrderIsFilledAndRewarded()
		{
			Start();
			UntimedOrdersManager.LoadModels(WorldState);
			UntimedOrdersManager.Begin();
			try
			{
				// Only the train unlocked at the player's level comes, with the orders of the curve's level
				Assert.Null(UntimedOrdersManager.GetTrainModel("train_2"));
				TrainModel train = UntimedOrdersManager.GetTrainModel("train_1");
				// minorders and maxorders are both 2, so train_1 has 2 cars, saved under
				// trains.train_1.traincars.
				Assert.Equal(2, train.TrainSize);
				TrainModel.TrainCarModel car = train.TrainCarModels[0];
				// From the l1 curve: 3 wheat for 10 coins and 4 xp, with plank as the only item
				// reward.
				Assert.Equal(new object[] { "wheat", 3, 10, 4, "plank" }, new object[] { car.RequiredGoodId, car.RequiredGoodCount, car.CoinReward, car.XpReward, car.RewardId });
				Assert.Equal(2, Data.Get<IDictionary<string, object>>(WorldState, "trains.train_1.traincars").Count);

				// Filled cars' rewards are collected into the inventory, as the train station does
				BuildingDef station = ItemManager.GetItemDef<BuildingDef>("station");
				foreach (TrainModel.TrainCarModel filled in train.TrainCarModels)
				{
					filled.Filled = true;
					// Each car gives 1 plank, so 2 cars give 2 plank.
					InventoryManager.AddTrainOrderInventoryItem(filled.RewardId, 1, station, filled.GetTrackingSource()).Apply();
					filled.RewardCollected = true;
				}
				Assert.True(train.Filled && train.AllRewardsAccepted);
				Assert.Equal(2, InventoryManager.InventoryItemCount("plank"));

				// The train's next request replaces the filled one
				TrainModel next = UntimedOrdersManager.CreateTrainModel("train_1");
				Assert.Same(next, UntimedOrdersManager.GetTrainModel("train_1"));
				Assert.Equal(0, next.FilledCarCount);
				Assert.Equal(2, Data.Get<IDictionary<string, object>>(WorldState, "trains.train_1.traincars").Count);

				// A level up brings the trains unlocked at the new level; one unlocked only by a command stays away
				PlayerModel.Instance.AddXp(50).Apply();
				Assert.Equal(2, PlayerModel.Instance.Level);
				Assert.NotNull(UntimedOrdersManager.GetTrainModel("train_3"));
				Assert.Null(UntimedOrdersManager.GetTrainModel("train_2"));
			}
			finally
			{
				// Ended in finally so the manager stops even when an assert fails.
				UntimedOrdersManager.End();
			}
			Assert.Empty(Host.Exceptions);
		}
	}
}
