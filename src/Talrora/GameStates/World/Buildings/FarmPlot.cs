using Core;
using gs.data;
using Talrora.DataModel;
using Talrora.DataModel.Buildings;
using Talrora.Managers;
using System.Collections.Generic;
using UnityEngine;

namespace Talrora.GameStates.World.Buildings
{
    /// <summary>
    /// Represents a farm plot a player can grow goods on.
    /// </summary>
    public class FarmPlot : MonoBehaviour
    {
        #region Enumerations
        /// <summary>
        /// The state the plot currently is in. 
        /// This is used to show/hide the respective farm plot visuals.
        /// </summary>
        public enum PlotVisualStates
        {
            Empty,
            Seedling,
            Growing,
            ReadyToHarvest,
            PlantingTutorial,
            CleaningTutorial // when the building is dirty
        }
        #endregion 

        #region Object References
        /// <summary>
        /// Maps each visual state to the state name passed to FarmPlotVisual. Every enum value
        /// needs an entry, or the lookup throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<PlotVisualStates, string> StateToStringMap = new Dictionary<PlotVisualStates, string>()
            {
                { PlotVisualStates.Empty, "empty" },
                { PlotVisualStates.Seedling, "seedling" },
                { PlotVisualStates.Growing, "growing" },
                { PlotVisualStates.ReadyToHarvest, "readytoharvest" },
                { PlotVisualStates.PlantingTutorial, "plantingtutorial"},
                { PlotVisualStates.CleaningTutorial, "cleaningtutorial"  }
            };
        #endregion

        #region Constants
        private const int APPROXIMATE_MAX_PLOTS = 20;

        /// <summary>
        /// The per farm plot amount of delta don sorting order
        /// </summary>
        private const int RENDER_ORDER_OFFSET = 1000;
        #endregion

        #region Instance Protected Variables
        /// <summary>
        /// The render order of the farm plot.
        /// </summary>
        [SerializeField]
        private int renderOrder;
        #endregion

        #region Internal Members Variables
        /// <summary>
        /// The transform of this farm plot.
        /// </summary>
        private Transform cachedTransform;

        /// <summary>
        /// The id of the plot within the building.
        /// </summary>
        public string PlotId;

        /// <summary>
        /// The owner this plot belongs to.
        /// </summary>
        private FarmBuilding owner;

        /// <summary>
        /// The visual representation of this farm plot.
        /// </summary>
        private FarmPlotVisual visual;

        /// <summary>
        /// The transform for the crop.
        /// </summary>
        private Transform cropTransform;

        /// <summary>
        /// This template to use for the farm plot.
        /// </summary>
        public Transform Template;

        /// <summary>
        /// The model for this farm plot.
        /// </summary>
        private FarmPlotModel model;

        /// <summary>
        /// The model for this farm plot's world timer.
        /// </summary>
        private WorldTimerManager.WorldTimer timer;

        #endregion

        #region Events
        public System.Action<FarmPlot> FarmPlotPlantedEvent;
        public System.Action<FarmPlot> FarmPlotGrownEvent;
        #endregion

        

