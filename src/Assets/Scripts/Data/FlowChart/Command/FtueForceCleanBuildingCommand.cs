/*
 * Drives the muck-cleaning tutorial on one building. Start finds the building by id and collects
 * its BuildingMuckChunk children, then reads the animation options. When the drag tutorial is on,
 * it creates a hand widget in the building swipe menu and a spline animation that runs from the
 * menu's item container over every muck chunk. It also shows a speech bubble when a dialog id is
 * set. After that, cleaning menu and tool events start and stop the hand animation, and the
 * muck-cleared event for this building completes the command. Complete unsubscribes and destroys
 * the dialog, the hand and the spline. AutoRun skips all of this by setting the building straight
 * to Idling.
 */
using Talrora.DataModel.Buildings;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using Talrora.UI;
using Talrora.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;
using gs;
using Core;

namespace Talrora.Command 
{
    public class FtueForceCleanBuildingCommand : BaseCommand, IEventHandler 
    {
        // Constants
        public const string ANIMATION_DURATION_KEY = "animation-duration";  // The duration of the spline animation.
        public const string ANIMATION_TOOL_ALPHA_KEY = "animation-tool-alpha";  // A value between 0 and 1 representing the hand's alpha.
        public const string SHOW_DRAG_TUTORIAL = "show-drag-tutorial";

        /// <summary>
        /// Fallbacks used when the data omits animation-duration or animation-tool-alpha.
        /// </summary>
        private const float DEFAULT_ANIMATION_DURATION = 3.5f;
        private const float DEFAULT_TOOL_ALPHA = .5f;

        /// <summary>
        /// The same id is used to create the spline and later to destroy it through
        /// SplineAnimationManager.
        /// </summary>
        private const string SPLINE_ANIMATION_ID = "SplineAnimation_FtueForceCleanBuildingCommand";

        // Private Variables
        private float animationDuration;  // The duration of the spline animation.
        private float animationToolAlpha;  // A value between 0 and 1 representing the hand's alpha.

        private BuildingSwipeMenu buildingSwipeMenu;
        private FTUEHandWidget handWidget;
        private SplineAnimationManager.SplineAnimation splineAnimation;
        private bool showDragTutorial;
        private UICamera uiCamera;
        private bool uiCameraAllowMultitouch;

        // Building
        private BaseBuilding building;
        /// <summary>
        /// Every muck chunk under the building. Each one adds one spline point, in the order
        /// GetComponentsInChildren returns them.
        /// </summary>
        private BuildingMuckChunk[] muckChunks;

        // Narrative Dialog
        private NarrativeSpeechBubble speechBubble;

        //------------------------------------------------------------------------------
        // Public Functions
        //------------------------------------------------------------------------------

        public override void Start()
        {
            // Get the building we want to force clean.
            string buildingId = gs.data.Data.Opt<string>(data, BUILDING_ID_KEY, null);
            if (string.IsNullOrEmpty(buildingId))
            {
                logger.Error("Missing building id.");
                Complete();
                return;
            }

            building = Managers.BuildingManager.GetBuilding(buildingId);
            if (building == null)
            {
                logger.Error("No building found with Id {0}", buildingId);
                Complete();
                return;
            }

            muckChunks = building.GetComponentsInChildren<BuildingMuckChunk>();
            // A building without muck chunks has nothing to clean, so the step ends at once.
            if (muckChunks.Length == 0)
            {
                logger.Error("Building {0} doesn't have muck to clear.", building.Id);
                Complete();
                return;
            }

            // Get animation data.
            animationDuration = gs.data.Data.Opt(Data, ANIMATION_DURATION_KEY, DEFAULT_ANIMATION_DURATION);
            animationToolAlpha = gs.data.Data.Opt(Data, ANIMATION_TOOL_ALPHA_KEY, DEFAULT_TOOL_ALPHA);
            // Defaults to true. When false, no hand or spline is made, and the start and stop
            // helpers return early because both would be null.
            showDragTutorial = gs.data.Data.Opt(Data, SHOW_DRAG_TUTORIAL, true);

            // Get widgets.
            buildingSwipeMenu = WorldUI.Instance.BuildingSwipeMenu;

            // Creating hand widget and spline animation.
            if (showDragTutorial)
            {
                splineAnimation = CreateSplineAnimation(SPLINE_ANIMATION_ID);

                // Create the hand, using the alpha and size of the artwork behind it.
                UITexture buildingSwipeDragItem = buildingSwipeMenu.DragDropItem.GetComponent<UITexture>();
                // The hand is built from the swipe menu's drag item texture. It is drawn one depth
                // above that item, with the configured alpha and the item's width and height.
                UI2DSprite handItem = FTUEUtils.CreateUI2DSprite(buildingSwipeDragItem.mainTexture);
                handWidget = FTUEUtils.CreateFTUEHandWidget(buildingSwipeMenu.transform,
                    buildingSwipeMenu.DragDropItem.GetComponent<UIWidget>().depth + 1, handItem,
                    animationToolAlpha, buildingSwipeDragItem.width, buildingSwipeDragItem.height);

                // The hand waits at the first spline point, hidden until the cleaning menu has
                // transitioned in.
                handWidget.transform.position = splineAnimation.Points[0];
                handWidget.gameObject.SetActive(false);
            }

            // Narrative Dialog Data
            if (gs.data.Data.Has<string>(Data, DIALOG_ID_KEY))
            {
                // CreateNarrativeDialog reads the key again and validates the anchoring before it
                // creates anything.
                CreateNarrativeDialog();
            }

            // Subscribing last means the early exits never subscribe, although
            // UnsubscribeFromAllEvents in Complete still runs for them.
            SubscribeToEvents();
        }

