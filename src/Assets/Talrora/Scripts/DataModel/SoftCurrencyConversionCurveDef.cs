/*
 * Loads the soft currency conversion curve from TalroraDataManager.Config, at
 * "softcurrencyconversioncurve" or "softcurrencyconversioncurve.<id>", building one entry per list
 * item in config order. Each entry turns two whole-number percentages into fractions. Loading
 * mirrors RushCurveDef: a missing path is logged but the list is still fetched, and entries are
 * appended to curveEntries without clearing.
 */
using System.Collections.Generic;
using Talrora.Managers;

namespace Talrora.DataModel
{
   public class SoftCurrencyConversionCurveDef : BaseDefinition
   {
      public const string CONFIG_PATH = "softcurrencyconversioncurve";

      public List<SoftCurrencyConversionCurveEntryDef> curveEntries = new List<SoftCurrencyConversionCurveEntryDef>();

      public SoftCurrencyConversionCurveDef(string id) : base(id)
      {
         // A null or empty id reads the unsuffixed path.
         fullConfigPath = CONFIG_PATH + (string.IsNullOrEmpty(id) ? string.Empty : "." + id);
         CacheGSData();
      }

      static gs.log.Logger logger = gs.LoggerFactory.GetLogger<SoftCurrencyConversionCurveDef>();

      protected override void CacheGSData()
      {
         base.CacheGSData();

         if (!TalroraDataManager.Config.ContainsKey(fullConfigPath))
         {
            logger.Error("Path {0} missing from config.", fullConfigPath);
         }
  
         System.Collections.Generic.List<object> rushCurveEntries = gs.data.Data.Get<System.Collections.Generic.List<object>>(TalroraDataManager.Config, fullConfigPath);

         foreach (object entryData in rushCurveEntries)
         {
            SoftCurrencyConversionCurveEntryDef rushCurveEntryDef = new SoftCurrencyConversionCurveEntryDef(entryData);
            curveEntries.Add(rushCurveEntryDef);
         }
      }

      public class SoftCurrencyConversionCurveEntryDef
      {
         public const string RELATIVE_SOFT_CURRENCY_PERC_KEY = "relativesoftcurrencyperc";
         public const string PREMIUM_CURRENCY_COST_PERC_KEY = "premiumcurrencycostperc";

         float cachedRelativeSoftCurrencyPerc;
         float cachedPremiumCurrencyCostPerc;

         public SoftCurrencyConversionCurveEntryDef(object entryData)
         {
            // Values are read as long percentages and multiplied by 0.01, so 150 becomes 1.5 and
            // 25 becomes 0.25; a missing key yields 0.
            cachedRelativeSoftCurrencyPerc = (float)gs.data.Data.Opt<long>(entryData, RELATIVE_SOFT_CURRENCY_PERC_KEY, 0) * 0.01f;
            cachedPremiumCurrencyCostPerc = (float)gs.data.Data.Opt<long>(entryData, PREMIUM_CURRENCY_COST_PERC_KEY, 0) * 0.01f;
         }

         public float RelativeSoftCurrencyPerc
         {
            get { return cachedRelativeSoftCurrencyPerc; }
         }

         public float PremiumCurrencyCostPerc
         {
            get { return cachedPremiumCurrencyCostPerc; }
         }
      }

      /// <summary>
      /// Returns the same list as the public curveEntries field, so changes made through either are
      /// shared.
      /// </summary>
      public List<SoftCurrencyConversionCurveEntryDef> CurveEntries
      {
         get { return curveEntries; }
      }
   }
}
