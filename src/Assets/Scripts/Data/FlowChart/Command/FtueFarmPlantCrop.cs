/*
 * Plant-crop tutorial step built on the force-plant command. On Start it calls RushGood on every
 * plot that is currently growing, enables all input flags on the action when there is one, and
 * listens for farm menu and plot selection events. The first time the farm menu opens after an
 * empty plot was picked, CacheData runs: it hides the speech bubble, whitelists the menu's good
 * item and creates one downward-facing bouncing arrow above that item. From then on the arrow is
 * shown or hidden as plots are picked, the menu closes, and crops are selected or released.
 * Complete unsubscribes and destroys the arrow.
 */
using System;
using System.Collections.Generic;
using Core;
using gs;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using Talrora.UI;

//------------------------------------------------------------------------------
// Data.FlowChart.Command.FtueFarmPlantCrop
//	
/*	DATA

	There is no data for this ftue. use one of the forceX ftues for the interaction stuff 
		    
*/
//------------------------------------------------------------------------------
namespace Talrora.Command
{
    public class FtueFarmPlantCrop : FtueFarmForcePlantCommand
    {
        /// <summary>
        /// Set only once CacheData has got past its failure check. Until then, each menu opening
        /// over an empty plot runs CacheData again.
        /// </summary>
        private bool dataCached;
        /// <summary>
        /// Records whether the latest plot selection was an empty plot. FARM_MENU_OPENED shows the
        /// arrow only when this is true, so the empty-plot event has to arrive before the menu-open
        /// event.
        /// </summary>
        private bool emptyPlotSelected;
        private UIBouncingArrow bouncingArrow;
        /// <summary>
        /// Vertical offset that places the arrow above the good item; it is passed to the arrow as
        /// (0, 150, 0).
        /// </summary>
        private float BOUNCING_ARROW_HEIGHT_OFFSET = 150f;
        /// <summary>
        /// Passed as the bounce distance (0, 10), so the arrow bounces only along the vertical
        /// axis.
        /// </summary>
        private float BOUNCING_ARROW_BOUNCE_HEIGHT = 10f;

        //------------------------------------------------------------------------------
        // Public Functions
        //------------------------------------------------------------------------------

        public override void Start()
        {
            // Fills farmBuilding before the plot loop below reads it; the loop assumes the result
            // is non-null.
            CacheFarmBuilding();

            // Every plot in the Growing state is rushed at the start of the step, whatever crop it
            // holds.
            foreach (var plot in farmBuilding.FarmPlots)
            {
                if (plot.Model.PlotState == DataModel.Buildings.FarmPlotModel.PlotStates.Growing)
                {
                    plot.RushGood();
                }
            }

            if(action != null)
            {
                action.EnableAllInputFlags();
            }

            GlobalEventDispatcher.Subscribe("FARM_MENU_OPENED", this, true);
            GlobalEventDispatcher.Subscribe("FARM_MENU_CLOSING", this, true);
            GlobalEventDispatcher.Subscribe("EMPTY_FARM_PLOT_SELECTED", this, true);
            GlobalEventDispatcher.Subscribe("FILLED_FARM_PLOT_SELECTED", this, true);
        }

        public override void Complete()
        {
            base.Complete();

            GlobalEventDispatcher.Unsubscribe("FARM_MENU_OPENED", this);
            GlobalEventDispatcher.Unsubscribe("FARM_MENU_CLOSING", this);
            GlobalEventDispatcher.Unsubscribe("EMPTY_FARM_PLOT_SELECTED", this);
            GlobalEventDispatcher.Unsubscribe("FILLED_FARM_PLOT_SELECTED", this);

            UIBouncingArrowManager.Destroy(bouncingArrow);
        }

        /// <summary>
        /// Runs the base caching first, then stops the base's spline animation. It only builds this
        /// step's arrow when the base reports no failure.
        /// </summary>
        protected override void CacheData()
        {
            base.CacheData();
            StopSplineAnimation();

            // On failure it returns before touching the menu item, so no arrow is made and
            // dataCached stays false.
            if(failedToInit){
                return;
            }

            EnableSpeechBubble(false);

            farmBuildingMenu.WhitelistMenuItem(menuGoodItem);

            // This guard keeps a single arrow if CacheData runs more than once.
            if (bouncingArrow == null)
            {
                bouncingArrow = CreateBouncingArrow();
            }
            dataCached = true;
        }

        public override void HandleEvent(string eventType, object eventData)
        {
            // The base handler runs first, so the base's reactions to the same event happen before
            // the arrow visibility changes here.
            base.HandleEvent(eventType, eventData);
            switch (eventType)
            {
                case "FARM_MENU_OPENED": //both when an empty and when a filled plot were selected
                    if (!dataCached && emptyPlotSelected)
                    {
                        CacheData();
                        EnableBouncingArrow(true);
                    }
                    else if (dataCached && emptyPlotSelected)
                    {
                        // On later openings the menu and its good item are looked up again. If no
                        // item is found, the arrow stays hidden and nothing is whitelisted.
                        CacheFarmBuildingMenu();
                        CacheMenuGoodItem();
                        if (menuGoodItem == null)
                        {
                            break;
                        }
                        EnableBouncingArrow(true);
                        farmBuildingMenu.WhitelistMenuItem(menuGoodItem);
                    }
                    break;
                case "FILLED_FARM_PLOT_SELECTED":
                    emptyPlotSelected = false;
                    // A filled plot clears the empty flag and then hides the arrow through the
                    // menu-closing case.
                    goto case "FARM_MENU_CLOSING";
                case "FARM_MENU_CLOSING":
                    EnableBouncingArrow(false);
                    break;
                case "EMPTY_FARM_PLOT_SELECTED":
                    emptyPlotSelected = true;
                    break;
                // The arrow is hidden while a crop is selected and shown again when the crop is
                // released.
                case "FARMING_CROP_SELECTED":
                    EnableBouncingArrow(false);
                    break;
                case "FARMING_CROP_RELEASED":
                    EnableBouncingArrow(true);
                    break;
            }
        }

        /// <summary>
        /// Builds the arrow data: it targets the good item as a UI object, sits 150 units up, faces
        /// S, bounces by (0, 10) with a period of 1. It reads menuGoodItem, so CacheData must have
        /// set that item first.
        /// </summary>
        private UIBouncingArrow CreateBouncingArrow()
        {
            var arrowData = new Dictionary<string, object>();
            gs.data.Data.Set(arrowData, "targetTransform", menuGoodItem.transform);
            gs.data.Data.Set(arrowData, "isTargetUIObject", true);
            gs.data.Data.Set(arrowData, "offset", new UnityEngine.Vector3(0, BOUNCING_ARROW_HEIGHT_OFFSET, 0));
            gs.data.Data.Set(arrowData, "facingDirection", UIBouncingArrow.FacingDirections.S);
            gs.data.Data.Set(arrowData, "bounceDistance", new UnityEngine.Vector2(0, BOUNCING_ARROW_BOUNCE_HEIGHT));
            gs.data.Data.Set(arrowData, "bouncePeriod", 1f);

            return UIBouncingArrowManager.Create(arrowData);
        }

        private void EnableSpeechBubble(bool enable)
        {
            if(speechBubble != null)
            {
                speechBubble.gameObject.SetActive(enable);
            }
        }

        private void EnableBouncingArrow(bool enable)
        {
            if (bouncingArrow != null)
            {
                bouncingArrow.gameObject.SetActive(enable);
            }
        }
    }
}
