using gs.data;

namespace Talrora.DataModel
{
    /// <summary>
    /// Loot entry whose properties read config on every access; nothing is cached. The id is null,
    /// so only fullConfigPath locates the entry.
    /// </summary>
    public class BaseLootTableEntryDef : BaseDefinition
    {
        public const string ITEM_ID_KEY = "itemid";
        public const string TABLE_ID_KEY = "tableid";
        public const string MIN_COUNT_KEY = "mincount";
        public const string MAX_COUNT_KEY = "maxcount";
        public const string PERCENTAGE_KEY = "percentage";

        /// <summary>
        /// The caller passes the entry's complete config path.
        /// </summary>
        public BaseLootTableEntryDef(string fullConfigPath) : base(null)
        {
            this.fullConfigPath = fullConfigPath;
        }

        /// <summary>
        /// Get item id of this item
        /// </summary>
        public string ItemId { get { return Data.Opt<string>(Config, ITEM_ID_KEY, null); } }
        /// <summary>
        /// Get current table id
        /// </summary>
        public string TableId { get { return Data.Opt<string>(Config, TABLE_ID_KEY, null); } }
        /// <summary>
        /// Min random count
        /// </summary>
        public int MinCount 
        {
            get
            {
                // If only one bound is set, MinCount and MaxCount both return it. For example,
                // maxcount 3 alone gives a fixed count of 3. If neither is set, both return 0.
                if(!Data.Has(this.Config,MIN_COUNT_KEY))
                {
                    return Data.Opt<int>(Config, MAX_COUNT_KEY, 0);
                }

                return Data.Opt<int>(Config, MIN_COUNT_KEY, 0); 
            }
        }
        /// <summary>
        /// Max random count
        /// </summary>
        public int MaxCount
        {
            get
            {
                if(!Data.Has(this.Config, MAX_COUNT_KEY))
                {
                    return Data.Opt<int>(Config, MIN_COUNT_KEY, 0);
                }
                return Data.Opt<int>(Config, MAX_COUNT_KEY, 0);
            }
        }
        /// <summary>
        /// Probability of this item appearing in the loot
        /// </summary>
        public float Percentage { get { return Data.Opt<float>(Config, PERCENTAGE_KEY, 0); } }

       
    }
}
