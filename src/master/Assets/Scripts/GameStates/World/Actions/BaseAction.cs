/*
 * Base state for world interaction modes, run by a state machine owned by WorldState. It turns
 * input events into moves to other actions. A click is tested in a fixed order against characters,
 * kittens, buildings, the train station, jiggleable objects and grid cells, and each test is gated
 * by a protected flag that subclasses switch on. A touch-begin on a movable building starts a
 * long-press timer that Update advances, filling a progress bar and then switching to
 * EditPlaceableAction. Between OnEnter and OnExit it also listens for PRODUCTION_GOOD_COLLECTED.
 * All moves to other actions go through HandleChangeAction.
 */
using Talrora.Characters;
using Talrora.DataModel;
using Talrora.DataModel.Buildings;
using Talrora.GameStates.World.Buildings;
using Talrora.GameStates.World.Jiggle;
using Talrora.GameStates.World.Regions;
using Talrora.Managers;
using Talrora.Misc;
using Talrora.Utils;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Talrora.GameStates.World.Actions {
    public abstract class BaseAction : Core.State<WorldState>,
                                       Core.IEventHandler {
        /// <summary>
        /// Fraction of the long press, from 0 to 1, at which the edit progress bar starts to show.
        /// With a 1 s long-press duration the bar appears after 0.35 s.
        /// </summary>
        protected const float LONG_PRESS_UI_THRESHOLD = 0.35f;

        /// <summary>
        /// Placeable under the current touch that may turn into an edit long press. It is set only
        /// by TryHandlePlaceableSelection and is null whenever no long press is running.
        /// </summary>
        protected Placeable selectedPlaceable;
        /// <summary>
        /// Seconds since the current long press began. It is reset on touch-begin and on Suspend.
        /// </summary>
        protected float totalTimeElapsed = 0;
        /// <summary>
        /// Long-press length read from the input manager at touch-begin. Update divides the elapsed
        /// time by it to get the progress from 0 to 1.
        /// </summary>
        private float longPressDuration = 0;

        /// <summary>
        /// Factor applied to the scroll delta in TryHandleWorldZoom. A delta.x of 0.02 changes the
        /// camera distance by 0.1.
        /// </summary>
        public const float MOUSE_WHEEL_ZOOM_SPEED = 5f;
        public const float MOUSE_WHEEL_TWEEN_DUR = 0.15f;

        // Input flags
        protected bool handlesInput = true;
        /// <summary>
        /// Apart from handlesInput, every flag starts off. Each subclass turns on only the
        /// interactions it wants, and the matching TryHandle method returns false while its flag is
        /// off.
        /// </summary>
        protected bool handlesWorldDrag = false;
        protected bool handlesWorldZoom = false;
        protected bool handlesPlaceableSelection = false;
        protected bool handlesBuildingSelection = false;
        protected bool handlesCharacterSelection = false;
        protected bool handlesKittenSelection = false;
        protected bool handlesGenericJiggles = false;
        protected bool handlesCellSelection = false;
        protected bool handlesQuestProductionSwap = false;

        // Input Masks
        protected int gridLayerMask;
        /// <summary>
        /// Bit masks built in OnEnter from named layers for the Physics.Raycast filters. A layer
        /// index of 8 gives 1 &lt;&lt; 8 = 256.
        /// </summary>
        protected int characterLayerMask;
        protected int kittenLayerMask;

        public bool HandlesInput {
            get { return handlesInput; }
            set { handlesInput = value; }
        }

        public bool HandlesWorldDrag {
            get { return handlesWorldDrag; }
            set { handlesWorldDrag = value; }
        }

        public bool HandlesWorldZoom {
            get { return handlesWorldZoom; }
            set { handlesWorldZoom = value; }
        }

        public bool HandlesPlaceableSelection {
            get { return handlesPlaceableSelection; }
            set { handlesPlaceableSelection = value; }
        }

        public bool HandlesBuildingSelection {
            get { return handlesBuildingSelection; }
            set { handlesBuildingSelection = value; }
        }

        public bool HandlesCellSelection {
            get { return handlesCellSelection; }
            set { handlesCellSelection = value; }
        }       

        public bool pinchZoomActive = false;

        /// <summary>
        /// Static, so it is shared by every action instance and survives state changes. It holds
        /// the id of the last building whose collection attempt failed, so a repeated failed tap
        /// can fall through to opening the building.
        /// </summary>
        public static string LastFailedCollectionBuildingId;

        /// <summary>
        /// Switches on every selection, drag and zoom flag. handlesGenericJiggles and
        /// handlesQuestProductionSwap are left as they are.
        /// </summary>
        public void EnableAllInputFlags() {
            handlesWorldDrag = true;
            handlesWorldZoom = true;
            handlesCellSelection = true;
            handlesInput = true;
            handlesPlaceableSelection = true;
            handlesBuildingSelection = true;
            handlesCharacterSelection = true;
            handlesKittenSelection = true;
        }

        public override void OnEnter() {
            base.OnEnter();

            // The masks are built here rather than in field initialisers because
            // LayerMask.NameToLayer is a Unity call made at runtime.
            gridLayerMask = 1 << LayerMask.NameToLayer("Grid");
            kittenLayerMask = 1 << LayerMask.NameToLayer("Kitten");
            characterLayerMask = 1 << LayerMask.NameToLayer("Character");

            // Paired with the Unsubscribe in OnExit. Without that call the action would keep
            // receiving events after it leaves the state machine.
            Core.GlobalEventDispatcher.Subscribe("PRODUCTION_GOOD_COLLECTED", this);
        }

        public override void Update(float elapsed) {
            base.Update(elapsed);

            // The W and S keys snap the camera Distance straight to 1 or 0, without the tween that
            // scrolling uses.
            if (handlesWorldZoom) {
                if (Core.InputManager.IsKeyDown(KeyCode.W)) {
                    WorldCamera.ActiveInstance.Distance = 1;
                }

                if (Core.InputManager.IsKeyDown(KeyCode.S)) {
                    WorldCamera.ActiveInstance.Distance = 0;
                }
            }

            // Long-press progress. With a LongPressDuration of 1 s and 0.5 s elapsed, the ratio is
            // 0.5: that is past 0.35, so the bar is drawn at half. Once the ratio reaches 1, the
            // action switches to EditPlaceableAction.
            if (handlesPlaceableSelection && selectedPlaceable != null) {
                totalTimeElapsed += elapsed;
                float overallLongPressTime = totalTimeElapsed / longPressDuration;
                if (overallLongPressTime >= LONG_PRESS_UI_THRESHOLD) {
                    if (overallLongPressTime >= 1) {
                        Core.PropertyContainer props = new Core.PropertyContainer();
                        props.Add("placeable", selectedPlaceable);
                        HandleChangeAction(new EditPlaceableAction(), props);

                        // The bar is reset and the selection dropped right after switching, so the
                        // edit action is not started again on the next frame.
                        Owner.Container.UpdateEditPlaceableProgressBar(selectedPlaceable.transform, 0);
                        selectedPlaceable = null;
                    } else {
                        Owner.Container.UpdateEditPlaceableProgressBar(selectedPlaceable.transform, overallLongPressTime);
                    }
                }
            }
        }

        /// <summary>
        /// Ends any long press in progress and hides its progress bar.
        /// </summary>
        protected void ClearSelectedPlaceable() {
            selectedPlaceable = null;
            Owner.Container.UpdateEditPlaceableProgressBar(null, 0);
        }

        /// <summary>
        /// Hook for subclasses to take a click before any built-in handler runs. Returning true
        /// stops OnInputEvent from trying the other handlers.
        /// </summary>
        public virtual bool TryHandleTouch(Core.InputManager.InputEventInfo inputEventInfo) {
            return false;
        }

        /// <summary>
        /// Hook for subclasses to take a drag-begin. Returning true stops the default camera drag.
        /// </summary>
        public virtual bool TryHandleDragBegin(Core.InputManager.InputEventInfo inputEventInfo) {
            return false;
        }

        /// <summary>
        /// A suspended action ignores events, so only the active action reacts to a collected
        /// production good.
        /// </summary>
        public virtual void HandleEvent(string eventType, object eventData) {
            if (suspended)
                return;

            if (eventType == "PRODUCTION_GOOD_COLLECTED") {
                BaseBuilding building = eventData as BaseBuilding;
                if (building != null) {
                    // Collection is tried first. If it does not take the event, the building is
                    // opened as if it had been clicked at the last input position, with an empty
                    // raycast hit.
                    if (handlesBuildingSelection && !TryHandleBuildingItemCollection(building))
                        TryHandleBuildingClicked(building, Core.InputManager.Instance.LastPosition, new RaycastHit());
                }
            }
        }

        /// <summary>
        /// Handles one input event from the state machine. With handlesInput off, every event is
        /// dropped before the base class sees it.
        /// </summary>
        public override void OnInputEvent(Core.InputEvents inputEvent, Core.InputManager.InputEventInfo inputEventInfo) {
            if (!handlesInput) {
                return;
            }

            base.OnInputEvent(inputEvent, inputEventInfo);

            Core.PropertyContainer properties = new Core.PropertyContainer();

            //Always check for zoom
            TryHandleWorldZoom(null);

            switch (inputEvent) {
                case Core.InputEvents.TouchBegin:
                    ClearSelectedPlaceable();
                    TryHandlePlaceableSelection(inputEventInfo);
                    break;

                case Core.InputEvents.TouchEnd:
                    break;

                case Core.InputEvents.Clicked:

                    // The ray is built once and shared by every handler below, so they all test
                    // the same screen point.
                    Ray cameraToScreenRay = WorldCamera.ActiveInstance.Camera.ScreenPointToRay(inputEventInfo.Position);

                    // Try to handle special cases for touch (e.g. cards in training)
                    if (TryHandleTouch(inputEventInfo))
                        return;

                    // Clear selection from placeables after any touch
                    ClearSelectedPlaceable();

                    // Click priority follows this order: the first handler that returns true
                    // consumes the click. The jiggle handler's result is ignored, so a jiggle
                    // never stops cell selection.
                    if (TryHandleCharacterSelection(inputEventInfo, cameraToScreenRay))
                        return;

                    if (TryHandleKittenSelection(inputEventInfo, cameraToScreenRay))
                        return;

                    if (TryHandleBuildingSelection(inputEventInfo, cameraToScreenRay))
                        return;

                    if (TryHandleTrainStationSelection(inputEventInfo, cameraToScreenRay))
                        return;

                    TryHandleGenericJiggles(inputEventInfo, cameraToScreenRay);
                    
                    if (TryHandleCellSelection(inputEventInfo, cameraToScreenRay))
                        return;

                    break;

                case Core.InputEvents.DragBegin:
                    if (TryHandleDragBegin(inputEventInfo))
                        return;

                    // A drag cancels a pending long press, so moving the finger never ends in edit
                    // mode.
                    ClearSelectedPlaceable();

                    if (handlesWorldDrag) {
                        properties.Add("inputAnchor", inputEventInfo.Position);
                        properties.Add("cameraAnchor", Vector3.zero);

                        // DragCameraAction is pushed rather than swapped in, so this action
                        // resumes underneath it when the drag ends.
                        stateMachine.PushState(new DragCameraAction(inputEventInfo), properties);
                    }
                    break;

                case Core.InputEvents.Drag:
                    //No Drag Processing.  Because can be in the middle of a tap.
                    break;

                case Core.InputEvents.MouseScroll:
                    TryHandleWorldZoom(inputEventInfo);
                    break;
            }
        }

        /// <summary>
        /// Casts against the Character layer and reads the Character through the
        /// ColliderObjectProxy on the hit collider. A tap on a secondary character is redirected to
        /// the primary character of that character's building. The method returns true only after
        /// switching to CharacterTappedAction.
        /// </summary>
        protected virtual bool TryHandleCharacterSelection(Core.InputManager.InputEventInfo inputEventInfo, Ray rayFromCamera) {
            if (!handlesCharacterSelection) {
                return false;
            }

            RaycastHit raycastHit;
            if (Physics.Raycast(rayFromCamera, out raycastHit, Mathf.Infinity, characterLayerMask)) {
                ColliderObjectProxy colliderProxy = raycastHit.transform.GetComponent<ColliderObjectProxy>();
                if (colliderProxy == null) {
                    return false;
                }

                Character character = colliderProxy.ColliderObject.GetComponent<Character>();
                if (character == null) {
                    return false;
                }

                if (!character.CharacterDef.Primary) {
                    CharacterDef primaryChar = Characters.CharacterManager.GetPrimaryCharacterDefAtBuilding(character.CharacterDef.AssociatedBuildingId);
                    if (primaryChar == null)
                        return false;

                    character = Characters.CharacterManager.GetCharacter(primaryChar.Id);
                    if (character == null)
                        return false;
                }

                // If the bark manager refuses, the click is not consumed, so the kitten, building
                // and later handlers still get a chance at it.
                if (!CharacterBarkManager.CanShowCharacterBark(character)) {
                    return false;
                }

                HandleChangeAction(new CharacterTappedAction(), new Core.PropertyContainer("character", character));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Walks from the hit transform up through its parents and uses the first Kitten component
        /// it finds, so colliders on child objects of a kitten still select it.
        /// </summary>
        protected virtual bool TryHandleKittenSelection(Core.InputManager.InputEventInfo inputEventInfo, Ray rayFromCamera) {
            if (!handlesKittenSelection) {
                return false;
            }

            RaycastHit raycastHit;
            if (Physics.Raycast(rayFromCamera, out raycastHit, Mathf.Infinity, kittenLayerMask)) {
                Transform checkTransform = raycastHit.transform;
                Kitten kitten = null;
                while (checkTransform != null) {
                    kitten = checkTransform.GetComponent<Kitten>();
                    if (kitten != null) {
                        break;
                    }
                    checkTransform = checkTransform.parent;
                }

                if (kitten == null) {
                    return false;
                }

                HandleChangeAction(new ManageKittenDescriptionAction(), new Core.PropertyContainer("kitten", kitten));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Called on touch-begin. It records a placeable for a long press only when the placeable
        /// is a movable building. Whatever the result, it restarts the timer and reads the current
        /// long-press duration.
        /// </summary>
        protected virtual bool TryHandlePlaceableSelection(Core.InputManager.InputEventInfo inputEventInfo) {
            if (!handlesPlaceableSelection) {
                return false;
            }

            selectedPlaceable = RaycastUtils.RaycastPlaceable(inputEventInfo.Position);
            if (selectedPlaceable != null) {
                //Cancel long press if it's a building and not a contained placeable.  Try-catching on NRE wasn't working.
                if (selectedPlaceable.Building == null || !selectedPlaceable.Building.Movable) {
                    selectedPlaceable = null;
                }
            }

            longPressDuration = Core.InputManager.Instance.LongPressDuration;
            totalTimeElapsed = 0;

            return selectedPlaceable != null;
        }

        /// <summary>
        /// Handles a tap on a building placeable. It fires any EventTriggerProxy on the placeable
        /// first, then stops at a locked region or at a broken state (after showing a bark).
        /// Otherwise it tries item collection and then opening the building.
        /// </summary>
        protected virtual bool TryHandleBuildingSelection(Core.InputManager.InputEventInfo inputEventInfo, Ray rayFromCamera) {
            if (!handlesBuildingSelection) {
                return false;
            }

            RaycastHit raycastHit;
            Placeable placeable = RaycastUtils.RaycastPlaceable(rayFromCamera, out raycastHit);
            
            if (placeable == null || placeable.Building == null) {
                return false;
            }

            Core.EventTriggerProxy trigger = placeable.GetComponent<Core.EventTriggerProxy>();
            if (trigger != null) {
                trigger.OnClicked();
            }

            RegionDef lockedRegion;
            // The trigger proxy above has already fired even when the click stops here because the
            // region is locked.
            if (placeable.IsInLockedRegion(out lockedRegion)) {
                return false;
            }

            if (ShouldShowBarkTech(placeable.Building)) {
                string locId = string.Format(BARK_TECH_BUILDING_BROKEN_LOC_ID, placeable.Building.Model.BuildingDef.Id);
                ShowBarkTech(locId, placeable.CachedTransform.position, InvalidActionType.QuestLocked);
                // Returns false after showing the bark, so later handlers such as jiggles and cell
                // selection still run for this click.
                return false;
            }
            
            if (TryHandleBuildingItemCollection(placeable.Building)) {
                return true;
            }

            if (TryHandleBuildingClicked(placeable.Building, inputEventInfo.Position, raycastHit)) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True for the three damaged states (FloodedBroken, Broken, Dilapidated), in which tapping
        /// only shows an explanatory bark.
        /// </summary>
        protected bool ShouldShowBarkTech(BaseBuilding building) {
            return (building.Model.BuildingState == BaseBuildingModel.BuildingStates.FloodedBroken ||
                       building.Model.BuildingState == BaseBuildingModel.BuildingStates.Broken ||
                       building.Model.BuildingState == BaseBuildingModel.BuildingStates.Dilapidated);
        }

        /// <summary>
        /// Localization key formats whose {0} is filled with the building definition id.
        /// </summary>
        public const string BARK_TECH_BUILDING_BROKEN_LOC_ID = "bark-tech-building-broken-{0}";
        public const string BARK_TECH_BUILDING_QUEST_LOCKED_LOC_ID = "bark-tech-building-quest-locked-{0}";
        public const string BARK_TECH_BUILDING_MISSING_CHARACTER_LOC_ID = "bark-tech-building-missing-character-{0}";

        /// <summary>
        /// Shows a floating, localized message at a world position through the world UI's
        /// invalid-action manager.
        /// </summary>
        protected void ShowBarkTech(string locId, Vector3 worldAnchor, InvalidActionType invalidActionType) {
            var invalidAction = new InvalidActionParams { Type = invalidActionType, WorldAnchor = worldAnchor, FloatingText = Utils.LocalizationUtils.Get(locId) };
            WorldUI.Instance.InvalidActionManager.ShowInvalidAction(invalidAction);
        }

        /// <summary>
        /// Returns true when the tap should count as a collection attempt. The first failed attempt
        /// on a building records its id and still calls TryCollectItems. A second failed tap on the
        /// same building returns false, so the caller opens the building. For example: tap A fails
        /// and returns true, tap A again returns false and opens A, then tap B fails and returns
        /// true. A successful collection clears the record.
        /// </summary>
        protected bool TryHandleBuildingItemCollection(BaseBuilding building) {
            if (building.HasItemsToCollect()) {
                 if (building.CanCollectItems()) {
                    LastFailedCollectionBuildingId = null;
                    building.TryCollectItems();
                    return true;
                } 
                else
                {
                    if(LastFailedCollectionBuildingId!=building.Id)
                    {
                        LastFailedCollectionBuildingId = building.Id;
                        //early tap fail
                        building.TryCollectItems();
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the management action for the building and starts it, passing the building and
        /// the click position. It returns false only when GetManageBuildingAction yields null, as
        /// it does after showing a bark.
        /// </summary>
        protected bool TryHandleBuildingClicked(BaseBuilding building, Vector2 position, RaycastHit raycastHit) {
            Core.PropertyContainer properties = new Core.PropertyContainer();
            properties.Add("building", building);
            properties.Add("mouseClickPosition", position);

            ManageBuildingAction newAction = GetManageBuildingAction(building);
            if (newAction != null) {
                newAction.SelectionRaycast = raycastHit;

                // don't interrupt already managing buildings
                if (stateMachine.CurrentState != null && stateMachine.CurrentState.StateData != null &&
                    stateMachine.CurrentState.GetType() == newAction.GetType() &&
                    stateMachine.CurrentState.StateData.Get<BaseBuilding>("building") == building)
                    return true;

                // A BUILDING_SELECTED event is sent only when a new management action actually
                // starts, not when the same building is already being managed.
                HandleChangeAction(newAction, properties);
                Core.GlobalEventDispatcher.DispatchEvent("BUILDING_SELECTED", building.Id);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles taps on the train station's own TrainStation layer. Such a hit always consumes
        /// the click when it returns true, even if no train car is chosen and no action starts.
        /// </summary>
        protected bool TryHandleTrainStationSelection(Core.InputManager.InputEventInfo inputEventInfo, Ray rayFromCamera) {
            if (!handlesBuildingSelection || BuildingManager.TrainStationBuilding == null) {
                return false;
            }

            // While the station is being repaired or has just been repaired, this handler
            // declines, so the click reaches later handlers.
            if (BuildingManager.TrainStationBuilding.Model.BuildingState == BaseBuildingModel.BuildingStates.Repairing ||
                BuildingManager.TrainStationBuilding.Model.BuildingState == BaseBuildingModel.BuildingStates.Repaired) {
                return false;
            }

            RaycastHit raycastHit;
            if (RaycastUtils.TryRaycastLayer(1 << LayerMask.NameToLayer("TrainStation"), rayFromCamera, out raycastHit)) {
                Character primaryCharacter = Characters.CharacterManager.GetPrimaryCharacterAtBuilding(BuildingManager.TrainStationBuilding.Model.BuildingDefId);
                if (primaryCharacter == null) {
                    return false;
                }

                if (ShouldShowBarkTech(BuildingManager.TrainStationBuilding) ||
                    primaryCharacter.CharacterModel.CharacterState != "Idle") {
                    string locId = string.Format(BARK_TECH_BUILDING_BROKEN_LOC_ID, BuildingManager.TrainStationBuilding.Model.BuildingDef.Id);
                    ShowBarkTech(locId, raycastHit.point, InvalidActionType.QuestLocked);
                    return false;
                }

                // A hit on a track barrier shows the unlock level of the train behind it and
                // returns false.
                TrainTrackBarrier trainTrackBarrier = raycastHit.transform.GetComponent<TrainTrackBarrier>();
                if (trainTrackBarrier != null) {
                    Talrora.DataModel.TrainDef lockedTrain = UntimedOrdersManager.GetTrainDef(trainTrackBarrier.ParentProxy.TrainTrack.TrainId);
                    if (lockedTrain == null)
                        return false;
                    var invalidAction = new InvalidActionParams { Type = InvalidActionType.LevelLocked, WorldAnchor = trainTrackBarrier.transform.position, FloatingText = LocalizationUtils.Get("unlocks-at-level", new Dictionary<string, string> { { "{LEVEL}", lockedTrain.UnlockLevel.ToString() } }) };
                    WorldUI.Instance.InvalidActionManager.ShowInvalidAction(invalidAction);
                    return false;
                }
                
                // A hit on a car is rejected if the car has no model, or if it is a reward car
                // whose reward is already collected.
                WorldTrainCar rewardTrainCar = raycastHit.transform.GetComponent<WorldTrainCar>();
                if (rewardTrainCar != null) {
                    if (rewardTrainCar.TrainCarModel == null) {
                        return false;
                    }
                    if (rewardTrainCar.ParentTrain.TrainModel.TrainState == Talrora.DataModel.TrainModel.TrainStates.REWARD && rewardTrainCar.TrainCarModel.RewardCollected) {
                        return false;
                    }
                }
                else {
                    WorldTrainEngine engine = null;
                    ColliderObjectProxy proxy = raycastHit.transform.GetComponent<ColliderObjectProxy>();
                    if (proxy != null) {
                        engine = proxy.ColliderObject.GetComponent<WorldTrainEngine>();
                    }

                    if (engine != null) {
                        // A tap on the engine of a train that is still requesting goods selects
                        // the first car in TrainCars order that is not yet filled. If every car is
                        // filled, no car is chosen.
                        if (engine.ParentTrain.TrainModel.TrainState == Talrora.DataModel.TrainModel.TrainStates.REQUEST) {
                            foreach (WorldTrainCar wtc in engine.ParentTrain.TrainCars) {
                                if (!wtc.TrainCarModel.Filled) {
                                    rewardTrainCar = wtc;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (rewardTrainCar != null) {
                    HandleChangeAction(new ManageTrainStationBuildingAction(), new Core.PropertyContainer("building", BuildingManager.TrainStationBuilding, "trainCar", rewardTrainCar));
                    Core.GlobalEventDispatcher.DispatchEvent("BUILDING_SELECTED", BuildingManager.TrainStationBuilding.Id);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Chooses the management action from the building state in this precedence: Dirty,
        /// Constructed, Constructing, Repairing, Repaired. After those come two bark checks that
        /// return null: a missing required character, then a quest lock (skipped when
        /// PlayerModel.SkipQuests is set). Otherwise the action comes from the building type
        /// through BuildingManager.
        /// </summary>
        public virtual ManageBuildingAction GetManageBuildingAction(BaseBuilding building) {
            ManageBuildingAction newAction = null;
            if (building.Model.BuildingState == BaseBuildingModel.BuildingStates.Dirty) {
                newAction = new ManageBuildingCleaningAction();
            } 
            else if (building.Model.BuildingState == BaseBuildingModel.BuildingStates.Constructed) {
                newAction = new RevealConstructedOrUpgradedBuildingAction();
            }
            else if(building.Model.BuildingState == BaseBuildingModel.BuildingStates.Constructing) {
                newAction = new ManageConstructingBuildingAction();
            }
            else if (building.Model.BuildingState == BaseBuildingModel.BuildingStates.Repairing) {
                newAction = new ManageRepairingBuildingAction();
            } 
            else if (building.Model.BuildingState == BaseBuildingModel.BuildingStates.Repaired) {
                newAction = new ManageRepairedBuildingAction();
            } 
            else if(building.Model.BuildingDef.RequiredCharacters.Any((string id) => Characters.CharacterManager.GetCharacter(id) == null)) {
                string locId = string.Format(BARK_TECH_BUILDING_MISSING_CHARACTER_LOC_ID, building.Model.BuildingDef.Id);
                ShowBarkTech(locId, building.transform.position, InvalidActionType.MissingCharacters);
            }
            else if(!PlayerModel.SkipQuests && building.IsQuestLocked) {
                string locId = string.Format(BARK_TECH_BUILDING_QUEST_LOCKED_LOC_ID, building.Model.BuildingDef.Id);
                ShowBarkTech(locId, building.transform.position, InvalidActionType.QuestLocked);
            }
            else {
                newAction = BuildingManager.CreateBuildingActionFromTypeId(building.BuildingType);
            }
            return newAction;
        }

        /// <summary>
        /// Sends a jiggle to every JiggleTouchReceiver on the hit object. The raycast includes
        /// trigger colliders so trigger-only props can be jiggled. The method returns whether at
        /// least one receiver was found.
        /// </summary>
        protected virtual bool TryHandleGenericJiggles(Core.InputManager.InputEventInfo inputEventInfo, Ray rayFromCamera) {
            if (!handlesGenericJiggles) {
                return false;
            }

            bool jiggled = false;
            RaycastHit raycastHit;
            int mask = LayerMask.GetMask(JiggleTouchReceiver.JIGGLEABLE_LAYERS);
            if (Physics.Raycast(rayFromCamera, out raycastHit, Mathf.Infinity, mask, QueryTriggerInteraction.Collide)) {
                foreach (JiggleTouchReceiver jiggleTouchReceiver in raycastHit.transform.GetComponents<JiggleTouchReceiver>()) {
                    jiggleTouchReceiver.Jiggle(raycastHit);
                    jiggled = true;
                }
            }

            return jiggled;
        }

        /// <summary>
        /// Casts against the grid layer, including triggers. A hit on a locked-region overlay that
        /// maps to a region id starts UnlockRegionAction. A hit that is neither a Grid nor a valid
        /// cell returns false.
        /// </summary>
        protected virtual bool TryHandleCellSelection(Core.InputManager.InputEventInfo inputEventInfo, Ray rayFromCamera) {
            if (!handlesCellSelection) {
                return false;
            }

            RaycastHit raycastHit;
            if (Physics.Raycast(rayFromCamera, out raycastHit, Mathf.Infinity, gridLayerMask, QueryTriggerInteraction.Collide)) {
                Transform colliderTransform = raycastHit.transform;
                if (colliderTransform == null) {
                    return false;
                }

                // check for locked overlay
                LockedStateObjectTouchProxy lockedTouchProxy = colliderTransform.GetComponent<LockedStateObjectTouchProxy>();
                if (lockedTouchProxy != null && lockedTouchProxy.Parent != null) {
                    string regionId = RegionManager.GetRegionFromLockedStateObject(lockedTouchProxy.Parent);
                    if (!string.IsNullOrEmpty(regionId)) {
                        Core.PropertyContainer properties = new Core.PropertyContainer();
                        properties.Add("regionid", regionId);
                        HandleChangeAction(new UnlockRegionAction(), properties);
                        return true;
                    }
                }

                Grid grid = colliderTransform.GetComponent<Grid>();
                if (grid == null) {
                    return false;
                }

                ICell gridCell = grid.GetCellAtWorldPosition(raycastHit.point);
                if (gridCell == null) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Over the idle action the new action is pushed, so idle stays underneath to return to.
        /// From any other action the current one is replaced.
        /// </summary>
        protected virtual void HandleChangeAction(BaseAction action, Core.PropertyContainer properties) {
            if (stateMachine.CurrentState is IdleAction) {
                stateMachine.PushState(action, properties);
            } else {
                stateMachine.ChangeState(action, properties, false);
            }
        }

        /// <summary>
        /// Only scroll events carry a delta. The distance moves by Delta.x times
        /// MOUSE_WHEEL_ZOOM_SPEED, tweened over MOUSE_WHEEL_TWEEN_DUR seconds, and a pending long
        /// press is cancelled first.
        /// </summary>
        protected virtual void TryHandleWorldZoom(Core.InputManager.InputEventInfo inputEventInfo) {

            if (!handlesWorldZoom) {
                return;
            }

            if (inputEventInfo != null) {
                ClearSelectedPlaceable();
				WorldCamera.ActiveInstance.SetCameraDistance(WorldCamera.ActiveInstance.Distance + inputEventInfo.Delta.x * MOUSE_WHEEL_ZOOM_SPEED, MOUSE_WHEEL_TWEEN_DUR);
            }
        }

        public override void OnStateMachineEvent(string e, Core.PropertyContainer propertyContainer) {
            base.OnStateMachineEvent(e, propertyContainer);

            switch (e) {
                // Named state-machine event that pushes the debug camera action over this one.
                case "use_debug_camera_event":
                    UseDebugCamera();
                    break;
            }
        }

        private void UseDebugCamera() {
            stateMachine.PushState(new DebugCameraAction(), null);
        }

        public override void OnExit() {
            base.OnExit();

            Core.GlobalEventDispatcher.Unsubscribe("PRODUCTION_GOOD_COLLECTED", this);

            Owner.Container.UpdateEditPlaceableProgressBar(null, 0);
        }

        /// <summary>
        /// While suspended the long-press timer restarts and the bar is hidden. selectedPlaceable
        /// is kept, so after Resume a still-selected placeable counts its long press from zero
        /// again.
        /// </summary>
        public override void Suspend() {
            base.Suspend();

            totalTimeElapsed = 0f;

            Owner.Container.UpdateEditPlaceableProgressBar(null, 0);
        }

        public override void Resume() {
            base.Resume();
        }
    }
}
