using Core;
using gs;
using Talrora.GameStates.World.Actions;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using Talrora.UI;

//------------------------------------------------------------------------------
// Data.FlowChart.Command.ForceTouchBuildingCommand
//	Forces the player to touch a building
/*	DATA

	building-id:										The building id

	All arrow data and stuff from the base command should be available as well
*/
//------------------------------------------------------------------------------
namespace Talrora.Command
{
	/// <summary>
	/// Limits input to one building until the player selects it. The first "BUILDING_SELECTED"
	/// event carrying this building's id completes the command.
	/// </summary>
	public class ForceTouchBuildingCommand : FtueArrowAndDialogBaseCommand, IEventHandler
    {
        private string buildingId;

        //------------------------------------------------------------------------------
        // Public Functions
        //------------------------------------------------------------------------------

        public override void Start()
        {
            base.Start();

            // Make sure we have the required data
            if (!gs.data.Data.Has<string>(data, BUILDING_ID_KEY))
            {
                BaseCommand.logger.Error("Missing building id");
                Complete();
                return;
            }
            buildingId = gs.data.Data.Get<string>(data, BUILDING_ID_KEY);

            // Whitelist the building we're going to be forcing the player to touch!
            action.WhitelistCollidersByBuildingId(new string[] { buildingId });

            // This is subscribed before the building lookup, so the failure path below depends on
            // Complete to unsubscribe.
            Core.GlobalEventDispatcher.Subscribe("BUILDING_SELECTED", this, true);

            BaseBuilding building = BuildingManager.GetBuilding(buildingId);
            if (building == null)
            {
                BaseCommand.logger.Error("Missing Base Building");
                Complete();
                return;
            }

            CreateBouncingArrow(building.transform, false);
            CreateNarrativeDialog();
        }

        public void HandleEvent(string eventType, object eventData)
        {
            switch(eventType)
            {
                case "BUILDING_SELECTED":
                    // This is a hard cast, so the event data for this event must be a string id.
                    // Any other type throws here.
                    string eventAssetId = (string)eventData;
                    if(eventAssetId == buildingId)
                    {
                         Complete();
                    }
                    break;
            }
        }

        public override void Complete()
        {
            base.Complete();
            

           // This runs after the base Complete has already removed the arrow and the dialog.
           Core.GlobalEventDispatcher.Unsubscribe("BUILDING_SELECTED", this);
        }
	}
}
