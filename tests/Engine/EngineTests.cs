/*
 * Exercises engine pieces under the test host: a prefab from Resources that destroys itself after
 * a delay, the repeats of a UnityTimer, and a GameObjectPool that reuses freed instances.
 */
using System.Collections.Generic;
using Core;
using Core.Pool;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.Engine
{
	public class EngineTests : EngineTest
	{
		[Fact]
		public void APrefabFromResourcesIsClonedAndDestroysItselfAfterItsDelay()
		{
			var prefab = Resources.Load<GameObject>("Tests/AutoDestroy");
			GameObject smoke = Object.Instantiate(prefab);
			smoke.transform.position = new Vector3(1, 2, 3);

			Host.Advance(0.5f);
			Assert.True(smoke != null);
			Assert.Equal(new Vector3(1, 2, 3), smoke.transform.Find("Puff").position);

			// 0.5 plus 0.7 makes 1.2 seconds in all, so the clone must be gone within 1.2 seconds
			// while the loaded prefab itself survives.
			Host.Advance(0.7f);
			Assert.True(smoke == null);
			Assert.True(prefab != null);
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void AUnityTimerFiresEachIntervalUntilItsRepeatsRunOut()
		{
			var timer = new GameObject("Timer").AddComponent<UnityTimer>();
			timer.Interval = 0.5f;
			timer.RepeatCount = 2;
			int fired = 0;
			timer.TimerElapsed += () => fired++;

			Host.Advance(5f);

			// The test expects three firings for a RepeatCount of 2, which means the count is the
			// number of repeats after the first firing.
			Assert.Equal(3, fired);
			Assert.False(timer.Active);
		}

		public class Coin : MonoBehaviour
		{
		}

		[Fact]
		public void APoolHandsBackFreedInstancesInsteadOfCloningAgain()
		{
			var template = new GameObject("Coin").AddComponent<Coin>();
			var pool = new GameObjectPool<Coin>(template, 1);

			Coin first = pool.Get();
			first.gameObject.SetActive(true);
			first.transform.SetParent(null);
			Coin second = pool.Get();
			Assert.NotSame(first, second);

			pool.Free(first);
			Assert.False(first.gameObject.activeSelf);
			// A freed instance is parented under a holder whose own parent is named
			// GameObjectPool.
			Assert.Equal("GameObjectPool", first.transform.parent.parent.name);
			Assert.Same(first, pool.Get());
		}
	}
}