        /// <summary>
        /// Initializes the plot.
        /// </summary>
        /// <param name="enablePlotRenderers">Whether the farm plot renderers should be enabled or not.</param>
        public void Init(bool enablePlotRenderers)
        {
            if (Template == null)
            {
                Template = Resources.Load<GameObject>("Runtime/Misc/Farm/farm_visual").transform;
            }

            // The visual is parented after this loop, so only the plot's own meshes are hidden
            // here, not the visual's.
            MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();

            foreach (MeshRenderer renderer in renderers)
            {
                renderer.enabled = false;
            }

            visual = GameObject.Instantiate(Template.gameObject).gameObject.GetComponent<FarmPlotVisual>();
            // Model must be set before Init. PlotVisualState also reads owner when a plot is
            // ReadyToHarvest, so Owner must be set too.
            visual.Init(model.GoodId, StateToStringMap[PlotVisualState]);
            visual.transform.SetParent(transform);
            visual.transform.localPosition = Vector3.zero;
            visual.name = "visual";
            // Offset = (20 - renderOrder) * 1000, so renderOrder 3 gives 17000 and renderOrder 5
            // gives 15000. Lower renderOrder therefore sorts with a higher offset, and renderOrder
            // above 20 goes negative.
            visual.SetRenderSortOffset((APPROXIMATE_MAX_PLOTS - renderOrder) * RENDER_ORDER_OFFSET);     // since we dont know the block it is on yet
           
            // Including inactive children means hidden parts of the visual also follow
            // enablePlotRenderers.
            MeshRenderer[] visualRenderers = visual.GetComponentsInChildren<MeshRenderer>(true);

            foreach (MeshRenderer renderer in visualRenderers)
            {
                renderer.enabled = enablePlotRenderers;
            }

            if (model.IsNew)
            {
                // Check data manager to see if the new farm plot has any instance data to populate it
                // with crop that it may already have.
                string dataKeyInstancePath = string.Format("farmdefaults.{0}.plot{1}", owner.FarmBuildingModel.Id, PlotId);
                
                string goodId = Data.Opt<string>(Managers.TalroraDataManager.Config, dataKeyInstancePath, null);

                if(!string.IsNullOrEmpty(goodId))
                {
                    GoodsDef goodsDef = Managers.GoodsManager.GetGoodsDef(goodId);

                    // If we found a valid good, check to make sure the building this farm belongs to
                    // can produce this type of good.
                    if (goodsDef != null && owner.FarmBuildingModel.BuildingDef.GroupId == goodsDef.RequiredBuildingGroup)
                    {
                        model.PlantGood(goodId);
                        model.RushGood();
                    }
                }
            }

            if (model.HasGood)
            {
                // Resumes with the remaining time without restarting. BuildTime 600 and elapsed
                // 450 give an interval of 150.
                CreateTimer(model.BuildTime - model.ElapsedTime, false, OnPlotGrown);

                
            }

            // OnDestroy and PauseVisualTimer cancel this call; ResumeVisualTimer schedules it
            // again.
            DelayedCallController.DelayCall(1.0f, UpdateVisual, true);
        }

        public void OnDestroy()
        {
            // Cancelled so no scheduled update reaches a destroyed plot.
            DelayedCallController.CancelCall(UpdateVisual);
        }

        /// <summary>
        /// Updates the visual for the plot, for things like updating the timer while the plot is growing.
        /// </summary>
        public void UpdateVisual()
        {
            if (model == null || null == visual)
            {
                return;
            }

            visual.ChangeState(model.GoodId, StateToStringMap[PlotVisualState]);

        }

        /// <summary>
        /// Selects or deselects the plot
        /// </summary>
        /// <param name="selected">bool true if being selected, false for deselected</param>
        public void Clicked(bool selected)
        {
            visual.Clicked(selected);
        }

        /// <summary>
        /// Plants a specific type of good on the farm.
        /// </summary>
        /// <param name="goodId">The id of the good to be planted.</param>
        public void PlantGood(string goodId, bool startTimer = true)
        {
            if (model == null)
            {
                return;
            }

            model.PlantGood(goodId, startTimer);

            // With startTimer false the plot is planted with no timer, and any existing one is
            // removed. TryStartPlantGoodTimer can start it later.
            if (startTimer)
            {
                CreateTimer(model.BuildTime, true, OnPlotGrown);
            }

            else
            {
                DestroyTimer();
            }

            UpdateVisual();
            
            // Fires whether or not a timer started; FarmBuilding marks the farm Working on it.
            if (FarmPlotPlantedEvent != null)
            {
                FarmPlotPlantedEvent(this);
            }

            Managers.AudioManager.PlayAudio("sfx_plant_good");
        }

        public void TryStartPlantGoodTimer()
        {
            if (model == null)
            {
                return;
            }

            // Starts only when no timer exists and the plot is Growing, so a plot never gets two
            // timers.
            if (timer == null && model.PlotState == FarmPlotModel.PlotStates.Growing)
            {
                model.StartPlantGoodTimer();
                CreateTimer(model.BuildTime, true, OnPlotGrown);
            }

        }

        /// <summary>
        /// Event listener for when the plot has grown.
        /// </summary>
        private void OnPlotGrown(string timerId)
        {
            // The timer is cleared before listeners run, so they see an empty TimerId.
            DestroyTimer();
            UpdateVisual();
            
            if (FarmPlotGrownEvent != null)
            {
                FarmPlotGrownEvent(this);

            }

            Core.GlobalEventDispatcher.DispatchEvent("FARMING_CROP_GROWN", GoodId);
                  
        }

