/*
 * Lists a building's active bonuses in a menu and sends the player to the feeding building to
 * upgrade them. After Init hides the entry template, EnableMenu stores the building id, adds an
 * optional close callback, looks up the building, runs UpdateView and shows the menu. UpdateView
 * picks one of four UI states, rebuilds the entry rows from copies of the template when bonuses
 * are active, and sets the title from the building's bonus level. bonusEntries owns the spawned
 * rows, which ClearBonusEntries disposes and destroys, also on Dispose. The upgrade button hands
 * control to the feeding building action and hides the menu at the end of the frame.
 */
using Core;
using System;
using System.Collections;
using System.Collections.Generic;
using Talrora.Managers;
using Talrora.DataModel;
using Talrora.GameStates.World.Actions;
using Talrora.GameStates.World.Buildings;
using Talrora.UI;
using Talrora.UI.State;
using Talrora.Utils;
using TMPro;
using UnityEngine;

namespace Talrora.GameStates.World
{
    public class BuildingBonusMenu : BaseMenu
    {
        public static readonly string ASSET_ID = "BuildingBonusUI";

        [Header("UI Variables"), SerializeField]
        private UIStateController uiStateController;
        [SerializeField]
        private TextMeshPro titleLabel;
        [SerializeField]
        private TextMeshPro bonusLabel;
        [SerializeField]
        private TextMeshPro maxLevelLabel;
        [SerializeField]
        private TextMeshPro upgradeButtonLabel;
        [SerializeField]
        private UIGrid bonusGrid;
        [SerializeField]
        private BuildingBonusEntry bonusEntryTemplate;

        private string buildingId;
        private BaseBuilding building;
        private List<BuildingBonusEntry> bonusEntries = new List<BuildingBonusEntry>();

        private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<BuildingBonusMenu>();

        /// <summary>
        /// UpdateView sets exactly one of these states on each call.
        /// </summary>
        private const string STATE_NO_BONUS = "NoBonus";
        private const string STATE_NO_BONUS_UNLOCKED = "NoBonusUnlocked";
        private const string STATE_BONUS_UNLOCKED_AND_AVAILABLE = "BonusUnlockedAndAvailable";
        private const string STATE_ALL_BONUSES_UNLOCKED = "AllBonusesUnlocked";
        
        public override void Init(Action onClosedCallback)
        {
            base.Init(onClosedCallback);

            if (bonusEntryTemplate != null)
            {
                // Copies made by CreateBonusEntry inherit this inactive state.
                // BuildingBonusEntry.Init activates a copy only when its bonus type is found.
                bonusEntryTemplate.gameObject.SetActive(false);
            }
        }

        public void EnableMenu(string buildingId, Action onCloseCallback = null)
        {
            this.buildingId = buildingId;
            if (onCloseCallback != null)
            {
                // Appended to callbacksToCallOnHidden rather than replacing the callbacks already
                // there.
                callbacksToCallOnHidden += onCloseCallback;
            }

            // The building may be null here. UpdateView then shows the no-bonus state and a title
            // level of 1.
            building = BuildingManager.GetBuilding(buildingId);
            UpdateView();

            Show();
        }

        public void DisableMenu(bool immediate = false)
        {
            Hide(immediate);
            transform.localScale = Vector3.zero;
        }

        public override void Dispose()
        {
            base.Dispose();

            ClearBonusEntries();
        }

