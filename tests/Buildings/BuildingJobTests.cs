using System.Collections.Generic;
using gs.data;
using Talrora.DataModel;
using Talrora.DataModel.Buildings;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.Buildings
{
	/// <summary>
	/// A farm built again from the saved state, as Placeable.CreateBuilding builds it (the model from the placeable's
	/// state through BuildingManager, then building.Init; its Placeable is not set up, so only the models are
	/// asserted), on the data of tests/Resources/Tests/Buildings.
	/// </summary>
	public class BuildingJobTests : EngineTest
	{
		public BuildingJobTests()
		{
			// Both managers are disposed first so that TestGame.Start builds them on this test's
			// config and state, not on what an earlier test left.
			WorldManager.Dispose();
			BuildingManager.Dispose();
			ServerTimestampManager.TimeOffsetSeconds = 0;
			TestGame.Start(Resources.Load<TextAsset>("Tests/Buildings/config").text, Resources.Load<TextAsset>("Tests/Buildings/state").text);
		}

		public override void Dispose()
		{
			ServerTimestampManager.TimeOffsetSeconds = 0;
			base.Dispose();
		}

		static FarmBuilding BuildFarm()
		{
			GameObject go = (GameObject)Object.Instantiate(Resources.Load<GameObject>("Tests/Buildings/Farm"));
			// This is the same state path each time. The rebuilt farm sees the crop only if
			// PlantGood wrote it into this state.
			IDictionary<string, object> placeableState = Data.Get<IDictionary<string, object>>(TalroraDataManager.State, "world.sectors.s1.grids.g1.placeables.p_farm");
			PlaceableDef placeableDef = PlaceableManager.GetPlaceableDef(Data.Get<string>(placeableState, "placeableid"));
			BaseBuildingModel model = BuildingManager.CreateBuildingModelFromTypeId(placeableDef.BuildingType, "p_farm", Data.Get<IDictionary<string, object>>(placeableState, "building"));
			FarmBuilding building = go.GetComponent<FarmBuilding>();
			building.Init(model, placeableDef.BuildingType, false);
			return building;
		}

		[Fact]
		public void AGrowingPlotKeepsItsCropAndTimerWhenTheFarmIsBuiltAgainFromState()
		{
			FarmBuilding farm = BuildFarm();
			farm.FarmPlots[0].PlantGood("wheat");
			// DestroyImmediate removes the first farm now, so only the rebuilt farm's plot runs on
			// the next frame.
			Object.DestroyImmediate(farm.gameObject);

			FarmPlot plot = BuildFarm().FarmPlots[0];
			Assert.Equal("wheat", plot.GoodId);
			Assert.Equal(FarmPlotModel.PlotStates.Growing, plot.Model.PlotState);
			// 121 s is one second past the 120 s after which BuildingActionTests finds this
			// config's wheat ready.
			ServerTimestampManager.TimeOffsetSeconds += 121;
			Host.Frame();
			Assert.Equal(FarmPlotModel.PlotStates.ReadyToHarvest, plot.Model.PlotState);
		}
	}
}
