/*
 * Looks up building-id through BuildingManager and aims the camera at that building, completing
 * after the focus duration. An unknown building is logged and the command completes at once.
 */
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;

namespace Talrora.Command
{
    /// <summary>
    /// Aims the camera at a building (building-id).
    /// </summary>
    public class CameraFocusOnBuildingCommand : BaseCameraFocusCommand
    {
        public override void Start()
        {
            base.Start();

            string buildingId = gs.data.Data.Opt(data, BUILDING_ID_KEY, (string)null);
            BaseBuilding building = BuildingManager.GetBuilding(buildingId);
            if (building == null)
            {
                logger.Error("Unable to locate building {0}", buildingId);
                // Completing here keeps an unknown building from stalling the command.
                Complete();
                return;
            }

            FocusOnTarget(building.gameObject);
            CompleteAfterFocus();
        }
    }
}
