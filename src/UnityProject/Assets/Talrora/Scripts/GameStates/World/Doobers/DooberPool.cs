/*
 * Recycles Doober instances under one container instead of instantiating one per reward.
 * allInstances holds every doober ever created and availableInstances only the idle ones, so the
 * active count is their difference. Retrieve pops or creates an instance and subscribes to its
 * DestroyedCallback. When the doober calls SelfDestruct, the pool unsubscribes, disposes, hides
 * and re-stacks it; Dispose destroys everything still alive.
 */
using Core;
using Talrora.Managers;
using Talrora.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Talrora.GameStates.World.Doobers
{
	public class DooberPool : IDisposable
	{
		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<DooberPool>();

		private Doober prefab;
		private Transform container;
		private List<Doober> allInstances;
		private Stack<Doober> availableInstances;
		private string PoolState
		{
			get { return string.Format("[ Free: {0}, Active: {1} ]", availableInstances.Count, allInstances.Count - availableInstances.Count); }
		}

		/// <summary>
		/// Pre-creates initialCount inactive doobers; a null prefab throws ArgumentNullException,
		/// while 0 simply starts the pool empty.
		/// </summary>
		public DooberPool(Doober prefab, Transform container, int initialCount)
		{
			if (prefab == null)
			{
				throw new System.ArgumentNullException("prefab");
			}

			this.prefab = prefab;
			this.container = container;
			this.allInstances = new List<Doober>(initialCount);
			this.availableInstances = new Stack<Doober>(initialCount);

			logger.Debug("Creating {0} initial pooled doobers", initialCount);

			for (var i = 0; i < initialCount; i++)
			{
				availableInstances.Push(Create());
			}
		}

		public void Dispose()
		{
			if (logger.IsLevelEnabled(gs.log.LogLevel.Debug))
			{
				var remainingDoobersCount = allInstances.Where(x => x != null).Count();
				logger.Debug("Cleaning up {0} remaining doobers in dispose; pool state: {1}", remainingDoobersCount, PoolState);
			}

			// The null filter skips instances Unity has already destroyed, since a destroyed
			// object compares equal to null.
			foreach (var instance in allInstances.Where(x => x != null))
			{
				UnityEngine.Object.Destroy(instance.gameObject);
			}

			allInstances.Clear();
			availableInstances.Clear();
		}

		public Doober Retrieve()
		{
			var poolAvailable = availableInstances.Count > 0;
			// An empty stack grows the pool with a new instance rather than failing.
			var doober = poolAvailable ? availableInstances.Pop() : Create();
			doober.DestroyedCallback += OnDooberDestroyed;
			doober.gameObject.SetActive(true);

			if (logger.IsLevelEnabled(gs.log.LogLevel.Debug))
			{
				logger.Debug("Retrieving {0} doober {1}; Pool state: {2}", poolAvailable ? "POOLED" : "UNPOOLED", doober.gameObject.GetInstanceID(), PoolState);
			}

			return doober;
		}

		private Doober Create()
		{
			Doober doober = GameObjectUtils.InstantiateByComponent<Doober>(prefab);
			allInstances.Add(doober);
			// Passing false keeps the prefab's local transform values relative to the container.
			doober.transform.SetParent(container, false);
			doober.gameObject.SetActive(false);
			return doober;
		}

		private void OnDooberDestroyed(Doober doober)
		{
			doober.DestroyedCallback -= OnDooberDestroyed;
			doober.Dispose();
			doober.gameObject.SetActive(false);
			availableInstances.Push(doober);

			if (logger.IsLevelEnabled(gs.log.LogLevel.Debug))
			{
				logger.Debug("Reclaiming destroyed doober {0}; Pool state: {1}", doober.gameObject.GetInstanceID(), PoolState);
			}
		}
	}
}
