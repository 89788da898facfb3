/*
 * One fact enters the shipped world and runs the unlock-all-regions console command. It then
 * checks that r2 is unlocked in the region manager and in the saved state, and that its fog touch
 * proxy is gone.
 */
using gs.data;
using Talrora.GameStates.World.Regions;
using Talrora.Managers;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.World
{
	/// <summary>The debug console's world commands, run from the console's Run button in the shipped world.</summary>
	public class WorldConsoleTests : EngineTest
	{
		[Fact]
		public void UnlockAllRegionsUnlocksTheLockedRegionsOfTheLoadedWorld()
		{
			Talrora.Tests.Player.ShippedWorld.Enter();
			Assert.False(RegionManager.IsRegionUnlocked("r2"));

			Talrora.Tests.Player.ShippedWorld.RunInConsole("unlock-all-regions");

			AssertNoExceptions();
			Assert.True(RegionManager.IsRegionUnlocked("r2"));
			Assert.True(TalroraDataManager.State.Get<bool>("world.unlockedregions.r2"));
			Assert.True(Object.FindObjectOfType<LockedStateObjectTouchProxy>() == null, "the fog is still there");
		}
	}
}
