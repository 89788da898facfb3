using System.Linq;
using Core;
using Talrora.DataModel;
using Talrora.DataModel.Buildings;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Actions;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using Talrora.Tests.World;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.Buildings
{
	/// <summary>
	/// The building jobs as the player does them in the World state (tests/Resources/Tests/Buildings: a farm, a bakery,
	/// a rock, an apple tree and a fishing pond; 500 coins, 20 gems, 5 wheat, an axe and a rod): the building is
	/// selected with the action the game's tap makes, the menu's choice is made on the menu, time moves on.
	/// </summary>
	public class BuildingActionTests : EngineTest
	{
		readonly WorldState world;

		public BuildingActionTests()
		{
			// TimeOffsetSeconds is static and every Wait adds to it, so it goes back to 0 before
			// the world is entered; otherwise a previous test's offset would leave this world's
			// timers already run out.
			ServerTimestampManager.TimeOffsetSeconds = 0;
			world = WorldScene.Enter("Tests/Buildings/config", "Tests/Buildings/state");
			// The scene needs time to come up. The constructor then checks Idle so that every test
			// starts with no action open.
			Host.Advance(1.5f);
			Assert.IsType<IdleAction>(world.ActionStateMachine.CurrentState);
		}

		public override void Dispose()
		{
			// Reset again on the way out, so the next test class does not inherit the server time
			// this test moved on.
			ServerTimestampManager.TimeOffsetSeconds = 0;
			WorldScene.Exit();
			base.Dispose();
		}

		/// <summary>The tap on a building: the action BaseAction picks for it, changed to as BaseAction does.</summary>
		T Select<T>(string placeableId) where T : ManageBuildingAction
		{
			BaseBuilding building = PlaceableManager.GetPlaceable(placeableId).Building;
			ManageBuildingAction action = ((BaseAction)world.ActionStateMachine.CurrentState).GetManageBuildingAction(building);
			Vector2 screen = WorldCamera.ActiveInstance.Camera.WorldToScreenPoint(building.transform.position);
			// The screen point goes into the state data as mouseClickPosition, as the game's own
			// tap puts it there.
			world.ActionStateMachine.HandleChangeAction(action, new PropertyContainer("building", building, "mouseClickPosition", screen));
			Host.Advance(1f); // the camera comes to the building, the menu with it
			WorldScene.AssertNoExceptions();
			// This checks the action BaseAction picked, not the current state. For the farm, the
			// state machine moves on to PlantHarvestableFarmPlotAction, so the returned action may
			// no longer be current.
			return Assert.IsType<T>(action);
		}

		/// <summary>The player's tap on a building: a touch on no UI falls through NGUI to the InputManager, the World state raycasts it.</summary>
		T Tap<T>(string placeableId) where T : ManageBuildingAction
		{
			BaseBuilding building = PlaceableManager.GetPlaceable(placeableId).Building;
			UICamera.Tap(null, WorldCamera.ActiveInstance.Camera.WorldToScreenPoint(building.transform.position));
			Host.Advance(1f);
			WorldScene.AssertNoExceptions();
			ManageBuildingAction action = Assert.IsAssignableFrom<ManageBuildingAction>(world.ActionStateMachine.CurrentState);
			Assert.Same(building, action.StateData.Get<BaseBuilding>("building"));
			return Assert.IsType<T>(action);
		}

		/// <summary>
		/// Timers run on server time, so waiting shifts the offset rather than simulating the
		/// seconds. The one-second advance gives the timers a frame to see it; for example,
		/// Wait(120) takes the wheat to ReadyToHarvest.
		/// </summary>
		static void Wait(int seconds)
		{
			ServerTimestampManager.TimeOffsetSeconds += seconds;
			Host.Advance(1f);
		}

		/// <summary>Drags a UI item over the world, the mouse (the finger) over the given world points one after the other.</summary>
		internal static void DragOver(GameObject item, params Vector3[] worldPoints)
		{
			// The item is pressed at its point as the UI camera sees it, but the points it passes
			// over are mapped through the world camera.
			Camera ui = TalroraUICamera.ActiveInstance;
			Vector2 from = ui.WorldToScreenPoint(item.transform.position);
			UICamera.Press(item, from);
			// Each point is given to both Input and UICamera and gets its own frame, so every
			// point is seen on its own. A jump straight to the last point would skip the ones
			// between.
			foreach (Vector3 point in worldPoints)
			{
				Vector2 at = WorldCamera.ActiveInstance.Camera.WorldToScreenPoint(point);
				Input.SetMouse(at);
				UICamera.Move(at);
				Host.Frame();
			}
			// The release gets its own frame so the drop is handled before the caller asserts.
			UICamera.Release();
			Host.Frame();
		}

		[Fact]
		public void TheFruitTreeMenusCollectorHarvestsTheFruitsAndTheTreeGrowsAgain()
		{
			Select<ManageHarvestableTreeAction>("p_tree");
			HarvestableTreeBuildingMenu menu = WorldUI.Instance.GetComponentInChildren<HarvestableTreeBuildingMenu>();
			HarvestableTreeBuilding tree = (HarvestableTreeBuilding)PlaceableManager.GetPlaceable("p_tree").Building;
			GameObject collector = menu.GetComponentsInChildren<HarvestableTreeBuildingCollector>().Single(c => c.gameObject.activeSelf).gameObject;

			DragOver(collector, tree.Collectibles[0].transform.position);
			// A drag over only the first apple collects exactly one, so the apples count one by
			// one.
			Assert.Equal(1, InventoryManager.InventoryItemCount("apple")); // the apples hang apart: one touched, one collected
			// The rest of the tree's collectibles make 4 more, for the 5 apples asserted below.
			DragOver(collector, tree.Collectibles.Skip(1).Select(c => c.transform.position).ToArray());
			Host.Advance(2f);
			WorldScene.AssertNoExceptions();
			Assert.Equal(5, InventoryManager.InventoryItemCount("apple"));
			Assert.True(tree.IsGrowing);

			// An hour of server time regrows the tree.
			Wait(3600);
			Assert.Equal(HarvestableTreeBuildingModel.GrowingStates.ready_to_harvest, tree.Model.GrowingState);
		}
	
		[Fact]
		public void ACropDraggedOnAPlotGrowsAndTheHarvestToolCollectsIt()
		{
			FarmBuilding farm = (FarmBuilding)PlaceableManager.GetPlaceable("p_farm").Building;
			FarmPlot plot = farm.FarmPlots.Single(p => p.PlotId == "0");
			Select<ManageFarmBuildingAction>("p_farm");
			Assert.IsType<PlantHarvestableFarmPlotAction>(world.ActionStateMachine.CurrentState);
			FarmBuildingMenu menu = WorldUI.Instance.GetComponentInChildren<FarmBuildingMenu>();

			DragOver(menu.GetMenuGoodItem("wheat").gameObject, plot.transform.position);
			WorldScene.AssertNoExceptions();
			Assert.Equal("wheat", plot.GoodId);
			Assert.Equal(FarmPlotModel.PlotStates.Growing, plot.Model.PlotState);
			// Planting cost 3 of the 500 starting coins in this config.
			Assert.Equal(497, PlayerModel.Instance.CurrencyBalance("soft"));
			Assert.True(GameObject.Find("AudioManagerSound").GetComponent<AudioSource>().isPlaying); // sfx_plant_good
			Assert.IsType<IdleAction>(world.ActionStateMachine.CurrentState);

			Wait(120);
			Assert.Equal(FarmPlotModel.PlotStates.ReadyToHarvest, plot.Model.PlotState);
			Select<ManageFarmBuildingAction>("p_farm");
			Assert.IsType<HarvestFarmPlotAction>(world.ActionStateMachine.CurrentState);
			menu = WorldUI.Instance.GetComponentInChildren<FarmBuildingMenu>();

			DragOver(menu.HarvestTool.gameObject, plot.transform.position);
			Host.Advance(2f);
			WorldScene.AssertNoExceptions();
			Assert.Equal(FarmPlotModel.PlotStates.Available, plot.Model.PlotState);
			// 6 wheat against the 5 the state starts with, and 2 XP for the harvest.
			Assert.Equal(6, InventoryManager.InventoryItemCount("wheat"));
			Assert.Equal(2, PlayerModel.Instance.Xp);
		}
	}
}
