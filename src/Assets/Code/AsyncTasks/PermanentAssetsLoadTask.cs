/*
 * Loads a fixed list of assets through the AssetManager at startup and completes once they are in.
 * A load failure becomes a LOAD-type task error that names the code, key and message reported by
 * the loader. The list currently holds the error-handling UI panel that GSInitAsyncTask
 * instantiates when storage runs low.
 */
using System;
using System.Linq;
using Core.AssetManager;
using Core.AsyncTasks;
using gs;
using gs.log;

namespace Talrora.AsyncTasks
{
    public class PermanentAssetsLoadTask : AsyncTask
    {
        public PermanentAssetsLoadTask() : base(null)
        {
        }

        private static readonly string[] PERMANENT_ASSET_IDS =
        {
            "ErrorHandlingUI"
        };

        private static readonly Logger logger = LoggerFactory.GetLogger<PermanentAssetsLoadTask>();

        public override void StartTask()
        {
            AssetManager.Instance.LoadAssetsAsync(PERMANENT_ASSET_IDS.ToList(), OnAssetsLoadSuccess, OnAssetsLoadFailure, false);
        }

        public override void StopTask()
        {
            // Stopping is refused with an exception, so this task must be allowed to run until it
            // completes or errors.
            throw new InvalidOperationException("Cannot stop a PermanentAssetsLoadTask");
        }

        private void OnAssetsLoadSuccess(AssetLoadProxy proxy)
        {
            logger.Info("Loaded permanent assets: " + string.Join(", ", PERMANENT_ASSET_IDS));
            Complete();
        }

        private void OnAssetsLoadFailure(AssetLoadError error)
        {
            string message = string.Format("Failed to load permanent assets; error code: {0}, asset key: {1}, message: {2}",
                error.Code, error.AssetKey, error.Message);
            AsyncTaskError = new AsyncTaskError(message,
                (int) AsyncTaskError.ErrorType.LOAD,"error-missing-required-assets");
            Error();
        }
    }
}
