/*
 * Walks the kitten toward a random walkable grid position at least MIN_WANDERING_DISTANCE away. It
 * switches the kitten to KittenIdleAction when the target is reached or when no path exists.
 * Navigation is set up in OnEnter and Resume and torn down in OnExit and Suspend, so the event
 * subscription and nav agent callbacks exist only while the action is active. Whenever a
 * placeable's position changes, the current path is cancelled and a new destination is drawn.
 */
namespace Talrora.GameStates.World.Actions
{
	using UnityEngine;
	using Talrora.Utils;
	using Talrora.Managers;
	using Core;
	
	public class KittenWanderAction : KittenBaseAction, IEventHandler
	{
		private const int MIN_WANDERING_DISTANCE = 3;
		private const int MAX_NUM_DESTINATION_CHECKS = 10;
		
		private const float MIN_WANDERING_SPEED = 0.8f;
		private const float MAX_WANDERING_SPEED = 1.2f;
		
		// Animation Values
		private const string ANIM_WALK = "walk";
		
		private Transform navigationTarget;
		
		public override void OnEnter()
		{
			base.OnEnter();
			StartNavigation();
		}
		
		public override void OnExit()
		{	
			base.OnExit();
			StopNavigation();
		}
		
		public override void Suspend()
		{
			base.Suspend();
			StopNavigation();
		}
		
		public override void Resume()
		{
			base.Resume();
			StartNavigation();
		}
		
		private void StartNavigation()
		{
			GlobalEventDispatcher.Subscribe("PLACEABLE_POSITION_CHANGED", this);
			
			// These callbacks replace any earlier ones on the shared agent and are set to null in
			// StopNavigation, so a stopped action is no longer called.
			Owner.AINavAgent.OnNoPathAvailableCallback = OnNavigationPathInvalid;
			Owner.AINavAgent.OnTargetReachedCallback = OnNavigatedToDestination;
			
			Owner.PlayAnimation(ANIM_WALK);
			
			NavigateToRandomPosition();
		}
		
		private void StopNavigation()
		{
			GlobalEventDispatcher.Unsubscribe("PLACEABLE_POSITION_CHANGED", this);
			
			Owner.AINavAgent.CancelPathing();
			
			Owner.AINavAgent.OnNoPathAvailableCallback = null;
			Owner.AINavAgent.OnTargetReachedCallback = null;
		}
		
		private void NavigateToRandomPosition()
		{
			Vector3 targetDestination;
			// When no destination is found, pathing is not started and the action stays as it is.
			if (FindRandomDestination(out targetDestination))
			{
				Owner.AINavAgent.TargetPosition = targetDestination;
				Owner.AINavAgent.StartPathing();	
			}
		}
		
		private void OnNavigatedToDestination()
		{
			Owner.StateMachine.ChangeState(new KittenIdleAction(), null);
		}
		
		private void OnNavigationPathInvalid()
		{
			Owner.StateMachine.ChangeState(new KittenIdleAction(), null);
		}
		
		private bool FindRandomDestination(out Vector3 targetDestination)
		{
			var numChecks      = 0;
			
			var foundValidDestination = false;
			
			targetDestination = Vector3.zero;
			
			// Draws at most MAX_NUM_DESTINATION_CHECKS (10) candidates, picking a fresh random
			// grid on each attempt.
			do
			{
				// Select a grid and then random postion on that grid.
				var grid = WorldManager.CurrentWorld.GetRandomGrid();
				
				// A missing grid ends the search at once, and the method reports failure.
				if (grid == null)
				{
					break;
				}
				
				// Get random walkable position
				targetDestination = grid.GetRandomWalkablePosition();
				
				// Check that it is far from the Kitten's current position
				if (Vector3.Distance(targetDestination, Owner.CachedTransform.position) >= MIN_WANDERING_DISTANCE)
				{
					foundValidDestination = true;
					break;
				}

				numChecks += 1;
			}
			
			while (numChecks < MAX_NUM_DESTINATION_CHECKS && foundValidDestination == false);
			
			return foundValidDestination;
		}
		
		#region IEventHandler methods

		public void HandleEvent(string eventType, object eventData)
		{
			switch (eventType)
			{
				case "PLACEABLE_POSITION_CHANGED":
					// The old path is dropped before a fresh random destination is chosen.
					Owner.AINavAgent.CancelPathing();
					NavigateToRandomPosition();
					break;
			}
		}

		#endregion IEventHandler methods
	}
}
