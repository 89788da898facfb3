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
	/// Kittens in the shipped world (player/'s boot, state0/config0): a rescued kitten spawns and wanders, a tap on it
	/// shows its description, and the cat bowl's feeding menu feeds fish for a building's bonus.
	/// </summary>
	public class KittenTests : EngineTest
	{
		readonly WorldState world;

		public KittenTests()
		{
			// xUnit builds a new instance for each test, so every test enters the shipped world
			// afresh.
			world = Talrora.Tests.Player.ShippedWorld.Enter();
		}

		/// <summary>A kitten rescued as loot gives it: it joins the player's kittens and comes into the world.</summary>
		static Kitten Rescue()
		{
			InventoryManager.AddLootInventoryItem("kitten1", 1, "test", "loot").Apply();
			Kitten kitten = KittenManager.GetKitten("kitten1");
			// The kitten gets at most 30 frames to load; if it is still loading, the asserts below
			// fail.
			for (int i = 0; i < 30 && kitten.IsLoading; i++)
			{
				Host.Frame(); // its model loads, then it spawns
			}
			AssertNoExceptions();
			return kitten;
		}

		[Fact]
		public void ARescuedKittenWalksToAFreeCellThenIdles()
		{
			Kitten kitten = Rescue();
			Assert.Equal(1L, TalroraDataManager.State.Get<long>("world.kittens.kitten1.level")); // kept in the player's save
			Grid grid = WorldManager.CurrentWorld.GetAllGrids().Single();
			Assert.IsType<KittenWanderAction>(kitten.StateMachine.CurrentState);
			Vector3 target = kitten.AINavAgent.TargetPosition;
			Assert.True(grid.DoesCellHaveFlag(grid.GetCellAtWorldPosition(target), Cell.CellFlags.WALKABLE)); // a free cell of an unlocked region
			// The target is at least 2 units away, so the kitten really walks before it idles.
			Assert.True(Vector3.Distance(kitten.transform.position, target) >= 2f);

			// The kitten gets up to 60 half-second steps, so 30 s of game time, to arrive.
			for (int i = 0; i < 60 && !(kitten.StateMachine.CurrentState is KittenIdleAction); i++)
			{
				Host.Advance(0.5f);
			}
			AssertNoExceptions();
			Assert.IsType<KittenIdleAction>(kitten.StateMachine.CurrentState);
			// Arrival counts within the agent's endReachedDistance, plus 0.1 for the last frame's
			// step.
			Assert.True(Vector3.Distance(kitten.transform.position, target) <= kitten.AINavAgent.endReachedDistance + 0.1f);
		}

		[Fact]
		public void ATapOnAKittenShowsItsLevelAndBonus()
		{
			Kitten kitten = Rescue();
			UICamera.Tap(null, WorldCamera.ActiveInstance.Camera.WorldToScreenPoint(kitten.TrackingNode.position));
			// The 2 s give the description menu time to open.
			Host.Advance(2f);
			AssertNoExceptions();
			Assert.IsType<ManageKittenDescriptionAction>(world.ActionStateMachine.CurrentState);
			KittenDescriptionMenu menu = WorldUI.Instance.KittenDescriptionMenu;
			Assert.NotNull(menu);
			Assert.Equal("Level 1", menu.transform.Find("Title").GetComponent<TMPro.TextMeshPro>().text);
			Assert.Equal("Production 10% faster", menu.transform.Find("Body").GetComponent<TMPro.TextMeshPro>().text); // kitten1's bonus kb1: -10% production time
			Assert.IsType<KittenClickedAction>(kitten.StateMachine.CurrentState); // it stops while it is looked at

			UICamera.Tap(null, Vector2.zero); // a tap anywhere closes it
			Host.Frame();
			AssertNoExceptions();
			Assert.Null(WorldUI.Instance.KittenDescriptionMenu);
			Assert.IsNotType<KittenClickedAction>(kitten.StateMachine.CurrentState);
		}

		[Fact]
		public void ARescuedKittensBonusShortensTheBakerysBread()
		{
			Rescue(); // kitten1 at level 1: kb1, production 10% faster
			UICamera.Tap(null, WorldCamera.ActiveInstance.Camera.WorldToScreenPoint(PlaceableManager.GetPlaceable("p_bakery").Building.transform.position));
			Host.Advance(1f);
			ProductionBuildingMenu menu = WorldUI.Instance.GetComponentInChildren<ProductionBuildingMenu>();
			Talrora.Tests.Buildings.BuildingMenuTests.DragOnto(menu.GetGoodItem("bread").gameObject, menu.transform.Find("Queue/Drop"));
			// Adding 27 s plus the 1 s advanced makes 28 s, which is enough for the 27 s with kb1
			// (30 × 0.9) but short of 30 s, so bread shows only with the bonus.
			ServerTimestampManager.TimeOffsetSeconds += 27; // bread takes 30 s without the bonus
			Host.Advance(1f);
			AssertNoExceptions();
			Assert.Equal(1, InventoryManager.InventoryItemCount("bread"));
		}

		[Fact]
		public void FishFedAtTheCatBowlRaiseTheBakerysBonusAndShortenItsProduction()
		{
			ProductionBuilding bakery = (ProductionBuilding)PlaceableManager.GetPlaceable("p_bakery").Building;
			GoodsDef bread = ItemManager.GetItemDef<GoodsDef>("bread");
			// Without any bonus, bread takes 30 s.
			Assert.Equal(30, bakery.GetModifiedGoodsBuildTime(bread));
			InventoryManager.AddDebugConsoleInventoryItem("trout", 1);

			UICamera.Tap(null, WorldCamera.ActiveInstance.Camera.WorldToScreenPoint(PlaceableManager.GetPlaceable("p_bowl").Building.transform.position));
			Host.Advance(1f);
			Assert.IsType<ManageFeedingBuildingAction>(world.ActionStateMachine.CurrentState);
			FeedingMenu menu = WorldUI.Instance.GetComponentInChildren<FeedingMenu>();
			Assert.Equal("p_bakery", menu.SelectedBuildingId);
			UICamera.Tap(menu.transform.Find("FeedButton").gameObject);
			Host.Frame();
			// one trout of the three fish asked: the progress is kept, the bonus not given yet
			Assert.Equal(0, InventoryManager.InventoryItemCount("trout"));
			Assert.Equal(1, TalroraDataManager.State.Get<int>("feeding.buildings.p_bakery.fish-fed"));
			Assert.Equal(0, bakery.Model.BuildingBonusLevel);

			InventoryManager.AddDebugConsoleInventoryItem("salmon", 2); // a wildcard fish worth two
			UICamera.Tap(menu.transform.Find("FeedButton").gameObject);
			Host.Frame();
			AssertNoExceptions();
			// One trout plus one salmon worth two makes the three fish asked, so one of the two
			// salmon is left.
			Assert.Equal(1, InventoryManager.InventoryItemCount("salmon"));
			Assert.Equal(1, bakery.Model.BuildingBonusLevel);
			// Once the bonus level is given, the building's feeding progress is removed from the
			// state.
			Assert.False(TalroraDataManager.State.Has("feeding.buildings.p_bakery"));
			// The bonus gives 30 × 0.9 = 27 s.
			Assert.Equal(27, bakery.GetModifiedGoodsBuildTime(bread)); // the bonus b0: -10% production time
		}
	}
}
