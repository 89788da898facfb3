/*
 * Farm building model that owns a list of plot models, each backed by a dictionary in the building
 * state under plots.<plotId>. Plots are obtained through GetPlotModelById, which reuses a cached
 * model or creates one via CreatePlot; creation then rewrites every cached plot's state into the
 * building. HarvestableGoodsIds lists the goods this building can produce, in display order.
 */
using System.Collections.Generic;
using gs;
using Talrora.Managers;

namespace Talrora.DataModel.Buildings
{
    public class FarmBuildingModel : BaseBuildingModel
    {
        public const string FARMPLOTS_KEY = "plots";
        
        /// <summary>
        /// Plot models handed out so far; its initializer runs before the base constructor, and
        /// lookups by id search this list.
        /// </summary>
        private List<FarmPlotModel> cachedFarmPlotModels = new List<FarmPlotModel>();
        private List<string> harvestableGoodsIds;

        public FarmBuildingModel(string id, IDictionary<string, object> stateData) : base(id, stateData)
        {
        }

        protected override void CacheGSData()
        {
            base.CacheGSData();
        }

        private string GetPlotKey(string plotId)
        {
            return string.Format("{0}.{1}", FARMPLOTS_KEY, plotId);
        }

        /// <summary>
        /// Does not check the cache for an existing plot with this id; GetPlotModelById does that
        /// check first.
        /// </summary>
        public FarmPlotModel CreatePlot(string plotId)
        {
            // Existing data under plots.<plotId> if present; a null result makes FarmPlotModel
            // start a fresh dictionary and mark itself new.
            Dictionary<string, object> plotData = gs.data.Data.Opt<Dictionary<string, object>>(State, GetPlotKey(plotId), null);
            FarmPlotModel plotModel = new FarmPlotModel(plotId, plotData ?? null);
            cachedFarmPlotModels.Add(plotModel);
            
            // Writes every cached plot's state back, which attaches a new plot's dictionary to the
            // building state; each plot written raises ModelChanged once.
            UpdatePlotState();
            return plotModel;
        }

        public void UpdatePlotState()
        {
            foreach (FarmPlotModel plotModel in cachedFarmPlotModels)
            {
                SetStateProperty(string.Format("{0}.{1}", FARMPLOTS_KEY, plotModel.Id), plotModel.State);
            }
        }
        
        /// <summary>
        /// Returns the cached plot, or creates and caches one unless createIfMissing is false, in
        /// which case an unknown id yields null.
        /// </summary>
        public FarmPlotModel GetPlotModelById(string plotId, bool createIfMissing = true)
        {
            FarmPlotModel plotModel = cachedFarmPlotModels.Find(delegate(FarmPlotModel item)
            {
                return item.Id == plotId;
            });

            if (plotModel != null)
            {
                return plotModel;
            }

            if (!createIfMissing)
            {
                return null;
            }

            plotModel = CreatePlot(plotId);
            return plotModel;
        }

        public List<string> HarvestableGoodsIds
        {
            get 
            {
                // Built once from the def id cached at construction and then reused; sorted by
                // ascending DisplayIndex, so goods with indices 2 and 0 come out index 0 first.
                if (harvestableGoodsIds == null)
                {
                    Dictionary<string, GoodsDef> harvestableGoods = BuildingManager.GetProducableGoodsForBuilding(cachedBuildingDefId);
                    harvestableGoodsIds = new List<string>(harvestableGoods.Keys);
                    harvestableGoodsIds.Sort(delegate(string a, string b)
                    {
                        GoodsDef goodsDefA = harvestableGoods[a];
                        GoodsDef goodsDefB = harvestableGoods[b];
                        
                        return goodsDefA.DisplayIndex.CompareTo(goodsDefB.DisplayIndex);
                    });
                }
                
                return harvestableGoodsIds;
            }
        }

    }
}
