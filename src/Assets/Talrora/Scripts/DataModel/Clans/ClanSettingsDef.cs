/*
 * Holds the clan-wide settings read from "clansettings.<id>" at construction: text length limits,
 * creation cost, member and cooldown values, search and suggestion limits, two time spans, and the
 * option lists for roles, join permissions, languages and level requirements. CacheGSData logs an
 * error for each missing required integer and carries on. The suggestion member counts and join
 * permission are read silently, and the two time spans fall back to default strings.
 * PopulateConfigList collects the option lists from numbered keys, capped by the MAX_ constants,
 * and the list properties hand out the cached List instances themselves.
 */
using gs;
using System;
using System.Collections.Generic;

namespace Talrora.DataModel.Clans
{
   public class ClanSettingsDef : BaseDefinition
   {
      public const string CONFIG_PATH = "clansettings";

      /// <summary>
      /// These are upper bounds on how many numbered keys PopulateConfigList probes for each list;
      /// keys at or past the cap are never read. With MAX_ROLES at 5, for example, a "role5" key is
      /// ignored.
      /// </summary>
      private const int MAX_ROLES = 5;
      private const int MAX_JOIN_PERMISSIONS = 5;
      private const int MAX_LANGUAGES = 5;
      private const int MAX_LEVEL_REQS = 10;

      private const string COST_TO_CREATE_KEY = "costtocreate";
      private const string JOIN_REQUEST_CHAR_LMIT = "joinrequestcharacterlimit";
      private const string NAME_CHAR_LIMIT = "namecharacterlimit";
      private const string DESCRIPTION_CHAR_LIMIT = "descriptioncharacterlimit";
      private const string ROLE_KEY = "role";
      private const string JOIN_PERMISSION_KEY = "joinpermission";
      private const string LANGUAGE_KEY = "language";
      private const string MAX_MEMBER_KEY = "maxmembercount";
      private const string REJECTED_COOLDOWN_KEY = "rejectedcooldown";
      private const string LEVEL_REQ_KEY = "levelreq";
      private const string SEARCH_LIMIT_KEY = "searchlimit";
      private const string SUGGEST_LIMIT_TOTAL_KEY = "suggestlimittotal";
      private const string SUGGEST_LIMIT_FRIENDS_KEY = "suggestlimitfriends";
      private const string SUGGEST_ACTIVITY_THRESHOLD = "suggestactivitythreshold";
      private const string SUGGEST_MIN_MEMBERS = "suggestminmembers";
      private const string SUGGEST_MAX_MEMBERS = "suggestmaxmembers";
      private const string SUGGEST_JOIN_PERM = "suggestjoinpermission";
      private const string REQUEST_AGAIN_DELAY = "requestagaindelay";

      private int cachedCostToCreate;
      private int cachedJoinReqCharLimit;
      private int cachedNameCharLimit;
      private int cachedDescCharLimit;
      private int cachedSearchLimit;
      private int cachedSuggestLimitTotal;
      private int cachedSuggestLimitFriends;
      /// <summary>
      /// Kept as TimeSpan because the config stores these as formatted time strings, while the
      /// rejected cooldown below stays a plain integer.
      /// </summary>
      private TimeSpan cachedSuggestActivityThreshold;
      private int cachedSuggestMinMembers;
      private int cachedSuggestMaxMembers;
      /// <summary>
      /// Stored as a plain int, not converted to a join permission enum as ClanPermissionDef does.
      /// </summary>
      private int cachedSuggestJoinPermission;
      private TimeSpan cachedRequestAgainDelay;

      private List<string> cachedRoles;
      private List<string> cachedPermissions;
      private List<string> cachedLanguages;
      private List<int> cachedLevelReqs;
      private int cachedMaxMemberCount;
      private int cachedRejectedCooldown;

      public ClanSettingsDef(string id = null) : base(id)
      {
         fullConfigPath = CONFIG_PATH + "." + id;
         CacheGSData();
      }

