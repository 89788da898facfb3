/*
 * Registers a remote asset loader rooted at the DLC CDN root plus the platform folder, then
 * completes right away.
 */
using System;
using System.IO;
using Core;
using Core.AssetManager;
using Core.AsyncTasks;
using Core.Profiling;
using gs;
using gs.data;
using gs.log;
using Talrora.Managers;
using Talrora.Utils;

namespace Talrora.AsyncTasks
{
    public class RegisterRemoteAssetLoaderTask : AsyncTask
    {
        public RegisterRemoteAssetLoaderTask() : base(null)
        {
        }

        public override void StartTask()
        {
            SessionProfiler.RecordSample(string.Empty);

            string platform = string.Empty;

            platform = "android";

            // For example, a root of "cdn/dlc" gives "cdn/dlc/android". An empty root gives just
            // "android", a case the manifest task treats as offline.
            AssetManager.Instance.RegisterRemoteAssetLoader(new WWWRemoteAssetLoader(Path.Combine(Utils.Environment.Instance.DLCCDNRoot, platform)));
            Complete();
            SessionProfiler.RecordSample(string.Empty);
        }
    }

}
