using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using gs;
using gs.log;

using Core;

using Talrora.DataModel;
using Talrora.Managers;
using Talrora.GameStates.World.Buildings;

namespace Talrora.GameStates.World
{
	/// <summary>
	/// Represents a spawner that spawns a certain pool of placeables on a regular interval.
	/// </summary>
	public class PlaceableSpawner
	{
        private string id;
		private PlaceableSpawnerModel spawnerModel;
        /// <summary>
        /// Each item is one spawn slot. An item counts as active while its model holds a non-empty
        /// PlaceableId, and its marker counts as taken while its model holds a non-empty MarkerId.
        /// </summary>
        private List<PlaceableSpawnerItem> spawnerItems = new List<PlaceableSpawnerItem>();

        private static gs.log.Logger logger = LoggerFactory.GetLogger<PlaceableSpawner>();

        /// <summary>
        /// Initializes the spawner.
        /// </summary>
        /// <param name="spawnerModel"></param>
		public void Init(PlaceableSpawnerModel spawnerModel)
        {
            this.spawnerModel = spawnerModel;

            // CreateSpawnerItems appends to spawnerItems without clearing it, so calling Init
            // again adds a second set of items and event subscriptions.
            CreateSpawnerItems();
        }

        /// <summary>
        /// Disposes the spawner.
        /// </summary>
        public void Dispose()
        {
            // Handlers are detached before each item is disposed, so a disposed item cannot call
            // back into this spawner.
            foreach (PlaceableSpawnerItem spawnerItem in spawnerItems)
            {
                spawnerItem.SpawnItemTTLTimeUpEvent -= OnSpawnItemTTLTimeUp;
                spawnerItem.SpawnTimeUpEvent -= OnSpawnItemSpawnTimeUp;
                spawnerItem.SpawnItemCollectedEvent -= OnSpawnItemCollected;

                spawnerItem.Dispose();
            }

            // With the list empty, the spawner reports zero active items and no taken markers.
            spawnerItems.Clear();
        }

        /// <summary>
        /// Creates the spawner items based on the spawner's def.
        /// </summary>
        private void CreateSpawnerItems()
        {
            // Every item is created and added before any item is initialised, so the list is
            // complete if an item raises an event from its Init.
            foreach (PlaceableSpawnerModel.SpawnItemModel spawnItemModel in spawnerModel.SpawnItemModels)
            {
                PlaceableSpawnerItem spawnerItem = new PlaceableSpawnerItem(spawnItemModel);
                spawnerItems.Add(spawnerItem);
            }

            foreach (PlaceableSpawnerItem spawnerItem in spawnerItems)
            {
                // Handlers are attached before Init so that any event raised during Init is
                // already observed.
                spawnerItem.SpawnItemTTLTimeUpEvent += OnSpawnItemTTLTimeUp;
                spawnerItem.SpawnTimeUpEvent += OnSpawnItemSpawnTimeUp;
                spawnerItem.SpawnItemCollectedEvent += OnSpawnItemCollected;

                spawnerItem.Init();
            }
        }

        /// <summary>
        /// Reveals whether or not this spawner can spawn more items
        /// based on other items currently spawned by this spawner.
        /// e.g. Can be used to control whether or not a spawner
        /// can spawn up to maxActiveCount number of items.
        /// </summary>
        /// <returns><c>true</c> if this instance can spawn items false otherwise</returns>
        public bool CanSpawnItems()
        {
            // The limit shrinks as items are collected. With MaxActiveCount 3, TotalCount 5 and 4
            // collected, the limit is min(3, 1) = 1, so a single active item blocks further
            // spawns.
            return CurrentActiveItemsCount < MaxActiveItemsAllowed;
        }

        /// <summary>
        /// Using random, determines if an item should spawn or
        /// not taking into account the item's def spawn chance.
        /// </summary>
        /// <returns><c>true</c>, if an item should be spawned, <c>false</c> otherwise.</returns>
        private bool ShouldSpawnItem(PlaceableSpawnerItem spawnerItem)
        {
            // Random.Range with int arguments excludes the upper bound, so the roll is 0..99. With
            // SpawnChancePercent 30 and a delta of 20, the test is roll < 50, a 50% chance. A sum
            // of 100 or more always passes, and a sum of 0 or less never does.
            return UnityEngine.Random.Range(0, 100) < spawnerModel.SpawnerDef.SpawnChancePercent + spawnerItem.SpawnerItemModel.SpawnChanceDelta;
        }

