using System.Linq;
using UnityEngine;

namespace Talrora.GameStates.World.Jiggle {
	/// <summary>
	/// Add this component to a GameObject with an Animator to have a named trigger fired when the user taps on the
	/// GameObject.
	/// </summary>
	public class JiggleAnimatorTrigger : JiggleableMonoBehaviour {
		private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<JiggleAnimatorTrigger>();

		[Tooltip("Name of the parameter to trigger")]
		[SerializeField]
		private string triggerName = "Jiggle";

		#region JiggleableMonoBehaviour implementation
		/// <summary>
		/// The hit is unused. Only a Trigger-type parameter with exactly this name fires; a bool or
		/// float with that name is skipped.
		/// </summary>
		public override void Jiggle(RaycastHit? hit)
		{
			Animator animator = GetComponent<Animator> ();
			if (animator == null) {
				logger.Error("No animator attached to an object with a JiggleAnimatorTrigger; jiggle will be ignored.");
				return;
			}

			var trigger = animator.parameters.FirstOrDefault (x => x.type == AnimatorControllerParameterType.Trigger
			                                                  && x.name == triggerName);
			if (trigger == null) {
				logger.Error("No trigger with name {0} found in the animator on an object with a JiggleAnimatorTrigger; jiggle will be ignored.", triggerName);
				return;
			}

			// Uses the stored name hash, which gives the same result as setting the trigger by
			// name.
			animator.SetTrigger (trigger.nameHash);
		}
		#endregion
	}

}
