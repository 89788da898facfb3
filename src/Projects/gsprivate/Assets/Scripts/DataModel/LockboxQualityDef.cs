/*
 * Caches the sprite and material asset ids of one lockbox quality, read once from
 * lockboxqualities.<id> in the constructor.
 */
namespace Talrora.DataModel
{
    public class LockboxQualityDef : BaseDefinition
    {
        public const string CONFIG_PATH = "lockboxqualities";
        public const string SPRITE_ASSET_ID_KEY = "spriteassetid";
        public const string MATERIAL_ASSET_ID_KEY = "materialassetid";

        string cachedSpriteAssetId;
        string cachedMaterialAssetId;

        public LockboxQualityDef(string id) : base(id)
        {
            fullConfigPath = CONFIG_PATH + "." + id;
            CacheGSData();
        }

        /// <summary>
        /// Extends BaseDefinition directly, so there are no item fields to cache first.
        /// </summary>
        protected override void CacheGSData()
        {
            TryGetConfigProperty<string>(SPRITE_ASSET_ID_KEY, out cachedSpriteAssetId, true);
            TryGetConfigProperty<string>(MATERIAL_ASSET_ID_KEY, out cachedMaterialAssetId, true);
        }

        public string SpriteAssetId { get { return cachedSpriteAssetId; } }
        public string MaterialAssetId { get { return cachedMaterialAssetId; } }
    }
}
