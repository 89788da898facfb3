/*
 * Builds the world's sector models and an id-keyed index of every placeable across them from
 * config and state dictionaries. The constructor first caches the sector id list and the asset id
 * from config. It then creates one SectorModel per listed sector from that sector's config, its
 * slice of the sectors state map and the shared placeables config. Finally it flattens the
 * placeables of every sector's grids into placeableModelMap. Lookups return null for unknown ids,
 * and GetAssetIds gathers the world's asset id followed by every sector's.
 */
using System.Collections.Generic;
using Talrora.GameStates.World;
using UnityEngine;
using gs.log;
using gs.data;
using Talrora.Managers;
using System.Linq;

namespace Talrora.DataModel
{
    public class WorldModel : BaseModel
    {
        public const string SECTORS_STATE_KEY = "sectors";
        public const string PLACEABLES_STATE_KEY = "placeables";

        public const string SECTOR_IDS_KEY = "sectorids";
        public const string ASSET_ID_KEY = "assetid";

        private List<object> cachedSectorIds;
        private string cachedAssetId;

        private Dictionary<string, SectorModel> sectorModelMap = new Dictionary<string, SectorModel>();
        private Dictionary<string, PlaceableModel> placeableModelMap = new Dictionary<string, PlaceableModel>();

        public WorldModel(IDictionary<string, object> config, IDictionary<string, object> state, IDictionary<string, object> sectorConfigs, IDictionary<string, object> placeablesConfig)
        {
            configData = config;
            // Both are assigned before CacheGSData runs.
            stateData = state;
            
            CacheGSData();

            Core.Profiling.SessionProfiler.RecordSample(string.Empty);

            IDictionary<string, object> sectorStateMap = Data.Get<IDictionary<string, object>>(state, SECTORS_STATE_KEY); 

            // SectorIds holds objects, and the foreach casts each to string, so a non-string id
            // throws InvalidCastException. A repeated id makes Add throw ArgumentException.
            foreach (string id in SectorIds)
            {
                IDictionary<string, object> sectorConfig = Data.Get<IDictionary<string, object>>(sectorConfigs, id);
                IDictionary<string, object> sectorState = Data.Get<IDictionary<string, object>>(sectorStateMap, id); 

                sectorModelMap.Add(id, new SectorModel(sectorConfig, sectorState, placeablesConfig));
            }

            Core.Profiling.SessionProfiler.RecordSample(string.Empty);

            // ToDictionary throws ArgumentException if two placeables in any sectors share an Id.
            // The map built by the field initializer is replaced here.
            placeableModelMap = sectorModelMap.Values.SelectMany(sector => sector.GetGridModels()
                                                             .SelectMany(grid => grid.GetPlaceableModels(true)))
                .ToDictionary(placeable => placeable.Id, placeable => placeable);

            Core.Profiling.SessionProfiler.RecordSample(string.Empty);
        }

        /// <summary>
        /// Exposes the live map, not a copy.
        /// </summary>
        public IDictionary<string, SectorModel> SectorModels
        {
            get
            {
                return sectorModelMap;
            }
        }

        protected override void CacheGSData()
        {
            cachedSectorIds = Data.Get<List<object>>(Config, SECTOR_IDS_KEY);
            cachedAssetId = Data.Get<string>(Config, ASSET_ID_KEY);
        }

        public SectorModel GetSectorModel(string sectorId)
        {
            SectorModel sectorModel;
            if (sectorModelMap.TryGetValue(sectorId, out sectorModel))
            {
                return sectorModel;
            }
            return null;
        }

        public List<SectorModel> GetSectorModels()
        {
            // A new list on each call, though the SectorModel instances in it are shared with the
            // map.
            List<SectorModel> models = new List<SectorModel>();
            foreach (var sector in sectorModelMap.Values)
            {
                models.Add(sector);
            }

            return models;
        }

        public bool TryAddPlaceableModel(PlaceableModel placeableModel)
        {
            // The first model registered for an id wins; a duplicate returns false and leaves the
            // map unchanged.
            if (!placeableModelMap.ContainsKey(placeableModel.Id))
            {
                placeableModelMap.Add(placeableModel.Id, placeableModel);
                return true;
            }
            return false;
        }
        public PlaceableModel GetPlaceableModel(string placeableId)
        {
            PlaceableModel placeableModel;
            if (placeableModelMap.TryGetValue(placeableId, out placeableModel))
            {
                return placeableModel;
            }
            return null;
        }


        public List<object> SectorIds
        {
            get
            {
                return cachedSectorIds;
            }
        }                  

        public string AssetId
        {
            get
            {
                return cachedAssetId;
            }
        }

        public override List<string> GetAssetIds()
        {
            List<string> worldAssetIds = new List<string>();

            // The world's asset id comes first and is added even when null. Sector ids follow in
            // map order, and duplicates are kept.
            worldAssetIds.Add(AssetId);

            foreach (SectorModel sectorModel in sectorModelMap.Values)
            {
                List<string> assetIds = sectorModel.GetAssetIds();
                if (assetIds != null && assetIds.Count > 0)
                {
                    worldAssetIds.AddRange(assetIds);
                }
            }

            return worldAssetIds;
        }

    }
}
