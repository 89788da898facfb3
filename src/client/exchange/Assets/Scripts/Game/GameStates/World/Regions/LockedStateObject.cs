/*
 * Animated blocker object for a locked region. On start it randomises an animator float so that
 * instances do not play in step. It can be removed at once, or by triggering a destroy animation
 * and deleting the object when that state exits.
 */
using System;
using Talrora.Events;
using UnityEngine;

namespace Talrora.GameStates.World.Regions
{
	public class LockedStateObject : MonoBehaviour
	{
		[Tooltip("Animator that is updated by terrain events")]
		[SerializeField]
		private Animator animator;

		/// <summary>
		/// UnityEngine.Random.value lies in the range 0 to 1 inclusive.
		/// </summary>
		[Tooltip("Float parameter that will be set to a random value between 0.0 and 1.0 on start")]
		[SerializeField]
		private string randomParamName = "Random";

		[Tooltip("Trigger parameter that will be set when this object is destroyed")]
		[SerializeField]
		private string destroyParamName = "Destroy";

		[Tooltip("State name for which this object will wait to exit before removing itself from the scene")]
		[SerializeField]
		private string destroyStateName = "Destroy";

		private void Start()
		{
			this.animator.SetFloat(this.randomParamName, UnityEngine.Random.value);
		}

		/// <summary>
		/// With immediate false, the object is removed only after the animator leaves
		/// destroyStateName, so that state must be reachable from the destroy trigger.
		/// </summary>
		public void Destroy(bool immediate = false)
		{
			if (immediate)
			{
				UnityEngine.Object.Destroy(base.gameObject);
			}
			else
			{
				// The exit handler is registered before the trigger is set, so a quick transition
				// cannot slip past unobserved.
				AnimationStateEvents.RespondExit(this.animator, this.destroyStateName, delegate(AnimationStateEventArgs _)
				{
					UnityEngine.Object.Destroy(base.gameObject);
				});
				this.animator.SetTrigger(this.destroyParamName);
			}
		}
	}
}