        public void UpdateView()
        {
            // A null building and a building without bonuses share the same state and text.
            if (building == null || !BuildingBonusManager.BuildingHasBonus(buildingId))
            {
                uiStateController.ChangeState(STATE_NO_BONUS);
                bonusLabel.text = LocalizationUtils.Get("no-building-bonus-available");
            }
            else
            {
                var activeBonuses = BuildingBonusManager.GetActiveBuildingBonuses(buildingId);
                if (activeBonuses.Count == 0)
                {
                    uiStateController.ChangeState(STATE_NO_BONUS_UNLOCKED);
                    bonusLabel.text = LocalizationUtils.Get("no-building-bonus-yet");
                }
                else
                {
                    // A non-null next bonus def means more levels remain to unlock.
                    if (BuildingBonusManager.FindNextBuildingBonusDef(buildingId) != null)
                    {
                        uiStateController.ChangeState(STATE_BONUS_UNLOCKED_AND_AVAILABLE);
                    }
                    else
                    {
                        uiStateController.ChangeState(STATE_ALL_BONUSES_UNLOCKED);
                    }

                    // Cleared before rebuilding so that repeated UpdateView calls do not stack
                    // duplicate rows.
                    ClearBonusEntries();
                    foreach (var bonusDef in activeBonuses.Values)
                    {
                        var bonusTypeDef = BuildingBonusManager.GetBuildingBonusTypeDef(bonusDef.BonusTypeId);
                        // Checked here as well as in BuildingBonusEntry.Init, so rows are only
                        // created for bonuses whose type is known, and no inactive copies end up
                        // in the grid.
                        if (bonusTypeDef == null)
                        {
                            logger.Error("Could not find BuildingBonusTypeDef with id '{0}' for building with id '{1}'!", bonusDef.BonusTypeId, buildingId);
                            continue;
                        }

                        CreateBonusEntry(bonusDef);
                    }

                    // reposition the grid now
                    bonusGrid.repositionNow = true;
                    // Runs after every new row has been parented, so the layout covers the full
                    // new set.
                    bonusGrid.Reposition();
                }
            }

            // Stored level plus one, so a stored level of 0 shows "1". With no building the title
            // also shows 1.
            int level = (building == null) ? 1 : building.Model.BuildingBonusLevel + 1;
            titleLabel.text = LocalizationUtils.Get("mastery-level", new Dictionary<string, string> { { "{LEVEL}", level.ToString() } });

            upgradeButtonLabel.text = LocalizationUtils.Get("upgrade-at-feeding-building");
            maxLevelLabel.text = LocalizationUtils.Get("max-level");
        }

        /*
         * Event handlers.
         */
        public void OnUpgradeButtonClicked()
        {
            // Outside the world state no action is started, but the menu still hides below.
            if (TalroraGameStateController.Instance.CurrentState is WorldState)
            {
                var worldState = TalroraGameStateController.Instance.CurrentState as WorldState;
                var propertyContainer = new PropertyContainer();
                // The feeding building is the action's target, and centerOnBuildingId carries this
                // menu's building.
                propertyContainer.Add("building", BuildingManager.FeedingBuilding);
                propertyContainer.Add("focusCameraOnBuilding", false);
                propertyContainer.Add("centerOnBuildingId", buildingId);

                worldState.ActionStateMachine.HandleChangeAction(new ManageFeedingBuildingAction(), propertyContainer);
            }

            StartCoroutine(DelayedHideMenu());
        }

        private IEnumerator DelayedHideMenu()
        {
            // Waits for the end of the current frame, then hides with immediate set.
            yield return new WaitForEndOfFrame();
            Hide(immediate: true);
        }

        /*
         * Helper methods.
         */
        private void CreateBonusEntry(BuildingBonusDef buildingBonusDef)
        {
            var bonusEntry = Instantiate(bonusEntryTemplate.gameObject).GetComponent<BuildingBonusEntry>();
            bonusEntry.Init(buildingBonusDef);
            // Passing false keeps the copy's local position, rotation and scale relative to the
            // grid instead of its world values.
            bonusEntry.transform.SetParent(bonusGrid.transform, false);
            bonusEntries.Add(bonusEntry);
        }

        private void ClearBonusEntries()
        {
            foreach (var bonusEntry in bonusEntries)
            {
                // Each row is disposed before its object is destroyed so that it releases its
                // tooltip receiver.
                bonusEntry.Dispose();
                Destroy(bonusEntry.gameObject);
            }
            bonusEntries.Clear();
        }
    }
}