        /// <summary>
        /// An existing timer is reused by id with its interval updated, and restart is passed
        /// through. TimerId is written after both branches, so the model always names the current
        /// timer.
        /// </summary>
        private void CreateTimer(long interval, bool restart, System.Action<string> callback)
        {
            if (timer == null)
            {
                timer = WorldTimerManager.CreateTimer(interval, callback);
            }
            else
            {
                timer.IntervalSeconds = interval;
                timer = WorldTimerManager.StartTimer(timer.Id, restart, callback);
            }

            model.TimerId = timer.Id;
        }

        private void DestroyTimer()
        {
            WorldTimerManager.DestroyTimer(model.TimerId);
            // An empty TimerId is what FarmBuilding reads as "not growing" when counting plots.
            model.TimerId = string.Empty;
            timer = null;
        }

        public void PauseVisualTimer()
        {
            DelayedCallController.CancelCall(UpdateVisual);
        }

        public void ResumeVisualTimer()
        {
            DelayedCallController.DelayCall(1.0f, UpdateVisual, true);
        }
        /// <summary>
        /// Harvest the crop.
        /// </summary>
        public void HarvestGood()
        {
            if (model == null)
            {
                return;
            }
            model.HarvestGood();

            DestroyTimer();

            UpdateVisual();

            Managers.AudioManager.PlayAudio("sfx_harvest_good");
        }

        /// <summary>
        /// Rush the growing timer.
        /// </summary>
        public void RushGood()
        {
            if (model == null)
            {
                return;
            }

            // Dispatched before the model changes, so listeners receive the crop being rushed.
            GlobalEventDispatcher.DispatchEvent("FARMING_CROP_RUSHED", model.GoodId);
            
            model.RushGood();
            
            visual.SetRushFXActive(true);

            // A rush finishes through the same path as an expired timer, with a null timer id.
            OnPlotGrown(null);
        }

        /// <summary>
        /// Gets or sets the farm building that this farm plot belongs to.
        /// </summary>
        public FarmBuilding Owner
        {
            get { return owner; }
            set { owner = value; }
        }


        /// <summary>
        /// Gets the good type this farm plot contains.
        /// </summary>
        public string GoodId
        {
            get { return model != null ? model.GoodId : string.Empty; }
        }

        /// <summary>
        /// Gets or sets the farm plot model that represents instance data for this farm plot.
        /// </summary>
        public FarmPlotModel Model
        {
            get { return model; }
            set { model = value; }
        }

        /// <summary>
        /// Gets the visual.
        /// </summary>
        public FarmPlotVisual Visual
        {
            get { return visual; }
        }

        /// <summary>
        /// Gets the transform for this farm plot instance.
        /// </summary>
        public Transform CachedTransform
        {
            get
            {
                if (cachedTransform == null)
                {
                    cachedTransform = transform;
                }

                return cachedTransform;
            }
        }

        /// <summary>
        /// Gets the current visual state of the plot.
        /// This is used to show/hide the respective visuals.
        /// </summary>
        public PlotVisualStates PlotVisualState
        {
            get
            {
                if (model == null)
                {
                    return PlotVisualStates.Empty;
                }

                switch (model.PlotState)
                {
                    case FarmPlotModel.PlotStates.Invalid:
                        return PlotVisualStates.Empty;
                    case FarmPlotModel.PlotStates.Available:
                        return PlotVisualStates.Empty;
                    case FarmPlotModel.PlotStates.Growing:
                        // Below 50% complete shows the seedling: 49.9 gives Seedling and 50 gives
                        // Growing.
                        return model.CompletionPercentage < 50.0f ? PlotVisualStates.Seedling : PlotVisualStates.Growing;
                    case FarmPlotModel.PlotStates.ReadyToHarvest:
                        // A harvest-ready plot on a Dirty building shows the cleaning tutorial
                        // instead. This requires Owner to be set.
                        if(owner.Model.BuildingState == BaseBuildingModel.BuildingStates.Dirty)
                        {
                            return PlotVisualStates.CleaningTutorial;
                        }
                        return PlotVisualStates.ReadyToHarvest;
                    default:
                        return PlotVisualStates.Empty;
                }
            }
        }
    }
}
