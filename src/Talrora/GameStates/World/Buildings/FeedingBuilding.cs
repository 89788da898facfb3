/*
 * Declares a feeding building that adds nothing to BaseBuilding's behavior.
 */
using UnityEngine;
using Talrora.DataModel.Buildings;
using Talrora.DataModel;
using Talrora.Managers;
using Talrora.Tracking;
using Talrora.Analytics;


namespace Talrora.GameStates.World.Buildings
{
	public class FeedingBuilding : BaseBuilding
	{
	}
}
