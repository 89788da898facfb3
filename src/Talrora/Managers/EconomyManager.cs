/*
 * Prices premium-currency purchases from curves loaded out of config. One curve gives the cost to
 * rush a timer from the seconds still remaining, scaled by a per-category multiplier. The other
 * gives the cost of covering a soft-currency shortfall, as a share of a given premium price.
 * `LoadDefs` fills the shared static curves and multiplier map, and `Dispose` empties them. Until
 * `LoadDefs` has run, both cost methods log a warning and return 0.
 */
using UnityEngine;
using System.Collections.Generic;
using Talrora.DataModel;
using gs;
using gs.data;

namespace Talrora.Managers
{
    public class EconomyManager
    {
        public const int DEFAULT_PREMIUM_CURRENCY_AMOUNT = 1;

        private static gs.log.Logger logger  = LoggerFactory.GetLogger<Utils.DefaultLogger>();

        /// <summary>
        /// Keyed by each multiplier def's Id, which is built from a key of the
        /// "rushcurvemultipliers" config object; only the keys of that object are read here.
        /// </summary>
        private static Dictionary<string, RushCurveMultiplierDef> rushCurveMultiplierDefMap = new Dictionary<string, RushCurveMultiplierDef>();
        private static RushCurveDef rushCurveDef;
        private static SoftCurrencyConversionCurveDef softCurrencyConversionCurveDef;

        public static void LoadDefs()
        {
            // Clearing first lets `LoadDefs` run again without `Dictionary.Add` throwing on keys
            // that are already present.
            rushCurveMultiplierDefMap.Clear();
            rushCurveDef = null;
            softCurrencyConversionCurveDef = null;

            Dictionary<string, object> rushCurveMultipliersDict = Data.Get<Dictionary<string, object>>(TalroraDataManager.Config, "rushcurvemultipliers");
            foreach (string rushCurveMultiplierId in rushCurveMultipliersDict.Keys)
            {
                RushCurveMultiplierDef rushCurveMultiplierDef = new RushCurveMultiplierDef(rushCurveMultiplierId);
                rushCurveMultiplierDefMap.Add(rushCurveMultiplierDef.Id, rushCurveMultiplierDef);
            }

            // Both curves are rebuilt on every load and read on each call to the two cost methods.
            rushCurveDef = new RushCurveDef(null);
            softCurrencyConversionCurveDef = new SoftCurrencyConversionCurveDef(null);
        }

        public static void LoadModels()
        {
            // Nothing to do here
        }

        public static void Dispose()
        {
            rushCurveMultiplierDefMap.Clear();
            rushCurveDef = null;
            softCurrencyConversionCurveDef = null;
        }

        /// <summary>
        /// Returns null and logs a warning for an unknown category; `GetRushCost` then falls back
        /// to a multiplier of 1. A null category makes `TryGetValue` throw `ArgumentNullException`.
        /// </summary>
        public static RushCurveMultiplierDef GetRushCurveMultiplierDef(string rushCategory)
        {
            RushCurveMultiplierDef outDef = null;
            if (!rushCurveMultiplierDefMap.TryGetValue(rushCategory, out outDef))
            {
                logger.Warn("No rush multiplier found for category '{0}'!", rushCategory);
                return null;
            }
            return outDef;
        }

        /// <summary>
        /// Walks the curve entries, which are taken to be in ascending Time order, and linearly
        /// interpolates PremiumCurrency between the two entries around `secondsRemaining`. Times
        /// before the first entry use the first entry's cost, and times past the last entry use the
        /// last entry's cost. Example: entries (60s, 10) and (3600s, 100), 1830s left and a
        /// multiplier of 1.2 give timePerc (1830-60)/3540 = 0.5, a lerp of 55, and a result of
        /// floor(55*1.2) = 66.
        /// </summary>
        public static int GetRushCost(string rushCategory, long secondsRemaining)
        {
            float rushMultiplier = 1f;
            RushCurveMultiplierDef rushMultiplierDef = GetRushCurveMultiplierDef(rushCategory);
            if (rushMultiplierDef != null)
            {
                rushMultiplier = rushMultiplierDef.GetMultiplier(secondsRemaining);
            }

            // Get the cost from the appropriate curve
            if (rushCurveDef == null ||
                rushCurveDef.CurveEntries.Count == 0)
            {
                logger.Warn("Rush curve is null or empty, returning 0!");
                return 0;
            }

            for (int i = 0; i < rushCurveDef.CurveEntries.Count; i++)
            {
                RushCurveDef.RushCurveEntryDef curveEntry = rushCurveDef.CurveEntries[i];

                // An exact hit returns that entry's cost directly and skips interpolation.
                if (secondsRemaining == curveEntry.Time)
                {
                    return Mathf.FloorToInt(curveEntry.PremiumCurrency * rushMultiplier);
                }

                if (secondsRemaining < curveEntry.Time)
                {
                    // When the first entry already lies above the remaining time, there is no
                    // lower neighbour to interpolate from.
                    if (i == 0)
                    {
                        return Mathf.FloorToInt(curveEntry.PremiumCurrency * rushMultiplier);
                    }

                    RushCurveDef.RushCurveEntryDef prevCurveEntry = rushCurveDef.CurveEntries[i-1];
                    float timePerc = (float)(secondsRemaining - prevCurveEntry.Time) / (float)(curveEntry.Time - prevCurveEntry.Time);
                    float lerped = Mathf.Lerp(prevCurveEntry.PremiumCurrency, curveEntry.PremiumCurrency, timePerc);

                    return Mathf.FloorToInt(lerped * rushMultiplier);
                }
            }

            // Reached only when `secondsRemaining` is past every entry, so the cost is capped at
            // the last entry.
            RushCurveDef.RushCurveEntryDef lastCurveEntry = rushCurveDef.CurveEntries[rushCurveDef.CurveEntries.Count - 1];
            return Mathf.FloorToInt(lastCurveEntry.PremiumCurrency * rushMultiplier);
        }

