/*
 * Builds rich-text strings from localization templates. The constants are localization keys, and
 * the methods fill a template's {VALUE} and {ICON} placeholders with a formatted timer, or with an
 * amount and a currency icon name.
 */
using System;
using System.Collections.Generic;
using Core.Logging;

namespace Talrora.Utils
{
    public static class RichTextUtils
    {
        public const string   VALUE_ICON                       = "value_icon";

        public const string   ICON_VALUE                       = "icon_value";

        public const string   XP_SOFT_REWARD                     = "xp-soft-reward";

        public const string   START_NOW_VALUE_ICON             = "start-now-value-icon";
        public const string   FINISH_NOW_VALUE_ICON            = "finish-now-value-icon";
        public const string   GET_NOW_VALUE_ICON               = "get-now-value-icon";
        public const string   RUSH_VALUE_ICON                  = "rush-value-icon";
        public const string   TIMER_ICON_VALUE                 = "timer-icon-value";
        private static Dictionary<string, int> aur;

        public static string TimerString(TimeSpan baseTimeSpan)
        {
            // Passes the countdown token itself as the key. With no translation, the key comes
            // back unchanged and its token becomes the two-figure time, e.g. "1d 5h".
            string paddedTimerLLT = LocalizationUtils.Get("(countdown_timer_dynamic_2fig)", baseTimeSpan);

            // The formatted time is substituted for {VALUE} in the timer-icon-value template.
            return LocalizationUtils.Get(TIMER_ICON_VALUE, new Dictionary<string, string>
                                                        {
                                                            { "{VALUE}", paddedTimerLLT },
                                                        }
                                        );
        }

        /// <summary>
        /// "premium" maps to hard-currency-icon and "soft" maps to soft-currency-icon; any other
        /// currencyType, including null, returns an empty string.
        /// </summary>
        public static string GetItNowValueIcon(string currencyType, long amount)
        {
            switch (currencyType)
            {
                case "premium":
                    return LocalizationUtils.Get(GET_NOW_VALUE_ICON, new Dictionary<string, string>
                                                            { { "{ICON}", "hard-currency-icon" }, { "{VALUE}", amount.ToString() } }
                                                            );
                case "soft":
                    return LocalizationUtils.Get(GET_NOW_VALUE_ICON, new Dictionary<string, string>
                                                            { { "{ICON}", "soft-currency-icon" }, { "{VALUE}", amount.ToString() } }
                                                            );
            }

            return string.Empty;
        }
    }
}
