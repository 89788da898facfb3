/*
 * Holds a rush cost multiplier read from "rushcurvemultipliers.<id>". Optional decay start and end
 * times, in seconds, make the multiplier fade toward 1 as the remaining time drops.
 */
using UnityEngine;

namespace Talrora.DataModel
{
   public class RushCurveMultiplierDef : BaseDefinition
   {
      public const string CONFIG_PATH = "rushcurvemultipliers";

      public const string MULTIPLIER_KEY = "multiplier";
      public const string DECAY_START_KEY = "decaystart";
      public const string DECAY_END_KEY = "decayend";

      float cachedMultiplier;
      long cachedDecayStartSeconds;
      long cachedDecayEndSeconds;

      public RushCurveMultiplierDef(string id) : base(id)
      {
         fullConfigPath = CONFIG_PATH + "." + id;
         CacheGSData();
      }

      protected override void CacheGSData()
      {
         base.CacheGSData();

         TryGetConfigProperty<float>(MULTIPLIER_KEY, out cachedMultiplier);
         TryGetConfigProperty<long>(DECAY_START_KEY, out cachedDecayStartSeconds);
         TryGetConfigProperty<long>(DECAY_END_KEY, out cachedDecayEndSeconds);
      }

      public float GetMultiplier(long secondsRemaining)
      {
         // Either bound at 0 disables the fade and returns the flat multiplier.
         if (cachedDecayEndSeconds == 0 || cachedDecayStartSeconds == 0)
         {
            // Backwards compatibility
            return cachedMultiplier;
         }

         // The multiplier fades linearly between the two bounds. Example: multiplier 3, decay
         // start 3600, end 600 and 2100 seconds remaining give (2100-600)/(3600-600) = 0.5, so the
         // result is 1 + 2 × 0.5 = 2. After clamping, 3600 or more seconds returns 3 and 600 or
         // fewer returns 1.
         float percent = (float)(secondsRemaining - cachedDecayEndSeconds) / (float)(cachedDecayStartSeconds - cachedDecayEndSeconds);
         percent = Mathf.Clamp01(percent);
         return 1.0f + (cachedMultiplier - 1.0f) * percent;
      }
   }
}
