using gs.data;

namespace Talrora.DataModel
{
    /// <summary>
    /// A type of item that won't be redeemed and isn't typed elsewhere.
    /// </summary>
    public class MiscItem : ItemDef
    {
        public const string CONFIG_PATH = "miscitems";

        public MiscItem(string id) : base(id)
        {
            fullConfigPath = CONFIG_PATH + "." + id;
            CacheGSData();
        }

        /// <summary>
        /// Lets a missing premium currency cost pass without an error log.
        /// </summary>
        protected override bool ValidatePremiumCurrencyCost()
        {
            return false;
        }
    }
}
