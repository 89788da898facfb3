using Talrora.GameStates.World;
using Talrora.DataModel;
using Talrora.Analytics;
using UnityEngine;
using Talrora.DataModel.Buildings;
using Core;

namespace Talrora.GameStates.World.Actions
{
	/// Handles procedure for rewarding a player for the completion of a building's construction or upgrade
	public class RevealConstructedOrUpgradedBuildingAction : ManageBuildingAction
	{
		#region ManageBuildingAction overrides
		
		/// <summary>
		/// Set in the constructor so the flags are in place before OnEnter runs base setup.
		/// </summary>
		public RevealConstructedOrUpgradedBuildingAction() : base()
		{
			handlesPlaceableSelection = false;
			handlesBuildingSelection = false;
			focusCameraOnBuilding = false;
		}

		protected override bool ShouldJiggle { get { return false; } }

		bool buildingContstructed = false;

		public override void OnEnter()
		{
			base.OnEnter();

			// before finishing construciton, capture what state the building currently is in
			buildingContstructed = building.Model.BuildingState == BaseBuildingModel.BuildingStates.Constructed;

			// focus on the building we are finishing upgrading
			WorldCamera.ActiveInstance.FocusOnTarget(this.building.gameObject.transform.position, -1, -1);
			
			// Complete is the callback, so the action ends only when construction finishing
			// reports back.
			building.FinishConstruction(Complete);
		}

		public override void Complete()
		{
			base.Complete();

			// Dispatched after base completion, and only when the building was Constructed on
			// entry.
			if (buildingContstructed)
			{
				GlobalEventDispatcher.DispatchEvent("BUILDING_CONSTRUCTED", building.Model.Id);
			}
		}
		#endregion
	}
}
