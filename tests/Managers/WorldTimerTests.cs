/*
 * Checks WorldTimerManager with game time moved by ManagersTest. A created timer is saved under
 * worldtimers and calls back once, with its id, at its end time. After Dispose, timers are read
 * back from the state, and the caller attaches the callbacks again.
 */
using System.Collections.Generic;
using gs.data;
using Talrora.Managers;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.Managers
{
	public class WorldTimerTests : ManagersTest
	{
		[Fact]
		public void ATimerCallsBackOnceAtItsEndTime()
		{
			Start();
			var fired = new List<string>();
			WorldTimerManager.WorldTimer timer = WorldTimerManager.CreateTimer(60, fired.Add);
			Assert.True(Data.Has(TalroraDataManager.State, "worldtimers." + timer.Id));

			Wait(50);
			Assert.Empty(fired);
			Wait(10);
			Assert.Equal(new[] { timer.Id }, fired);
			Wait(60);
			Assert.Single(fired);
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void APausedTimerDoesNotRunAndAKeptOneIsTakenUpAgain()
		{
			Start();
			var fired = new List<string>();
			WorldTimerManager.WorldTimer paused = WorldTimerManager.CreateTimer(60, fired.Add);
			WorldTimerManager.WorldTimer kept = WorldTimerManager.CreateTimer(90, null);
			WorldTimerManager.WorldTimer destroyed = WorldTimerManager.CreateTimer(30, fired.Add);
			WorldTimerManager.DestroyTimer(destroyed.Id);

			// A restart: the timers are read back from the state and their owners attach callbacks again
			WorldTimerManager.Dispose();
			paused = WorldTimerManager.GetTimer(paused.Id);
			Assert.Null(WorldTimerManager.GetTimer(destroyed.Id));
			Assert.NotNull(WorldTimerManager.StartTimer(kept.Id, false, fired.Add));
			paused.Callback = fired.Add;
			paused.Paused = true;

			// At 100 seconds the kept 90 second timer has fired but the paused 60 second timer has
			// not. After unpausing, it still needs 50 plus 10 seconds, so the paused time did not
			// count toward it.
			Wait(100);
			Assert.Equal(new[] { kept.Id }, fired);
			paused.Paused = false;
			Wait(50);
			Assert.Single(fired);
			Wait(10);
			Assert.Equal(new[] { kept.Id, paused.Id }, fired);
			Assert.Empty(Host.Exceptions);
		}
	}
}
