/*
 * Holds one collectible of a harvestable tree: an id and a collectible flag, stored by enum name
 * under state in the dictionary given to Init.
 */
using System.Collections.Generic;

namespace Talrora.DataModel.Buildings
{
    public class HarvestableTreeCollectibleModel : BaseModel
    {
        public enum CollectibleStates
        {
            NOT_COLLECTIBLE,
            COLLECTIBLE
        }

        public const string COLLECTIBLE_STATE_KEY = "state";
        
        private string id;
        private CollectibleStates cachedCollectibleState;

        /// <summary>
        /// Init must follow construction; until then Id is null and no state dictionary is
        /// assigned.
        /// </summary>
        public HarvestableTreeCollectibleModel()
        {
        }
        
        public void Init(string id, IDictionary<string, object> stateData)
        { 
            this.id = id;
            this.stateData = stateData;
            
            CacheGSData();
        }

        protected override void CacheGSData()
        {
            base.CacheGSData();

            string collectibleState;
            TryGetStateProperty(COLLECTIBLE_STATE_KEY, out collectibleState);
            if (string.IsNullOrEmpty(collectibleState))
            {
                // Uses the setter, so a new collectible writes its state key at once and raises
                // ModelChanged.
                CollectibleState = CollectibleStates.NOT_COLLECTIBLE;
            }
            else
            {
                // Enum.Parse throws on a string that is not a CollectibleStates name.
                cachedCollectibleState = (CollectibleStates)System.Enum.Parse(typeof(CollectibleStates), collectibleState);    
            }
        }

        public CollectibleStates CollectibleState
        {
            get { return cachedCollectibleState; }
            set
            {
                cachedCollectibleState = value;
                SetStateProperty(COLLECTIBLE_STATE_KEY, cachedCollectibleState.ToString());
            }
        }
        
        public string Id
        {
            get { return id; }
        }
    }
}
