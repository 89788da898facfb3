/*
 * Wraps one fishing chunk's raw config object and reads or writes it on every property access,
 * with nothing cached. Width and level range are stored directly. Catchables and obstacles are
 * stored as keyed entries that the getters turn into definition objects and the setters turn back
 * into config data. A catchable entry holds a "type", which CatchableDefFactory resolves, and an
 * optional "config" object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Types;
using gs.data;

namespace Talrora.DataModel.Fishing
{
   public class ChunkDef
   {
      private const string WIDTH_PATH = "width";
      private const string LEVEL_RANGE_PATH = "levelrange";
      private const string CATCHABLES_PATH = "catchables";
      private const string OBSTACLES_PATH = "obstacles";
      private const string CATCHABLE_TYPE_PATH = "type";
      private const string CATCHABLE_CONFIG_PATH = "config";

      public static readonly Range<int> DEFAULT_LEVEL_RANGE = new Range<int>(0, 999);

      public ChunkDef(object config = null)
      {
         // A null config gets a fresh empty object, so the setters always have somewhere to write.
         Config = config ?? Data.Obj();
      }

      public object Config { get; private set; }

      public IEnumerable<string> AllAssets
      {
         get
         {
            // Catchables are listed before obstacles. Both are cast to ChunkObjectDef so the
            // sequences can be joined, and each enumeration deserializes both dictionaries again.
            foreach(var assetId in Catchables.Values.Cast<ChunkObjectDef>().Concat(Obstacles.Values.Cast<ChunkObjectDef>()).Select(x => x.AssetId))
            {
               yield return assetId;
            }
         }
      }

      public float Width
      {
         get
         {
            return Data.Opt<float>(Config, WIDTH_PATH, 0f);
         }
         set
         {
            Data.Set(Config, WIDTH_PATH, value);
         }
      }

      public Range<int> LevelRange
      {
         get
         {
            // Both reading and writing pass DEFAULT_LEVEL_RANGE, 0 to 999, as the default.
            return Config.Deserialize<int>(LEVEL_RANGE_PATH, DEFAULT_LEVEL_RANGE);
         }
         set
         {
            value.Serialize(Config, LEVEL_RANGE_PATH, DEFAULT_LEVEL_RANGE);
         }
      }

      public IDictionary<string, CatchableDef> Catchables
      {
         get
         {
            return Config.Deserialize(CATCHABLES_PATH, CreateCatchableDef);
         }
         set
         {
            value.Serialize(Config, CATCHABLES_PATH, SerializeCatchableDef);
         }
      }

      public IDictionary<string, ObstacleDef> Obstacles
      {
         get
         {
            return Config.Deserialize(OBSTACLES_PATH, x => new ObstacleDef(x));
         }
         set
         {
            value.Serialize(Config, OBSTACLES_PATH, x => x.Config);
         }
      }

      /// <summary>
      /// A "type" is required via Data.Get, but "config" is optional, so a catchable entry without
      /// config reaches the factory with null.
      /// </summary>
      private static CatchableDef CreateCatchableDef(object data)
      {
         return CatchableDefFactory.Get(Data.Get<string>(data, CATCHABLE_TYPE_PATH), Data.Opt<object>(data, CATCHABLE_CONFIG_PATH, null));
      }

      private static object SerializeCatchableDef(CatchableDef def)
      {
         // The config is written only when it is non-null and has at least one entry. For example,
         // a fish with an empty config serializes to just type "fish", and CreateCatchableDef
         // reads that back with a null config.
         var obj = Data.Obj(CATCHABLE_TYPE_PATH, def.Type);
         if (def.Config != null && Data.As(def.Config).Any())
         {
            obj[CATCHABLE_CONFIG_PATH] = def.Config;
         }
         return obj;
      }
   }
}
