using Talrora.DataModel;
using Talrora.GameStates.World;
using Talrora.Managers;

namespace Talrora.Command
{
    /// <summary>
    /// Spawns the placeable of a building (building-id) in the world, at the free spot nearest marker-id when given,
    /// else at a free spot of any grid. override-building-id gives the new building its id; a building with that id
    /// already in the world is not spawned again.
    /// </summary>
    public class SpawnPlaceableCommand : BaseCommand
    {
        public const string MARKER_ID_KEY = "marker-id";
        public const string OVERRIDE_BUILDING_ID = "override-building-id";

        protected Placeable placeable;

        public override void Start()
        {
            DoSpawn();
            Complete();
        }

        public override void AutoRun()
        {
            Start();
        }

        /// <summary>Creates and places the placeable; true when it is in the world.</summary>
        protected virtual bool DoSpawn()
        {
            string buildingId = gs.data.Data.Opt(data, BUILDING_ID_KEY, (string)null);
            string overrideId = gs.data.Data.Opt(data, OVERRIDE_BUILDING_ID, (string)null);
            if (!string.IsNullOrEmpty(overrideId) && PlaceableManager.GetPlaceable(overrideId) != null)
            {
                logger.Info("Placeable {0} is already in the world", overrideId);
                return false;
            }

            PlaceableModel placeableModel;
            PlaceableManager.CreatePlaceable(PlaceableManager.GetPlaceableDefFromBuildingId(buildingId), out placeable, out placeableModel, overrideId);
            if (placeable == null)
            {
                logger.Error("Placeable for building {0} could not be created", buildingId);
                return false;
            }

            placeable.Init(placeableModel, null);
            if (!PlaceableSpawner.FindSpawnLocation(placeable, gs.data.Data.Opt(data, MARKER_ID_KEY, (string)null)))
            {
                logger.Error("No room to spawn building {0}", buildingId);
                PlaceableManager.RemovePlaceable(placeable.Id);
                if (placeable.ParentGrid != null)
                {
                    placeable.ParentGrid.RemovePlaceable(placeable);
                }
                placeable.Dispose();
                UnityEngine.Object.Destroy(placeable.gameObject);
                placeable = null;
                return false;
            }

            return true;
        }
    }
}
