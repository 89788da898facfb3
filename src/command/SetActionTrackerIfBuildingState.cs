/*
 * Records a one-time tracking action when a building in the saved state has reached a wanted
 * state, but only during the state-patrol auto run, since a normal Start just completes. The
 * building model is found through a data path into TalroraDataManager.State, and its
 * building.buildingstate value is compared with the wanted state.
 */
using System.Collections.Generic;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using Talrora.Tracking;
using gs.data;

namespace Talrora.Command
{
    public class SetActionTrackerIfBuildingState : BaseCommand
    {
        private const string BUILDING_MODEL_PATH_KEY = "building-model-path";
        private const string BUILDING_STATE_KEY = "building-state";
        private const string BUILDING_TRACKING_PATH_KEY = "tracking-path";

        public override void Start()
        {
            // Outside the state-patrol run there is nothing to do, so the command completes at
            // once.
            Complete();
        }

        public override void AutoRunStatePatrol()
        {
            base.AutoRunStatePatrol();

            // All three data keys are required, and a missing or empty one is logged and ends the
            // command.
            string buildingModelPath = gs.data.Data.Opt(data, BUILDING_MODEL_PATH_KEY, (string)null);
            if (string.IsNullOrEmpty(buildingModelPath))
            {
                logger.Error("Data missing building model path");
                Complete();
                return;
            }

            string buildingState = gs.data.Data.Opt(data, BUILDING_STATE_KEY, (string)null);
            if (string.IsNullOrEmpty(buildingState))
            {
                logger.Error("Data missing target building state");
                Complete();
                return;
            }

            string buildingTrackingPath = gs.data.Data.Opt(data, BUILDING_TRACKING_PATH_KEY, (string)null);
            if (string.IsNullOrEmpty(buildingTrackingPath))
            {
                logger.Error("Data missing tracking path");
                Complete();
                return;
            }

            Dictionary<string, object> buildingModel = gs.data.Data.Opt(TalroraDataManager.State, buildingModelPath, (Dictionary<string, object>)null);
            if(buildingModel == null)
            {
                logger.Error("Missing building model");
                Complete();
                return;
            }

            string currentBuildingState = gs.data.Data.Opt(buildingModel, "building.buildingstate", (string)null);
            if(string.IsNullOrEmpty(currentBuildingState))
            {
                logger.Error("Missing building state");
                Complete();
                return;
            }

            // Tracking only while the count is still zero means repeated runs add at most one. For
            // example, a count of 0 with a matching state becomes 1, and a later run sees 1 and
            // skips.
            if (currentBuildingState == buildingState && ActionTracker.GetTrackCount(buildingTrackingPath) == 0)
            {
                ActionTracker.Track(buildingTrackingPath, 1);
            }

            Complete();
        }
    }
}
