using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Core.AsyncTasks;
using Talrora.AsyncTasks;
using Talrora.DataModel;
using Talrora.Managers;
using UnityEngine;
using Xunit;

namespace Talrora.Tests
{
	/// <summary>
	/// Starts the game's data as its loading chain does, on the config and state a test gives: they become
	/// TalroraDataManager's config0 and state0, GS starts offline through GSInitAsyncTask, then the managers
	/// are initialised in the order LoadingState.OnLoadingComplete uses, and pending items are redeemed.
	/// </summary>
	public static class TestGame
	{
		/// <summary>The game's own config0 and state0, as shipped in Resources/Data.</summary>
		public static string ShippedConfig { get { return File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Resources", "Data", "config0.json")); } }
		/// <summary>
		/// Both are read from the build output folder, so Resources/Data must be copied next to the
		/// test assembly.
		/// </summary>
		public static string ShippedState { get { return File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Resources", "Data", "state0.json")); } }

		public static void Start(string configJson, string stateJson, bool initManagers = true, bool analytics = false)
		{
			// The Environment object is looked up under "System" just below, so "System" must
			// exist first.
			new GameObject("System").AddComponent<Transform>();
			var environment = new GameObject("Environment");
			environment.transform.SetParent(GameObject.Find("System").transform, false);
			environment.AddComponent<Talrora.Utils.Environment>();
			if (analytics)
			{
				// the shipped environment has tracking off, which makes GS drop the events
				Talrora.Utils.Environment.Instance.environmentJson.SetField(Talrora.Utils.Environment.ANALYTICS_TRACKING_ENABLED_KEY, JSONObject.Create(true));
			}

			// These are written into TalroraDataManager's private static fields before
			// GSInitAsyncTask starts, so GS starts on the test's data.
			SetField("config0", gs.data.JSON.Parse<Dictionary<string, object>>(configJson));
			SetField("state0", gs.data.JSON.Parse<Dictionary<string, object>>(stateJson));

			var init = new GSInitAsyncTask(null, 0);
			bool done = false;
			init.TaskCompleted += t => done = true;
			init.TaskError += t => Assert.Fail("GS did not start: " + t.AsyncTaskError);
			init.StartTask();
			// GS gets at most 10 frames; if it is still not done, the assert fails instead of the
			// test hanging.
			for (int i = 0; i < 10 && !done; i++) Host.Frame();
			Assert.True(done, "GS did not start");

			// With initManagers false only GS is started, and the managers stay uninitialised.
			if (initManagers)
			{
				WorldManager.LoadDefs();
				UserRequirementManager.Init();
				InventoryManager.Init();
				TalroraDataManager.Init();
				AccountLevelRewardsManager.Init();
				WorldManager.Init();
				PlayerModel.Instance.Init();
				InventoryManager.RedeemAllPending();
			}
		}

		static void SetField(string name, object value)
		{
			// If the field is renamed, GetField returns null and SetValue throws a
			// NullReferenceException.
			typeof(TalroraDataManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
		}
	}
}
