using System;
using System.Collections.Generic;

namespace Core.AssetManager
{
    /// <summary>
    /// Tracks one load of the AssetManager: the keys asked for, the assets still loading and the bundles
    /// they come from. When the last asset is marked loaded it calls the success callback, unless one of
    /// the assets failed, in which case the failure callback is called once.
    /// </summary>
    public class AssetLoadProxy
    {
        private bool finished;
        private bool failed;

        public AssetLoadProxy(int loadId)
        {
            LoadId = loadId;
            AssetKeys = new List<string>();
            AssetsLeftToLoadMap = new Dictionary<string, AssetVO>();
            AssetBundleReferences = new Dictionary<string, int>();
        }

        public int LoadId { get; set; }

        public bool IsLoaded { get; set; }

        public List<string> AssetKeys { get; set; }

        public Action<AssetLoadProxy> SuccessCallback { get; set; }

        public Action<AssetLoadError> FailureCallback { get; set; }

        /// <summary>Assets of this load not loaded yet, by asset id.</summary>
        public Dictionary<string, AssetVO> AssetsLeftToLoadMap { get; private set; }

        /// <summary>Asset bundles this load uses, with the number of its assets in each.</summary>
        public Dictionary<string, int> AssetBundleReferences { get; private set; }

        public void RegisterAssetToLoad(AssetVO assetVO)
        {
            if (assetVO == null || AssetsLeftToLoadMap.ContainsKey(assetVO.Id))
            {
                return;
            }

            AssetsLeftToLoadMap.Add(assetVO.Id, assetVO);

            if (!assetVO.IsResource && !string.IsNullOrEmpty(assetVO.BundleId))
            {
                int count;
                AssetBundleReferences.TryGetValue(assetVO.BundleId, out count);
                AssetBundleReferences[assetVO.BundleId] = count + 1;
            }
        }

        public void MarkAssetAsLoaded(string assetId)
        {
            if (!AssetsLeftToLoadMap.Remove(assetId))
            {
                return;
            }

            Asset asset;
            if (!AssetManager.Instance.TryFindAsset(assetId, out asset) || asset == null || asset.Get<UnityEngine.Object>() == null)
            {
                // The manager dispatches the error for this asset at the end of the frame.
                failed = true;
            }

            if (AssetsLeftToLoadMap.Count == 0)
            {
                IsLoaded = true;

                if (!failed)
                {
                    LoadingComplete();
                }
            }
        }

        public void LoadingComplete()
        {
            if (finished || failed)
            {
                return;
            }

            finished = true;
            IsLoaded = true;

            if (SuccessCallback != null)
            {
                SuccessCallback(this);
            }
        }

        public void DispatchError(AssetLoadError.ERROR_CODE code, string assetKey, string customMessage, bool log)
        {
            failed = true;
            AssetLoadError error = new AssetLoadError(LoadId, (int)code, assetKey, customMessage);

            if (log)
            {
                AssetManager.LogError("Asset load {0} failed: {1}", LoadId, error.Message);
            }

            if (finished)
            {
                return;
            }

            finished = true;

            if (FailureCallback != null)
            {
                FailureCallback(error);
            }
        }
    }
}
