/*
 * Points the arrow and dialog at the train station building and completes when the dispatcher
 * reports that station selected. Unlike the construction step, it whitelists no colliders, so
 * other objects stay touchable; Complete unsubscribes from BUILDING_SELECTED.
 */
using Core;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;

namespace Talrora.Command
{
    /// <summary>
    /// FTUE step: the player clicks the train at the train station (which selects the station building).
    /// </summary>
    public class FtueUntimedOrdersClickWorldTrainCommand : FtueArrowAndDialogBaseCommand, IEventHandler
    {
        private const string BUILDING_SELECTED_EVENT = "BUILDING_SELECTED";

        /// <summary>
        /// Taken from the station at Start so HandleEvent can match the selected building's id,
        /// which arrives as the event data string; selections of other buildings are ignored.
        /// </summary>
        private string stationId;

        public override void Start()
        {
            base.Start();

            BaseBuilding station = BuildingManager.TrainStationBuilding;
            if (station == null)
            {
                logger.Error("There is no train station");
                Complete();
                return;
            }

            stationId = station.Id;
            GlobalEventDispatcher.Subscribe(BUILDING_SELECTED_EVENT, this, true);
            CreateBouncingArrow(station.transform, false);
            CreateNarrativeDialog();
        }

        public void HandleEvent(string eventType, object eventData)
        {
            if (eventType == BUILDING_SELECTED_EVENT && (eventData as string) == stationId && !completed)
            {
                Complete();
            }
        }

        public override void Complete()
        {
            GlobalEventDispatcher.Unsubscribe(BUILDING_SELECTED_EVENT, this);
            base.Complete();
        }
    }
}
