/*
 * Gives touch handling on a child object access to its owning LockedStateObject.
 */
using UnityEngine;

namespace Talrora.GameStates.World.Regions
{
	public class LockedStateObjectTouchProxy : MonoBehaviour
	{
		public LockedStateObject Parent { get; private set; }

		private void Awake()
		{
			// Searches this object and its ancestors once on Awake, and stays null if none has the
			// component.
			this.Parent = base.gameObject.GetComponentInParent<LockedStateObject>();
		}
	}
}
