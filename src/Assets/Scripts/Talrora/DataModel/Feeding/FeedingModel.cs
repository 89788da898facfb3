/*
 * Keeps per-building feeding progress under the feeding key of the game's state. On every read,
 * BuildingBonuses rebuilds BuildingBonusModel wrappers around the stored objects. On assignment it
 * writes each wrapper's State back. For that reason the add and remove helpers read the whole
 * dictionary, change it and assign it back.
 */
using System.Collections.Generic;
using Talrora.DataModel.Fishing;
using Talrora.Managers;
using gs.data;

namespace Talrora.DataModel.Feeding
{
    public class FeedingModel : BaseModel
    {
        const string FEEDING_STATE_KEY = "feeding";
        const string FEEDING_BUILDINGS_KEY = "buildings";

        public FeedingModel()
        {
            fullStatePath = FEEDING_STATE_KEY;

            // On first run this creates the feeding dictionary and attaches it to
            // TalroraDataManager.State, so later reads find it.
            if (!HasStateData)
            {
                stateData = (Dictionary<string, object>) Data.Obj();
                Data.Set(TalroraDataManager.State, FEEDING_STATE_KEY, stateData);
            }
        }

        public IDictionary<string, BuildingBonusModel> BuildingBonuses
        {
            get
            {
                return IDictionaryDataExtensions.Deserialize<BuildingBonusModel>(State, FEEDING_BUILDINGS_KEY, x => new BuildingBonusModel(x));
            }
            set
            {
                value.Serialize(State, FEEDING_BUILDINGS_KEY, x => x.State);
            }
        }

        public BuildingBonusModel AddOrGetBuildingBonusModel(string buildingId, int fishNeeded)
        {
            var buildingBonuses = BuildingBonuses; 
            BuildingBonusModel bonus;
            // An existing entry is returned unchanged; fishNeeded is used only when the building
            // has no entry yet.
            if (!buildingBonuses.TryGetValue(buildingId, out bonus))
            {
                bonus = new BuildingBonusModel(buildingId, fishNeeded);
                buildingBonuses.Add(buildingId, bonus);
                BuildingBonuses = buildingBonuses;
            }
            return bonus;
        }

        public bool TryRemoveBuildingBonusModel(string buildingId)
        {
            var buildingBonuses = BuildingBonuses;
            // Returns false without writing anything when the building has no entry.
            if (buildingBonuses.ContainsKey(buildingId))
            {
                buildingBonuses.Remove(buildingId);
                BuildingBonuses = buildingBonuses;
                return true;
            }

            return false;
        }
    }
}
