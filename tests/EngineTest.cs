using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Talrora.Tests
{
	/// <summary>Each test starts on an empty scene, with its own player data folder.</summary>
	public abstract class EngineTest : IDisposable
	{
		protected readonly string DataPath;

		protected EngineTest()
		{
			DataPath = Path.Combine(Path.GetTempPath(), "talrora-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(DataPath);
			Environment.SetEnvironmentVariable("TALRORA_DATA_PATH", DataPath);
			Host.Reset();
		}

		public virtual void Dispose()
		{
			if (gs.GS.GetAPI() != null)
			{
				// the game ran: tear its session down as LoadingState.Dispose does, while the scene still stands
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
				typeof(global::Core.InputManager).GetField("InputEvent", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
				typeof(Talrora.Managers.TalroraQuestManager).GetField("runCommandChains", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
			}
			Talrora.Managers.PopupManager.Dispose();
			Talrora.Managers.PanelManager.Dispose();
			Host.Reset();
			try { Directory.Delete(DataPath, true); } catch (IOException) { }
		}
	}
}
