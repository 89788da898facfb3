/*
 * Gets the remote asset manifest and preloads the required asset bundles.
 * LoadRemoteAssetManifestTask completes without doing anything when no DLC CDN is configured, and
 * raises an error if no remote loader is registered. Otherwise it reads the manifest filename from
 * config and uses a cached copy when the filename matches the one recorded in PlayerPrefs and that
 * copy loads. If not, it downloads the manifest, replaces the cache directory with it and records
 * the new filename. LoadRemoteBlockingAssetsTask reports the outcome of preloading the required
 * bundles.
 */
using System.IO;
using System.Linq;
using System.Text;
using Core;
using Core.AssetManager;
using Core.AsyncTasks;
using gs;
using gs.data;
using gs.log;
using gs.util;
using Talrora.Managers;
using Talrora.Utils;
using UnityEngine;


namespace Talrora.AsyncTasks
{
	public class LoadRemoteAssetManifestTask : AsyncTask
	{
        private const string OTA_MANIFEST_KEY_FORMAT = "ota.ota-manifest-{0}";
        private const string LAST_REMOTE_ASSET_MANIFEST_FILE = "last-remote-asset-manifest-file";
        private const int NO_REMOTE_ASSET_LOADER_ERROR_CODE = 3;

        public const string CACHED_REMOTE_ASSET_MANIFEST_DIR = "manifests/";

        /// <summary>
        /// Set in LoadManifest and read again in HandleLoadComplete, which uses it to name the
        /// cached file.
        /// </summary>
        private string manifestFilename;

	    public LoadRemoteAssetManifestTask() : base(null)
		{
		}

        private static gs.log.Logger logger = LoggerFactory.GetLogger<LoadRemoteAssetManifestTask>();

        public override void StartTask()
		{
            LoadManifest();
		}


        private void LoadManifest()
        {
            if (string.IsNullOrEmpty(Utils.Environment.Instance.DLCCDNRoot))
            {
                logger.Info("No DLC CDN (offline): keeping the built-in asset manifest.");
                Complete();
                return;
            }

            // The loader is registered by RegisterRemoteAssetLoaderTask, so that task has to run
            // before this one.
            if (AssetManager.Instance.RemoteAssetLoader == null)
            {
                AsyncTaskError = new AsyncTaskError("There is no RemoteAssetLoader registered with the AssetManager",
                    NO_REMOTE_ASSET_LOADER_ERROR_CODE);
                Error();
                return;
            }

            // The manifest VO is CDN-path specific.
            string platform = string.Empty;
            // The config key here becomes "ota.ota-manifest-android".
            platform = string.Format(OTA_MANIFEST_KEY_FORMAT, "android");

            manifestFilename = Data.Opt(TalroraDataManager.Config, platform, string.Empty);
            if (string.IsNullOrEmpty(manifestFilename))
            {
                HandleLoadError("Remote Asset Manifest filename was null or empty!");
                return;
            }

            // See if we have a cached manifest for the filename provided.
            string lastManifestFile = string.Empty;
            if (PlayerPrefs.HasKey(LAST_REMOTE_ASSET_MANIFEST_FILE))
            {
                lastManifestFile = PlayerPrefs.GetString(LAST_REMOTE_ASSET_MANIFEST_FILE);
            }

            // The && short-circuits, so the cache is tried only when the configured filename
            // equals the recorded one; a failed cache load falls through to the download.
            if (manifestFilename == lastManifestFile && TryLoadCachedManifest(manifestFilename))
            {
                Complete();
            }
            else
            {
                // The cached manifest wasn't found or was the wrong one. Load it from the server.
                AssetManager.Instance.LoadRemoteAssetManifest(manifestFilename, HandleLoadComplete, HandleLoadError);
            }
        }

        private void HandleLoadComplete()
        {
            string cacheDir = Path.Combine(Application.persistentDataPath, CACHED_REMOTE_ASSET_MANIFEST_DIR);
            if (Directory.Exists(cacheDir))
            {
                // The whole directory is wiped, so only the newest manifest stays cached.
                Directory.Delete(cacheDir, true);
            }

            Directory.CreateDirectory(cacheDir);

            string filePath = Path.Combine(cacheDir, manifestFilename);
            string output = AssetManifestVO.Serialize(AssetManager.Instance.AssetManifestVO);
            File.WriteAllText(filePath, output);

            // The filename is recorded only after the file is written, so if the write throws, no
            // stale name points at a missing file.
            PlayerPrefs.SetString(LAST_REMOTE_ASSET_MANIFEST_FILE, manifestFilename);

            Complete();
        }

        private void HandleLoadError(string error)
        {
            logger.Error(error);
            AsyncTaskError = new AsyncTaskError(error, (int) AsyncTaskError.ErrorType.LOAD);
            Error();
        }

        /// <summary>
        /// The cached file is looked up by name under persistentDataPath plus
        /// CACHED_REMOTE_ASSET_MANIFEST_DIR, the same path HandleLoadComplete writes.
        /// </summary>
        private bool TryLoadCachedManifest(string filename)
        {
            // Get the cached directory path
            string cacheDir = Path.Combine(Application.persistentDataPath, CACHED_REMOTE_ASSET_MANIFEST_DIR);

            // Get the file path to the cached manifest
            string filePath = Path.Combine(cacheDir, filename);

            return AssetManager.Instance.TryLoadCachedRemoteAssetManifest(filePath);
        }
    }

    public class LoadRemoteBlockingAssetsTask : AsyncTask
    {
        public LoadRemoteBlockingAssetsTask() : base(null)
        {
        }

        private static gs.log.Logger logger = LoggerFactory.GetLogger<LoadRemoteBlockingAssetsTask>();

        public override void StartTask()
        {
            // The task's own Complete is passed as the success callback, and failures are logged
            // and turned into LOAD-type errors.
            AssetBundleUtils.PreloadRequiredAssetBundles(Complete, HandleLoadError, true);
        }
        
        private void HandleLoadError(string error)
        {
            logger.Error(error);
            AsyncTaskError = new AsyncTaskError(error, (int)AsyncTaskError.ErrorType.LOAD);
            Error();
        }
    }
}
