using Talrora.DataModel;
using Talrora.DataModel.Buildings;
using Talrora.Managers;
using System.Linq;
using UnityEngine;

namespace Talrora.GameStates.World.Buildings
{
    /// <summary>
    /// Represents a farm building.
    /// </summary>
    public class FarmBuilding : BaseBuilding
    {
        #region Constants
        private const int FARM_PLOT_RENDER_DEPTH_DELTA = 1000;
        #endregion

        #region Members Variables
        /// <summary>
        /// The farm plots on this farm.
        /// </summary>
        private FarmPlot[] farmPlots;
        #endregion

        #region Protected Variables
        protected static gs.log.Logger logger = gs.LoggerFactory.GetLogger<FarmBuilding>();
        #endregion

        #region BaseBuilding Overrides
        /// <summary>
        /// Initialize the farm building.
        /// </summary>
        /// <param name="model">The farm building.</param>
        /// <param name="buildingType">The building type,</param>
        /// <param name="isNewBuilding">Whether the farm building is new or or already placed.</param>
        public override void Init(BaseBuildingModel model, string buildingType, bool isNewBuilding)
        {
            // The base runs first; FarmBuildingModel below reads the inherited model.
            base.Init(model, buildingType, isNewBuilding);

            farmPlots = GetComponentsInChildren<FarmPlot>();
            int numFarmPlots = farmPlots.Length;
            // Plot visuals stay hidden while the building is Constructing or Constructed, and are
            // shown in every other state.
            bool enablePlotRenderers = model.BuildingState != BaseBuildingModel.BuildingStates.Constructed &&
                model.BuildingState != BaseBuildingModel.BuildingStates.Constructing;

            for (int i = 0; i < numFarmPlots; ++i)
            {
                FarmPlot farmPlot = farmPlots[i];
                // Owner and Model must be set before farmPlot.Init, which reads model.GoodId and,
                // for new plots, owner.FarmBuildingModel.
                farmPlot.Owner = this;

                FarmPlotModel farmPlotModel = FarmBuildingModel.GetPlotModelById(farmPlot.PlotId, true);
                farmPlot.Model = farmPlotModel;

                farmPlot.Init(enablePlotRenderers);
                // Handlers are added on each Init and removed once in Dispose, so Init should run
                // once per Dispose.
                farmPlot.FarmPlotGrownEvent += OnFarmPlotGrown;
                farmPlot.FarmPlotPlantedEvent += OnFarmPlotPlanted;
            }

            // Brings the state in line with the plots. Any growing plot makes the farm Working,
            // and Working with none growing becomes Idling. Other states are left unchanged.
            if (this.IsProducingGoods())
            {
                FarmBuildingModel.BuildingState = BaseBuildingModel.BuildingStates.Working;
            }
            else if (FarmBuildingModel.BuildingState == BaseBuildingModel.BuildingStates.Working)
            {
                FarmBuildingModel.BuildingState = BaseBuildingModel.BuildingStates.Idling;
            }
        }

