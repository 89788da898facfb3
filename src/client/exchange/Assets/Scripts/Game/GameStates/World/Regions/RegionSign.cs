/*
 * Region sign view with write-only setters: affordability switches a UI state controller, and
 * visibility drives an animator bool.
 */
using Talrora.UI.State;
using UnityEngine;

namespace Talrora.GameStates.World.Regions
{
	public class RegionSign : MonoBehaviour
	{
		private const string AVAILABILITY_UNAFFORDABLE = "Unaffordable";

		private const string AVAILABILITY_AFFORDABLE = "Affordable";

		private const string VISIBILITY_ANIM_PARAM_NAME = "Visible";

		[SerializeField]
		private UIStateController availabilityController;

		[SerializeField]
		private Animator animator;

		public bool Affordable
		{
			set
			{
				// The state names must exist in the controller: true selects "Affordable" and
				// false selects "Unaffordable".
				this.availabilityController.ChangeState((!value) ? "Unaffordable" : "Affordable");
			}
		}

		public bool Visible
		{
			set
			{
				this.animator.SetBool("Visible", value);
			}
		}
	}
}
