using System.Linq;
using gs.data;
using Talrora.DataModel;
using Talrora.GameStates;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Actions;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.World
{
	/// <summary>
	/// The shipped world (player/'s boot): a truck order set filled wins its lockbox, whose reveal menu puts the loot in
	/// the inventory once.
	/// </summary>
	public class LockboxDialogTests : EngineTest
	{
		readonly WorldState world;

		public LockboxDialogTests()
		{
			// xUnit builds a new instance for each test, so each test starts from the shipped
			// world as booted.
			world = Talrora.Tests.Player.ShippedWorld.Enter();
		}

		[Fact]
		public void AFilledTruckOrderSetWinsItsLockboxWhoseLootLandsInTheInventoryOnce()
		{
			BaseBuilding depot = PlaceableManager.GetPlaceable("p_depot").Building;
			UICamera.Tap(null, WorldCamera.ActiveInstance.Camera.WorldToScreenPoint(depot.transform.position));
			Host.Advance(1f);
			UICamera.Tap(WorldUI.Instance.GetComponentInChildren<TimedOrdersWorldMenu>().transform.Find("StartButton").gameObject);
			Host.Advance(2f);
			// These counts are taken before any crate is loaded, so the lockbox's loot is measured
			// as the difference.
			long planks = InventoryManager.InventoryItemCount("plank");
			int gems = PlayerModel.Instance.CurrencyBalance("premium");

			// the crates are loaded one after the other until an order set is full: its reward is the lockbox
			LockboxRevealMenu menu = LoadCratesUntilReveal();
			Assert.Equal("lockbox_truck", menu.LockboxId);
			// The loot is given when the reveal menu shows, before it is closed: one plank and two
			// premium.
			Assert.Equal(planks + 1, InventoryManager.InventoryItemCount("plank"));
			Assert.Equal(gems + 2, PlayerModel.Instance.CurrencyBalance("premium"));
			Assert.True(menu.transform.Find("Listing/Scroll/Layout").GetComponentsInChildren<LockboxRewardItemEntry>().Length >= 2, "the reward list is not shown"); // the box opened, its rewards listed

			// a tap anywhere on the menu closes it: the loot flies to the HUD as doobers, and is not given again
			UICamera.Tap(menu.transform.Find("TapToClose").gameObject);
			Host.Advance(5f);
			AssertNoExceptions();
			// The counts are unchanged after the close, so the doobers only show the loot and give
			// nothing more.
			Assert.Equal(gems + 2, PlayerModel.Instance.CurrencyBalance("premium"));
			Assert.Equal(planks + 1, InventoryManager.InventoryItemCount("plank"));
			Assert.True(WorldUI.Instance.GetComponentInChildren<LockboxRevealMenu>() == null, "the reveal menu is still open");

			// the balloon comes for the filled crates, and the next order set's crates are put out; that set filled, the third's
			TimedOrdersModel orders = TimedOrdersManager.Instance.TimedOrdersModel;
			// Assert.Equal on sequences compares element by element, so the crates must come in
			// the order of set 1's cargo models.
			Assert.Equal(orders.OrderSetModels[1].CargoModels, BuildingManager.TimedOrdersBuilding.GetAllCrates().Select(crate => crate.TimedOrderCargoModel));
			UICamera.Tap(LoadCratesUntilReveal().transform.Find("TapToClose").gameObject);
			Host.Advance(5f);
			Assert.Equal(orders.OrderSetModels[2].CargoModels, BuildingManager.TimedOrdersBuilding.GetAllCrates().Select(crate => crate.TimedOrderCargoModel));
		}

		/// <summary>The goods of the depot's crates given, the player loads them one after the other until their set is full: its lockbox's reveal menu.</summary>
		LockboxRevealMenu LoadCratesUntilReveal()
		{
			foreach (WorldTimedOrderCrate crate in BuildingManager.TimedOrdersBuilding.GetAllCrates())
			{
				// All required goods are given up front, so every crate's load can go through.
				InventoryManager.AddDebugConsoleInventoryItem(crate.TimedOrderCargoModel.RequiredGoodId, crate.TimedOrderCargoModel.RequiredGoodCount);
			}
			LockboxRevealMenu menu = null;
			// At most 9 crates are loaded; the test fails at once if a loading panel is missing,
			// or if no menu shows after the last one.
			for (int i = 0; i < 9 && menu == null; i++)
			{
				NewOrderSystemLoadingPanel panel = WorldUI.Instance.GetComponentInChildren<NewOrderSystemLoadingPanel>();
				Assert.True(panel != null, "no loading panel after " + i + " crates");
				UICamera.Tap(panel.transform.Find("LoadButton").gameObject);
				// Each load is given 3 s to finish and to open any reveal menu.
				Host.Advance(3f);
				AssertNoExceptions();
				menu = WorldUI.Instance.GetComponentInChildren<LockboxRevealMenu>();
			}
			Assert.True(menu != null, "no lockbox reveal menu");
			return menu;
		}

		[Fact]
		public void ALockboxSpawnedInTheWorldIsTappedAndOpenedAndGoes()
		{
			// The extra second of frames below lets the spawner see the minute has passed.
			ServerTimestampManager.TimeOffsetSeconds += 60; // config0's spawner puts a lockbox in the world after a minute
			Host.Advance(1f);
			LockboxBuilding lockbox = Object.FindObjectOfType<LockboxBuilding>();
			Assert.True(lockbox != null, "no lockbox spawned");
			string placeableId = lockbox.Placeable.Id;
			long planks = InventoryManager.InventoryItemCount("plank");

			Bounds box = lockbox.GetComponent<Collider>().bounds;
			UICamera.Tap(null, WorldCamera.ActiveInstance.Camera.WorldToScreenPoint(box.center + Vector3.up * box.extents.y * 0.8f)); // its top, seen over any neighbour
			Host.Advance(1f);
			AssertNoExceptions();
			Assert.IsType<ManageLockboxBuildingAction>(world.ActionStateMachine.CurrentState);
			Assert.Equal("lockbox_truck", WorldUI.Instance.GetComponentInChildren<LockboxRevealMenu>().LockboxId);
			// Opening alone gives the loot, before the menu is closed.
			Assert.Equal(planks + 1, InventoryManager.InventoryItemCount("plank"));

			UICamera.Tap(WorldUI.Instance.GetComponentInChildren<LockboxRevealMenu>().transform.Find("TapToClose").gameObject);
			Host.Advance(5f);
			AssertNoExceptions();
			// Closing the menu removes the lockbox placeable.
			Assert.Null(PlaceableManager.GetPlaceable(placeableId));
			Assert.False(TalroraDataManager.State.Has("placeablespawners.lockboxspawner")); // its one lockbox collected, the spawner is done
			Assert.IsType<IdleAction>(world.ActionStateMachine.CurrentState);
		}
	}
}