        /// <summary>
        /// Dispose the farm building.
        /// </summary>
        public override void Dispose()
        {
            // Requires Init to have run; farmPlots is null before that.
            foreach (FarmPlot farmPlot in farmPlots)
            {
                farmPlot.FarmPlotGrownEvent -= OnFarmPlotGrown;
                farmPlot.FarmPlotPlantedEvent -= OnFarmPlotPlanted;
            }
            base.Dispose();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Updates the farm plot visuals.
        /// </summary>
        public void UpdatePlotVisuals()
        {
            foreach(var farmPlot in farmPlots)
            {
                farmPlot.UpdateVisual();
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets a value indicating whether this farm building is growing.
        /// </summary>
        public bool IsGrowing
        {
            get
            {
                // Determine if any of the farm plots are growing
                foreach (var farmPlot in farmPlots)
                {
                    // True as soon as one plot is Growing; a farm with no plots is not growing.
                    if (farmPlot.Model.PlotState == FarmPlotModel.PlotStates.Growing)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether all of the farm plots are empty.
        /// </summary>
        public bool AllPlotsEmpty
        {
            get
            {
                // Determine if all of the farm plots are empty
                foreach (var farmPlot in farmPlots)
                {
                    // Only Available counts as empty, so an Invalid plot makes this false. With no
                    // plots this is true.
                    if (farmPlot.Model.PlotState != FarmPlotModel.PlotStates.Available)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Gets a value indicting whether all plots are full of crop.
        /// </summary>
        public bool AllPlotsFull
        {
            get
            {
                // Determine if all of the farm plots are full of crop
                foreach (var farmPlot in farmPlots)
                {
                    // Every state other than Available counts as full, including Invalid. With no
                    // plots this is true.
                    if (farmPlot.Model.PlotState == FarmPlotModel.PlotStates.Available)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Gets the farm plot with the given id from the farm building.
        /// </summary>
        public FarmPlot GetPlotById(string id)
        {
            // Returns null before Init has assigned the plots, or for a null or empty id.
            if(farmPlots == null || string.IsNullOrEmpty(id))
            {
                return null;
            }

            for(int i = 0; i < farmPlots.Length; ++i)
            {
                if(farmPlots[i].PlotId == id)
                {
                    return farmPlots[i];
                }
            }

            return null;
        }
        #endregion

        #region BaseBuilding Overrides
        /// <summary>
        /// Determines if the farm building is currently producing goods.
        /// </summary>
        /// <returns>True, if producing goods; otherwise, false.</returns>
        public override bool IsProducingGoods()
        {
            // Only Growing plots count, so a farm whose plots are all ReadyToHarvest is not
            // producing.
            return IsGrowing;
        }

        /// <summary>
        /// Called when the building state has changed.
        /// </summary>
        /// <param name="model">The farm building model.</param>
        public override void OnBuildingStateChanged(BaseBuildingModel model)
        {
            base.OnBuildingStateChanged(model);

            // This can be called before Init has assigned the plots.
            if (farmPlots == null)
            {
                return;
            }

            // Plots are redrawn only when leaving Dirty. ReadyToHarvest plots show the cleaning
            // visual while the building is Dirty, so they need refreshing once it is clean.
            if (model.PrevBuildingState == BaseBuildingModel.BuildingStates.Dirty && model.BuildingState != BaseBuildingModel.BuildingStates.Dirty)
            {
                if (farmPlots != null)
                {
                    foreach (FarmPlot farmPlot in farmPlots)
                    {
                        farmPlot.UpdateVisual();
                    }
                }
            }
        }
        #endregion

        #region Private Properties
        /// <summary>
        /// Gets the farm building model data.
        /// </summary>
        public FarmBuildingModel FarmBuildingModel
        {
            get { return model as FarmBuildingModel; }
        }

        /// <summary>
        /// Gets the farm plots on the building.
        /// </summary>
        public FarmPlot[] FarmPlots
        {
            get { return farmPlots; }
        }
        #endregion

        #region Listeners
        /// <summary>
        /// Event listener for when a farm plot is planted.
        /// </summary>
        /// <param name="farmPlot"></param>
        private void OnFarmPlotPlanted(FarmPlot farmPlot)
        {
            // Mark this farm building as working, this will send an event
            // to other systems to save the farm building.
            model.BuildingState = BaseBuildingModel.BuildingStates.Working;
        }

        /// <summary>
        /// Event listener for when a farm plot has crop grown on it.
        /// </summary>
        /// <param name="farmPlot">The farm plot that has crop grown.</param>
        private void OnFarmPlotGrown(FarmPlot farmPlot)
        {
            // When the last growing plot finishes, the farm becomes Idling. A Dirty farm is left
            // Dirty so the cleaning state is kept.
            if (!IsProducingGoods() && FarmBuildingModel.BuildingState != BaseBuildingModel.BuildingStates.Dirty)
            {
                FarmBuildingModel.BuildingState = BaseBuildingModel.BuildingStates.Idling;
            }
        }

        /// <summary>
        /// Get number of built plots growing on the farm
        /// </summary>
        private int GetNumPlotsGrowing()
        {
            // Counts by TimerId rather than PlotState, so a Growing plot whose timer has not
            // started is not counted.
            int plotCount = 0;
            //iterate through the plots
            foreach (FarmPlot plot in farmPlots)
            {
                //if it has a timer Id then it is growing
                if (!string.IsNullOrEmpty(plot.Model.TimerId))
                {
                    plotCount++;
                }
            }
            return plotCount;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Clears the plots owned by the building. or just those that have
        /// a specific crop to clear out
        /// </summary>
        public void ClearPlots(string cropToClear = null)
        {
            bool changed = false;

            for (int i = 0; i < FarmPlots.Length; ++i)
            {
                // A null or empty crop clears every plot; otherwise only plots holding that good
                // are cleared.
                if (string.IsNullOrEmpty(cropToClear) || FarmPlots[i].Model.GoodId == cropToClear)
                {
                    FarmPlots[i].Model.ClearPlot();
                    changed = true;
                }
            }

            // The plot state is recomputed once, and only if at least one plot was cleared.
            if(changed)
            {
                FarmBuildingModel.UpdatePlotState();
            }
        }

        public void FillPlots( string goodId)
        {
            GoodsDef goodDef = GoodsManager.GetGoodsDef(goodId);

            // An unknown good is rejected before any plot is touched. Otherwise every plot is set
            // to it, whatever it held.
            if(goodDef == null)
            {
                logger.Error("Could not find good with id '{0}'!", goodId);
                return;
            }

            for (int i = 0; i < FarmPlots.Length; ++i)
            {
                FarmPlots[i].Model.SetPlot(goodId);
            }

            FarmBuildingModel.UpdatePlotState();
        }

        /// <summary>
        /// Determines if all growing plots are a single crop
        /// </summary>
        /// <param name="goodId">outputs the goodId of the single crop. NULL if more than one crop</param>
        /// <returns>bool true if all growing plots are a single crop, false otherwise</returns>
        public bool GrowingPlotsHaveSameCrop(out string goodId)
        {
            //assume all crops are the same
            goodId = null;

            // With no growing plots this returns true and goodId stays null.
            foreach (FarmPlot plot in farmPlots)
            {
                //if the plot is a growing plot
                if (plot.Model.IsGrowing)
                {
                    //if the crop is null assign it
                    if (goodId == null)
                    {
                        goodId = plot.Model.GoodId;
                    }
                    //if the two plots are different 
                    else if (goodId != plot.Model.GoodId)
                    { 
                        goodId = null;
                        return false;
                    }
                }
            }
            return true;
        }

        #endregion

    }
}
