/*
 * Describes one clan role, read from "clanroles.<id>" at construction: a display id, a
 * gs.clan.Rank, a maximum count and a color string. CacheGSData logs each missing key and keeps
 * going, leaving that field at its type default. The color is stored as text and only turned into
 * a UnityEngine.Color when the Color property is read.
 */
using gs;
using UnityEngine;

namespace Talrora.DataModel.Clans
{
   public class ClanRoleDef : BaseDefinition
   {
      public const string CONFIG_PATH = "clanroles";

      private const string DISPLAY_ID_KEY = "displayid";
      private const string GS_RANK_KEY = "gsrank";
      private const string MAX_NUMBER_KEY = "maxnumber";
      private const string COLOR_KEY = "color";

      private string cachedDisplayId;
      private gs.clan.Rank cachedGSRank;
      private int cachedMaxNumber;
      private string cachedColor;

      /// <summary>
      /// Unlike the other clan definitions, this logger is an instance field. Instance field
      /// initializers run before any constructor body, so it exists when CacheGSData logs.
      /// </summary>
      private gs.log.Logger logger = LoggerFactory.GetLogger<ClanRoleDef>();

      public ClanRoleDef(string id = null) : base(id)
      {
         fullConfigPath = CONFIG_PATH + "." + id;
         CacheGSData();
      }

      protected override void CacheGSData()
      {
         base.CacheGSData();

         if (!TryGetConfigProperty<string>(DISPLAY_ID_KEY, out cachedDisplayId))
         {
            logger.Error("Missing config property {0}", DISPLAY_ID_KEY);
         }
         string rankStr;
         if (TryGetConfigProperty<string>(GS_RANK_KEY, out rankStr))
         {
            // The rank string is converted with (gs.clan.Rank)3 as the fallback value, whereas a
            // missing gsrank key leaves the enum's default rank.
            cachedGSRank = Core.EnumUtils.StringToEnum<gs.clan.Rank>(rankStr, (gs.clan.Rank)3);
         }
         else
         {
            logger.Error("Missing config property {0}", GS_RANK_KEY);
         }
         if (!TryGetConfigProperty<int>(MAX_NUMBER_KEY, out cachedMaxNumber))
         {
            logger.Error("Missing config property {0}", MAX_NUMBER_KEY);
         }
         if (!TryGetConfigProperty<string>(COLOR_KEY, out cachedColor))
         {
            logger.Error("Missing config property {0}", COLOR_KEY);
         }
      }

      public string DisplayId
      {
         get
         {
            return cachedDisplayId;
         }
      }

      public gs.clan.Rank GSRank
      {
         get
         {
            return cachedGSRank;
         }
      }

      public int MaxNumber
      {
         get
         {
            return cachedMaxNumber;
         }
      }

      public Color Color
      {
         get
         {
            // The string is parsed anew on every read with Unity's HTML color parser, so a value
            // such as "#FF0000" is never cached as a Color.
            Color color = Color.cyan;
            ColorUtility.TryParseHtmlString(cachedColor, out color);
            return color;
         }
      }
   }
}
