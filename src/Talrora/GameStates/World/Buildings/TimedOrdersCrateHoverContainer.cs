namespace Talrora.GameStates.World.Buildings
{
	using UnityEngine;
	using System.Collections.Generic;

	/// <summary>
	/// A container class for the hover crate animation
	/// </summary>
	public class TimedOrdersCrateHoverContainer : MonoBehaviour
	{
		#region constants

		public const string ANIM_HOVER = "Hover";

		#endregion

		#region public variables
		#endregion

		#region private variables

		[SerializeField]
		private Animator animator;

		private List<Transform> hoverTargetTransforms;

		#endregion

		/// <summary>
		/// Plays the hover animation
		/// </summary>
		public void PlayHoverAnimation()
		{
			animator.Play(ANIM_HOVER);
		}

		/// <summary>
		/// Stops the hover animation
		/// </summary>
		public void StopHoverAnimation()
		{
			animator.Stop();
		}

		/// <summary>
		/// Gets this container's hover target transforms.
		/// </summary>
		/// <value>The hover target transforms.</value>
		public List<Transform> HoverTargetTransforms
		{
			get
			{
				// The list is built once, on first access, from the direct children in sibling
				// order. Children added later are not included.
				if (hoverTargetTransforms == null)
				{
					hoverTargetTransforms = new List<Transform>();

					foreach(Transform childTransform in transform)
					{
						hoverTargetTransforms.Add(childTransform);
					}
				}

				return hoverTargetTransforms;
			}
		}

		#region animation event methods

		/// <summary>
		/// Called by an animation event, so it must keep this name even though the body is empty.
		/// </summary>
		public void OnAnimationComplete()
		{
			// NOTE animation complete logic not currently needed. Keeping this around on the off
			// chance we want some logic dependent on hover animation completion
		}

		#endregion
	}
}
