using System.Linq;
using gs.data;
using Talrora.DebugConsole;
using Talrora.Managers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Talrora.Tests.World
{
	/// <summary>The debug console's world commands, run by their id as the console's Run button does.</summary>
	public class WorldConsoleTests : EngineTest
	{
		public override void Dispose()
		{
			WorldScene.Exit();
			base.Dispose();
		}

		[Fact]
		public void UnlockAllRegionsUnlocksTheLockedRegionsOfTheLoadedWorld()
		{
			WorldScene.Load();
			Assert.False(RegionManager.IsRegionUnlocked("r2"));

			var item = Talrora.DebugConsole.DebugConsole.Instance.GetComponentsInChildren<ConsoleItem>(true)
				.Single(i => i.transform.FindChild("NamePanel/NameText").GetComponent<Text>().text == "unlock-all-regions");
			((DebugConsoleMethodEditor)item.BaseValueEditor).OnAction();
			Host.Frame();

			WorldScene.AssertNoExceptions();
			Assert.True(RegionManager.IsRegionUnlocked("r2"));
			Assert.True(TalroraDataManager.State.Get<bool>("world.unlockedregions.r2"));
			Assert.Equal("p_farm2", GridManager.GetGrid("g1").GetCellAtIndex(6).PlaceableId);
		}
	}
}