        /// <summary>
        /// Destroys spawned placeables.
        /// </summary>
        public void DestroyActivePlaceables()
        {
            foreach (PlaceableSpawnerItem spawnerItem in spawnerItems)
            {
                if (!string.IsNullOrEmpty(spawnerItem.SpawnerItemModel.PlaceableId))
                {
                    PlaceableManager.DestroyPlaceable(spawnerItem.SpawnerItemModel.PlaceableId);
                    spawnerItem.DestroyTimer();
                }
            }
        }

        /// <summary>
        /// Creates a placeable and attempts to move it to an appropriate position
        /// in the spawn region.
        /// </summary>
        /// <param name="spawner">The spawner to spawn the placeable for.</param>
        /// <returns>True if the placeable was created and positioned, false otherwise.</returns>
        private bool SpawnPlaceable(PlaceableSpawner spawner, out string placeableGUID, out string selectedMarkerId)
        {
            // Both outs start as null, so every failing return leaves them null.
            placeableGUID = null;
            selectedMarkerId = null;

            // Find a marker from a collection of marker Ids that
            // do not match any of the spawned spawned placeable's
            // markers.
            if (spawner.SpawnerDef.MarkerIds.Length > 0)
            {
                selectedMarkerId = PlaceableSpawnerManager.GetSpawnMarkerId(this);
            }

            // With no marker ids configured, selectedMarkerId stays null and FindSpawnLocation
            // picks a random free anchor in any grid.
            Placeable placeable;
            PlaceableModel placeableModel;
            PlaceableManager.CreatePlaceable(PlaceableManager.GetPlaceableDefFromBuildingId(spawner.SpawnerDef.BuildingId), out placeable, out placeableModel);

            // Nothing has been created yet, so a failure here needs no cleanup.
            if (placeable == null)
            {
                logger.Error("Placeable {0} could not be created", spawner.SpawnerDef.BuildingId);
                return false;
            }

            placeable.Init(placeableModel, null);

            // Make sure we are able to move the placeable to an appropriate spawn location,
            // if not, we abort.
            if (!FindSpawnLocation(placeable, selectedMarkerId))
            {
                // A placeable that was created but not placed is removed from the manager and from
                // any grid, then destroyed, so it does not stay behind unplaced.
                DestroyPlaceable(placeable);
                logger.Error("Failed to find spawn location for building with ID {0}", spawner.SpawnerDef.BuildingId);
                return false;
            }

            // Assign a loot-table to the garbage building.
            if (!string.IsNullOrEmpty(spawner.SpawnerDef.LootTableId))
            {
                placeable.PlaceableModel.SetInstanceData("debrisclearloot", spawner.SpawnerDef.LootTableId);
            }

            // Assign a lockbox if this is a lockbox building.
            if (!string.IsNullOrEmpty(spawner.SpawnerDef.LockboxId))
            {
                // The lockbox id is written to the instance data before TryCreateLockbox runs.
                // Keep this order.
                placeable.PlaceableModel.SetInstanceData("lockbox-id", spawner.SpawnerDef.LockboxId);

                if (placeable.Building is LockboxBuilding)
                {
                    (placeable.Building as LockboxBuilding).TryCreateLockbox();
                }
            }

            // The GUID is reported only on success, after all instance data has been set.
            placeableGUID = placeableModel.Id;
            return true;
        }

