/*
 * Publishes animator state enters and exits as global events carrying AnimationStateEventArgs.
 * Callers can register a callback, through OneOffEventSubscriber, for the enter or exit of a named
 * state on one given animator, with events filtered by animator and state name.
 */
using Core;

using gs;

using gs.log;

using System;

using UnityEngine;

 

namespace Talrora.Events

{

	/// <summary>
	/// One instance serves every animator using it, so the animator is always taken from each
	/// callback's argument.
	/// </summary>
	[SharedBetweenAnimators]

	public class AnimationStateEvents : StateMachineBehaviour

	{

		private static readonly gs.log.Logger logger = LoggerFactory.GetLogger<AnimationStateEvents>();

 

		public static void RespondEnter(Animator animator, string stateName, Action<AnimationStateEventArgs> callback)

		{

			Respond("ANIMATOR_STATE_ENTERED", animator, stateName, callback);

		}

 

		public static void RespondExit(Animator animator, string stateName, Action<AnimationStateEventArgs> callback)

		{

			Respond("ANIMATOR_STATE_EXITED", animator, stateName, callback);

		}

 

		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)

		{

			GlobalEventDispatcher.DispatchEvent("ANIMATOR_STATE_ENTERED", new AnimationStateEventArgs(animator, stateInfo, layerIndex));

		}

 

		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)

		{

			// No exit is dispatched while the layer's current state has the exiting state's full
			// path hash, as in a transition back into the same state.
			if (animator.GetCurrentAnimatorStateInfo(layerIndex).fullPathHash != stateInfo.fullPathHash)

			{

				GlobalEventDispatcher.DispatchEvent("ANIMATOR_STATE_EXITED", new AnimationStateEventArgs(animator, stateInfo, layerIndex));

			}

		}

 

		private static void Respond(string eventType, Animator animator, string stateName, Action<AnimationStateEventArgs> callback)

		{

			// The animator is matched by equality with the one given to Respond, and IsName checks
			// the state info against the given name.
			Func<object, bool> eventFilter = (object e) => ((AnimationStateEventArgs)e).Animator == animator && ((AnimationStateEventArgs)e).AnimatorStateInfo.IsName(stateName);

			OneOffEventSubscriber.Create(eventType, delegate(string _, object eventData)

			{

				callback((AnimationStateEventArgs)eventData);

			}, eventFilter);

		}

	}

}
