/*
 * Declares write-only controls for a radius indicator: active state, radius and position.
 */
using UnityEngine;

namespace Talrora.GameStates.World.Fishing
{
	public interface IRadiusIndicator
	{
		bool Active { set; }
		float Radius { set; }
		Vector3 Position { set; }
	}
}
