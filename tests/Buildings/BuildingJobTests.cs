using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using gs.data;
using Talrora.DataModel;
using Talrora.DataModel.Buildings;
using Talrora.DataModel.Fishing;
using Talrora.GameStates.World.Buildings;
using Talrora.GameStates.World.Fishing;
using Talrora.Managers;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.Buildings
{
	/// <summary>
	/// The building jobs on buildings made as Placeable.CreateBuilding makes them (the model from the placeable's state
	/// through BuildingManager, then building.Init), driven by the calls their menus and actions make, with time
	/// moved on through ServerTimestampManager and the world timers ticking on the frame loop.
	/// (Production, debris, fruit-tree collection and the farm's plant/harvest actions need WorldUI, DooberManager and
	/// the game state controller's UI root, i.e. a booted World state: not reached here yet.)
	/// </summary>
	public class BuildingJobTests : EngineTest
	{
		public BuildingJobTests()
		{
			WorldManager.Dispose();
			BuildingManager.Dispose();
			ServerTimestampManager.TimeOffsetSeconds = 0;
			TestGame.Start(ReadData("buildings-config.json"), ReadData("buildings-state.json"));
		}

		public override void Dispose()
		{
			ServerTimestampManager.TimeOffsetSeconds = 0;
			gs.GS.Reset();
			base.Dispose();
		}

		static string ReadData(string name, [CallerFilePath] string here = "")
		{
			return File.ReadAllText(Path.Combine(Path.GetDirectoryName(here), "..", "Data", name));
		}

		/// <summary>The test prefab of the building, its model made from the placeable's state as Placeable.CreateBuilding does.</summary>
		static T Build<T>(string prefab, string placeableId) where T : BaseBuilding
		{
			GameObject go = (GameObject)Object.Instantiate(Resources.Load<GameObject>("Tests/Buildings/" + prefab));
			IDictionary<string, object> placeableState = Data.Get<IDictionary<string, object>>(TalroraDataManager.State, "world.sectors.s1.grids.g1.placeables." + placeableId);
			PlaceableDef placeableDef = PlaceableManager.GetPlaceableDef(Data.Get<string>(placeableState, "placeableid"));
			BaseBuildingModel model = BuildingManager.CreateBuildingModelFromTypeId(placeableDef.BuildingType, placeableId, Data.Get<IDictionary<string, object>>(placeableState, "building"));
			T building = go.GetComponent<T>();
			building.Init(model, placeableDef.BuildingType, false);
			return building;
		}

		static void Advance(int seconds)
		{
			ServerTimestampManager.TimeOffsetSeconds += seconds;
			Host.Frame();
		}

		[Fact]
		public void FarmPlotIsPlantedGrowsAndIsHarvested()
		{
			FarmBuilding farm = Build<FarmBuilding>("Farm", "p_farm");
			FarmPlot plot = farm.FarmPlots[0];
			Assert.Equal(FarmPlotModel.PlotStates.Available, plot.Model.PlotState);

			plot.PlantGood("wheat");
			Assert.Equal(FarmPlotModel.PlotStates.Growing, plot.Model.PlotState);
			Assert.Equal(BaseBuildingModel.BuildingStates.Working, farm.Model.BuildingState);

			Advance(60);
			Assert.Equal(FarmPlotModel.PlotStates.Growing, plot.Model.PlotState);
			Advance(61);
			Assert.Equal(FarmPlotModel.PlotStates.ReadyToHarvest, plot.Model.PlotState);

			plot.HarvestGood();
			Assert.Equal(FarmPlotModel.PlotStates.Available, plot.Model.PlotState);
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void AGrowingPlotKeepsItsCropAndTimerWhenTheFarmIsBuiltAgainFromState()
		{
			FarmBuilding farm = Build<FarmBuilding>("Farm", "p_farm");
			farm.FarmPlots[0].PlantGood("wheat");
			Object.DestroyImmediate(farm.gameObject);

			FarmPlot plot = Build<FarmBuilding>("Farm", "p_farm").FarmPlots[0];
			Assert.Equal("wheat", plot.GoodId);
			Assert.Equal(FarmPlotModel.PlotStates.Growing, plot.Model.PlotState);
			Advance(121);
			Assert.Equal(FarmPlotModel.PlotStates.ReadyToHarvest, plot.Model.PlotState);
		}

		[Fact]
		public void AFishingCatchGoesToTheInventory()
		{
			FishingController controller = new FishingController();
			controller.Init(null);
			Assert.Equal(1, controller.Model.Chunks.Count);

			CatchableVO caught = controller.CatchCatchable(0, "c1-fish", ItemManager.GetItemDef<FishingToolDef>("rod"));
			Assert.Equal("trout", caught.FishId);
			Assert.Equal(1, InventoryManager.InventoryItemCount("trout"));
			Assert.Contains("c1-fish", controller.Model.Chunks[0].CaughtCatchables);
		}
	}
}
