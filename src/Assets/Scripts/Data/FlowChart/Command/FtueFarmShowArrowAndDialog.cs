/*
 * Points the player at a farm, or at one plot on it, with an optional bouncing arrow and speech
 * bubble, then shapes the farm action the player enters next. Start reads the farm id and the
 * plot-targeting options, whitelists the farm's colliders, picks the arrow target, and creates the
 * arrow and the dialog. While the command is active it listens to action change events. A
 * manage-farm action gets the target plot put into its state data before it starts. Rush, harvest
 * and plant actions are told not to handle input and are pointed at the target plot, after which
 * the command completes. Complete unsubscribes, removes the visuals and restores the collider
 * state.
 */
using Core;
using gs;
using Talrora.GameStates.World.Actions;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using System.Linq;

//------------------------------------------------------------------------------
// Data.FlowChart.Command.FtueFarmShowArrowAndDialog
//	Shows an arrow/speech bubble over a farm, with the ability to drive the player
//	towards a specific plot
/*	DATA

	building-id:										The farm building id
	center-on-plot-id (string): 						Plot id to target
	center-on-plot-crop (string): 						Crop whose plot is targeted when no plot id is given
 	only-target-growing-crop (bool, default: true)		When center-on-plot-crop is specified
    													and this is true targeting will be
  														limited to plot(s) which are already growing this crop
	override-rush-cost (int, default: -1)				Overrides the rush cost when not -1

	FtueArrowAndDialogBaseCommand Data
*/
//------------------------------------------------------------------------------
namespace Talrora.Command
{
    public class FtueFarmShowArrowAndDialog : FtueArrowAndDialogBaseCommand, IEventHandler
    {
        public const string CENTER_ON_PLOT_ID_KEY = "center-on-plot-id"; //this plot has priority over the plot crop
        public const string CENTER_ON_PLOT_CROP_KEY = "center-on-plot-crop";
        /// <summary>
        /// Defaults to true when absent. It is only consulted when no plot id is given and a crop
        /// is.
        /// </summary>
        public const string ONLY_TARGET_GROWING_PLOT_KEY = "only-target-growing-crop";
        public const string OVERRIDE_RUSH_COST_KEY = "override-rush-cost";

        private FarmBuilding farmBuilding;
        private string farmId;
        private string selectPlotId;
        private string selectPlotCrop;
        private bool onlyTargetGrowingCrop;
        /// <summary>
        /// The value -1 means no override; any other value, including 0, is passed to the rush
        /// action's OverrideCost.
        /// </summary>
        private int overrideRushCost = -1;

        //------------------------------------------------------------------------------
        // Public Functions
        //------------------------------------------------------------------------------		

        public override void Start()
        {
            // Subscribing before any check means the early-exit Complete calls below always have
            // subscriptions to remove.
            GlobalEventDispatcher.Subscribe("ACTION_CHANGED_EVENT", this, true);
            GlobalEventDispatcher.Subscribe("WILL_CHANGE_ACTION_EVENT", this, true);

            base.Start();

            farmId = gs.data.Data.Opt(Data, BUILDING_ID_KEY, (string)null);
            if (string.IsNullOrEmpty(farmId))
            {
                BaseCommand.logger.Error("The building-id was null!");
                Complete();
                return;
            }

            selectPlotId = gs.data.Data.Opt(Data, CENTER_ON_PLOT_ID_KEY, (string)null);
            selectPlotCrop = gs.data.Data.Opt(Data, CENTER_ON_PLOT_CROP_KEY, (string)null);
            onlyTargetGrowingCrop = gs.data.Data.Opt(Data, ONLY_TARGET_GROWING_PLOT_KEY, true);
            overrideRushCost = gs.data.Data.Opt(Data, OVERRIDE_RUSH_COST_KEY, -1);


            // Whitelist collider of the to-be-tutorialed building 
            action.WhitelistCollidersByBuildingId(new string[] { farmId });

            // Reset before the lookup so a failed lookup leaves it null. The event handler checks
            // it before it targets rush, harvest and plant actions.
            farmBuilding = null;

            BaseBuilding building = BuildingManager.GetBuilding(farmId);
            if (building != null && building is FarmBuilding)
            {
                farmBuilding = (building as FarmBuilding);
            }
            else
            {
                BaseCommand.logger.Error("The farm with id '{0}' was null or was not a farm!", farmId);
                Complete();
                return;
            }

            //Point the bouncing arrow at the select plot, or the first plot if that is unavailable
            UnityEngine.Transform target = null;
            // Target order: the farm itself when it has no plots, else the chosen plot, else the
            // first plot. For example, a plot id "p3" that matches nothing puts the arrow on
            // FarmPlots[0].
            if (farmBuilding.FarmPlots == null || farmBuilding.FarmPlots.Length == 0)
            {
                target = farmBuilding.transform;
            }
            else
            {
                FarmPlot plot = GetTargetFarmPlot();
                if (plot != null)
                {
                    target = plot.transform;
                }
                else
                {
                    target = farmBuilding.FarmPlots[0].transform;
                }
            }

            // CreateBouncingArrow only shows an arrow when show-arrow is true in the data.
            CreateBouncingArrow(target, false);
            CreateNarrativeDialog();
        }