        /// <summary>
        /// Works out what fraction of `softCurrencyCost` the player cannot cover, clamped to 0..1,
        /// and maps it through the conversion curve to a percentage of `premiumCurrencyCost`.
        /// Example: cost 500 and balance 200 give delta 300 and a fraction of 0.6. If the curve has
        /// (0.5, 0.4) and (1.0, 1.0), the lerp factor is 0.2, the multiplier is 0.52, and a premium
        /// price of 50 yields floor(26) = 26.
        /// </summary>
        public static int GetPremiumCurrencyCostForSoftCurrencyDelta(long softCurrencyCost, long premiumCurrencyCost)
        {
            // A zero or negative soft cost returns 0 before the player's balance is read.
            if (softCurrencyCost <= 0)
            {
                return 0;
            }

            int softCurrencyBalance = PlayerModel.Instance.CurrencyBalance("soft", null);
            int softCurrencyDelta = (int)softCurrencyCost - softCurrencyBalance;
            // When the balance meets or exceeds the cost the delta is negative, so the fraction
            // clamps to 0.
            float softCurrencyDeltaPercentage = Mathf.Clamp01((float)softCurrencyDelta / softCurrencyCost);

            if (softCurrencyConversionCurveDef == null ||
                softCurrencyConversionCurveDef.CurveEntries.Count == 0)
            {
                logger.Warn("Soft currency conversion curve is null or empty, returning 0!");
                return 0;
            }

            for (int i = 0; i < softCurrencyConversionCurveDef.CurveEntries.Count; i++)
            {
                SoftCurrencyConversionCurveDef.SoftCurrencyConversionCurveEntryDef curveEntry = softCurrencyConversionCurveDef.CurveEntries[i];

                if (softCurrencyDeltaPercentage == curveEntry.RelativeSoftCurrencyPerc)
                {
                    return GetFinalPremiumCurrencyCost(premiumCurrencyCost * curveEntry.PremiumCurrencyCostPerc);
                }

                // Same scan as in `GetRushCost`, but over RelativeSoftCurrencyPerc, which is taken
                // to ascend.
                if (softCurrencyDeltaPercentage < curveEntry.RelativeSoftCurrencyPerc)
                {
                    if (i == 0)
                    {
                        return GetFinalPremiumCurrencyCost(premiumCurrencyCost * curveEntry.PremiumCurrencyCostPerc);
                    }

                    SoftCurrencyConversionCurveDef.SoftCurrencyConversionCurveEntryDef prevCurveEntry = softCurrencyConversionCurveDef.CurveEntries[i-1];
                    float timePerc = (softCurrencyDeltaPercentage - prevCurveEntry.RelativeSoftCurrencyPerc) / (curveEntry.RelativeSoftCurrencyPerc - prevCurveEntry.RelativeSoftCurrencyPerc);
                    float lerped = Mathf.Lerp(prevCurveEntry.PremiumCurrencyCostPerc, curveEntry.PremiumCurrencyCostPerc, timePerc);

                    return GetFinalPremiumCurrencyCost(premiumCurrencyCost * lerped);
                }
            }

            SoftCurrencyConversionCurveDef.SoftCurrencyConversionCurveEntryDef lastCurveEntry = softCurrencyConversionCurveDef.CurveEntries[softCurrencyConversionCurveDef.CurveEntries.Count - 1];
            return GetFinalPremiumCurrencyCost(premiumCurrencyCost * lastCurveEntry.PremiumCurrencyCostPerc);
        }

        /// <summary>
        /// Floors the value, then raises anything below 1 to 1. `Mathf.Clamp(x, 1, x)` returns 1
        /// whenever x &lt; 1. So once a positive soft cost reaches a non-empty curve, the result is
        /// at least 1, even at a 0 fraction.
        /// </summary>
        private static int GetFinalPremiumCurrencyCost(float value)
        {
            int flooredValue = Mathf.FloorToInt(value);
            return Mathf.Clamp(flooredValue, 1, flooredValue);
        }

        /// <summary>
        /// Category ids passed to `GetRushCost`. A multiplier applies only if the id matches a key
        /// under "rushcurvemultipliers"; otherwise the multiplier is 1 and a warning is logged.
        /// </summary>
        public static class RushCategory
        {
            public const string Production = "production";
            public const string BuildingConstruction = "building-construction";
            public const string BuildingRepairing = "building-repairing";
            public const string TrainCooldown = "train-cooldown";
            public const string TimedOrderCooldown = "timed-order-cooldown";
            public const string GeneralFeatureUnlock = "general-feature-unlock";
            public const string ClanCompetitionTaskCooldown = "clan-comp-task-cooldown";
            public const string None = "none";
        }
    }
}
