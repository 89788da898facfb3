/*
 * Shows a building's next bonus level on a button and switches the button between the off, on and
 * affordable states. Init stores the building id, subscribes to the static bonus-level-changed
 * event, starts in the off state and, once the building is found, runs UpdateView. Each later
 * event for the same id reruns UpdateView. Dispose removes the subscription, so each Init needs a
 * matching Dispose. Clicking opens the bonus menu for the stored id.
 */
using Core;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using Talrora.UI.State;
using Talrora.Utils;
using TMPro;
using UnityEngine;

namespace Talrora.GameStates.World
{
	public class BuildingBonusButton : MonoBehaviour, System.IDisposable
	{
	    /// <summary>
	    /// State names passed to the UI state controller; UpdateView picks CanAfford over On when
	    /// the next bonus is affordable.
	    /// </summary>
	    public const string STATE_ON = "On";
	    public const string STATE_OFF = "Off";
        public const string STATE_CAN_AFFORD = "CanAfford";

	    [SerializeField]
	    private UIStateController uiStateController;
	    [SerializeField]
	    private TextMeshPro bonusLevelLabel;
		
        private string buildingId;
        private BaseBuilding building;

        private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<BuildingBonusButton>();

	    public void Init(string buildingId)
	    {
	        this.buildingId = buildingId;

	        // Subscribed before the building lookup, so the handler stays attached even when the
	        // building is not found.
	        BuildingBonusManager.BuildingBonusLevelChanged += OnBuildingBonusLevelChanged;

	        // UpdateView's early returns leave the state unchanged, so after Init the button stays
	        // off unless every check there passes.
	        uiStateController.ChangeState(STATE_OFF);

	        building = BuildingManager.GetBuilding(buildingId);
	        // With no building, UpdateView never runs and the label keeps whatever text it already
	        // had.
	        if (building == null)
	        {
	            logger.Error("Could not find a Building with id '{0}'!", buildingId);
                return;
	        }

            UpdateView();
	    }

        public void Dispose()
        {
            BuildingBonusManager.BuildingBonusLevelChanged -= OnBuildingBonusLevelChanged;
        }

        public void OnClick()
	    {
            WorldUI.Instance.ShowBuildingBonusMenu(buildingId);
	    }

        private void UpdateView()
	    {
	        var feedingBuildings = BuildingManager.GetBuildingsOfType(typeof(FeedingBuilding));
	        if (feedingBuildings == null || feedingBuildings.Count == 0)
	        {
                logger.Warn("Could not find a FeedingBuilding instance. The feeding bonus button will remain disabled.");
                return;
	        }

	        // Only the first feeding building in the list is checked.
	        var feedingBuilding = feedingBuildings[0];
	        if (!feedingBuilding.Available)
	        {
	            logger.Warn("Feeding Building is currently unavailable. The feeding bonus button will remain disabled.");
	            return;
	        }

            if (!BuildingBonusManager.BuildingHasBonus(buildingId))
            {
                logger.Warn("The Building with id '{0}' does not have bonuses. The feeding bonus button will remain disabled.", buildingId);
                return;
            }

            var nextBuildingBonusDef = BuildingBonusManager.FindNextBuildingBonusDef(buildingId);
            // Shows the level the next bonus would bring, so a stored level of 2 shows "3". With
            // no next bonus def it shows the localized "max" text.
            bonusLevelLabel.text = nextBuildingBonusDef != null ? (building.Model.BuildingBonusLevel + 1).ToString() : LocalizationUtils.Get("max");

            uiStateController.ChangeState(BuildingBonusManager.CanAffordNextBuildingBonus(buildingId) ? STATE_CAN_AFFORD : STATE_ON);
	    }

        /*
         * Event handlers.
         */
        private void OnBuildingBonusLevelChanged(BaseBuilding building)
        {
            // The event fires for any building, and only a matching id refreshes this button.
            if (building.Id == buildingId)
            {
                UpdateView();
            }
        }
	}
}
