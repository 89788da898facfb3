namespace Talrora.GameStates.World.Buildings
{
	using System;
	using UnityEngine;

	/// <summary>
	/// The timed orders balloon shown under the centerpiece building
	/// </summary>
	public class TimedOrdersBuildingBalloon : MonoBehaviour
	{
		#region constants

		public const string ANIM_STATE_ENTER = "Enter";
		public const string ANIM_STATE_EXIT = "Exit";
		public const string ANIM_STATE_IDLE = "Idle";
		public const string ANIM_STATE_FILL = "Fill";

		public const string ANIM_ENTER = "enter";
		public const string ANIM_EXIT = "exit";

		#endregion

		#region public variables
		#endregion

		#region private variables

		[SerializeField]
		private Transform crateDestination;

		[SerializeField]
		private Animator animator;

		#endregion

		#region events

		public Action EnteredEvent;
		public Action ExitedEvent;

		#endregion Events

		/// <summary>
		/// Plays the given animation
		/// </summary>
		/// <param name="animationName">The animation to play</param>
		public void PlayAnimation(string animationName)
		{
			// Activate first because an inactive object's animator won't play. The exit handler
			// deactivates the object again.
			if (!gameObject.activeSelf)
			{
				gameObject.SetActive(true);
			}

			// Layer 0 at normalized time 0 restarts the state from its start, even if that state
			// is already playing.
			animator.Play(animationName, 0, 0);
		}

		/// <summary>
		/// Handler for all animations completing
		/// </summary>
		/// <param name="animationName">The name of the animation that completed</param>
		public void OnAnimationComplete(string animationName)
		{
			// This matches the lowercase animation-event names, not the ANIM_STATE_ names. Any
			// other name is ignored.
			switch (animationName)
			{
				case ANIM_ENTER:
					if (EnteredEvent != null)
					{
						EnteredEvent();
					}
					break;

				case ANIM_EXIT:
					if (ExitedEvent != null)
					{
						ExitedEvent();
					}
					// The object is hidden after ExitedEvent handlers run. A later PlayAnimation
					// call re-activates it.
					gameObject.SetActive(false);
					break;
			}
		}

		/// <summary>
		/// Gets the crate destination
		/// </summary>
		/// <value>The crate destination.</value>
		public Transform CrateDestination
		{
			get
			{
				return crateDestination;
			}
		}
	}
}
