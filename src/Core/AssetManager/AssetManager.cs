/*
 * Loads Unity assets by key from a JSON manifest, either from Resources or from asset bundles
 * through a registered remote loader, and counts who still holds each one. Each load call takes a
 * new load id, records the keys for that id and the ids for each key, and returns an
 * AssetLoadProxy that tracks the assets still pending and receives end-of-frame success or error
 * dispatches. Async loads of the same asset id share one underlying request through
 * assetLoadRequests, so concurrent callers start a single Resources or bundle load. Each loaded
 * object is wrapped once in an Asset held in assetMap. UnloadAssets drops one load id's claim and
 * unloads an asset when no id still references it. Lookups need the Resources manifest loaded by
 * Instance, and bundle loads, preloads and remote manifests need RegisterRemoteAssetLoader first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

namespace Core.AssetManager
{
    /// <summary>
    /// A singleton MonoBehaviour so it can run the coroutines that drive every async load and
    /// end-of-frame callback.
    /// </summary>
    public class AssetManager : MonoBehaviour
    {
        /// <summary>
        /// Resources-relative path with no extension, read as a TextAsset by InitFromResources.
        /// </summary>
        public const string RESOURCES_ASSET_MANIFEST_PATH = "Manifest/AssetManifest";

        /// <summary>
        /// Shared by every load call and post-incremented, so ids run 0, 1, 2 and so on. Being
        /// static, it is not reset when Init runs again, so ids stay unique across
        /// re-initialisation.
        /// </summary>
        private static int currentLoadId     = 0;
        private static AssetManager instance = null;
        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<AssetManager>();

        /// <summary>
        /// Keyed by AssetVO.Id, which the load paths use as the asset key. CreateAsset fills it,
        /// while UnloadAssets and Dispose empty it.
        /// </summary>
        private Dictionary<string, Asset> assetMap                           = null;
        /// <summary>
        /// This map and the next one form a two-way reference count. An asset stays in assetMap
        /// while its list in assetKeyToLoadIdsMap still has at least one load id.
        /// </summary>
        private Dictionary<int, List<string>> loadIdToAssetKeysMap           = null;
        private Dictionary<string, List<int>> assetKeyToLoadIdsMap           = null;
        /// <summary>
        /// Proxies added by the async load methods, pruned by ProcessActiveLoadProxies once a proxy
        /// reports IsLoaded.
        /// </summary>
        private List<AssetLoadProxy> activeAssetLoadProxies                  = null;
        private BaseRemoteAssetLoader remoteAssetLoader                      = null;
        private AssetManifestVO assetManifestVO                              = null;
        /// <summary>
        /// Pending requests per asset id. The first request for an id starts the real load, and the
        /// rest just wait on it. It is created inline, so Init and Dispose leave it untouched.
        /// </summary>
        private Dictionary<string, List<AssetLoadRequest>> assetLoadRequests = new Dictionary<string, List<AssetLoadRequest>>();

        public static AssetManager Instance
        {
            // First access reuses a GameObject named "AssetManager" if it carries the component,
            // otherwise creates one. Either way InitFromResources runs once, while the static
            // field is still null.
            get
            {
                if (instance == null)
                {
                    GameObject instanceObj = GameObject.Find("AssetManager");

                    if (instanceObj != null)
                    {
                        instance = instanceObj.GetComponent<AssetManager>();
                    }

                    if (instance == null)
                    {
                        instance = new GameObject("AssetManager").AddComponent<AssetManager>();
                    }

                    instance.InitFromResources();
                }

                return instance;
            }
        }

        public static void Log(string format, params object[] args)
        {
            logger.Debug(format, args);
        }

        public static void LogWarning(string format, params object[] args)
        {
            logger.Warn(format, args);
        }

        public static void LogError(string format, params object[] args)
        {
            logger.Error(format, args);
        }

        /// <summary>
        /// If the manifest text asset is missing, the fields stay as they were. After a prior
        /// Dispose they stay null, so AssetManifestValid is false and later loads fail with
        /// ASSET_MANIFEST_INVALID.
        /// </summary>
        private void InitFromResources()
        {
            TextAsset manifestAsset = Resources.Load<TextAsset>(RESOURCES_ASSET_MANIFEST_PATH);

            if (manifestAsset == null)
            {
                LogError("Could not load Asset Manifest from path: '{0}'", RESOURCES_ASSET_MANIFEST_PATH);
                return;
            }

            Init(manifestAsset.text);
        }

        private void Init(string manifestData)
        {
            // Clears any earlier state first, so a re-init unloads every loaded Asset and empties
            // the reference maps before the new manifest is used.
            Dispose();

            assetManifestVO = Core.AssetManager.AssetManifestVO.Deserialize(manifestData);

            if (assetManifestVO == null)
            {
                LogError("Could not initialize AssetManager because the json data is null or could not be parsed!");
                return;
            }

            // Runs on every manifest this class installs, here and in both remote-manifest paths.
            assetManifestVO.CreateDLCMap();

            // The maps are only rebuilt after a successful parse. On a parse failure they stay
            // null from Dispose.
            assetMap              = new Dictionary<string, Asset>();
            loadIdToAssetKeysMap  = new Dictionary<int, List<string>>();
            assetKeyToLoadIdsMap  = new Dictionary<string, List<int>>();
            activeAssetLoadProxies = new List<AssetLoadProxy>();
        }

        /// <summary>
        /// Unloads each loaded Asset before clearing assetMap, then nulls every field.
        /// AssetManifestValid therefore reports false until Init succeeds again.
        /// </summary>
        private void Dispose()
        {
            if (assetManifestVO != null)
            {
                assetManifestVO.Dispose();
            }
            assetManifestVO = null;

            if (assetMap != null)
            {
                foreach (Asset asset in assetMap.Values)
                {
                    asset.Unload();
                }

                assetMap.Clear();
            }
            assetMap = null;

            if (loadIdToAssetKeysMap != null)
            {
                loadIdToAssetKeysMap.Clear();
            }
            loadIdToAssetKeysMap = null;

            if (assetKeyToLoadIdsMap != null)
            {
                assetKeyToLoadIdsMap.Clear();
            }
            assetKeyToLoadIdsMap = null;

            if (activeAssetLoadProxies != null)
            {
                activeAssetLoadProxies.Clear();
            }
            activeAssetLoadProxies = null;

            if (remoteAssetLoader != null)
            {
                UnRegisterRemoteAssetLoader();
                remoteAssetLoader.Dispose();
            }
            remoteAssetLoader = null;
        }

        /// <summary>
        /// Stores the loader used for bundle assets, bundle preloads and remote manifests. It
        /// assigns only, and starts or stops nothing.
        /// </summary>
        public void RegisterRemoteAssetLoader(BaseRemoteAssetLoader remoteAssetLoader)
        {
            this.remoteAssetLoader = remoteAssetLoader;
        }

        /// <summary>
        /// Stops, disposes and clears the loader. Later bundle loads then fail with
        /// REMOTE_ASSET_LOADER_NOT_REGISTERED.
        /// </summary>
        public void UnRegisterRemoteAssetLoader()
        {
            if (remoteAssetLoader != null)
            {
                remoteAssetLoader.Stop();
                remoteAssetLoader.Dispose();
                remoteAssetLoader = null;
            }
        }

        public BaseRemoteAssetLoader RemoteAssetLoader
        {
            get { return remoteAssetLoader; }
        }

        /// <summary>
        /// Loads one asset immediately and returns the proxy plus an error, or a null error on
        /// success. Checks run in this order: key, manifest, definition, then IsResource, because
        /// only Resources can load without waiting. The proxy is never added to
        /// activeAssetLoadProxies. Release the key with UnloadAssets using the returned proxy's
        /// LoadId.
        /// </summary>
        public SyncAssetLoadResult LoadAssetSync(string assetKey)
        {
            // The id is consumed even when validation below fails and the call returns early.
            int loadId                 = currentLoadId++;
            List<string> assetKeys     = new List<string> { assetKey };
            AssetLoadProxy proxy       = new AssetLoadProxy(loadId) { LoadId = loadId, IsLoaded = false, AssetKeys = assetKeys };

            // Every early error carries this call's load id and key, and a null custom message.
            Func<AssetLoadError.ERROR_CODE, SyncAssetLoadResult> createReturnErrorFunc = (AssetLoadError.ERROR_CODE errorCode) =>
            {
                return new SyncAssetLoadResult(null, new AssetLoadError(loadId, (int)errorCode, assetKey, null));
            };

            if (string.IsNullOrEmpty(assetKey))
            {
                return createReturnErrorFunc(AssetLoadError.ERROR_CODE.ASSET_KEY_INVALID);
            }

            if (!AssetManifestValid)
            {
                return createReturnErrorFunc(AssetLoadError.ERROR_CODE.ASSET_MANIFEST_INVALID);
            }

            // The id is mapped before the definition check, so a key with no definition or a
            // non-resource key still leaves an entry. UnloadAssets(loadId) removes it.
            MapLoadIdToAssetKeys(loadId, assetKeys);

            AssetVO assetVO = GetAssetVO(assetKey);

            if (assetVO == null)
            {
                return createReturnErrorFunc(AssetLoadError.ERROR_CODE.ASSET_DEF_MISSING);
            }

            if (!assetVO.IsResource)
            {
                return createReturnErrorFunc(AssetLoadError.ERROR_CODE.ASSET_NOT_LOADABLE);
            }

            // An asset already in assetMap is not loaded again. The proxy is returned with no
            // error and nothing registered, and the new load id now also holds a reference to it.
            if (FindAsset(assetKey) == null)
            {
                proxy.RegisterAssetToLoad(assetVO);
                AssetLoadError loadError = LoadAssetFromResourcesSync(assetVO, proxy); // Only resources can be sync loaded.
                return new SyncAssetLoadResult(proxy, loadError);
            }

            return new SyncAssetLoadResult(proxy, null);
        }

        /// <summary>
        /// Always returns a proxy at once. Validation errors and the already-loaded case are
        /// dispatched by end-of-frame coroutines, so callbacks attached to the returned proxy
        /// cannot fire before this call returns.
        /// </summary>
        public AssetLoadProxy LoadAssetAsync(string assetKey, Action<AssetLoadProxy> successCallback, Action<AssetLoadError> failureCallback = null, bool useResourcesPseudoSync = false)
        {
            int loadId                 = currentLoadId++;
            AssetLoadProxy assetLoadProxy = new AssetLoadProxy(loadId);
            assetLoadProxy.SuccessCallback = successCallback;
            assetLoadProxy.FailureCallback = failureCallback;
            assetLoadProxy.LoadId      = loadId;
            assetLoadProxy.IsLoaded    = false;

            // An empty key is still returned as a proxy. The manifest check comes first, so with
            // no manifest the error is ASSET_MANIFEST_INVALID even for an empty key.
            if (!string.IsNullOrEmpty(assetKey))
            {
                assetLoadProxy.AssetKeys.Add(assetKey);
            }
            else
            {
                LogError("Asset key is null or empty!");
            }

            if (!AssetManifestValid)
            {
                StartCoroutine(EndOfFrameLoadingFailure(assetLoadProxy, AssetLoadError.ERROR_CODE.ASSET_MANIFEST_INVALID));
                return assetLoadProxy;
            }

            if (string.IsNullOrEmpty(assetKey))
            {
                StartCoroutine(EndOfFrameLoadingFailure(assetLoadProxy, AssetLoadError.ERROR_CODE.ASSET_KEY_INVALID));
                return assetLoadProxy;
            }

            // The proxy is tracked and its id mapped only after the key and manifest checks pass.
            // Proxies that fail earlier are never in the active list or the maps.
            activeAssetLoadProxies.Add(assetLoadProxy);
            MapLoadIdToAssetKeys(loadId, new List<string>() { assetKey });

            AssetVO assetVO = GetAssetVO(assetKey);

            if (assetVO == null)
            {
                StartCoroutine(EndOfFrameLoadingFailure(assetLoadProxy, AssetLoadError.ERROR_CODE.ASSET_DEF_MISSING, assetKey, string.Format("No asset definition available for key: '{0}'!", assetKey)));
                return assetLoadProxy;
            }

            // Already loaded: no load starts, and success is queued for end of frame.
            if (FindAsset(assetKey) != null)
            {
                StartCoroutine(EndOfFrameLoadingSuccess(assetLoadProxy));
            }
            else
            {
                assetLoadProxy.RegisterAssetToLoad(assetVO);

                // Resource assets use either a blocking Resources.Load inside a coroutine
                // (pseudo-sync) or Resources.LoadAsync. Every other asset goes through the remote
                // bundle loader.
                if (assetVO.IsResource)
                {
                    if (useResourcesPseudoSync)
                    {
                        StartCoroutine(LoadAssetFromResourcesPseudoSync(assetVO, assetLoadProxy));
                    }
                    else
                    {
                        StartCoroutine(LoadAssetFromResourcesAsync(assetVO, assetLoadProxy));
                    }
                }
                else
                {
                    StartCoroutine(LoadAssetFromAssetBundleAsync(assetVO, assetLoadProxy));
                }
            }

            return assetLoadProxy;
        }

        /// <summary>
        /// Uses one load id and one proxy for the whole list. Example: with keys [a, b, c], where a
        /// is loaded, b has no definition and c is not loaded, id N maps all three, b queues
        /// ASSET_DEF_MISSING, and only c is registered and loaded. Success goes through the proxy
        /// once c is marked.
        /// </summary>
        public AssetLoadProxy LoadAssetsAsync(List<string> assetKeys, Action<AssetLoadProxy> successCallback, Action<AssetLoadError> failureCallback = null, bool useResourcesPseudoSync = false)
        {
            int loadId                 = currentLoadId++;
            Core.Profiling.SessionProfiler.RecordSample("AssetManager::LoadAssetsAsync:1");

            AssetLoadProxy assetLoadProxy = new AssetLoadProxy(loadId);
            assetLoadProxy.SuccessCallback = successCallback;
            assetLoadProxy.FailureCallback = failureCallback;
            assetLoadProxy.LoadId      = loadId;
            assetLoadProxy.IsLoaded    = false;

            if (assetKeys != null && assetKeys.Count > 0)
            {
                assetLoadProxy.AssetKeys.AddRange(assetKeys);
            }
            else
            {
                LogError("Asset key list is null or empty!");
            }

            if (!AssetManifestValid)
            {
                StartCoroutine(EndOfFrameLoadingFailure(assetLoadProxy, AssetLoadError.ERROR_CODE.ASSET_MANIFEST_INVALID));
                return assetLoadProxy;
            }

            if (assetKeys == null || assetKeys.Count == 0)
            {
                StartCoroutine(EndOfFrameLoadingFailure(assetLoadProxy, AssetLoadError.ERROR_CODE.ASSET_KEY_INVALID));
                return assetLoadProxy;
            }

            activeAssetLoadProxies.Add(assetLoadProxy);
            // The whole list is mapped, including keys without definitions. A key repeated in the
            // list adds this id to that key's list only once.
            MapLoadIdToAssetKeys(loadId, assetKeys);

            for (int i = 0; i < assetKeys.Count; ++i)
            {
                string assetKey = assetKeys[i];
                AssetVO assetVO = GetAssetVO(assetKey);

                if (assetVO == null)
                {
                    StartCoroutine(EndOfFrameLoadingFailure(assetLoadProxy, AssetLoadError.ERROR_CODE.ASSET_DEF_MISSING, assetKey, string.Format("No asset definition available for key: '{0}'!", assetKey)));
                }
                else if (FindAsset(assetKey) == null)
                {
                    assetLoadProxy.RegisterAssetToLoad(assetVO);
                }
            }

            // Nothing left to load happens when every key was already loaded or had no definition.
            // Success is then queued, alongside any definition failures queued above.
            if (assetLoadProxy.AssetsLeftToLoadMap.Count == 0)
            {
                StartCoroutine(EndOfFrameLoadingSuccess(assetLoadProxy));
            }
            else
            {
                // The pending assets are copied into an array before any coroutine starts.
                // StartCoroutine runs each coroutine up to its first yield during the call, so the
                // loop never enumerates AssetsLeftToLoadMap while the proxy is being acted on.
                AssetVO[] assetsToLoad = new AssetVO[assetLoadProxy.AssetsLeftToLoadMap.Values.Count];

                int assetsToLoadIndex = 0;

                foreach (AssetVO assetVO in assetLoadProxy.AssetsLeftToLoadMap.Values)
                {
                    assetsToLoad[assetsToLoadIndex] = assetVO;
                    assetsToLoadIndex++;
                }
                
                for (int i = 0; i < assetsToLoad.Length; ++i)
                {
                    AssetVO assetVO = assetsToLoad[i];

                    if (assetVO.IsResource)
                    {
                        if (useResourcesPseudoSync)
                        {
                            StartCoroutine(LoadAssetFromResourcesPseudoSync(assetVO, assetLoadProxy));
                        }
                        else
                        {
                            StartCoroutine(LoadAssetFromResourcesAsync(assetVO, assetLoadProxy));
                        }
                    }
                    else
                    {
                        StartCoroutine(LoadAssetFromAssetBundleAsync(assetVO, assetLoadProxy));
                    }
                }
            }

            TimerUtils.Record("AssetManager::LoadAssetsAsync:2");
            return assetLoadProxy;
        }

        /// <summary>
        /// Releases one load id's claim on its keys. Example: if key x was loaded under ids 3 and
        /// 5, UnloadAssets(3) leaves [5] and x stays loaded. UnloadAssets(5) then empties the list,
        /// removes the key, unloads the Asset and drops it from assetMap. An unknown or
        /// already-released id only logs a warning.
        /// </summary>
        public void UnloadAssets(int loadId)
        {
            if (!AssetManifestValid)
            {
                LogError("Asset Manifest is missing or invalid!");
                return;
            }

            List<string> assetKeys;

            if (!loadIdToAssetKeysMap.TryGetValue(loadId, out assetKeys))
            {
                LogWarning("Trying to unload assets from an unused asset load id.");
                return;
            }

            // The id is removed before the walk, so a second call with the same id hits the
            // warning above and changes nothing.
            loadIdToAssetKeysMap.Remove(loadId);

            foreach (string assetKey in assetKeys)
            {
                List<int> loadIds;

                if (!assetKeyToLoadIdsMap.TryGetValue(assetKey, out loadIds))
                {
                    LogWarning(string.Format("Asset missing from load handle map: '{0}'", assetKey));
                    continue;
                }

                loadIds.Remove(loadId);

                // The asset is unloaded only when no other load id still references its key.
                if (loadIds.Count == 0)
                {
                    assetKeyToLoadIdsMap.Remove(assetKey);

                    Asset asset;

                    if (assetMap.TryGetValue(assetKey, out asset))
                    {
                        Log(string.Format("Unloading asset: '{0}'", assetKey));
                        asset.Unload();
                        assetMap.Remove(assetKey);
                    }
                    else
                    {
                        Log(string.Format("Trying to unload asset that is not loaded: '{0}'", assetKey));
                    }
                }

                // This definition lookup only logs a warning for keys missing from the manifest.
                // Unloading does not depend on it.
                AssetVO assetVO = GetAssetVO(assetKey);

                if (assetVO == null)
                { 
                    LogWarning(string.Format("Can't find asset def: '{0}'", assetKey));
                    continue;
                }
            }

            Log("Unloading complete");
            // Diagnostic counts logged after each unload, for spotting references that were never
            // released.
            Log(string.Format("Num Load Handles to Asset Keys: '{0}'", loadIdToAssetKeysMap.Count.ToString()));
            Log(string.Format("Num Loaded Assets: '{0}'", assetMap.Count.ToString()));
            Log(string.Format("Num Load Proxies: '{0}'", activeAssetLoadProxies.Count.ToString()));
        }

        /// <summary>
        /// Works only on assets already in assetMap, meaning after a load has finished. It never
        /// starts a load, and returns null with an error when the manifest is invalid or the key is
        /// not loaded.
        /// </summary>
        public T Instantiate<T>(string assetKey) where T : UnityEngine.Object
        {
            if (!AssetManifestValid)
            {
                LogError("Asset Manifest is missing or invalid!");
                return null;
            }

            Asset asset = FindAsset(assetKey);

            if (asset == null)
            {
                LogError("Unable to locate asset with id: {0}", assetKey);
                return null;
            }

            return asset.Instantiate<T>();
        }

        /// <summary>
        /// Same lookup as Instantiate, but reports failure through the return value and logs
        /// warnings instead of errors.
        /// </summary>
        public bool TryInstantiate<T>(string assetKey, out T instantiatedObject) where T : UnityEngine.Object
        {
            instantiatedObject = null;

            if (!AssetManifestValid)
            {
                LogWarning("Asset Manifest is missing or invalid!");
                return false;
            }

            Asset asset = FindAsset(assetKey);

            if (asset == null)
            {
                LogWarning(string.Format("Unable to locate asset with id: {0}", assetKey));
                return false;
            }

            return asset.TryInstantiate(out instantiatedObject);
        }

        /// <summary>
        /// Checks the manifest definitions, not loaded state. HasAsset answers whether the key is
        /// currently loaded.
        /// </summary>
        public bool IsAsset(string assetKey)
        {
            if (!AssetManifestValid)
            {
                LogError("Asset Manifest is missing or invalid!");
                return false;
            }

            return assetManifestVO.Game.Assets.ContainsKey(assetKey);
        }

        /// <summary>
        /// Every load path resolves keys here. A null return logs a warning, and the callers turn
        /// it into ASSET_DEF_MISSING.
        /// </summary>
        public AssetVO GetAssetVO(string assetKey)
        {
            if (!AssetManifestValid)
            {
                LogError("Asset Manifest is missing or invalid!");
                return null;
            }

            if (!assetManifestVO.Game.Assets.ContainsKey(assetKey))
            {
                LogWarning(string.Format("Asset cannot be found: '{0}'", assetKey));
                return null;
            }

            return assetManifestVO.Game.Assets[assetKey];
        }

        /// <summary>
        /// Returns the loaded Asset or null. A null result also covers a valid key that has not
        /// been loaded yet.
        /// </summary>
        public Asset FindAsset(string assetKey)
        {
            if (!AssetManifestValid)
            {
                LogError("Asset Manifest is missing or invalid!");
                return null;
            }

            Asset asset;
            assetMap.TryGetValue(assetKey, out asset);
            return asset;
        }

        /// <summary>
        /// Returns null when the key is not loaded. Otherwise the result of asset.Get&lt;T&gt;() is
        /// returned as is.
        /// </summary>
        public T Get<T>(string assetKey) where T : UnityEngine.Object
        {
            Asset asset = FindAsset(assetKey);
            if (asset == null)
            {
                return null;
            }

            return asset.Get<T>();
        }

        public bool HasAsset(string assetKey)
        {
            return FindAsset(assetKey) != null;
        }

        /// <summary>
        /// Reads the manifest without the AssetManifestValid guard, so it requires a loaded
        /// manifest.
        /// </summary>
        public bool ManifestHasKey(string assetKey)
        {
            return assetManifestVO.Game.Assets.ContainsKey(assetKey);
        }

        public bool TryFindAsset(string assetKey, out Asset asset)
        {
            asset = null;

            if (!AssetManifestValid)
            {
                LogWarning("Asset Manifest is missing or invalid!");
                return false;
            }

            return assetMap.TryGetValue(assetKey, out asset);
        }

        /// <summary>
        /// Returns false both when the key is not loaded and when asset.Get&lt;T&gt;() gives null.
        /// </summary>
        public bool TryGet<T>(string assetKey, out T obj) where T : UnityEngine.Object
        {
            obj = null;
            Asset asset = FindAsset(assetKey);

            if (asset != null)
            {
                obj = asset.Get<T>();
            }

            return obj != null;
        }

        /// <summary>
        /// Scans every active proxy, then removes those whose IsLoaded is true. For each bundle id
        /// in a proxy's AssetBundleReferences, assetLoadStatus ends true only if every proxy seen
        /// referencing that bundle is loaded. Example: loaded P1 and unloaded P2 both referencing b
        /// turn the entry for b from true to false.
        /// </summary>
        private void ProcessActiveLoadProxies()
        {
            Dictionary<string, bool> assetLoadStatus = new Dictionary<string, bool>(); // key = bundles; value = loaded?
            List<AssetLoadProxy> completedLoadProxies = new List<AssetLoadProxy>();

            for (int i = 0; i < activeAssetLoadProxies.Count; ++i)
            {
                AssetLoadProxy assetLoadProxy = activeAssetLoadProxies[i];

                foreach (string bundleId in assetLoadProxy.AssetBundleReferences.Keys)
                {
                    if (assetLoadStatus.ContainsKey(bundleId))
                    {
                        bool loaded = assetLoadStatus[bundleId];

                        if (loaded && !assetLoadProxy.IsLoaded)
                        {
                            assetLoadStatus[bundleId] = false;
                        }
                    }
                    else
                    {
                        assetLoadStatus.Add(bundleId, assetLoadProxy.IsLoaded);
                    }
                }

                if (assetLoadProxy.IsLoaded)
                {
                    completedLoadProxies.Add(assetLoadProxy);
                }
            }

            // Removal happens after the scan so the list is not changed while it is indexed.
            for (int i = 0; i < completedLoadProxies.Count; ++i)
            {
                activeAssetLoadProxies.Remove(completedLoadProxies[i]);
            }
        }

        /// <summary>
        /// Adds at most one Asset per id. If the id is already present, the existing Asset is
        /// returned and the new object is not wrapped.
        /// </summary>
        private Asset CreateAsset(AssetVO assetVO, UnityEngine.Object instantiationObject)
        {
            Asset asset = null;

            if (!assetMap.TryGetValue(assetVO.Id, out asset))
            {
                asset = new Asset(assetVO, instantiationObject);
                assetMap.Add(assetVO.Id, asset);
                return asset;
            }

            return asset;
        }

        /// <summary>
        /// Stores a copy of the key list, so later changes to the caller's list do not affect
        /// unloading. Dictionary.Add would throw on a reused load id, which the static counter
        /// avoids. Example: id 7 with keys [a, a] gives loadIdToAssetKeysMap[7] = [a, a] and
        /// assetKeyToLoadIdsMap[a] = [7].
        /// </summary>
        private void MapLoadIdToAssetKeys(int loadId, List<string> assetKeys)
        {
            loadIdToAssetKeysMap.Add(loadId, new List<string>(assetKeys));

            for (int i = 0; i < assetKeys.Count; ++i)
            {
                string assetKey = assetKeys[i];
                List<int>  loadIds;

                if (assetKeyToLoadIdsMap.TryGetValue(assetKey, out loadIds))
                {
                    if (!loadIds.Contains(loadId))
                    {
                        loadIds.Add(loadId);
                    }
                }
                else
                {
                    assetKeyToLoadIdsMap.Add(assetKey, new List<int>() { loadId } );
                }
            }
        }

        /// <summary>
        /// Loads with the blocking Resources.Load but defers marking until end of frame. The proxy
        /// therefore sees completion at the same point in the frame as the queued callbacks.
        /// </summary>
        private IEnumerator LoadAssetFromResourcesPseudoSync(AssetVO assetVO, AssetLoadProxy assetLoadProxy)
        {
            TimerUtils.Record("PROFILE:LoadAssetFromResourcesPseudoSync:Start:" + assetVO.Id + " " + assetVO.Path);

            if (assetVO == null || assetLoadProxy == null)
            {
                if (assetVO == null)
                {
                    StartCoroutine(EndOfFrameLoadingFailure(assetLoadProxy, AssetLoadError.ERROR_CODE.ASSET_VO_INVALID));
                }

                if (assetLoadProxy == null)
                {
                    StartCoroutine(EndOfFrameLoadingFailure(assetLoadProxy, AssetLoadError.ERROR_CODE.ASSET_LOAD_PROXY_INVALID));
                }   
                
                assetLoadProxy.MarkAssetAsLoaded(assetVO.Id);

                if (assetLoadProxy.IsLoaded)
                {
                    ProcessActiveLoadProxies();
                }
                yield break;
            }

            // This call blocks the frame until the resource is read.
            UnityEngine.Object assetObject = Resources.Load(assetVO.Path);

            TimerUtils.Record("PROFILE:LoadAssetFromResourcesPseudoSync:End:" + assetVO.Id + " " + assetVO.Path);

            if (assetObject != null)
            {
                CreateAsset(assetVO, assetObject);
            }
            else
            {
                // On failure an error is queued, but the asset is still marked loaded below, so
                // the proxy's pending set always shrinks.
                StartCoroutine(EndOfFrameLoadingFailure(assetLoadProxy, AssetLoadError.ERROR_CODE.ASSET_NOT_LOADABLE, assetVO.Id, string.Format("Could not load asset '{0}' from Resources!", assetVO.Id)));
            }

            yield return new WaitForEndOfFrame();

            // Marking happens after the failure has been queued. The proxy then stops waiting on
            // this asset whether or not it loaded.
            assetLoadProxy.MarkAssetAsLoaded(assetVO.Id);
            
            if (assetLoadProxy.IsLoaded)
            {
                ProcessActiveLoadProxies();
            }

            TimerUtils.Record("PROFILE:LoadAssetFromResourcesPseudoSync:End2:" + assetVO.Id + " " + assetVO.Path);
            yield break;
        }

        /// <summary>
        /// Unlike the async paths, this marks the asset loaded only on success. On failure it
        /// returns the error, and the asset stays pending in the proxy.
        /// </summary>
        private AssetLoadError LoadAssetFromResourcesSync(AssetVO assetVO, AssetLoadProxy assetLoadProxy)
        {
            TimerUtils.Record("PROFILE:LoadAssetFromResourcesSync:Start:" + assetVO.Id + " " + assetVO.Path);
            UnityEngine.Object assetObject = Resources.Load(assetVO.Path);

            TimerUtils.Record("PROFILE:LoadAssetFromResourcesSync:End:" + assetVO.Id + " " + assetVO.Path);

            if (assetObject != null)
            {
                CreateAsset(assetVO, assetObject);

                assetLoadProxy.MarkAssetAsLoaded(assetVO.Id);
            }
            else
            {
                return new AssetLoadError(
                    assetLoadProxy.LoadId,
                    (int)AssetLoadError.ERROR_CODE.ASSET_NOT_LOADABLE,
                    assetVO.Id,
                    string.Format("Could not load asset '{0}' from Resources!", assetVO.Id)
                );
            }

            TimerUtils.Record("PROFILE:LoadAssetFromResourcesSync:End2:" + assetVO.Id + " " + assetVO.Path);

            return null;
        }

        /// <summary>
        /// Goes through RequestAssetFromResourcesAsync, so concurrent loads of the same asset id
        /// share one Resources.LoadAsync.
        /// </summary>
        private IEnumerator LoadAssetFromResourcesAsync(AssetVO assetVO, AssetLoadProxy assetLoadProxy)
        {
            TimerUtils.Record("PROFILE:LoadAssetFromResourcesAsync:Start:" + assetVO.Id + " " + assetVO.Path + " " + assetLoadProxy.AssetKeys.Count);
            if (assetVO == null || assetLoadProxy == null)
            {
                if (assetVO == null)
                {
                    StartCoroutine(EndOfFrameLoadingFailure(assetLoadProxy, AssetLoadError.ERROR_CODE.ASSET_VO_INVALID));
                }

                if (assetLoadProxy == null)
                {
                    StartCoroutine(EndOfFrameLoadingFailure(assetLoadProxy, AssetLoadError.ERROR_CODE.ASSET_LOAD_PROXY_INVALID));
                }

                assetLoadProxy.MarkAssetAsLoaded(assetVO.Id);

                if (assetLoadProxy.IsLoaded)
                {
                    ProcessActiveLoadProxies();
                }
                yield break;
            }

            AssetLoadRequest assetRequest = RequestAssetFromResourcesAsync(assetVO);
            // Waits on the shared request, which CompleteAssetLoadRequests sets and completes once
            // the load ends. By then the Asset, if any, is already in assetMap.
            yield return assetRequest;

            // CreateAsset was already done for a non-null result. Only the failure needs handling
            // here.
            if (assetRequest.asset == null)
            {
                StartCoroutine(EndOfFrameLoadingFailure(assetLoadProxy, AssetLoadError.ERROR_CODE.ASSET_NOT_LOADABLE, assetVO.Id, string.Format("Could not load asset '{0}' from Resources!", assetVO.Id)));
            }

            // Marked whether or not the load succeeded, so a multi-asset proxy is not left
            // waiting.
            assetLoadProxy.MarkAssetAsLoaded(assetVO.Id);

            if (assetLoadProxy.IsLoaded)
            {
                ProcessActiveLoadProxies();
            }
        }

        /// <summary>
        /// Same flow as the Resources path, but fetched through the remote loader and shared via
        /// RequestAssetFromBundleAsync.
        /// </summary>
        private IEnumerator LoadAssetFromAssetBundleAsync(AssetVO assetVO, AssetLoadProxy assetLoadProxy)
        {
            // Without a registered loader this fails before any marking, so this asset stays
            // pending in the proxy.
            if (remoteAssetLoader == null)
            {
                StartCoroutine(EndOfFrameLoadingFailure(assetLoadProxy, AssetLoadError.ERROR_CODE.REMOTE_ASSET_LOADER_NOT_REGISTERED));
                yield break;
            }
            

            if (assetVO == null || assetLoadProxy == null)
            {
                if (assetVO == null)
                {
                    StartCoroutine(EndOfFrameLoadingFailure(assetLoadProxy, AssetLoadError.ERROR_CODE.ASSET_VO_INVALID));
                }

                if (assetLoadProxy == null)
                {
                    StartCoroutine(EndOfFrameLoadingFailure(assetLoadProxy, AssetLoadError.ERROR_CODE.ASSET_LOAD_PROXY_INVALID));
                }

                assetLoadProxy.MarkAssetAsLoaded(assetVO.Id);

                if (assetLoadProxy.IsLoaded)
                {
                    ProcessActiveLoadProxies();
                }

                yield break;
            }

            TimerUtils.Record("PROFILE:AssetManager:LoadAssetFromAssetBundleAsync:" + assetVO.Id + " " + assetVO.Path);

            AssetLoadRequest assetRequest = RequestAssetFromBundleAsync(assetVO);
            yield return assetRequest;

            if (assetRequest.asset == null)
            {
                StartCoroutine(EndOfFrameLoadingFailure(assetLoadProxy, AssetLoadError.ERROR_CODE.ASSET_NOT_LOADABLE, assetVO.Id, string.Format("Could not load asset '{0}' from Asset Bundle '{1}'!", assetVO.AssetName, assetVO.BundleId)));
            }

            assetLoadProxy.MarkAssetAsLoaded(assetVO.Id);

            if (assetLoadProxy.IsLoaded)
            {
                ProcessActiveLoadProxies();
            }
        }

        /// <summary>
        /// Waits until the end of the frame before completing, so callers can attach to the
        /// returned proxy first.
        /// </summary>
        public IEnumerator EndOfFrameLoadingSuccess(AssetLoadProxy assetLoadProxy)
        {
            yield return new WaitForEndOfFrame();
            if (assetLoadProxy != null)
            {
                assetLoadProxy.LoadingComplete();
            }
            else
            {
                LogError("AssetLoadProxy is null!");
            }
        }

        /// <summary>
        /// Deferred like the success path. The key, message and log flag pass straight to
        /// DispatchError.
        /// </summary>
        public IEnumerator EndOfFrameLoadingFailure(AssetLoadProxy assetLoadProxy, AssetLoadError.ERROR_CODE code, string assetKey = null, string customMessage = null, bool log = true)
        {
            yield return new WaitForEndOfFrame();
            if (assetLoadProxy != null)
            {
                assetLoadProxy.DispatchError(code, assetKey, customMessage, log);
            }
            else
            {
                LogError("AssetLoadProxy is null!");
            }
        }

        /// <summary>
        /// Used as a guard by nearly every public method. All three levels must be non-null before
        /// the asset dictionary is read.
        /// </summary>
        private bool AssetManifestValid
        {
            get
            {
                return assetManifestVO != null && assetManifestVO.Game != null && assetManifestVO.Game.Assets != null;
            }
        }

        /// <summary>
        /// Runs the preload as a coroutine on this behaviour. Exactly one of the callbacks is
        /// invoked when the request ends or the loader is missing, if that callback is non-null.
        /// </summary>
        public void PreloadAssetBundlesAsync(List<string> bundleIds, Action successCallback, Action<string> failureCallback)
        {
            StartCoroutine(PreloadAssetBundlesAsyncInternal(bundleIds, successCallback, failureCallback));
        }

        private IEnumerator PreloadAssetBundlesAsyncInternal(List<string> bundleIds, Action successCallback, Action<string> failureCallback)
        {
            if (remoteAssetLoader == null)
            {
                if (failureCallback != null)
                {
                    failureCallback("Remote asset loader is not initialized!");
                }
                yield break;
            }

            // The request is disposed after the success or failure callback has run.
            RemoteBundleRequest assetRequest = remoteAssetLoader.PreloadAssetBundlesAsync(bundleIds);
            yield return assetRequest;

            if (assetRequest.isError)
            {
                if (failureCallback != null)
                {
                    failureCallback(assetRequest.error);
                }
            }
            else
            {
                if (successCallback != null)
                {
                    successCallback();
                }
            }

            assetRequest.Dispose();
        }

        /// <summary>
        /// Replaces only the manifest object. Unlike Init, it keeps loaded assets, reference maps
        /// and active proxies.
        /// </summary>
        public void LoadRemoteAssetManifest(string filename, Action successCallback, Action<string> failureCallback)
        {
            StartCoroutine(LoadRemoteAssetManifestInternal(filename, successCallback, failureCallback));
        }

        private IEnumerator LoadRemoteAssetManifestInternal(string filename, Action successCallback, Action<string> failureCallback)
        {
            if (remoteAssetLoader == null)
            {
                if (failureCallback != null)
                {
                    failureCallback("Remote asset loader is not initialized!");
                }
                yield break;
            }

            RemoteAssetManifestRequest manifestRequest = remoteAssetLoader.LoadAssetManifest(filename);
            yield return manifestRequest;

            if (manifestRequest.isError)
            {
                if (failureCallback != null)
                {
                    failureCallback(manifestRequest.error);
                }
            }
            else
            {
                AssetManifestVO newAssetManifestVO = Core.AssetManager.AssetManifestVO.Deserialize(manifestRequest.Data);

                if (newAssetManifestVO == null)
                {
                    LogError("Could not initialize AssetManager with DLC manifest because the json data is null or could not be parsed!");

                    if (failureCallback != null)
                    {
                        failureCallback(manifestRequest.error);
                    }
                }
                else
                {
                    // The old manifest is disposed only after the new one has parsed. A bad
                    // download leaves the current manifest in place.
                    if (assetManifestVO != null)
                    {
                        assetManifestVO.Dispose();
                    }

                    assetManifestVO = newAssetManifestVO;
                    assetManifestVO.CreateDLCMap();

                    if (successCallback != null)
                    {
                        successCallback();
                    }
                }
            }

            manifestRequest.Dispose();
        }

        /// <summary>
        /// Installs a manifest from a local file path the same way LoadRemoteAssetManifestInternal
        /// does. Returns false if the file is absent or does not parse, and the current manifest is
        /// kept in both cases.
        /// </summary>
        public bool TryLoadCachedRemoteAssetManifest(string filename)
        {
            if (!File.Exists(filename))
            {
                return false;
            }

            string manifestData = File.ReadAllText(filename); 
            AssetManifestVO newAssetManifestVO = Core.AssetManager.AssetManifestVO.Deserialize(manifestData);

            if (newAssetManifestVO == null)
            {
                LogError("Could not initialize AssetManager with DLC manifest because the json data is null or could not be parsed!");
                return false;
            }

            if (assetManifestVO != null)
            {
                assetManifestVO.Dispose();
            }

            assetManifestVO = newAssetManifestVO;
            assetManifestVO.CreateDLCMap();
            return true;
        }

        public AssetManifestVO AssetManifestVO
        {
            get { return assetManifestVO; }
        }

        /// <summary>
        /// Deduplicates concurrent loads per asset id. Example: two proxies ask for id "tree" in
        /// one frame. The first finds an empty list, starts LoadResourceAssetAsync and adds R1. The
        /// second only adds R2. When the load ends, both get the same object.
        /// </summary>
        private AssetLoadRequest RequestAssetFromResourcesAsync(AssetVO assetVO)
        {
            List<AssetLoadRequest> requests;

            if (!assetLoadRequests.TryGetValue(assetVO.Id, out requests))
            {
                requests = new List<AssetLoadRequest>();
                assetLoadRequests.Add(assetVO.Id, requests);
            }

            if (requests.Count == 0)
            {
                // Started on MonoBehaviourProxy.Instance rather than this behaviour. The shared
                // load runs apart from the per-proxy coroutines that wait on it.
                MonoBehaviourProxy.Instance.StartCoroutine(LoadResourceAssetAsync(assetVO));
            }

            AssetLoadRequest request = new AssetLoadRequest();
            requests.Add(request);
            return request;
        }

        /// <summary>
        /// Performs the single Resources.LoadAsync for an id and hands the result, null on failure,
        /// to every waiting request.
        /// </summary>
        private IEnumerator LoadResourceAssetAsync(AssetVO assetVO)
        {
            ResourceRequest assetRequest = Resources.LoadAsync(assetVO.Path);
            yield return assetRequest;

            TimerUtils.Record("PROFILE:LoadAssetFromResourcesAsync:End:" + assetVO.Id + " " + assetVO.Path);
            CompleteAssetLoadRequests(assetVO, assetRequest.asset);
        }

        /// <summary>
        /// Same deduplication as RequestAssetFromResourcesAsync, but the shared load goes through
        /// the remote bundle loader.
        /// </summary>
        private AssetLoadRequest RequestAssetFromBundleAsync(AssetVO assetVO)
        {
            List<AssetLoadRequest> requests;

            if (!assetLoadRequests.TryGetValue(assetVO.Id, out requests))
            {
                requests = new List<AssetLoadRequest>();
                assetLoadRequests.Add(assetVO.Id, requests);
            }

            if (requests.Count == 0)
            {
                MonoBehaviourProxy.Instance.StartCoroutine(LoadBundleAssetAsync(assetVO));
            }

            AssetLoadRequest request = new AssetLoadRequest();
            requests.Add(request);
            return request;
        }

        /// <summary>
        /// Relies on remoteAssetLoader still being set when this starts. The remote request is
        /// disposed after its result has been handed off.
        /// </summary>
        private IEnumerator LoadBundleAssetAsync(AssetVO assetVO)
        {
            RemoteAssetRequest assetRequest = remoteAssetLoader.LoadAssetFromAssetBundleAsync(assetVO);
            yield return assetRequest;

            TimerUtils.Record("PROFILE:LoadAssetFromBundleAsync:End:" + assetVO.Id + " " + assetVO.Path);
            CompleteAssetLoadRequests(assetVO, assetRequest.asset);
            assetRequest.Dispose();
        }

        /// <summary>
        /// Creates the Asset before completing the requests, so waiting coroutines find it in
        /// assetMap when they resume. Each request gets the same object, or null on failure.
        /// </summary>
        private void CompleteAssetLoadRequests(AssetVO assetVO, UnityEngine.Object asset)
        {
            if (asset != null)
            {
                CreateAsset(assetVO, asset);
            }

            List<AssetLoadRequest> requests;

            if (assetLoadRequests.TryGetValue(assetVO.Id, out requests))
            {
                foreach (AssetLoadRequest assetRequest in requests)
                {
                    assetRequest.SetAsset(asset);
                    assetRequest.Complete();
                }

                // The entry is removed so that the next request for this id finds no pending list
                // and starts a fresh load.
                requests.Clear();
                assetLoadRequests.Remove(assetVO.Id);
            }
        }
    }
}
