/*
 * Collects timestamped memory samples between Start and End while the static Enabled flag is set,
 * then writes them to a CSV file under Application.persistentDataPath. Start discards earlier
 * samples and begins recording. RecordSample appends a Sample holding the time, the total managed
 * memory after a forced collection, and a stack trace. End adds a final sample, works out each
 * sample's calling method and default id, writes one row per sample plus the total time spent
 * taking samples, and stops recording. All state is static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;

namespace Core.Profiling
{
    /// <summary>
    /// Records all samples during an entire application session.
    /// Allows logging at any level of granularity.
    /// End result is a report that details all the samples that were taken.
    /// </summary>
    public static class SessionProfiler
    {
        #region Inner Classes

        /// <summary>
        /// Start time is captured at construction; LoadDuration only measures the load after
        /// CompleteLoad has set the end time, and before that it subtracts from the default
        /// DateTime.
        /// </summary>
        public class AssetLoadTime
        {
            public readonly int LoadId;
            public readonly string AssetKey;
            public readonly DateTime LoadStartTime = DateTime.Now;
            private DateTime loadEndTime;
            public AssetLoadTime(int loadId, string assetKey)
            {
                this.LoadId = loadId;
                this.AssetKey = assetKey;
            }

            public void CompleteLoad()
            {
                loadEndTime = DateTime.Now;
            }

            public TimeSpan LoadDuration
            {
                get
                {
                    return loadEndTime - LoadStartTime;
                }
            }
        }

        public class Sample
        {
            public readonly string Id;
            public readonly DateTime Time = DateTime.Now;
            public readonly long Memory;
            public readonly StackTrace StackTrace;

            public Sample(string id)
            {
                this.Id = id;
                // Passing true forces a garbage collection before reading, so the figure reflects
                // live memory but each sample costs a collection; RecordSample times this
                // overhead.
                Memory = GC.GetTotalMemory(true);
                // File name and line number are captured only when GetFileTrackingInfo is true;
                // otherwise End writes 0 for the line and an empty file column.
                StackTrace = new StackTrace(GetFileTrackingInfo);
            }
        }

        #endregion

        /// <summary>
        /// Master switch checked by Start, RecordSample and End; when false they return
        /// immediately.
        /// </summary>
        public static bool Enabled = false;
        public static bool GetFileTrackingInfo = false;
        private static bool recording = false;
        private static DateTime startTime;
        /// <summary>
        /// Sum of the time spent inside RecordSample, written at the end of the CSV so the
        /// profiler's own cost can be told apart from the measured intervals.
        /// </summary>
        private static TimeSpan accumulatedSampleTime = new TimeSpan();
        private static Dictionary<int, Dictionary<string, AssetLoadTime>> assetProxyLoadTimeMap = new Dictionary<int, Dictionary<string, AssetLoadTime>>();
        private static List<Sample> samples = new List<Sample>();
        private static Dictionary<string, int> callCountMap = new Dictionary<string, int>();

        /// <summary>
        /// Used to record the start of a profiling session.
        /// </summary>
        public static void Start()
        {
            if (!Enabled)
                return;

            // A second Start while recording is ignored, so the samples already taken are kept
            // rather than reset.
            if (recording)
            {
                return;
            }

            samples = new List<Sample>();
            callCountMap = new Dictionary<string, int>();
            recording = true;

            startTime = DateTime.Now;
            accumulatedSampleTime = new TimeSpan();

            RecordSample("Start");
        }

        /// <summary>
        /// Records an individual sample.
        /// If no id (or an empty string) is passed in stacktrace info is used to determine the id.
        /// </summary>
        public static void RecordSample(string id = "")
        {
            if (!Enabled)
                return;

            // Samples requested before Start or after End are dropped.
            if (!recording)
            {
                return;
            }

            // Used to track how much overhead is being added between samples
            DateTime timingStart = DateTime.Now;

            Sample sample = new Sample(id);
            samples.Add(sample);

            accumulatedSampleTime = accumulatedSampleTime.Add(DateTime.Now - timingStart);
        }

        public static void RecordAssetLoad(int loadId, string assetKey)
        {
            Dictionary<string, AssetLoadTime> assetMap = null;
            if (!assetProxyLoadTimeMap.TryGetValue(loadId, out assetMap))
            {
                assetMap = new Dictionary<string, AssetLoadTime>();
                assetProxyLoadTimeMap.Add(loadId, assetMap);
            }
        }

        /// <summary>
        /// Cleans up recording of a profiling session.
        /// </summary>
        public static void End()
        {
            if (!Enabled)
                return;

            // The final sample is recorded before writing so it appears as the last row; recording
            // must still be active for it to be kept.
            RecordSample("End");

            string csvHeader = "id, timestamp (s), elapsed (s), memory (in MB), method, line, file";
            string sessionPath = Path.Combine(Application.persistentDataPath, "profile_session.csv");

            using (StreamWriter streamWriter = new StreamWriter(sessionPath))
            {
                streamWriter.WriteLine(csvHeader);
                DateTime lastSampleTime = startTime;
                foreach (Sample sample in samples)
                {
                    // Frame 0 is the Sample constructor and frame 1 is RecordSample, so frame 2 is
                    // the method that asked for the sample; for the Start and End rows that is
                    // Start or End itself.
                    StackFrame callingSite = sample.StackTrace.GetFrame(2);

                    string rootId = callingSite.GetMethod().DeclaringType.Name + ":" + callingSite.GetMethod().Name;

                    string sampleId = sample.Id;
                    // Unnamed samples get an id of Type:Method plus a per-site counter; the first
                    // from a site gets suffix 0 and the next gets 1, because callCount is 0 when
                    // the key is first added and the entry is then overwritten with 1.
                    if (string.IsNullOrEmpty(sampleId))
                    {
                        int callCount;
                        if (!callCountMap.TryGetValue(rootId, out callCount))
                        {
                            callCountMap.Add(rootId, 1);
                        }

                        sampleId = rootId + "_" + callCount;
                        callCountMap[rootId] = callCount + 1;
                    }

                    // Columns are the time since Start, the time since the previous sample (the
                    // first row measures from startTime), and memory in MB, e.g. 52,428,800 bytes
                    // / 1024 / 1024 = 50.000.
                    streamWriter.WriteLine(
                        "{0}, {1}, {2}, {3}, {4}, {5}, {6}",
                        sampleId,
                        (sample.Time - startTime).TotalSeconds.ToString("N2"),
                        (sample.Time - lastSampleTime).TotalSeconds.ToString("N2"),
                        ((float)sample.Memory / 1024f / 1024f).ToString("N3"),
                        rootId,
                        callingSite.GetFileLineNumber(),
                        callingSite.GetFileName());

                    lastSampleTime = sample.Time;
                }

                streamWriter.WriteLine();
                streamWriter.WriteLine("Total accumulated time = " + accumulatedSampleTime.TotalSeconds);
            }

            // Clearing samples and the recording flag means a new Start is needed before further
            // samples are accepted.
            samples = null;
            recording = false;
        }
    }
}
