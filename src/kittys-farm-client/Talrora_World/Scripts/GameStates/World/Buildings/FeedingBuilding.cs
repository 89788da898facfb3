using UnityEngine;
using Talrora.DataModel.Buildings;
using Talrora.DataModel;
using Talrora.DataModel.Kittens;
using Talrora.Managers;
using Talrora.UI.StateData;
using Talrora.Tracking;
using Talrora.Utility;
using Talrora.Analytics;


namespace Talrora.GameStates.World.Buildings
{
	public class FeedingBuilding : BaseBuilding
	{
	}
}
