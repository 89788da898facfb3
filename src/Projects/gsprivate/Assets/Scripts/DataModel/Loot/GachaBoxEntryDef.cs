using gs.data;

namespace Talrora.DataModel
{
    /// <summary>
    /// Gacha entry fields read live from config, like the base loot fields. Missing keys give 0 or
    /// null.
    /// </summary>
    public class GachaBoxEntryDef : BaseLootTableEntryDef
    {
        public const string MAX_CLAIM_COUNT_KEY = "maxclaimcount";
        public const string ENTRY_RARITY_ID_KEY = "entryrarityid";
        public const string ENTRY_ICON_ASSET_ID_KEY = "entryiconassetid";

        public GachaBoxEntryDef(string fullConfigPath) : base(fullConfigPath) { }

        /// <summary>
        /// Number of times a kitten can claim from this gacha box
        /// </summary>
        public int MaxClaimCount { get { return Data.Opt<int>(Config, MAX_CLAIM_COUNT_KEY, 0); } }
        /// <summary>
        /// Id of rarity that controls percentage distributions of spawned gacha boxes
        /// </summary>
        public string RarityId { get { return Data.Opt<string>(Config, ENTRY_RARITY_ID_KEY, null); } }
		/// <summary>
		/// Id to an asset containing an icon
		/// </summary>
		public string IconAssetId { get { return Data.Opt<string>(Config, ENTRY_ICON_ASSET_ID_KEY, null); } }
    }
}
