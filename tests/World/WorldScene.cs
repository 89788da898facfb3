using System.Collections.Generic;
using System.Linq;
using gs.data;
using Talrora.GameStates;
using Talrora.GameStates.World;
using Talrora.Managers;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.World
{
	/// <summary>
	/// The scene the world runs in (cameras, UI root, world container, A*, a game state controller in no state yet),
	/// with the game's data started on a config and state of tests/Resources/Tests/World.
	/// </summary>
	public static class WorldScene
	{
		public static void Start(string config = "config", string state = "state")
		{
			GameObject scene = Object.Instantiate(Resources.Load<GameObject>("Tests/World/Scene"));
			// The children are copied to a list first, because reparenting them changes the
			// transform being enumerated.
			foreach (Transform root in scene.transform.Cast<Transform>().ToList())
			{
				// Each root moves to the scene's top level, keeping its local transform.
				root.SetParent(null, false);
			}
			// Destroying the wrapper is deferred to the end of the frame. Its children have
			// already left it, so they survive.
			Object.Destroy(scene);
			// a bare name is a file of Tests/World; a path names another test folder's data
			TestGame.Start(Resources.Load<TextAsset>(config.Contains("/") ? config : "Tests/World/" + config).text, Resources.Load<TextAsset>(state.Contains("/") ? state : "Tests/World/" + state).text);
			DooberManager.Instance.Init(); // as LoadingState.OnLoadingComplete does, between the managers
			Object.Instantiate(Resources.Load<GameObject>("Tests/World/GameStateController"));
			// the popups, as the loading chain loads them
			PopupManager.Dispose();
			bool popupsLoaded = false;
			var popups = new Talrora.AsyncTasks.PopupManagerInitAsyncTask();
			popups.TaskCompleted += t => popupsLoaded = true;
			popups.StartTask();
			// At most 30 frames are waited for the popups to load.
			for (int i = 0; i < 30 && !popupsLoaded; i++) Host.Frame();
		}

		/// <summary>Builds the player's world as WorldViewerState.OnLoad and InitializeWorld do.</summary>
		public static Talrora.GameStates.World.World Load()
		{
			Start();
			IDictionary<string, object> rootConfig = Data.Get<IDictionary<string, object>>(TalroraDataManager.Config, "world");
			IDictionary<string, object> worldState = Data.Get<IDictionary<string, object>>(TalroraDataManager.State, "world");
			var model = WorldManager.RegisterWorld("test", Data.Get<IDictionary<string, object>>(rootConfig, "worlds.default"), worldState, rootConfig);
			// Every asset the world, placeables, terrain and regions use is loaded synchronously
			// before LoadWorld builds from them.
			foreach (string key in model.GetAssetIds().Concat(PlaceableManager.GetPlaceableDefs().Select(def => def.AssetId)).Concat(TerrainManager.AssetIdsToLoad).Concat(RegionManager.AssetIdsToLoad))
			{
				Core.AssetManager.AssetManager.Instance.LoadAssetSync(key);
			}
			TerrainManager.LoadTerrainSets();
			var world = WorldManager.LoadWorld("test", GameObject.Find("WorldContainer").transform);
			// Regions start from the loaded world's state before unlocked placeables are
			// registered. The grid is scanned after both.
			RegionManager.Begin(world.Model.State);
			PlaceableManager.TryRegisterUnlockedPlaceables();
			AstarPath.active.Scan();
			// A state without kittens starts with an empty set.
			KittenManager.Begin(Data.GetOSD<IDictionary<string, object>>(world.Model.State, "kittens", new Dictionary<string, object>()));
			BuildingManager.Begin();
			// One frame lets the new objects start before anything is checked.
			Host.Frame();
			AssertNoExceptions();
			return world;
		}

		/// <summary>Leaves the world as WorldViewerState.OnExit does, so the managers' static state starts clean.</summary>
		public static void Exit()
		{
			// Without a controller or a World state there is no action machine to dispose.
			WorldState worldState = TalroraGameStateController.Instance != null ? TalroraGameStateController.Instance.CurrentState as WorldState : null;
			if (worldState != null)
			{
				worldState.ActionStateMachine.Dispose(); // as WorldState.OnExit does: its actions stop taking the input events
			}
			if (DooberManager.Instance != null)
			{
				DooberManager.Instance.Dispose();
			}
			Talrora.Characters.CharacterManager.End();
			KittenManager.End();
			RegionManager.End();
			WorldManager.UnloadCurrentWorld();
		}

		/// <summary>Enters the World state as the loading chain leaves the game: the game's own WorldState builds the world.</summary>
		public static WorldState Enter(string config = "config", string state = "state")
		{
			Start(config, state);
			// The controller starts in no state; the change completes over later frames, at most
			// 200 of them here.
			TalroraGameStateController.Instance.ChangeState("World");
			for (int i = 0; i < 200 && !(TalroraGameStateController.Instance.CurrentState is WorldState); i++)
			{
				Host.Frame();
			}
			AssertNoExceptions();
			return Assert.IsType<WorldState>(TalroraGameStateController.Instance.CurrentState);
		}

		public static void AssertNoExceptions()
		{
			EngineTest.AssertNoExceptions();
		}
	}
}
