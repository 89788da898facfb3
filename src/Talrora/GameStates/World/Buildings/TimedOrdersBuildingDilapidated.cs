namespace Talrora.GameStates.World.Buildings
{
	using UnityEngine;

	/// <summary>
	/// Extends BaseBuilding to include dilapidated behavior
	/// </summary>
	public class TimedOrdersBuildingDilapidated : BaseBuilding
	{
		#region constants
		#endregion

		#region public variables
		#endregion

		#region private variables
		#endregion
	}
}
