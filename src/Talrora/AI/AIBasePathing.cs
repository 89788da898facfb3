using UnityEngine;
using Grid = Talrora.GameStates.World.Grid;

namespace Talrora.AI
{
	/// <summary>
	/// Base of the behaviours that steer an AINavAgent inside a grid. Subclasses choose targets in OnTargetReached
	/// and OnNoPathAvailable; when they set a new target without starting a search, pathing starts again.
	/// </summary>
	[RequireComponent(typeof(AINavAgent))]
	public abstract class AIBasePathing : MonoBehaviour
	{
		protected AINavAgent navAgent;
		protected Grid parentGrid;
		protected Transform cachedTransform;
		private bool restarting;

		public virtual void Init(Grid grid)
		{
			parentGrid = grid;
			cachedTransform = transform;
			navAgent = GetComponent<AINavAgent>();
			navAgent.Init();
			navAgent.OnTargetReachedCallback += HandleTargetReached;
			navAgent.OnNoPathAvailableCallback += HandleNoPathAvailable;
		}

		public virtual void Dispose()
		{
			if (navAgent == null)
			{
				return;
			}

			navAgent.OnTargetReachedCallback -= HandleTargetReached;
			navAgent.OnNoPathAvailableCallback -= HandleNoPathAvailable;
			navAgent.Dispose();
		}

		protected virtual void OnTargetReached()
		{
		}

		protected virtual void OnNoPathAvailable()
		{
		}

		private void HandleTargetReached()
		{
			Vector3 previousTarget = navAgent.TargetPosition;
			OnTargetReached();
			RestartIfRetargeted(previousTarget);
		}

		private void HandleNoPathAvailable()
		{
			Vector3 previousTarget = navAgent.TargetPosition;
			OnNoPathAvailable();
			RestartIfRetargeted(previousTarget);
		}

		private void RestartIfRetargeted(Vector3 previousTarget)
		{
			// A subclass that started a search itself has turned searching off until its path comes back
			// (a search that fails at once comes back here: it is not restarted again)
			if (!restarting && navAgent.CanSearch && navAgent.CanMove && navAgent.TargetPosition != previousTarget)
			{
				restarting = true;
				navAgent.StartPathing();
				restarting = false;
			}
		}
	}
}
