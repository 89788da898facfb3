/*
 * Caches the single sprite asset id of one lockbox theme, read from lockboxthemes.<id> when
 * constructed.
 */
namespace Talrora.DataModel
{
    public class LockboxThemeDef : BaseDefinition
    {
        public const string CONFIG_PATH = "lockboxthemes";
        public const string SPRITE_ASSET_ID_KEY = "spriteassetid";

        string cachedSpriteAssetId;

        public LockboxThemeDef(string id) : base(id)
        {
            // For id "gold" the path is "lockboxthemes.gold".
            fullConfigPath = CONFIG_PATH + "." + id;
            CacheGSData();
        }

        protected override void CacheGSData()
        {
            TryGetConfigProperty<string>(SPRITE_ASSET_ID_KEY, out cachedSpriteAssetId, true);
        }

        public string SpriteAssetId { get { return cachedSpriteAssetId; } }
    }
}
