using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Talrora.Tests.ByNameOrderer", "Talrora.Tests")]

namespace Talrora.Tests
{
	/// <summary>The test classes run in the same order every time (by name), so a run can be repeated.</summary>
	public class ByNameOrderer : ITestCollectionOrderer
	{
		public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
		{
			// Ordinal keeps the order the same under any culture.
			return testCollections.OrderBy(c => c.DisplayName, StringComparer.Ordinal);
		}
	}

	/// <summary>Each test starts on an empty scene, with its own player data folder.</summary>
	public abstract class EngineTest : IDisposable
	{
		protected readonly string DataPath;

		protected EngineTest()
		{
			// A new GUID folder per test, so no test reads another's saved player data.
			DataPath = Path.Combine(Path.GetTempPath(), "talrora-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(DataPath);
			Environment.SetEnvironmentVariable("TALRORA_DATA_PATH", DataPath);
			Environment.SetEnvironmentVariable("TALRORA_WEB_ROOT", null);
			Host.Reset();
			// A fixed seed gives every test the same Random sequence.
			UnityEngine.Random.InitState(1);
		}

		/// <summary>No script or coroutine threw (the engine logs them and goes on, as Unity does).</summary>
		public static void AssertNoExceptions()
		{
			Assert.True(Host.Exceptions.Count == 0, string.Join("\n", Host.Exceptions.Select(e => (e.InnerException ?? e).ToString())));
		}

		public virtual void Dispose()
		{
			// Runs only when a test started the game, since these managers exist only then.
			if (gs.GS.GetAPI() != null)
			{
				// the game ran: the World is left as WorldState leaves it, then the session is torn down as
				// LoadingState.Dispose does, while the scene still stands
				Talrora.Managers.WorldTrainsManager.Instance.Dispose();
				Talrora.Managers.KittenManager.End();
				if (Talrora.Connection.OnlineOnlyManager.Instance != null)
				{
					Talrora.Connection.OnlineOnlyManager.Instance.Dispose();
				}
				Talrora.Managers.ServerTimestampManager.TimeOffsetSeconds = 0;
				Talrora.Managers.AccountLevelRewardsManager.Dispose();
				Talrora.Managers.WorldManager.Dispose();
				Talrora.Characters.CharacterManager.End();
				gs.GS.Reset();
				global::Core.GlobalEventDispatcher.PurgeEventHandlers(true);
				// the next test is a new run of the game: new player and manager objects, without this run's listeners
				foreach (Type type in typeof(Talrora.DataModel.PlayerModel).Assembly.GetTypes())
				{
					FieldInfo instance = type.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
					if (instance != null && instance.FieldType == type && !instance.IsInitOnly && type.Namespace != null && type.Namespace.StartsWith("Talrora") && !typeof(UnityEngine.Object).IsAssignableFrom(type))
					{
						instance.SetValue(null, null);
					}
				}
				// Drops the static input handlers of objects from this run.
				typeof(global::Core.InputManager).GetField("InputEvent", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
				typeof(global::Core.CountdownController).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null); // its ticks went with the scene
				// and a quest manager as a new run starts it (no check left running, nothing marked updated)
				foreach (string flag in new[] { "runCommandChains", "runChecks", "runningChecks", "rerunChecks" })
				{
					// runCommandChains and runChecks go back to true, runningChecks and
					// rerunChecks to false.
					typeof(Talrora.Managers.TalroraQuestManager).GetField(flag, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, flag == "runCommandChains" || flag == "runChecks");
				}
				((System.Collections.Generic.HashSet<string>)typeof(Talrora.Managers.TalroraQuestManager).GetField("updatedQuests", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
			}
			// The popup and panel managers are reset even when the game never started.
			Talrora.Managers.PopupManager.Dispose();
			Talrora.Managers.PanelManager.Dispose();
			Host.Reset();
			// An IOException leaves the folder behind instead of failing the test.
			try { Directory.Delete(DataPath, true); } catch (IOException) { }
		}
	}
}
