/*
 * Keeps countdowns keyed by any object in one lazily created shared instance. The first Create
 * hooks Tick onto MonoBehaviourProxy's update event, and every Create ticks at once. Each tick
 * measures every countdown against the clock from SetNowCallback, or UTC, and reports when the
 * rounded-up second count changes. A countdown that reaches zero is removed and completed, while
 * DestroyCountdown removes one without completing it.
 */
using System;
using System.Collections.Generic;

namespace Core
{
    /// <summary>
    /// Named countdowns to a end time: each is told the time left when created and then every whole second,
    /// and its completion callback is called (once) when the time is up. "Now" is the clock given by
    /// SetNowCallback (the server time), else the UTC clock. Ticks on MonoBehaviourProxy's Update.
    /// </summary>
    public class CountdownController
    {
        public delegate DateTime NowDelegate();

        public delegate void UpdateTimeDelegate(object key, TimeSpan timeRemaining);

        public delegate void CompleteDelegate(object key);

        private class Countdown
        {
            public DateTime EndTime;
            public UpdateTimeDelegate OnUpdate;
            public CompleteDelegate OnComplete;
            /// <summary>
            /// This starts at long.MinValue, which no real second count equals, so the first tick
            /// always reports.
            /// </summary>
            public long LastSecondsReported;
        }

        private static CountdownController instance;

        private readonly Dictionary<object, Countdown> countdowns = new Dictionary<object, Countdown>();
        private NowDelegate nowCallback;
        private bool ticking;

        public static CountdownController Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new CountdownController();
                }

                return instance;
            }
        }

        public void SetNowCallback(NowDelegate callback)
        {
            nowCallback = callback;
        }

        public static void CreateCountdown(object key, DateTime endTime, UpdateTimeDelegate onUpdate, CompleteDelegate onComplete = null)
        {
            Instance.Create(key, endTime, onUpdate, onComplete);
        }

        public static void DestroyCountdown(object key)
        {
            Instance.countdowns.Remove(key);
        }

        public static bool IsCountdownActive(object key)
        {
            return Instance.countdowns.ContainsKey(key);
        }

        private DateTime Now
        {
            get { return nowCallback != null ? nowCallback() : DateTime.UtcNow; }
        }

        private void Create(object key, DateTime endTime, UpdateTimeDelegate onUpdate, CompleteDelegate onComplete)
        {
            // The indexer replaces any countdown already under the key and drops its callbacks
            // without completing it.
            countdowns[key] = new Countdown { EndTime = endTime, OnUpdate = onUpdate, OnComplete = onComplete, LastSecondsReported = long.MinValue };

            if (!ticking)
            {
                ticking = true;
                MonoBehaviourProxy.Instance.UpdateEvent += Tick;
            }

            // The immediate tick reports the starting time and, when the end time has already
            // passed, completes the countdown before Create returns. It also ticks every other
            // countdown.
            Tick();
        }

        private void Tick()
        {
            DateTime now = Now;

            // Iterating a copy lets callbacks create or destroy countdowns during the tick. The
            // lookup then skips entries that an earlier callback removed or replaced under the
            // same key.
            foreach (KeyValuePair<object, Countdown> entry in new List<KeyValuePair<object, Countdown>>(countdowns))
            {
                Countdown countdown;
                if (!countdowns.TryGetValue(entry.Key, out countdown) || countdown != entry.Value)
                {
                    continue;
                }

                TimeSpan remaining = countdown.EndTime - now;
                if (remaining < TimeSpan.Zero)
                {
                    remaining = TimeSpan.Zero;
                }

                // Rounding up reports 2.3 s left as 3 and 1.9 s as 2, so there is one report per
                // whole-second boundary and 0 comes only when the time is up.
                long seconds = (long)Math.Ceiling(remaining.TotalSeconds);
                if (seconds != countdown.LastSecondsReported)
                {
                    countdown.LastSecondsReported = seconds;
                    if (countdown.OnUpdate != null)
                    {
                        countdown.OnUpdate(entry.Key, remaining);
                    }
                }

                // The check is repeated because OnUpdate may have destroyed or replaced this
                // countdown. Removing it before OnComplete lets the callback create a new
                // countdown under the same key.
                if (remaining == TimeSpan.Zero && countdowns.TryGetValue(entry.Key, out countdown) && countdown == entry.Value)
                {
                    countdowns.Remove(entry.Key);
                    if (countdown.OnComplete != null)
                    {
                        countdown.OnComplete(entry.Key);
                    }
                }
            }
        }
    }
}
