/*
 * Loads a list of rush-curve points from TalroraDataManager.Config, at "rushcurve" or at
 * "rushcurve.<id>" when an id is given. Each point is wrapped in a RushCurveEntryDef holding a
 * time and a premium currency amount as longs. Points keep their config order in curveEntries,
 * which is also exposed through CurveEntries.
 */
using System.Collections.Generic;
using Talrora.Managers;

namespace Talrora.DataModel
{
   public class RushCurveDef : BaseDefinition
   {
      public const string CONFIG_PATH = "rushcurve";

      public List<RushCurveEntryDef> curveEntries = new List<RushCurveEntryDef>();

      public RushCurveDef(string id) : base(id)
      {
         // A null or empty id leaves the path as plain "rushcurve"; an id of "fast" would give
         // "rushcurve.fast".
         fullConfigPath = CONFIG_PATH + (string.IsNullOrEmpty(id) ? string.Empty : "." + id);
         CacheGSData();
      }

      static gs.log.Logger logger = gs.LoggerFactory.GetLogger<RushCurveDef>();

      protected override void CacheGSData()
      {
         base.CacheGSData();

         // A missing path is only logged; the Data.Get call below still runs.
         if (!TalroraDataManager.Config.ContainsKey(fullConfigPath))
         {
            logger.Error("Path {0} missing from config.", fullConfigPath);
         }
  
         System.Collections.Generic.List<object> rushCurveEntries = gs.data.Data.Get<System.Collections.Generic.List<object>>(TalroraDataManager.Config, fullConfigPath);

         // Entries are appended without clearing the list first, so each run of CacheGSData adds
         // another full set.
         foreach (object entryData in rushCurveEntries)
         {
            RushCurveEntryDef rushCurveEntryDef = new RushCurveEntryDef(entryData);
            curveEntries.Add(rushCurveEntryDef);
         }
      }

      public class RushCurveEntryDef
      {
         public const string TIME_KEY = "time";
         public const string PREMIUM_CURRENCY_KEY = "premiumcurrency";

         long cachedTime;
         long cachedPremiumCurrency;

         public RushCurveEntryDef(object entryData)
         {
            // A missing time or premiumcurrency value becomes 0.
            cachedTime = gs.data.Data.Opt<long>(entryData, TIME_KEY, 0);
            cachedPremiumCurrency = gs.data.Data.Opt<long>(entryData, PREMIUM_CURRENCY_KEY, 0);
         }

         public long Time
         {
            get { return cachedTime; }
         }

         public long PremiumCurrency
         {
            get { return cachedPremiumCurrency; }
         }
      }

      public List<RushCurveEntryDef> CurveEntries
      {
         get { return curveEntries; }
      }
   }
}