        public override void Complete()
        {
            base.Complete();
            UnsubscribeFromAllEvents();
            DestroyNarrativeDialog();
            // On a fresh command that exits before reading options, showDragTutorial is still
            // false, so StopSplineAnimation returns without touching the null hand.
            StopSplineAnimation();

            if (handWidget != null)
            {
                handWidget.Dispose();
                // Unity's Destroy takes effect at the end of the frame, so the hand is detached
                // from the swipe menu first to drop it from the hierarchy right away.
                handWidget.transform.SetParent(null);
                GameObject.Destroy(handWidget.gameObject);
                handWidget = null;
			}

            if (splineAnimation != null)
            {
                Managers.SplineAnimationManager.DestroySplineAnimation(SPLINE_ANIMATION_ID);
                splineAnimation = null;
            }
        }

        /// <summary>
        /// Finishes the step without player input. It looks up the building the same way Start
        /// does, sets the model state to Idling and completes. It needs no muck chunks and uses a
        /// local building rather than the field.
        /// </summary>
        public override void AutoRun()
        {
             // Get the building we want to force clean.
            string buildingId = gs.data.Data.Opt<string>(data, BUILDING_ID_KEY, null);
            if (string.IsNullOrEmpty(buildingId))
            {
                logger.Error("Missing building id.");
                Complete();
                return;
            }

            BaseBuilding building = Managers.BuildingManager.GetBuilding(buildingId);
            if (building == null)
            {
                logger.Error("No building found with Id {0}", buildingId);
                Complete();
                return;
            }

            building.Model.BuildingState = BaseBuildingModel.BuildingStates.Idling;

            Complete();
        }

        /// <summary>
        /// Listens to the events that update the building's state.
        /// </summary>
        private void SubscribeToEvents()
        {
            GlobalEventDispatcher.Subscribe("BUILDING_CLEANING_MENU_TRANISITIONED_IN", this, true);
            GlobalEventDispatcher.Subscribe("BUILDING_MUCK_CLEARED_EVENT", this, true);
            GlobalEventDispatcher.Subscribe("BUILDING_CLEANING_TOOL_SELECTED", this, true);
            GlobalEventDispatcher.Subscribe("BUILDING_CLEANING_TOOL_RELEASED", this, true);
        }

        /// <summary>
        /// Stop listening to the events that update the building's state.
        /// </summary>
        private void UnsubscribeFromAllEvents()
        {
            GlobalEventDispatcher.Unsubscribe("BUILDING_CLEANING_MENU_TRANISITIONED_IN", this);
            GlobalEventDispatcher.Unsubscribe("BUILDING_MUCK_CLEARED_EVENT", this);
            GlobalEventDispatcher.Unsubscribe("BUILDING_CLEANING_TOOL_SELECTED", this);
            GlobalEventDispatcher.Unsubscribe("BUILDING_CLEANING_TOOL_RELEASED", this);
        }

        public void HandleEvent(string eventType, object eventData)
        {
            switch (eventType)
            {
                // The animation plays when the cleaning menu arrives and again each time the tool
                // is released; it stops while the tool is selected.
                case "BUILDING_CLEANING_MENU_TRANISITIONED_IN":
                case "BUILDING_CLEANING_TOOL_RELEASED":
                    StartSplineAnimation();
                    break;

                case "BUILDING_MUCK_CLEARED_EVENT":
                    string eventBuildingId = eventData as string;
                    // Only a muck-cleared event carrying this building's id completes the step. A
                    // non-string payload becomes null through the as cast.
                    if (eventBuildingId == building.Id)
                    {
                        Complete(); // Building is clean
                    }
                    break;

                case "BUILDING_CLEANING_TOOL_SELECTED":
                    StopSplineAnimation();
                    break;
            }
        }

        //------------------------------------------------------------------------------
        // Protected Functions
        //------------------------------------------------------------------------------

