using System;
using System.Collections.Generic;
using Core.AssetManager;
using Core.AsyncTasks;
using gs;
using gs.log;
using Talrora.Utils;

namespace Talrora.AsyncTasks
{
	/// <summary>
	/// Loading step run beside the data load: warms the caches the first world frame needs, so entering the world
	/// does not stall: the localisation table, and the assets its caller names that the manifest holds, kept loaded
	/// in the AssetManager. Warming is best effort: a missing asset is logged and the task still completes.
	/// </summary>
	public class WarmCacheAsyncTask : AsyncTask
	{
		static readonly Logger logger = LoggerFactory.GetLogger<WarmCacheAsyncTask>();

		readonly string[] warmAssetIds;

		public WarmCacheAsyncTask(params string[] warmAssetIds) : base(null)
		{
			this.warmAssetIds = warmAssetIds;
		}

		public override void StartTask()
		{
			// the first lookup reads the localisation table
			LocalizationUtils.Has("ok");

			List<string> assetIds = new List<string>();
			foreach (string assetId in warmAssetIds)
			{
				if (AssetManager.Instance.ManifestHasKey(assetId) && !AssetManager.Instance.HasAsset(assetId))
				{
					assetIds.Add(assetId);
				}
			}

			if (assetIds.Count == 0)
			{
				Complete();
				return;
			}

			AssetManager.Instance.LoadAssetsAsync(assetIds, OnAssetsLoaded, OnAssetsLoadFailure);
		}

		public override void StopTask()
		{
			throw new InvalidOperationException("Cannot stop a WarmCacheAsyncTask");
		}

		void OnAssetsLoaded(AssetLoadProxy proxy)
		{
			logger.Info("Warmed asset cache: {0}", string.Join(", ", proxy.AssetKeys.ToArray()));
			Complete();
		}

		void OnAssetsLoadFailure(AssetLoadError error)
		{
			logger.Warn("Asset cache warm-up skipped {0}: {1}", error.AssetKey, error.Message);
			Complete();
		}
	}
}
