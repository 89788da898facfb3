/*
 * Event data for an animator state change: the animator, the state's info and the layer index, set
 * once by the constructor and read-only afterwards.
 */
using System;

using UnityEngine;

 

namespace Talrora.Events

{

	public class AnimationStateEventArgs : EventArgs

	{

		public Animator Animator { get; private set; }

		public AnimatorStateInfo AnimatorStateInfo { get; private set; }

		public int LayerIndex { get; private set; }

 

		public AnimationStateEventArgs(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)

		{

			Animator = animator;

			AnimatorStateInfo = animatorStateInfo;

			LayerIndex = layerIndex;

		}

	}

}
