/*
 * Describes one clan join permission option, read from "clanpermission.<id>" at construction.
 * CacheGSData copies the display id, description and join button text, and converts the
 * gspermission string to the gs.clan.JoinPermission enum. Each missing key is logged as an error
 * and caching continues, so a partly filled definition is still built. The properties only return
 * the cached values.
 */
using gs;

namespace Talrora.DataModel.Clans
{
   public class ClanPermissionDef : BaseDefinition
   {
      public const string CONFIG_PATH = "clanpermission";

      private const string DISPLAY_ID_KEY = "displayid";
      private const string GS_PERMISSION_KEY = "gspermission";
      private const string JOIN_BUTTON_TEXT_KEY = "joinbuttontext";
      private const string DESCRIPTION_KEY = "description";

      private string cachedDisplayId;
      private string cachedDescription;
      private string cachedJoinButtonText;
      private gs.clan.JoinPermission cachedGSPermission;

      public ClanPermissionDef(string id = null) : base(id)
      {
         fullConfigPath = CONFIG_PATH + "." + id;
         CacheGSData();
      }

      /// <summary>
      /// Static, so one logger serves every instance; it is initialized before any constructor
      /// runs, which CacheGSData relies on when it logs.
      /// </summary>
      private static gs.log.Logger logger = LoggerFactory.GetLogger<ClanPermissionDef>();
      protected override void CacheGSData()
      {
         base.CacheGSData();

         if (!TryGetConfigProperty<string>(DISPLAY_ID_KEY, out cachedDisplayId))
         {
            logger.Error("Missing config property {0}", DISPLAY_ID_KEY);
         }
         if (!TryGetConfigProperty<string>(DESCRIPTION_KEY, out cachedDescription))
         {
            logger.Error("Missing config property {0}", DESCRIPTION_KEY);
         }
         if (!TryGetConfigProperty<string>(JOIN_BUTTON_TEXT_KEY, out cachedJoinButtonText))
         {
            logger.Error("Missing config property {0}", JOIN_BUTTON_TEXT_KEY);
         }

         string permStr;
         if (TryGetConfigProperty<string>(GS_PERMISSION_KEY, out permStr))
         {
            // StringToEnum is given default(JoinPermission) as its fallback value. When the key is
            // missing, the field simply keeps the enum's default, so both paths can end at the
            // same value after the error is logged.
            cachedGSPermission = Core.EnumUtils.StringToEnum<gs.clan.JoinPermission>(permStr, default(gs.clan.JoinPermission));
         }
         else
         {
            logger.Error("Missing config property {0}", GS_PERMISSION_KEY);
         }
      }

      public string DisplayId
      {
         get
         {
            return cachedDisplayId;
         }
      }

      public string Description
      {
         get
         {
            return cachedDescription;
         }
      }

      public string JoinButtonText
      {
         get
         {
            return cachedJoinButtonText;
         }
      }

      public gs.clan.JoinPermission GSPermission
      {
         get
         {
            return cachedGSPermission;
         }
      }
   }
}
