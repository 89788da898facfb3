/*
 * Converts between duration text such as "1h30m" and a TimeSpan or whole seconds. Parsing adds up
 * every number-and-unit part the regex finds. Formatting turns the total back into text, using
 * days as the largest unit.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Core
{
    /// <summary>
    /// Durations written as in the config: numbers with a unit, w(eeks), d(ays), h(ours), m(inutes), s(econds),
    /// e.g. "40w", "1h30m", "90s"; a bare number is seconds.
    /// </summary>
    public static class TimeUtils
    {
        /// <summary>
        /// Each match is a number, optionally with decimals, followed by an optional unit letter.
        /// Text between matches is skipped, and a number with no unit letter counts as seconds.
        /// </summary>
        private static readonly Regex PartRegex = new Regex(@"(\d+(?:\.\d+)?)\s*([wdhms]?)", RegexOptions.IgnoreCase);

        public static int FormattedTimeToSeconds(string formattedTime)
        {
            // Fractions of a second are truncated by the cast, so "1.5s" gives 1.
            return (int)FormattedTimeToTimeSpan(formattedTime).TotalSeconds;
        }

        public static TimeSpan FormattedTimeToTimeSpan(string formattedTime)
        {
            double seconds = 0;

            if (!string.IsNullOrEmpty(formattedTime))
            {
                foreach (Match match in PartRegex.Matches(formattedTime))
                {
                    double value = double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                    // Units match in either case; for example "1h30m" adds 3600 and then 1800, for
                    // 5400 seconds.
                    switch (match.Groups[2].Value.ToLowerInvariant())
                    {
                        case "w": seconds += value * 604800; break;
                        case "d": seconds += value * 86400; break;
                        case "h": seconds += value * 3600; break;
                        case "m": seconds += value * 60; break;
                        default: seconds += value; break;
                    }
                }
            }

            return TimeSpan.FromSeconds(seconds);
        }

        public static string TimeSpanToFormattedTime(TimeSpan timeSpan)
        {
            StringBuilder builder = new StringBuilder();
            // Sub-second parts are dropped and weeks are never written. So 40w (24192000 s) comes
            // out as "280d", 5400 s as "1h30m", and zero or a negative span as "0s".
            long total = (long)timeSpan.TotalSeconds;

            Append(builder, total / 86400, "d");
            Append(builder, (total % 86400) / 3600, "h");
            Append(builder, (total % 3600) / 60, "m");
            Append(builder, total % 60, "s");

            return builder.Length > 0 ? builder.ToString() : "0s";
        }

        private static void Append(StringBuilder builder, long value, string unit)
        {
            if (value > 0)
            {
                builder.Append(value).Append(unit);
            }
        }
    }
}
