/*
 * Changes an existing placeable, found by instance id in a world model carried in the command
 * data, to a new placeable id and building id. Each required value is checked first, and any gap
 * is logged and ends the command. The command completes whether or not a change was made.
 */
using gs;
using gs.data;
using Talrora.DataModel;

namespace Talrora.Command
{
    /// <summary>
    /// Swaps one placeable model for a different type
    /// </summary>
    public class SwapPlaceableCommand : BaseCommand
    {
        private const string INSTANCE_ID_KEY = "instance-id";
        private const string NEW_PLACEABLE_ID_KEY = "new-placeable-id";
        private const string NEW_BUILDING_ID_KEY = "new-building-id";
        private const string WORLD_MODEL_KEY = "world-model";

        public override void Start()
        {
            SwapPlaceable();
        }

        /// <summary>
        /// Performs the swap from the oldPlaceableId to the newPlaceableId
        /// </summary>
        private void SwapPlaceable()
        {
            string instanceId = gs.data.Data.Opt<string>(Data, INSTANCE_ID_KEY);
            if (string.IsNullOrEmpty(instanceId))
            {
                logger.Error("Missing instance-id");
                Complete();
                return;
            }

            string newPlaceableId = gs.data.Data.Opt<string>(Data, NEW_PLACEABLE_ID_KEY);
            if (string.IsNullOrEmpty(newPlaceableId))
            {
                logger.Error("Missing new-placeable-id");
                Complete();
                return;
            }

            string newBuildingId = gs.data.Data.Opt<string>(Data, NEW_BUILDING_ID_KEY);
            if (string.IsNullOrEmpty(newBuildingId))
            {
                logger.Error("Missing new-building-id");
                Complete();
                return;
            }

            // The world model is read as a plain object and cast, so a value of any other type is
            // treated as missing.
            WorldModel worldModel = gs.data.Data.Opt(Data, WORLD_MODEL_KEY, (object) null) as WorldModel;
            if (worldModel == null)
            {
                logger.Error("World model is null");
                Complete();
                return;
            }

            PlaceableModel model = worldModel.GetPlaceableModel(instanceId);
            // An instance id with no placeable in the model is not logged, and the command just
            // completes.
            if (model != null)
            {
                // If the placeable already has the target id there is nothing to change, even when
                // the building id differs.
                if(model.PlaceableId == newPlaceableId)
                {
                    Complete();
                    return;
                }

                model.ChangePlaceableAndBuildingId(newPlaceableId, newBuildingId);
            }

            Complete();
        }

        public override void AutoRunStatePatrol()
        {
            Start();
        }

        public override void Complete()
        {
            // Invokes the completion callback directly with this command, without going through
            // base.Complete.
            if (completeCallback != null)
            {
                completeCallback(this);
            }
        }
    }
}