        private void UnscribeFromAllEvents()
        {
            GlobalEventDispatcher.Unsubscribe("WILL_CHANGE_ACTION_EVENT", this);
            GlobalEventDispatcher.Unsubscribe("ACTION_CHANGED_EVENT", this);
        }

        public override void Complete()
        {
            // Events are removed before the base tears down the arrow and dialog. Colliders are
            // restored last, and only when an action exists.
            UnscribeFromAllEvents();
            base.Complete();
            if (action != null)
            {
                action.ReturnCollidersToPreviousState();
            }
        }

        /// <summary>
        /// A plot id wins over a crop, and a plot id that matches nothing yields null rather than
        /// falling back to the crop. With neither set the result is null. For example, with crop
        /// "wheat" and plots [A: wheat, not growing; B: wheat, growing], the growing filter picks
        /// B, and without the filter A is picked.
        /// </summary>
        private FarmPlot GetTargetFarmPlot()
        {
            FarmPlot plot = null;

            if (!string.IsNullOrEmpty(selectPlotId))
            {
                plot = farmBuilding.GetPlotById(selectPlotId);
            }
            else if (!string.IsNullOrEmpty(selectPlotCrop))
            {
                if (onlyTargetGrowingCrop)
                {
                    // Plots with a null Model are skipped when filtering on growing.
                    plot = farmBuilding.FarmPlots.FirstOrDefault(fp => fp.GoodId == selectPlotCrop && fp.Model != null && fp.Model.IsGrowing);
                }
                else
                {
                    plot = farmBuilding.FarmPlots.FirstOrDefault(fp => fp.GoodId == selectPlotCrop);
                }
            }
            return plot;
        }

        //------------------------------------------------------------------------------
        // Event Handler
        //------------------------------------------------------------------------------
        public void HandleEvent(string eventType, object eventData)
        {
            switch (eventType)
            {
                case "WILL_CHANGE_ACTION_EVENT":
                    // WILL_CHANGE_ACTION_EVENT fires before the new action takes over, so data
                    // written here is in place when that action starts.
                    if (eventData is ManageFarmBuildingAction)
                    {
                        ManageFarmBuildingAction farmAction = (ManageFarmBuildingAction)eventData;
                        // An existing "farmPlot" entry is kept; the target plot, which may be
                        // null, is only added when the entry is missing. The command stays active
                        // after a manage action, so it can still handle the action that follows.
                        if (farmAction.StateData == null)
                        {
                            farmAction.StateData = new PropertyContainer(
                                "farmPlot", GetTargetFarmPlot()
                            );
                        }
                        else if (!farmAction.StateData.ContainsKey("farmPlot"))
                        {
                            farmAction.StateData["farmPlot"] = GetTargetFarmPlot();
                        }
                    }
                    else if (eventData is RushHarvestFarmPlotAction)
                    {
                        RushHarvestFarmPlotAction rushAction = eventData as RushHarvestFarmPlotAction;

                        rushAction.CompleteAfterFirstRush = true; //Complete after first rush instead of looping
                        rushAction.HandlesInput = false; //Lock/Unlock planting actions

                        if (overrideRushCost != -1)
                        {
                            rushAction.OverrideCost(overrideRushCost);
                        }

                        //RushFarm action can also target specific plots
                        if (farmBuilding != null)
                        {
                            FarmPlot plot = GetTargetFarmPlot();
                            if (plot != null)
                            {
                                rushAction.SelectPlot(plot);
                            }
                        }
                        // Once the rush action is set up, this step ends.
                        Complete();
                    }
                    break;
                case "ACTION_CHANGED_EVENT":
                    // Harvest and plant actions are set up on ACTION_CHANGED_EVENT, after they
                    // have become current, unlike the rush action.
                    if (eventData is HarvestFarmPlotAction)
                    {
                        HarvestFarmPlotAction harvestAction = eventData as HarvestFarmPlotAction;

                        harvestAction.HandlesInput = false;
                        // Harvesting stays locked until every plot is cleared.
                        harvestAction.LockUntilAllPlotsCleared = true;

                        if (farmBuilding != null)
                        {
                            FarmPlot plot = GetTargetFarmPlot();
                            if (plot != null)
                            {
                                harvestAction.SelectPlot(plot);
                            }
                        }

                        Complete();
                    }
                    else if (eventData is PlantHarvestableFarmPlotAction)
                    {
                        PlantHarvestableFarmPlotAction plantAction = eventData as PlantHarvestableFarmPlotAction;

                        plantAction.HandlesInput = false;
                        // Planting stays locked until all plots are filled.
                        plantAction.LockUntilAllPlotsFilled = true;

                        if (farmBuilding != null)
                        {
                            FarmPlot plot = GetTargetFarmPlot();
                            if (plot != null)
                            {
                                plantAction.SelectPlot(plot);
                            }
                        }

                        Complete();
                    }
                    else if (eventData is CommandChainExecutionAction)
                    {
                        Complete();
                    }

                    break;
            }
        }
    }
}