        /// <summary>
        /// Tries to find a spawn location for the placeable within all the grids in withing the world.
        /// If no marker Id is set, a random spawn location is used. If an Id is set, then the location of
        /// that marker is grabbed and used for spawning.
        /// </summary>
        /// <param name="placeable">The placeable to find a spawn location for.</param>
        /// <param name="markerId">The Id of the marker that defines where the placeable can spawn.</param>
        /// <returns>True if a spawn location was found, false otherwise.</returns>
        internal static bool FindSpawnLocation(Placeable placeable, string markerId)
        {
            // -1 means no anchor was found. Any negative value left here fails the check below.
            int anchorIndex = -1;
            Grid parentGrid = null;

            if (string.IsNullOrEmpty(markerId))
            {
                // Try to find a suitable anchor index within all grids.
                foreach (Grid grid in WorldManager.CurrentWorld.GetAllGrids())
                {
                    // Grids are tried in GetAllGrids order, and the first grid with a free anchor
                    // wins. Later grids are used only when earlier ones have no room.
                    anchorIndex = grid.GetRandomAvailableAnchorCellIndex(placeable);

                    if (anchorIndex >= 0)
                    {
                        parentGrid = grid;
                        break;
                    }
                }
            }
            else
            {
                IMarker marker = MarkerParser.Parse(WorldManager.CurrentWorld, markerId);
                if (marker == null)
                {
                    logger.Debug("Failed to find a marker with ID {0}", markerId);
                    return false;
                }

                // The marker's position must lie inside some grid, or the spawn fails.
                parentGrid = WorldManager.CurrentWorld.GetGridContainingPosition(marker.Transform.position);
                if (parentGrid == null)
                {
                    logger.Debug("Failed to find a grid containing position {0}", marker.Transform.position);
                    return false;
                }

                // This takes the free anchor closest to the marker's cell, which need not be that
                // cell. Region restrictions are ignored.
                anchorIndex = parentGrid.GetClosestAvailableAnchorCellIndex(placeable, parentGrid.GetCellIndexAtWorldPosition(marker.Transform.position), PlaceableValidityFlags.IgnoreRegion);
            }

            if (anchorIndex < 0)
            {
                logger.Debug("Failed to find an anchor suitable to fit the placeable");
                return false;
            }

            // Grid, anchor and position are changed only while Editing is set. ConfirmEdit ends
            // the edit, and its result becomes this method's result.
            placeable.Editing = true;

            placeable.ParentGrid = parentGrid;
            placeable.AnchorCellIndex = anchorIndex;

            // Move to the actual position and finalise
            placeable.CachedTransform.position = parentGrid.GetSnappedPlaceablePosition(placeable);

            // This passes the same IgnoreRegion flag as the anchor search, so a cell chosen
            // without region checks is validated the same way.
            return placeable.ConfirmEdit(new PropertyContainer("validityFlags", PlaceableValidityFlags.IgnoreRegion));
        }

        /// <summary>
        /// Destroys and removes the specified placeable from the game.
        /// </summary>
        /// <param name="placeable">Placeable.</param>
        private void DestroyPlaceable(Placeable placeable)
        {
            PlaceableManager.RemovePlaceable(placeable.Id);

            // ParentGrid stays null when FindSpawnLocation fails before assigning it.
            if (placeable.ParentGrid != null)
            {
                placeable.ParentGrid.RemovePlaceable(placeable);
            }

            placeable.Dispose();
            UnityEngine.Object.Destroy(placeable.gameObject);
        }

        /// <summary>
        /// Called when the spawned item's time to live runs out. Destroys the spawned
        /// placeable, clears the item's placeable and marker and starts the respawn timer.
        /// </summary>
        /// <param name="spawnerItem">Placeable Spawner item.</param>
        private void OnSpawnItemTTLTimeUp(PlaceableSpawnerItem spawnerItem)
        {
            // Clearing PlaceableId frees the slot in CurrentActiveItemsCount. Clearing MarkerId
            // releases the marker from TakenMarkerIds.
            PlaceableManager.DestroyPlaceable(spawnerItem.SpawnerItemModel.PlaceableId);

            spawnerItem.SetPlaceableId(null);
            spawnerItem.SetMarkerId(null);
            spawnerItem.StartRespawnTimer();
        }

