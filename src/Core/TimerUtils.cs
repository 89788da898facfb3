using System.Diagnostics;
using Core.Profiling;

namespace Core
{
    /// <summary>Profiling marks: Record adds a sample to the session profile, Mark also logs the time since start and since the last mark.</summary>
    public static class TimerUtils
    {
        private static readonly Stopwatch stopwatch = Stopwatch.StartNew();
        private static long lastMarkMs;

        public static void Record(string label)
        {
            SessionProfiler.RecordSample(label);
        }

        public static void Mark(string label)
        {
            long nowMs = stopwatch.ElapsedMilliseconds;
            SessionProfiler.RecordSample(label);
            Logger.Log("TimerUtils", string.Format("{0}: {1} ms since start, {2} ms since last mark", label, nowMs, nowMs - lastMarkMs));
            lastMarkMs = nowMs;
        }
    }
}