        private SplineAnimationManager.SplineAnimation CreateSplineAnimation(string id)
        {
            // The spline is hosted on the swipe menu's GameObject and lasts animationDuration.
            // Each update passes a position to OnSplineAnimationUpdate, which writes it as the
            // hand's local position.
            SplineAnimationManager.SplineAnimation animation = SplineAnimationManager.CreateSplineAnimation(id,
                buildingSwipeMenu.gameObject, GetSplinePoints(), animationDuration, OnSplineAnimationUpdate);
            return animation;
        }

        /// <summary>
        /// Muck chunk world positions are converted into this transform's space, so all chunk
        /// points share one coordinate space.
        /// </summary>
        private Transform GetSplineRelativeTransform()
        {
            return buildingSwipeMenu.transform;
        }

        /// <summary>
        /// Returns the spline animation point's parameters that represent the starting position.
        /// </summary>
        private SplineAnimationManager.SplineAnimationPoint GetStartingSplinePoint()
        {
            // The start point has no name and sits at the item container's local position.
            return new SplineAnimationManager.SplineAnimationPoint(null,
                buildingSwipeMenu.ItemContainer.transform.localPosition);
        }

        /// <summary>
        /// Constructs the points for the spline that is animated. 
        /// Point Spec: (starting/stationary position) -> swipe point(s) -> (ending/stationary position).
        /// </summary>
        /// <returns>The Points that make up the spline.</returns>
        protected virtual List<SplineAnimationManager.SplineAnimationPoint> GetSplinePoints()
        {
            List<SplineAnimationManager.SplineAnimationPoint> splinePoints = new List<SplineAnimationManager.SplineAnimationPoint>();

            // Add point representing the starting position.
            splinePoints.Add(GetStartingSplinePoint());

            // Add intermediate points for visual aesthetics.
            Transform relativeTransform = GetSplineRelativeTransform();
            foreach (BuildingMuckChunk muckChunk in muckChunks)
            {
                Vector3 worldPoint = muckChunk.AttachPoint.position;
                Vector3 localPoint = FTUEUtils.GetRelativeUIPoint(relativeTransform, worldPoint, true);
                SplineAnimationManager.SplineAnimationPoint splinePoint = new SplineAnimationManager.SplineAnimationPoint(
                    muckChunk.name, localPoint);

                splinePoints.Add(splinePoint);
            }

            // Include "pre" and "post" points as per FTUEUtils.CreateSpline() requirements.
            splinePoints.Insert(0, splinePoints[0]);
            splinePoints.Add(splinePoints[splinePoints.Count - 1]);

            return splinePoints;
        }

        protected virtual void StartSplineAnimation()
        {
            // This guard matters because the hand and spline only exist when the drag tutorial is
            // on.
            if (!showDragTutorial)
            {
                return;
            }

            handWidget.gameObject.SetActive(true);
            splineAnimation.Start(true);
        }

        protected virtual void StopSplineAnimation()
        {
            if (!showDragTutorial)
            {
                return;
            }

            handWidget.gameObject.SetActive(false);
            splineAnimation.Stop();
        }

        /// <summary>
        /// Updates the hand widget's position with the spline animation.
        /// </summary>
        protected virtual void OnSplineAnimationUpdate(Vector3 position)
        {
            handWidget.transform.localPosition = position;
        }

        
        //------------------------------------------------------------------------------
        // Private Functions
        //------------------------------------------------------------------------------

        private void CreateNarrativeDialog()
        {
            // An empty or absent dialog id shows nothing. An absent anchor becomes NE, and an
            // anchor not in ANCHOR_TYPES logs an error and creates no bubble.
            string narrativeBubbleKey = gs.data.Data.Opt(Data, DIALOG_ID_KEY, (string)null);
            
            if (string.IsNullOrEmpty(narrativeBubbleKey))
            {
                return;
            }
            
            //anchor is an optional field. Without data's regards speech bubble will attach to the top right (NE)
            string anchoring = gs.data.Data.Opt(Data, DIALOG_ANCHORING_KEY, (string)null);
            if (string.IsNullOrEmpty(anchoring))
            {
                anchoring = "NE";
            }
            else if (Array.IndexOf(NarrativeSpeechBubble.ANCHOR_TYPES, anchoring) == -1)
            {
                logger.Error("Invalid dialog anchoring.");
                return;
            }

            //Create speech bubble. null action will be skipped
            speechBubble = NarrativeSpeechBubbleManager.Create(narrativeBubbleKey, string.Empty, anchoring, false);
        }

        private void DestroyNarrativeDialog()
        {
            if (speechBubble != null)
            {
                NarrativeSpeechBubbleManager.DestroySpeechBubble(speechBubble, removeFromList: true);
                // Clearing the field makes a second Complete skip the destroy call.
                speechBubble = null;
            }
        }
    }
}