      private static gs.log.Logger logger = LoggerFactory.GetLogger<ClanSettingsDef>();
      protected override void CacheGSData()
      {
         base.CacheGSData();

         if (!TryGetConfigProperty<int>(JOIN_REQUEST_CHAR_LMIT, out cachedJoinReqCharLimit))
         {
            logger.Error("Missing config property {0}", JOIN_REQUEST_CHAR_LMIT);
         }
         if (!TryGetConfigProperty<int>(NAME_CHAR_LIMIT, out cachedNameCharLimit))
         {
            logger.Error("Missing config property {0}", NAME_CHAR_LIMIT);
         }
         if (!TryGetConfigProperty<int>(DESCRIPTION_CHAR_LIMIT, out cachedDescCharLimit))
         {
            logger.Error("Missing config property {0}", DESCRIPTION_CHAR_LIMIT);
         }

         // Each list stops at the first missing index, so order in config matters. With "role0"
         // and "role1" present and "role2" absent, the list has two entries even if "role3"
         // exists.
         cachedRoles = PopulateConfigList<string>(ROLE_KEY, MAX_ROLES);
         cachedPermissions = PopulateConfigList<string>(JOIN_PERMISSION_KEY, MAX_JOIN_PERMISSIONS);
         cachedLanguages = PopulateConfigList<string>(LANGUAGE_KEY, MAX_LANGUAGES);
         cachedLevelReqs = PopulateConfigList<int>(LEVEL_REQ_KEY, MAX_LEVEL_REQS);

         if (!TryGetConfigProperty<int>(MAX_MEMBER_KEY, out cachedMaxMemberCount))
         {
            logger.Error("Missing config property {0}", MAX_MEMBER_KEY);
         }
         if (!TryGetConfigProperty<int>(REJECTED_COOLDOWN_KEY, out cachedRejectedCooldown))
         {
            logger.Error("Missing config property {0}", REJECTED_COOLDOWN_KEY);
         }
         if (!TryGetConfigProperty<int>(COST_TO_CREATE_KEY, out cachedCostToCreate))
         {
            logger.Error("Missing config property {0}", COST_TO_CREATE_KEY);
         }
         if (!TryGetConfigProperty<int>(SUGGEST_LIMIT_TOTAL_KEY, out cachedSuggestLimitTotal))
         {
            logger.Error("Missing config property {0}", SUGGEST_LIMIT_TOTAL_KEY);
         }
         if (!TryGetConfigProperty<int>(SUGGEST_LIMIT_FRIENDS_KEY, out cachedSuggestLimitFriends))
         {
            logger.Error("Missing config property {0}", SUGGEST_LIMIT_FRIENDS_KEY);
         }
         if (!TryGetConfigProperty<int>(SEARCH_LIMIT_KEY, out cachedSearchLimit))
         {
            logger.Error("Missing config property {0}", SEARCH_LIMIT_KEY);
         }

         // A missing threshold uses the string "40w" and a missing delay uses "0s". Both go
         // through TimeUtils.FormattedTimeToTimeSpan, so these defaults must stay in a format that
         // parser accepts.
         cachedSuggestActivityThreshold = Core.TimeUtils.FormattedTimeToTimeSpan(gs.data.Data.Opt<string>(Config, SUGGEST_ACTIVITY_THRESHOLD, "40w"));
         // These three are optional and log nothing when absent.
         TryGetConfigProperty<int>(SUGGEST_MIN_MEMBERS, out cachedSuggestMinMembers);
         TryGetConfigProperty<int>(SUGGEST_MAX_MEMBERS, out cachedSuggestMaxMembers);
         TryGetConfigProperty<int>(SUGGEST_JOIN_PERM, out cachedSuggestJoinPermission);
         cachedRequestAgainDelay = Core.TimeUtils.FormattedTimeToTimeSpan(gs.data.Data.Opt<string>(Config, REQUEST_AGAIN_DELAY, "0s"));
      }

      /// <summary>
      /// Builds a list from keys named key plus a zero-based index, stopping at the first index
      /// TryGetConfigProperty cannot read, or after max entries. Example: key "levelreq", max 10,
      /// and config holding levelreq0 to levelreq3 yields four values. If index 0 is missing, the
      /// result is an empty list.
      /// </summary>
      private List<T> PopulateConfigList<T>(string key, int max)
      {
         List<T> configList = new List<T>();
         for (int i = 0; i < max; i++)
         {
            T value;
            // Plain concatenation gives names such as "language0" and "language1"; no separator is
            // inserted.
            if (TryGetConfigProperty<T>(key + i, out value))
            {
               configList.Add(value);
            }
            else
            {
               // Ok that the list is cut off early.
               break;
            }
         }
         return configList;
      }

      // Other settings
      public int CostToCreate
      {
         get
         {
            return cachedCostToCreate;
         }
      }

      public int JoinRequestCharacterLimit
      {
         get
         {
            return cachedJoinReqCharLimit;
         }
      }

      public int NameCharacterLimit
      {
         get
         {
            return cachedNameCharLimit;
         }
      }

      public int DescriptionCharacterLimit
      {
         get
         {
            return cachedDescCharLimit;
         }
      }

      /// <summary>
      /// An integer read directly from config, unlike RequestAgainDelay, which is parsed from a
      /// time string.
      /// </summary>
      public int RejectedRequestCooldown
      {
         get
         {
            return cachedRejectedCooldown;
         }
      }

      // Dropdown options

      public List<string> RoleIds
      {
         // Returns the cached list itself, so a caller that modifies it changes what every later
         // reader of this definition sees. The same holds for the other list properties.
         get
         {
            return cachedRoles;
         }
      }

      public List<string> PermissionIds
      {
         get
         {
            return cachedPermissions;
         }
      }

      public List<string> Languages
      {
         get
         {
            return cachedLanguages;
         }
      }

      public List<int> LevelReqs
      {
         get
         {
            return cachedLevelReqs;
         }
      }

      public int MaxMemberCount
      {
         get
         {
            return cachedMaxMemberCount;
         }
      }

      public int SearchLimit
      {
         get
         {
            return cachedSearchLimit;
         }
      }

      public int SuggestLimitTotal
      {
         get
         {
            return cachedSuggestLimitTotal;
         }
      }

      public int SuggestLimitFriends
      {
         get
         {
            return cachedSuggestLimitFriends;
         }
      }

      public TimeSpan SuggestActivityThreshold
      {
         get
         {
            return cachedSuggestActivityThreshold;
         }
      }

      public int SuggestMinMembers
      {
         get
         {
            return cachedSuggestMinMembers;
         }
      }

      public int SuggestMaxMembers
      {
         get
         {
            return cachedSuggestMaxMembers;
         }
      }

      public int SuggestJoinPermission
      {
         get
         {
            return cachedSuggestJoinPermission;
         }
      }

      public TimeSpan RequestAgainDelay
      {
         get
         {
            return cachedRequestAgainDelay;
         }
      }
   }
}
