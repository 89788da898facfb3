/*
 * Wraps I2 Localization lookups with placeholder substitution, pluralised key selection and
 * countdown formatting. Every public lookup funnels into Get(key, replacements), which returns the
 * key itself when no translation exists. The time-aware overload then finds countdown tokens in
 * the text and replaces each occurrence with the remaining time, formatted by the function
 * registered for that token. Each formatter replaces only the first occurrence of its token,
 * through ReplaceFirst.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Logging;
using gs.log;
using Talrora.Managers;
using UnityEngine;

namespace Talrora.Utils
{
    /// <summary>
    /// Various utilities for localization
    /// </summary>
    public static class LocalizationUtils
    {

        #region Constants

        public const string COUNTDOWN_DYNAMIC             = "(countdown_timer_dynamic)";
        public const string COUNTDOWN_DYNAMIC_EXPLICIT    = "(countdown_timer_dynamic_explicit)";
        public const string COUNTDOWN_DYNAMIC_2FIG        = "(countdown_timer_dynamic_2fig)";
        public const string COUNTDOWN_DYNAMIC_2FIG_TRIM   = "(countdown_timer_dynamic_2fig_trim)";

        #endregion


        /// <summary>
        /// Converts a key to value and runs replacement operations
        /// </summary>
        /// <param name="key">key in the LLT</param>
        public static string Get(string key, Dictionary<string, string> replacements = null)
        {
            // A missing or empty translation returns the key unchanged and skips the replacements.
            // Otherwise, every occurrence of each replacement key is replaced, in dictionary
            // enumeration order, e.g. "Have {N}" with {N}=3 gives "Have 3".
            string value = global::I2.Loc.ScriptLocalization.Get(key);

            if (string.IsNullOrEmpty(value))
            {
                return key;
            }

            if (replacements != null)
            {
                foreach (string replacementString in replacements.Keys)
                {
                    value = value.Replace(replacementString, replacements[replacementString]);
                }
            }

            return value;
        }

        public static bool Has(string key)
        {
            string value = global::I2.Loc.ScriptLocalization.Get(key);
            return !string.IsNullOrEmpty(value);
        }

        #region Functions for Processing Strings

        /// <summary>
        /// Maps each token to its formatter. No token is a substring of another, because each one
        /// ends with a closing parenthesis, so a match always selects the correct formatter.
        /// </summary>
        private static readonly IDictionary<string, Func<string, TimeSpan, string, string>> COUNTDOWN_FUNCS = new Dictionary<string, Func<string, TimeSpan, string, string>>()
        {
            {COUNTDOWN_DYNAMIC            , ReplaceCountdownDynamic },
            {COUNTDOWN_DYNAMIC_EXPLICIT   , ReplaceCountdownDynamicExplicit },
            {COUNTDOWN_DYNAMIC_2FIG       , ReplaceCountdownDynamic2Fig },
            {COUNTDOWN_DYNAMIC_2FIG_TRIM  , ReplaceCountdownDynamic2FigTrim },
        };
        /// <summary>
        /// Similar to Get except formats for time
        /// </summary>
        public static string Get(string key, TimeSpan timeRemaining, Dictionary<string, string> replacements = null)
        {
            // From here on, key holds the translated text rather than the lookup key.
            key = Get(key, replacements);

            // Each pass replaces one token occurrence, so repeated or mixed tokens are handled one
            // at a time until none remain.
            while (COUNTDOWN_FUNCS.Any(funcKvp => key.Contains(funcKvp.Key)))
            {
                KeyValuePair<string, Func<string, TimeSpan, string, string>> countdownFunc = COUNTDOWN_FUNCS.First(funcKvp => key.Contains(funcKvp.Key));
                key = countdownFunc.Value(key, timeRemaining, countdownFunc.Key);
            }

            return key;
        }

        /// <summary>
        /// Picks the singular key only for quantity 1; 0 and every other value use the plural. E.g.
        /// prefix "coin" with postfixes one/many/other and quantity 3 looks up "coin-many", falling
        /// back to "coin-other" if that key has no translation; the fallback key is not itself
        /// checked.
        /// </summary>
        public static string Get(int quantity, string keyPrefix,
                                 string singularPostfix, string pluralPostfix,
                                 string defaultPostfix,
                                 Dictionary<string, string> replacements = null)
        {
            string lookup = string.Empty;

            if (quantity == 1)
            {
                lookup = string.Format("{0}-{1}", keyPrefix, singularPostfix);
            }
            else
            {
                lookup = string.Format("{0}-{1}", keyPrefix, pluralPostfix);
            }

            if (!Has(lookup))
            {
                lookup = string.Format("{0}-{1}", keyPrefix, defaultPostfix);
            }

            return Get(lookup, replacements);
        }

        /// <summary>
        /// Shows every unit from the largest non-zero one down to seconds: 1d 2h 0m 5s gives "1d 2h
        /// 0m 5s", 3 minutes 7 seconds gives "3m 7s", and zero gives "0s".
        /// </summary>
        public static string ReplaceCountdownDynamic(string value, TimeSpan timeSpan, string replacementString)
        {
            if (timeSpan.Days > 0)
            {
                return ReplaceFirst(value, replacementString, string.Format("{0:0}d {1:0}h {2:0}m {3:0}s", timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds));
            }
            if (timeSpan.Hours > 0)
            {
                return ReplaceFirst(value, replacementString, string.Format("{0:0}h {1:0}m {2:0}s", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds));
            }
            if (timeSpan.Minutes > 0)
            {
                return ReplaceFirst(value, replacementString, string.Format("{0:0}m {1:0}s", timeSpan.Minutes, timeSpan.Seconds));
            }
            return ReplaceFirst(value, replacementString, string.Format("{0:0}s", timeSpan.Seconds));
        }

        /// <summary>
        /// Shows only the largest non-zero unit, followed by a trailing space, e.g. 2h 45m gives
        /// "2h ". replacement is still empty at the last branch, so a zero span gives "0s ".
        /// </summary>
        public static string ReplaceCountdownDynamicExplicit(string value, TimeSpan timeSpan, string replacementString)
        {
            string replacement = string.Empty;

            if (timeSpan.Days > 0)
            {
                replacement += string.Format("{0:0}d ", timeSpan.Days);
            }
            else if (timeSpan.Hours > 0)
            {
                replacement += string.Format("{0:0}h ", timeSpan.Hours);
            }
            else if (timeSpan.Minutes > 0)
            {
                replacement += string.Format("{0:0}m ", timeSpan.Minutes);
            }
            else if (timeSpan.Seconds > 0 || string.IsNullOrEmpty(replacement))
            {
                replacement += string.Format("{0:0}s ", timeSpan.Seconds);
            }

            return ReplaceFirst(value, replacementString, replacement);
        }

        /// <summary>
        /// Shows the two largest units, starting from the largest non-zero one, e.g. 1d 5h 30m
        /// gives "1d 5h" and 45s gives "45s".
        /// </summary>
        public static string ReplaceCountdownDynamic2Fig(string value, TimeSpan timeSpan, string replacementString)
        {
            if (timeSpan.Days > 0)
            {
                return ReplaceFirst(value, replacementString, string.Format("{0:0}d {1:0}h", timeSpan.Days, timeSpan.Hours));
            }
            if (timeSpan.Hours > 0)
            {
                return ReplaceFirst(value, replacementString, string.Format("{0:0}h {1:0}m", timeSpan.Hours, timeSpan.Minutes));
            }

            return timeSpan.Minutes > 0 ? ReplaceFirst(value, replacementString, string.Format("{0:0}m {1:0}s", timeSpan.Minutes, timeSpan.Seconds)) : ReplaceFirst(value, replacementString, string.Format("{0:0}s", timeSpan.Seconds));
        }

        /// <summary>
        /// Same as the two-figure form, but drops a zero second unit, e.g. 2d 0h gives "2d" while
        /// 1h 5m gives "1h 5m".
        /// </summary>
        public static string ReplaceCountdownDynamic2FigTrim(string value, TimeSpan timeSpan, string replacementString)
        {
            if (timeSpan.Days > 0)
            {
                return ReplaceFirst(value, replacementString, string.Format(timeSpan.Hours > 0 ? "{0:0}d {1:0}h" : "{0:0}d", timeSpan.Days, timeSpan.Hours));
            }
            if (timeSpan.Hours > 0)
            {
                return ReplaceFirst(value, replacementString, string.Format(timeSpan.Minutes > 0 ? "{0:0}h {1:0}m" : "{0:0}h", timeSpan.Hours, timeSpan.Minutes));
            }
            if (timeSpan.Minutes > 0)
            {
                return ReplaceFirst(value, replacementString, string.Format(timeSpan.Seconds > 0 ? "{0:0}m {1:0}s" : "{0:0}m", timeSpan.Minutes, timeSpan.Seconds));
            }
            return ReplaceFirst(value, replacementString, string.Format("{0:0}s", timeSpan.Seconds));
        }

        /// <summary>
        /// Replaces only the first match, found with an invariant-culture comparison; text without
        /// a match comes back unchanged, e.g. "a-b-b" with b replaced by c gives "a-c-b".
        /// </summary>
        public static string ReplaceFirst(string text, string search, string replace)
        {
            int pos = text.IndexOf(search, System.StringComparison.InvariantCulture);
            if (pos < 0)
            {
                return text;
            }
            return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
        }


        /// <summary>
        /// Here value is a localization key. Its translation gets {NUMERATOR} and {DENOMINATOR}
        /// substituted, e.g. "{NUMERATOR}/{DENOMINATOR}" with 3 and 5 gives "3/5".
        /// </summary>
        public static string Get(string value, string numerator, string denominator)
        {
            return Get(value,  new Dictionary<string, string>()
                                        {
                                            { "{NUMERATOR}",   numerator },
                                            { "{DENOMINATOR}", denominator }
                                        }
                      );
        }

        #endregion

    }
}
