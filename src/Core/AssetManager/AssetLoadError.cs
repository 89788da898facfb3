/*
 * Carries the failure of one asset load: the load id, the error code as an int, the asset key and
 * a message, which is generated when none is given.
 */
namespace Core.AssetManager
{
    /// <summary>Why an AssetManager load failed: the load id, the error code, the asset key and a message.</summary>
    public class AssetLoadError
    {
        public enum ERROR_CODE
        {
            ASSET_KEY_INVALID,
            ASSET_MANIFEST_INVALID,
            ASSET_DEF_MISSING,
            ASSET_NOT_LOADABLE,
            ASSET_VO_INVALID,
            ASSET_LOAD_PROXY_INVALID,
            REMOTE_ASSET_LOADER_NOT_REGISTERED
        }

        public AssetLoadError(int loadId, int code, string assetKey, string message)
        {
            LoadId = loadId;
            Code = code;
            AssetKey = assetKey;
            // With no message, load 4 with code 2 and a null key reads "Asset load 4 failed with
            // ASSET_DEF_MISSING (asset key: 'none')", and a code outside the enum prints as its
            // number.
            Message = string.IsNullOrEmpty(message)
                ? string.Format("Asset load {0} failed with {1} (asset key: '{2}')", loadId, (ERROR_CODE)code, assetKey ?? "none")
                : message;
        }

        public int LoadId { get; private set; }

        public int Code { get; private set; }

        public string AssetKey { get; private set; }

        public string Message { get; private set; }

        public override string ToString()
        {
            return Message;
        }
    }
}
