/*
 * Chooses which downloadable asset bundles in the manifest's DLC list to preload, and starts that
 * preload. A bundle's LoadCriteria expression is evaluated against the game data state and counts
 * only when the result reads true in any letter case.
 */
using System;
using System.Collections.Generic;

using gs;
using gs.eval.parser;

using Core;
using Core.AssetManager;

using Talrora.Managers;
using gs.util;

namespace Talrora.Utils
{
    public static class AssetBundleUtils
    {   
        public static List<string> GetRequiredAssetBundleIds (bool blockingOnly = false) {
            var assetBundleIds = new List<string> ();
            if (AssetManager.Instance.AssetManifestVO.DLC != null &&
                AssetManager.Instance.AssetManifestVO.DLC.Files != null && AssetManager.Instance.AssetManifestVO.DLC.Files.Count > 0) 
            {
                foreach (var bundle in AssetManager.Instance.AssetManifestVO.DLC.Files) {
                    // The two modes differ for bundles without criteria: a blocking bundle with
                    // empty LoadCriteria is always taken when blockingOnly is true but skipped
                    // when it is false, and non-blocking bundles are never taken in blocking-only
                    // mode.
                    if (blockingOnly) {
                        if (bundle.Blocking) {
                            if (!string.IsNullOrEmpty(bundle.LoadCriteria)) {
                                ExpressionParser ep = new ExpressionParser(bundle.LoadCriteria, TalroraDataManager.State);
                                if (ep.parse().ToLower() == "true") {
                                    assetBundleIds.Add(bundle.Name);
                                }
                            }
                            else {
                                assetBundleIds.Add(bundle.Name);
                            }
                        }
                    } else {
                        if (!string.IsNullOrEmpty(bundle.LoadCriteria)) {
                            ExpressionParser ep = new ExpressionParser(bundle.LoadCriteria, TalroraDataManager.State);
                            if (ep.parse().ToLower() == "true") {
                                assetBundleIds.Add(bundle.Name);
                            }
                        }    
                    }
                }
            }
            return assetBundleIds;
        }

        public static void PreloadRequiredAssetBundles(Action successCallback = null, Action<string> failureCallback = null, bool blockingOnly = false) {
            List<string> assetBundleIds = GetRequiredAssetBundleIds (blockingOnly);
            // With nothing to load, success is reported at once and the asset manager is not
            // called; failureCallback is never invoked on that path.
            if (assetBundleIds.Count > 0) {
                AssetManager.Instance.PreloadAssetBundlesAsync (assetBundleIds, successCallback, failureCallback);
            } else if (successCallback != null) {
                successCallback ();
            }
        }
    }
}
