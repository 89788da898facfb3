using System;

namespace Core
{
    /// <summary>Conversions between UTC DateTimes and Unix timestamps in seconds or milliseconds.</summary>
    public static class DateUtils
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>Seconds since the epoch now; <paramref name="utc"/> false counts the local clock time instead.</summary>
        public static long GetTimestamp(bool utc = true)
        {
            return ToTimestamp(utc ? DateTime.UtcNow : DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Utc));
        }

        public static long GetTimestampMS()
        {
            return ToTimestampMS(DateTime.UtcNow);
        }

        public static DateTime FromTimestamp(long timestamp)
        {
            return Epoch.AddSeconds(timestamp);
        }

        public static DateTime FromTimestampMS(long timestampMS)
        {
            return Epoch.AddMilliseconds(timestampMS);
        }

        /// <summary>A timestamp in milliseconds read from data (any number type).</summary>
        public static DateTime FromTimestampMS(object timestampMS)
        {
            return FromTimestampMS(Convert.ToInt64(timestampMS));
        }

        public static long ToTimestamp(DateTime dateTime)
        {
            return (long)(ToUtc(dateTime) - Epoch).TotalSeconds;
        }

        public static long ToTimestampMS(DateTime dateTime)
        {
            return (long)(ToUtc(dateTime) - Epoch).TotalMilliseconds;
        }

        private static DateTime ToUtc(DateTime dateTime)
        {
            return dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : dateTime;
        }
    }
}
