/*
 * Holds the clan defaults read from the single "clandefaults" entry. The id is passed to the base
 * but not used in the path, so every instance reads the same config. The minimum level, member cap
 * and join permission are cached at construction, with no logging when missing. DefaultItems
 * exposes the whole config dictionary, so it also contains those three keys plus the badge and
 * setting keys, which are not cached.
 */
using System.Collections.Generic;

namespace Talrora.DataModel.Clans
{
   public class ClanDefaultsDef : BaseDefinition
   {
      public const string CONFIG_PATH = "clandefaults";
      public const string MIN_LEVEL_KEY = "minlevel";
      public const string MAX_MEMBERS_KEY = "maxmembers";
      public const string JOIN_PERMISSION_KEY = "joinpermission";
      public const string DEFAULT_BADGE_KEY = "defaultbadge";
      public const string SETTING_ID_KEY = "settingid";

      private int cachedMinLevel;
      private int cachedMaxMembers;
      private string cachedPermission;

      public ClanDefaultsDef(string id = null) : base(id)
      {
         fullConfigPath = CONFIG_PATH;
         CacheGSData();
      }

      protected override void CacheGSData()
      {
         base.CacheGSData();

         TryGetConfigProperty<int>(MIN_LEVEL_KEY, out cachedMinLevel);
         TryGetConfigProperty<int>(MAX_MEMBERS_KEY, out cachedMaxMembers);
         TryGetConfigProperty<string>(JOIN_PERMISSION_KEY, out cachedPermission);
      }

      public Dictionary<string, object> DefaultItems
      {
         get
         {
            return Config;
         }
      }

      public int MinLevel
      {
         get
         {
            return cachedMinLevel;
         }
      }

      public int MaxMembers
      {
         get
         {
            return cachedMaxMembers;
         }
      }

      public string Permission
      {
         get
         {
            return cachedPermission;
         }
      }
   }
}
