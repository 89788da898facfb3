using Core;
using Talrora.GameStates.World.Buildings;
using UnityEngine;

namespace Talrora.GameStates.World.Actions
{
	/// <summary>
	/// Base of the actions started by a tap on a building: takes the building from the state data ("building"),
	/// focuses the camera on it, jiggles it, selects it on enter and deselects it on exit. A tap on the world
	/// outside any building completes the action; a tap on another building manages that one instead.
	/// </summary>
	public class ManageBuildingAction : BaseAction
	{
		protected BaseBuilding building;
		protected bool focusCameraOnBuilding = true;

		public ManageBuildingAction()
		{
			handlesWorldZoom = true;
			handlesPlaceableSelection = true;
			handlesBuildingSelection = true;
		}

		public RaycastHit SelectionRaycast { get; set; }

		protected virtual bool ShouldJiggle { get { return true; } }

		public override void OnEnter()
		{
			base.OnEnter();

			building = stateData.Get<BaseBuilding>("building");
			if (stateData.ContainsKey("focusCameraOnBuilding"))
			{
				focusCameraOnBuilding = stateData.Get<bool>("focusCameraOnBuilding");
			}

			if (building == null)
			{
				return;
			}

			if (focusCameraOnBuilding)
			{
				WorldCamera.ActiveInstance.FocusOnTarget(building.CachedTransform.position);
			}

			if (ShouldJiggle)
			{
				building.Jiggle(SelectionRaycast.collider != null ? (RaycastHit?)SelectionRaycast : null);
			}

			building.Selected();
		}

		public override void OnExit()
		{
			base.OnExit();

			if (building != null)
			{
				building.Deselected();
			}
		}

		public override void OnInputEvent(InputEvents inputEvent, InputManager.InputEventInfo inputEventInfo)
		{
			if (!handlesInput)
			{
				return;
			}

			if (inputEvent != InputEvents.Clicked)
			{
				base.OnInputEvent(inputEvent, inputEventInfo);
				return;
			}

			ClearSelectedPlaceable(); // the tap ended the touch: no long press on the placeable
			Ray ray = WorldCamera.ActiveInstance.Camera.ScreenPointToRay(inputEventInfo.Position);
			if (!TryHandleBuildingSelection(inputEventInfo, ray))
			{
				Complete();
			}
		}
	}
}
