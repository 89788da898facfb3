/*
 * Tracks how many fish a building needs and how many have been fed. Each value is read and written
 * straight in a data object rather than cached. One constructor wraps existing stored data; the
 * other creates a new object and fills in the building id, the need and a fed count of zero.
 */
using gs.data;

namespace Talrora.DataModel.Feeding
{
    public class BuildingBonusModel
    {
        const string FEEDING_BUILDING_ID = "building-id";
        const string FEEDING_FISH_NEEDED = "fish-needed";
        const string FEEDING_FISH_FED = "fish-fed";

        public BuildingBonusModel(object data)
        {
            State = data;
        }

        public BuildingBonusModel(string buildingId, int fishNeeded)
        {
            State = Data.Obj();
            BuildingId = buildingId;
            FishNeeded = fishNeeded;
            FishFed = 0;
        }

        public object State { get; private set; }

        public string BuildingId
        {
            get
            {
                return Data.Get<string>(State, FEEDING_BUILDING_ID);
            }
            set
            {
                Data.Set(State, FEEDING_BUILDING_ID, value);
            }
        }

        public int FishFed
        {
            get
            {
                return Data.Get<int>(State, FEEDING_FISH_FED);
            }
            set
            {
                Data.Set(State, FEEDING_FISH_FED, value);
            }
        }

        public int FishNeeded
        {
            get
            {
                return Data.Get<int>(State, FEEDING_FISH_NEEDED);
            }
            set
            {
                Data.Set(State, FEEDING_FISH_NEEDED, value);
            }
        }

        public int NeededDelta
        {
            get
            {
                // Not clamped: 10 needed and 4 fed gives 6, while 12 fed gives -2.
                return FishNeeded - FishFed;
            }
        }
    }
}
