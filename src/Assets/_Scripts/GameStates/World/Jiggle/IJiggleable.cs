using UnityEngine;

namespace Talrora.GameStates.World.Jiggle
{
	/// <summary>
	/// RaycastHit is a struct, hence the nullable parameter: null marks the loot cloud call rather
	/// than a tap.
	/// </summary>
	public interface IJiggleable
	{
		/// <summary>
		/// Used when a tap is detected in the world to determine if the tapped object is a lootable resource,
		/// and to play the Jiggle animation.   If the Raycast is null, it will assume its the loot cloud
		/// assigned to this resource and skip any checks to validate its the correct location
		/// </summary>
		/// <param name="hit">The RayCast that hit the Tap Input collider</param>
		void Jiggle(RaycastHit? hit);
	}
}
