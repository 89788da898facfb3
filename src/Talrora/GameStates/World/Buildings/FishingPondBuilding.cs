/*
 * Declares a fishing pond building that relies entirely on BaseBuilding's behavior.
 */
using UnityEngine;
using Talrora.DataModel;
using Talrora.DataModel.Buildings;
using Talrora.Managers;
using Talrora.Tracking;
using Talrora.Analytics;

namespace Talrora.GameStates.World.Buildings
{
	public class FishingPondBuilding : BaseBuilding
	{
	}
}
