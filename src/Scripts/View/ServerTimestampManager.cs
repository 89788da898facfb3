/*
 * Estimates the current server time. Update stores a server timestamp together with the local UTC
 * moment it arrived. Now then adds the local time elapsed since then plus an adjustable offset in
 * seconds. Update also points CountdownController at GetNow, and GetDuration formats elapsed time
 * as days and hours.
 */
using UnityEngine;
using System;
using Core;
using gs.log;
using gs;
using gs.data;
using Talrora.DataModel;
using Talrora.UI;
using Talrora.GameStates;
using Talrora.GameStates.World;

namespace Talrora.Managers
{
    public static class ServerTimestampManager
    {
        /// <summary>
        /// serverTime and localTime form a pair that only the Now setter writes, always together.
        /// </summary>
        static DateTime serverTime;
        static DateTime localTime;

        public static void Update(long serverTimestamp)
        {
            // Going through the Now setter records the local arrival time as well.
            Now = DateUtils.FromTimestamp(serverTimestamp);

            CountdownController.Instance.SetNowCallback(new CountdownController.NowDelegate(GetNow));
        }

        public static string GetDuration(long timestamp)
        {
            // Only the Days and Hours parts are used, so minutes are dropped. 26 hours gives "1d
            // 2h". Exactly 2 days gives "2d " with a trailing space.
            TimeSpan duration = Now - DateUtils.FromTimestamp(timestamp);
            int hours = duration.Hours;
            int days = duration.Days;

            // Under an hour, including a timestamp up to an hour in the future, shows "1h". A gap
            // of an hour or more into the future has negative parts and returns an empty string.
            if (hours == 0 && days == 0) {
                hours = 1;                // always at least an hour
            }

            string ret = (days >= 1 ? days+"d ":string.Empty) + (hours >= 1 ? hours+"h":string.Empty);

            return ret;
        }

        public static long ServerTimestamp
        {
            // Returns the last received server time, without elapsed time or offset.
            get { return DateUtils.ToTimestamp(serverTime); }
        }

        public static DateTime Now
        {
            // If 12:00:00 was received and 90 local seconds have passed, with an offset of 0, this
            // returns 12:01:30.
            get { return serverTime.Add(DateTime.UtcNow.Subtract(localTime)).AddSeconds(timeOffsetSeconds); }
            set { serverTime = value; localTime = DateTime.UtcNow; }
        }

        public static DateTime NowLocal
        {
            get { return Now.ToLocalTime(); }
        }

        public static DateTime GetNow()
        {
            return Now;
        }

        public static long NowTimestamp
        {
            get { return DateUtils.ToTimestamp(Now); }
        }

        public static long NowLocalTimestamp
        {
            get { return DateUtils.ToTimestamp(NowLocal); }
        }

        /// <summary>
        /// Added only to Now and the values built on it, never to ServerTimestamp.
        /// </summary>
        static int timeOffsetSeconds = 0;
        public static int TimeOffsetSeconds
        {
            get { return timeOffsetSeconds; }
            set { timeOffsetSeconds = value; }
        }
    }

}
