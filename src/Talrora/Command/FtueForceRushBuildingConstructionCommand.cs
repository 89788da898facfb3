/*
 * Leaves only one building touchable, points the arrow and dialog at it, and waits on the global
 * dispatcher for that building's construction to finish. Start whitelists the building's colliders
 * and subscribes. HandleEvent completes only for a matching building id. Complete unsubscribes and
 * restores the colliders before the base completion runs.
 */
using Core;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;

namespace Talrora.Command
{
    /// <summary>
    /// FTUE step: only the building under construction (building-id) stays touchable, with the arrow and dialog on it,
    /// until its construction is rushed to the end (BUILDING_CONSTRUCTED).
    /// </summary>
    public class FtueForceRushBuildingConstructionCommand : FtueArrowAndDialogBaseCommand, IEventHandler
    {
        private const string BUILDING_CONSTRUCTED_EVENT = "BUILDING_CONSTRUCTED";

        private string buildingId;

        public override void Start()
        {
            base.Start();

            buildingId = gs.data.Data.Opt(data, BUILDING_ID_KEY, (string)null);
            BaseBuilding building = BuildingManager.GetBuilding(buildingId);
            if (building == null)
            {
                logger.Error("Unable to locate building {0}", buildingId);
                Complete();
                return;
            }

            action.WhitelistCollidersByBuildingId(new string[] { buildingId });
            GlobalEventDispatcher.Subscribe(BUILDING_CONSTRUCTED_EVENT, this, true);
            CreateBouncingArrow(building.transform, false);
            CreateNarrativeDialog();
        }

        public void HandleEvent(string eventType, object eventData)
        {
            // The event data is compared as a string to buildingId, so a BUILDING_CONSTRUCTED for
            // another building, or with non-string data, is ignored; the completed check stops a
            // second completion.
            if (eventType == BUILDING_CONSTRUCTED_EVENT && (eventData as string) == buildingId && !completed)
            {
                Complete();
            }
        }

        public override void Complete()
        {
            GlobalEventDispatcher.Unsubscribe(BUILDING_CONSTRUCTED_EVENT, this);
            if (action != null)
            {
                action.ReturnCollidersToPreviousState();
            }
            base.Complete();
        }
    }
}
