/*
 * Building type that adds nothing to BaseBuilding beyond its constructor.
 */
using UnityEngine;
using Talrora.Managers;

namespace Talrora.GameStates.World.Buildings
{
	public class StaticBuilding : BaseBuilding {
		public StaticBuilding() : base() {}
	}
}
