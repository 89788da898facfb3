using Object = UnityEngine.Object;

namespace Core.AssetManager
{
    /// <summary>
    /// Yieldable request for one asset being loaded (from Resources or a bundle); the AssetManager
    /// sets the loaded object and completes it, which ends the wait of the coroutine yielding it.
    /// </summary>
    public class AssetLoadRequest : BaseRemoteRequest
    {
        public Object asset { get; private set; }

        public void SetAsset(Object loadedAsset)
        {
            asset = loadedAsset;
        }

        public override void Dispose()
        {
            base.Dispose();
            asset = null;
        }
    }
}
