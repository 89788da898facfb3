using System.Collections.Generic;
using UnityEngine;

namespace Talrora.UI
{
	/// <summary>
	/// The animation states of a VelvoVikUIButton ("idleAnim", "clickedAnim"...): which clip each state plays, and an
	/// optional delay before the click goes through (DelayToClick/DelayToClickTime) so the click animation shows.
	/// </summary>
	public class VelvoVikUIButtonStateMachine : MonoBehaviour
	{
		public const string IDLE_STATE = "idleAnim";

		public bool DelayToClick { get; set; }
		public float DelayToClickTime { get; set; }

		public string CurrentAnimation { get; private set; }

		private readonly Dictionary<string, string> stateAnimations = new Dictionary<string, string>();

		/// <summary>Sets the clip the state plays.</summary>
		public void ChangeAnimation(string state, string animationName)
		{
			stateAnimations[state] = animationName;
		}

		public void PlayIdle()
		{
			Play(IDLE_STATE);
		}

		public void Play(string state)
		{
			string animationName;
			CurrentAnimation = stateAnimations.TryGetValue(state, out animationName) ? animationName : state;
			Animation anim = GetComponent<Animation>();
			if (anim != null && anim.GetClip(CurrentAnimation) != null)
			{
				anim.Play(CurrentAnimation);
			}
		}
	}
}
