using System.Collections.Generic;
using System.Linq;
using gs.data;
using Talrora.DataModel;
using Talrora.GameStates;
using Talrora.GameStates.World;
using Talrora.Managers;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.Player
{
	/// <summary>The game's start: player/'s boot scene, the loading chain, the World state and the offline save.</summary>
	public class StartTests : EngineTest
	{
		/// <summary>
		/// two boots on one data folder: the first builds the world from state0, and the second
		/// must load the saved balance and placeables.
		/// </summary>
		[Fact]
		public void BootEntersTheWorldBuiltFromState0AndASecondBootLoadsTheSave()
		{
			Boot();
			IDictionary<string, object> placeablesState = Data.Get<IDictionary<string, object>>(TalroraDataManager.State, "world.sectors.s1.grids.g1.placeables");
			Assert.NotEmpty(placeablesState);
			Assert.NotNull(WorldManager.CurrentWorld);
			foreach (string id in placeablesState.Keys)
			{
				Placeable placeable = PlaceableManager.GetPlaceable(id);
				Assert.True(placeable != null, "placeable not registered: " + id);
				Assert.True(placeable.Building != null && BuildingManager.GetBuilding(placeable.Building.Id) == placeable.Building, "building not registered: " + id);
			}

			// the balance before the add; after the second boot it must be exactly 123 more.
			int soft = PlayerModel.Instance.CurrencyBalance("soft");
			PlayerModel.Instance.CurrencyAdd("soft", 123, "test", true);
			// frames after the add; any exception raised in them fails the test.
			RunFrames(10);

			// the player quits; a new start on the same data folder
			Quit();
			Boot();
			Assert.Equal(soft + 123, PlayerModel.Instance.CurrencyBalance("soft"));
			// at least as many as state0 lists: the reloaded world may register more placeables,
			// never fewer.
			Assert.True(PlaceableManager.GetPlaceables().Count >= placeablesState.Count);
		}

		// the player leaves: the game loses the focus, its session ends as LoadingState.Dispose ends it, the scene goes
		static void Quit()
		{
			Host.ApplicationFocus(false);
			WorldTrainsManager.Instance.Dispose();
			Talrora.Characters.CharacterManager.End();
			new Talrora.GameStates.Loading.LoadingState().Dispose();
			Host.Reset();
		}

		// player/'s own boot scene, then frames until the World state runs (through Loading and, on a first start, IntroCinematic)
		static void Boot()
		{
			Talrora.Player.Boot.BuildScene();
			// at most 600 frames; a World state never reached fails the assert below instead of
			// looping forever.
			for (int i = 0; i < 600 && !(TalroraGameStateController.Instance.CurrentState is WorldState); i++)
			{
				Host.Frame();
			}
			RunFrames(30);
			Assert.IsType<WorldState>(TalroraGameStateController.Instance.CurrentState);
		}

		static void RunFrames(int frames)
		{
			for (int i = 0; i < frames; i++)
			{
				Host.Frame();
			}
			// the failure message keeps only the first six lines of each stack trace.
			Assert.True(Host.Exceptions.Count == 0, string.Join("\n", Host.Exceptions.Select(e => e.GetType().Name + ": " + e.Message + "\n" + string.Join("\n", (e.StackTrace ?? "").Split('\n').Take(6)))));
		}
	}
}
