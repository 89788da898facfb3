/*
 * Sends an AINavAgent to a Transform, and when no path exists it hops grids through portals: the
 * agent walks to the nearest portal on its own grid, is moved to the portal on the target's grid
 * nearest the target, then paths to the target again. Pausing and resuming cancel and restart the
 * agent's pathing while remembering where it was headed.
 */
using Pathfinding;
using UnityEngine;
using Talrora.GameStates.World;
using Talrora.Managers;
using Grid = Talrora.GameStates.World.Grid;

namespace Talrora.AI
{
	[RequireComponent(typeof(AINavAgent))]
	public class AITravelToLocation : AIBasePathing
	{
		private Grid targetGrid;
		private Cell targetPortal;
		private Cell sourcePortal;
		private Transform targetLocation;
		private Transform resumeMotionTarget;

		public override void Init(Grid grid)
		{
			base.Init(grid);
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		protected override void OnTargetReached()
		{
			base.OnTargetReached();

			sourcePortal = null;

			// Both are set only by OnNoPathAvailable, and SetTargetLocation clears them again, so
			// each portal pair is crossed once per no-path event.
			if (targetGrid != null && targetPortal != null)
			{
				parentGrid = targetGrid;
				cachedTransform.position = targetPortal.Position;

				SetTargetLocation(targetLocation);
			}
		}

		protected override void OnNoPathAvailable()
		{
			// Finds the grids holding the target and the agent; if either grid is missing or lacks
			// portals, the trip is ended through OnTargetReached instead of being retried.
			targetGrid = WorldManager.CurrentWorld.GetGridContainingPosition(targetLocation.position);
			Grid grid = WorldManager.CurrentWorld.GetGridContainingPosition(cachedTransform.position);

			parentGrid = grid;

			if (parentGrid == null || targetGrid == null || !parentGrid.HasPortals() || !targetGrid.HasPortals())
			{
				OnTargetReached();
				return;
			}

			if (!targetGrid.GetClosestNavigablePortal(targetLocation.position, out targetPortal))
			{
				OnTargetReached();
				return;
			}

			TravelToClosestPortal();
		}

		private bool TravelToClosestPortal()
		{
			sourcePortal = null;

			if (parentGrid.GetClosestNavigablePortal(cachedTransform.position, out sourcePortal))
			{
				navAgent.TargetPosition = sourcePortal.Position;
				navAgent.StartPathing();

				return true;
			}

			return false;

		}

		/// <summary>
		/// All portal state is reset first, so any hop in progress is abandoned; a null target only
		/// cancels pathing.
		/// </summary>
		public void SetTargetLocation(Transform target)
		{
			targetGrid = null;
			targetPortal = null;
			sourcePortal = null;

			targetLocation = target;

			if (targetLocation == null)
			{
				navAgent.CancelPathing();
				return;
			}

			navAgent.TargetPosition = target.position;
			navAgent.StartPathing();
		}

		public void OnPauseMotion()
		{
			if (!navAgent.CanMove) { return; }

			// CancelPathing sets CanMove back to true, so CanMove must be cleared after it or the
			// pause would not hold.
			resumeMotionTarget = targetLocation;
			navAgent.CancelPathing();
			navAgent.CanMove = false;
		}

		/// <summary>
		/// Resumes pathing.<br></br>
		/// This will set pathing restart upon when pathing data is available.
		/// </summary>
		public void OnResumeMotion()
		{
			if (navAgent.CanMove) { return; }

			AstarPath.OnGraphsUpdated += OnCanResumMotion;
		}

		/// <summary>
		/// Resumes pathing immediately instead of waiting.<br></br>
		/// Useful when the AI navigation data is inconsequential, but transitioning between world/local maps.
		/// </summary>
		public void OnResumeMotionNoWait()
		{
			if (navAgent.CanMove) { return; }

			OnCanResumMotion(null);
		}

		/// <summary>
		/// During a portal walk the closest portal is chosen again from the agent's current
		/// position; otherwise pathing restarts toward the saved target's present position.
		/// </summary>
		private void OnCanResumMotion(AstarPath path)
		{
			AstarPath.OnGraphsUpdated -= OnCanResumMotion;

			navAgent.CanMove = true;

			if (sourcePortal != null)
			{
				TravelToClosestPortal();
			}
			else if (resumeMotionTarget != null)
			{
				navAgent.TargetPosition = resumeMotionTarget.position;
				navAgent.StartPathing();
			}
		}


	}
}
