using Core;
using gs;
using Talrora.GameStates.World.Actions;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using Talrora.Tracking;
using Talrora.UI;
using System.Collections.Generic;
using UnityEngine;

//------------------------------------------------------------------------------
// Data.FlowChart.Command.FtueFarmForceRushCommand
//	Forces the player to click on the instant-complete rush button.
/*	DATA

	building-id: 										The building id
	rush-crop: 											The crop being rushed
	show-arrow (bool): 									Shows a bouncing arrow over the Plot when selected
 	arrow-facing-direction (string): 				The arrow's  facing direction. Default 'W'
  	arrow-position-offset (vector3): 				Apply this offset to the arrow position. Default (0,0,0)
	arrow-bounce-distance (vector2):  				The range the arrow bounces between. Default is (0,0)
	anchor (string):                                The anchoring for speech bubble
	arrow: 												what arrow to display, N, S, or C
	anchor:												what speech bubble to display, NW, NE, SE, or SW
	text:												the text to be shown in the speech bubble
*/
//------------------------------------------------------------------------------
namespace Talrora.Command
{
	/// <summary>
	/// The command succeeds when the rush button is used for rush-crop. It gives up if that crop
	/// finishes growing first.
	/// </summary>
	public class FtueFarmForceRushCommand : FtueArrowAndDialogBaseCommand, IEventHandler {

        public const string RUSH_CROP_KEY = "rush-crop";
	    private string rushCropId = null;
        private string farmId;
        private FarmBuilding farmBuilding;

        //------------------------------------------------------------------------------
        // Public Functions
        //------------------------------------------------------------------------------

        public override void Start()
        {
            base.Start();
            farmId = gs.data.Data.Opt(Data, BUILDING_ID_KEY, (string)null);
            // Each early exit goes through FailedComplete, so an active RushHarvestFarmPlotAction
            // is ended as well.
            if (string.IsNullOrEmpty(farmId)) {
                BaseCommand.logger.Error("The building-id was null!");
                FailedComplete();
                return;
            }

            rushCropId = gs.data.Data.Opt(Data, RUSH_CROP_KEY, (string)null);
            if (string.IsNullOrEmpty(rushCropId)) {
                BaseCommand.logger.Error("The rush-crop id is missing");
                FailedComplete();
                return;
            }
            
            farmBuilding = GetFarmBuilding();
            if (farmBuilding == null) {
                BaseCommand.logger.Error("Building with id {0} doesn't exist or isn't a farm", farmId);
                FailedComplete();
                return;
            }



            // Nothing is growing, so there is nothing to rush. The same "goodrushed" path as the
            // FARMING_CROP_GROWN case is tracked before ending.
            if (!farmBuilding.IsProducingGoods()) {
                ActionTracker.Track(ActionTracker.ConstructPath(rushCropId, "goodrushed"));
                FailedComplete();
                return;
            }

            // The rush button must already be in the scene. If it is not found, the command ends
            // without any arrow or dialog.
            if (!ForceClickInstantCompleteRushButton()) {
                FailedComplete();
                return;
            }

            // Listeners are added only after every check above has passed.
            AddEventListeners();
        }

        public override void Complete()
        {
            base.Complete();  
            RemoveEventListeners();
        }

        /// <summary>
        /// Completes the command and stops the ftue action
        /// </summary>
        public void FailedComplete() {
            // This ends the rush action too, so the player is not left inside it once the command
            // stops.
            if (action.Owner.ActionStateMachine.CurrentState is RushHarvestFarmPlotAction) {
                action.Owner.ActionStateMachine.CurrentState.Complete();
            }
            RemoveEventListeners();
            Complete();
        }

        //------------------------------------------------------------------------------
        // Private Functions
        //------------------------------------------------------------------------------
        private void AddEventListeners() {
            GlobalEventDispatcher.Subscribe("FARMING_CROP_GROWN", this, true);
            GlobalEventDispatcher.Subscribe("FARMING_CROP_RUSHED", this, true);
        }

        private void RemoveEventListeners() {
            GlobalEventDispatcher.Unsubscribe("FARMING_CROP_GROWN", this);
            GlobalEventDispatcher.Unsubscribe("FARMING_CROP_RUSHED", this);
        }

        /// <summary>
        /// Returns true only while the farm exists and is producing goods. A missing building, or
        /// one that is not a farm, gives false.
        /// </summary>
        public override bool ShouldExecutePreviousCommands()
        {
            // This also refreshes the farmBuilding and farmId fields as a side effect.
            farmBuilding = GetFarmBuilding();
            if(farmBuilding == null)
            {
                return false;
            }
            return farmBuilding.IsProducingGoods();
        }

        private FarmBuilding GetFarmBuilding() {
            farmId = gs.data.Data.Opt(Data, BUILDING_ID_KEY, (string)null);
            BaseBuilding building = BuildingManager.GetBuilding(farmId);
            if (building != null && building is FarmBuilding) {
                return (building as FarmBuilding);
            }
            return null;
        }
        
        //------------------------------------------------------------------------------
        // Event Handler
        //------------------------------------------------------------------------------
        public void HandleEvent(string eventType, object eventData) {
            switch (eventType) {
                case "FARMING_CROP_RUSHED":
                    string plotGoodId = eventData as string;
                    if (plotGoodId == rushCropId) {
                        Complete();
                    }
                    break;
                case "FARMING_CROP_GROWN":
                    // The crop grew before it was rushed. It is tracked as "goodrushed" anyway,
                    // and then the command stops.
                    string item = eventData as string;
                    if (item == rushCropId) {
                        ActionTracker.Track(ActionTracker.ConstructPath(rushCropId, "goodrushed"));
                        FailedComplete();
                    }
                    break;
            }
        }

        private bool ForceClickInstantCompleteRushButton()
        {
            // Whitelist collider of Instant complete rush button
            string instantRushButtonId = "farmplotrushbutton";
            
            GameObject instantRushButton = ObjectIdManager.FindGameObjectByObjectId(instantRushButtonId, null);
            if (instantRushButton == null) {
                return false;
            }
            
            action.WhitelistCollidersByObjectId(new List<string>() { instantRushButtonId });
            CreateBouncingArrow(instantRushButton.transform, true);
            CreateNarrativeDialog();


            return true;
        }
    }
}