        /// <summary>
        /// When this event is called, the spawner will try to create a new item to
        /// place somewhere in the world.
        /// </summary>
        /// <param name="spawnerItem">Placeable Spawner item.</param>
        private void OnSpawnItemSpawnTimeUp(PlaceableSpawnerItem spawnerItem)
        {
            // At the cap, the item only waits for another respawn interval. Its chance delta is
            // left unchanged.
            if (!CanSpawnItems())
            {
                spawnerItem.StartRespawnTimer();
                return;
            }

            // If we hit this call, we did not manage to spawn an item, so increment the chance delta
            if (!ShouldSpawnItem(spawnerItem))
            {
                // Each failed roll adds to the delta. With a 20% base chance and an increment of
                // 10, two failed rolls give a 40% chance on the next attempt.
                spawnerItem.SpawnerItemModel.SpawnChanceDelta += spawnerModel.SpawnerDef.SpawnChanceIncrement;
                spawnerItem.StartRespawnTimer();
                return;
            }

            string placeableGUID;
            string markerId;
            bool didSpawnPlaceable = SpawnPlaceable(this, out placeableGUID, out markerId);

            if (didSpawnPlaceable)
            {
                // The delta resets only after a successful spawn. A roll that passes but fails
                // placement keeps the accumulated delta.
                spawnerItem.SpawnerItemModel.SpawnChanceDelta = 0;
                spawnerItem.SetPlaceableId(placeableGUID);
                spawnerItem.SetMarkerId(markerId);
                spawnerItem.StartTTLTimer();
            }
            else
            {
                spawnerItem.StartRespawnTimer();
            }
        }

        /// <summary>
        /// Event called when an item from the spawner is collected. Tracks total amount collected
        /// to see if the spawner is finished and needs to be removed.
        /// </summary>
        private void OnSpawnItemCollected(PlaceableSpawnerItem spawnerItem)
        {
            // With TotalCount 5, the fifth collection destroys the spawner. Using >= also covers
            // counts that go past the total.
            spawnerModel.TotalSpawnItemsCollected += 1;

            if (spawnerModel.TotalSpawnItemsCollected >= SpawnerDef.TotalCount)
            {
                PlaceableSpawnerManager.DestroySpawner(spawnerModel.Id);
            }
        }

        /// <summary>
        /// Returns the current count of items from this spawner that are
        /// active in the world.
        /// </summary>
        /// <value>The count of items currently active.</value>
        private int CurrentActiveItemsCount
        {
            get
            {
                int count = 0;

                foreach (PlaceableSpawnerItem spawnItem in spawnerItems)
                {
                    if (!string.IsNullOrEmpty(spawnItem.SpawnerItemModel.PlaceableId))
                    {
                        count++;
                    }
                }
                
                return count;
            }
        }

        /// <summary>
        /// Returns the amount of max active items that can be spawned without hitting the
        /// total count of items that can be spawned into the world. MaxActiveItemsAllowed
        /// will get smaller over time as items from this spawn are collected.
        /// </summary>
        /// <value>The max active items allowed.</value>
        private int MaxActiveItemsAllowed
        {
            get
            {
                // This prevents this spawner from exceeding the total count of items that can be spawned.
                return Math.Min(spawnerModel.SpawnerDef.MaxActiveCount, spawnerModel.SpawnerDef.TotalCount - spawnerModel.TotalSpawnItemsCollected);
            }
        }

        /// <summary>
        /// Returns a collection of the markerIds that the current spawned
        /// placeables take up.
        /// </summary>
        /// <returns>The taken marker identifier.</returns>
        public List<string> TakenMarkerIds()
        {
            List<string> takenMarkerIds = new List<string>();

            foreach (PlaceableSpawnerItem spawnerItem in spawnerItems)
            {
                if (!string.IsNullOrEmpty(spawnerItem.SpawnerItemModel.MarkerId))
                {
                    takenMarkerIds.Add(spawnerItem.SpawnerItemModel.MarkerId);
                }
            }

            return takenMarkerIds;
        }

        /// <summary>
        /// Gets the spawner model object.
        /// </summary>
        /// <value>The spawner model.</value>
		public PlaceableSpawnerModel SpawnerModel
        {
            get { return spawnerModel; }
        }

        /// <summary>
        /// Gets the spawner def.
        /// </summary>
        /// <value>The spawner def.</value>
        public PlaceableSpawnerDef SpawnerDef
        {
            get { return spawnerModel.SpawnerDef; }
        }

        /// <summary>
        /// Gets the spawner items.
        /// </summary>
        /// <value>The spawner items.</value>
        public List<PlaceableSpawnerItem> SpawnerItems
        {
            get { return spawnerItems; }
        }
	}
}
