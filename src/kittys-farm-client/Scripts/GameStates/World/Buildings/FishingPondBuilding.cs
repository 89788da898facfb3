using UnityEngine;
using Talrora.DataModel;
using Talrora.DataModel.Buildings;
using Talrora.DataModel.Kittens;
using Talrora.Managers;
using Talrora.UI.StateData;
using Talrora.Tracking;
using Talrora.Utility;
using Talrora.Analytics;
using Talrora.Editor;

namespace Talrora.GameStates.World.Buildings
{
	public class FishingPondBuilding : BaseBuilding
	{
	}
}
