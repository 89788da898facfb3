/*
 * Makes the player clear specific debris buildings. Start marks each listed debris as forcibly
 * destroyable, whitelists its colliders, optionally enables camera drag and zoom, and subscribes
 * to debris and action events. The command completes once no listed building remains and every
 * loot drop created has been collected. AutoRun does the same work without the player: it uses a
 * clearer item, grants the loot, and destroys each debris placeable.
 */
namespace Talrora.Command
{
    using System.Collections.Generic;
    using System.Linq;

    using Talrora.DataModel;
    using Talrora.GameStates.World;
    using Talrora.GameStates.World.Actions;
    using Talrora.GameStates.World.Buildings;
    using Talrora.Managers;

    using Core;

    using UnityEngine;

    using gs;
    using gs.data;

    public class ForceClearDebrisCommand : BaseManageBuildingCommand, IEventHandler
    {
        private const string ALLOW_CAMERA_CONTROLS_KEY = "allow-camera-controls";

        /// <summary>
        /// Counts loot created but not yet collected. Completion waits until it returns to 0.
        /// </summary>
        private int debrisLootCheckSum;
        private bool allowCameraControl;
        private bool actionHandlesWorldDrag;
        private bool actionHandlesWorldZoom;

        public override void Start()
        {
            // scribe to all necessary events
            GlobalEventDispatcher.Subscribe("ACTION_CHANGED_EVENT", this, true);

            base.Start();

            debrisLootCheckSum = 0;

            // Repeats the base check so Start stops here when base.Start failed on missing ids.
            if (buildingIds == null || buildingIds.Length == 0)
            {
                FailedComplete();
                return;
            }

            List<GameObject> targets = GetBuildingTargets(this.buildingIds);

            // if we have no targets then complete the command
            if (targets == null || targets.Count == 0)
            {
                Complete();
                return;
            }

            // OfType drops ids that resolve to null or to buildings other than debris, so only
            // real debris is made destroyable.
            foreach (DebrisBuilding debris in this.buildingIds.Select(id => BuildingManager.GetBuilding(id)).OfType<DebrisBuilding>())
            {
                debris.ForcedDestroyable = true;
            }

            action.WhitelistCollidersByBuildingId(buildingIds);

            allowCameraControl = this.data.Opt<bool>(ALLOW_CAMERA_CONTROLS_KEY, false);
            if (allowCameraControl)
            {
                // The action's previous drag and zoom flags are saved so Complete can restore
                // them.
                actionHandlesWorldDrag = action.HandlesWorldDrag;
                actionHandlesWorldZoom = action.HandlesWorldZoom;

                action.HandlesWorldDrag = true;
                action.HandlesWorldZoom = true;
            }

            GlobalEventDispatcher.Subscribe("DEBRIS_CLEARED_EVENT", this, true);
            GlobalEventDispatcher.Subscribe("DEBRIS_LOOT_CREATED_EVENT", this, true);
            GlobalEventDispatcher.Subscribe("DEBRIS_LOOT_COLLECTED_EVENT", this, true);
        }

        public override void AutoRun()
        {
            // Only parses buildingIds, because the base AutoRun here neither completes nor applies
            // effects.
            base.AutoRun();

            if (buildingIds == null || buildingIds.Length == 0)
            {
                logger.Error("Missing building ids");
                Complete();
                return;
            }

            foreach (string id in buildingIds)
            {
                DebrisBuilding debris = BuildingManager.GetBuilding(id) as DebrisBuilding;
                if (debris == null)
                {
                    continue;
                }

                // Uses one clearer item only when the debris defines one and the inventory holds
                // it. Clearing goes ahead even without the item.
                if (!string.IsNullOrEmpty(debris.Model.BuildingDef.DebrisClearerId) &&
                    InventoryManager.InventoryItemCount(debris.Model.BuildingDef.DebrisClearerId) > 0)
                {
                    InventoryManager.RemoveDebrisClearerItem(debris.Model.BuildingDef.DebrisClearerId, 1, debris.Model.BuildingDef);
                }

                string lootId = debris.DebrisClearLootId;
                if (!string.IsNullOrEmpty(lootId))
                {
                    // Loot is rolled once per debris, and each item's inventory delta is applied
                    // immediately instead of waiting for a collect event.
                    LootContainerModel loot = LootManager.GetLoot(lootId, 1);
                    foreach (LootModel lootModel in loot)
                    {
                        IDeltaContext context = InventoryManager.AddCollectedInventoryItem(lootModel.ItemId, lootModel.Count, debris.Model.BuildingDef);
                        if (context != null)
                        {
                            context.Apply();
                        }
                    }
                }

                PlaceableManager.DestroyPlaceable(debris.Placeable.Id);
            }

            // Completes once, after all listed debris has been processed.
            Complete();
        }

        public void HandleEvent(string eventType, object eventData)
        {
            switch (eventType)
            {

                case "ACTION_CHANGED_EVENT":
                    // Input is switched off on the debris management and destroy actions,
                    // presumably so the clearing they start is driven by this command.
                    if (eventData is ManageDebrisBuildingAction || eventData is DestroyDebrisAction)
                    {
                        BaseAction baseAction = eventData as BaseAction;
                        baseAction.HandlesInput = false;
                    }
                    break;

                case "DEBRIS_LOOT_CREATED_EVENT":
                    debrisLootCheckSum++;
                    break;

                case "DEBRIS_LOOT_COLLECTED_EVENT":
                    debrisLootCheckSum--;
                    TryCompleteCommand();
                    break;

                case "DEBRIS_CLEARED_EVENT":
                    TryCompleteCommand();
                    break;
            }
        }

        /// <summary>
        /// Example: clearing a debris drops 2 loot, so the sum is 2. The first pickup leaves 1 and
        /// the command waits. The second leaves 0, and with the buildings gone the command
        /// completes. While listed buildings remain, the camera refocuses on them instead.
        /// </summary>
        void TryCompleteCommand()
        {
            bool buildingExists = BuildingsExist();
            if (!buildingExists && debrisLootCheckSum == 0)
            {
                Complete();
            }
            else if (buildingExists)
            {
                FocusOnBuildings();
            }
        }

        void UnscribeFromAllEvents()
        {
            GlobalEventDispatcher.Unsubscribe("ACTION_CHANGED_EVENT", this);
            GlobalEventDispatcher.Unsubscribe("DEBRIS_CLEARED_EVENT", this);
            GlobalEventDispatcher.Unsubscribe("DEBRIS_LOOT_CREATED_EVENT", this);
            GlobalEventDispatcher.Unsubscribe("DEBRIS_LOOT_COLLECTED_EVENT", this);
        }

        public override void Complete()
        {
            // Every exit unsubscribes first, so later events do not reach a completed command.
            UnscribeFromAllEvents();

            // Restores the drag and zoom flags saved in Start, which were changed only when camera
            // control was allowed.
            if (allowCameraControl)
            {
                action.HandlesWorldDrag = actionHandlesWorldDrag;
                action.HandlesWorldZoom = actionHandlesWorldZoom;
            }

            if (action != null)
            {
                action.ReturnCollidersToPreviousState();
            }

            base.Complete();
        }

        protected override void FailedComplete()
        {
            // The base FailedComplete restores colliders and calls Complete, which unsubscribes
            // again and completes.
            UnscribeFromAllEvents();

            base.FailedComplete();
        }
    }
}
