/*
 * Changes a building's state to one named in the command data. The name is parsed
 * case-insensitively into a BuildingStates value. Repairing applies only to a Dilapidated
 * building: it starts a repair when run normally, or calls OnBuildingRepaired directly when
 * auto-run. Any other state is assigned straight to the model. AutoRun sets a flag and reuses
 * Start.
 */
#region Using Statements

using System;

using Talrora.DataModel.Buildings;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;

#endregion

namespace Talrora.Command
{
	/// <summary>
	/// Sets building state for a given building.
	/// 
	/// The following is needed as data:
	/// - String indicating the building id (BUILDING_ID_KEY)
	/// - String indicating the state name (STATE_KEY)
	/// </summary>
	public class SetBuildingStateCommand : BaseCommand
	{
		/// <summary>
		/// Set only by AutoRun; chooses between StartBuildingRepair and calling OnBuildingRepaired
		/// directly.
		/// </summary>
		private bool autoRunning = false;

		public override void Start()
		{
			string buildingId = gs.data.Data.Opt<string>(this.data, BUILDING_ID_KEY, null);

			if(string.IsNullOrEmpty(buildingId))
			{
				logger.Error ("Missing building id");
				Complete();
				return;
			}

			BaseBuilding b = BuildingManager.GetBuilding(buildingId);

			if(b == null)
			{
				logger.Error ("Can't find building {0}", buildingId);
				Complete();
				return;
			}

			string stateName = gs.data.Data.Opt<string>(this.data, STATE_KEY, string.Empty);

			if(string.IsNullOrEmpty(stateName))
			{
				logger.Error ("Missing state name");
				Complete();
				return;
			}
			
			BaseBuildingModel.BuildingStates state;
			try
			{
				// ignoreCase is true, so "repairing" matches Repairing; an unknown name throws and
				// is caught below.
				state = (BaseBuildingModel.BuildingStates)Enum.Parse(typeof(BaseBuildingModel.BuildingStates), stateName, true);
			}
			catch(Exception)
			{
				logger.Error("State: {0} is not a building state", stateName);
				Complete();
				return;
			}

			if(state == BaseBuildingModel.BuildingStates.Repairing) // Special case for repairing
			{
				if(b.Model.BuildingState != BaseBuildingModel.BuildingStates.Dilapidated)
				{
					Complete();
					return;
				}

				if(!autoRunning)
				{
					b.StartBuildingRepair(true);
				}
				else
				{
					b.OnBuildingRepaired(null);
				}
			}
			else
			{
				b.Model.BuildingState = state;
			}

			Complete();
		}

		public override void AutoRun()
		{
			autoRunning = true;
			Start();
		}
	}
}
