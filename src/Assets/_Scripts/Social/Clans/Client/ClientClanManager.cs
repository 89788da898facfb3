/*
 * Keeps one static cache of ClanProxy objects, keyed by clan id, and refreshes those proxies from
 * the server. GetClanProxy creates a proxy the first time an id is asked for and fills it from the
 * player's current clan when the ids match. CacheClan and CacheClans load Clan objects into
 * proxies. UpdateClanProxy starts a SearchClanOp for the ids, and that operation's Succeed
 * override calls CacheClans before the base success handling runs. ClearCache replaces the whole
 * dictionary.
 */
using gs;
using gs.clan;
using Talrora.Social.Clans.Ops;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Talrora.Social.Clans
{
    public static class ClientClanManager
    {
        #region Game cache operations

        public static bool ClanFeatureUnlocked
        {
            get
            {
                // Both checks must pass: the global option (false when it is not set) and a usable
                // clubhouse. The building check runs only when the option is on.
                return Managers.GlobalsManager.Opt("social-features-enabled", false) && Managers.BuildingManager.IsBuildingUnlockedAndUseable("clubhouse");
            }
        }

        public static ClanProxy ClientClanProxy()
        {
            if (GS.Api.ClanManager.currentClan != null)
            {
                return GetClanProxy(GS.Api.ClanManager.currentClan.id);
            }

            return null;
        }

        public static void UpdateClientClanProxy(System.Action onSuccess = null, System.Action onError = null)
        {
            // With no current clan, onError is called at once and no request is sent.
            if (GS.Api.ClanManager.currentClan == null)
            {
                if (onError != null)
                {
                    onError();
                }
                return;
            }

            UpdateClanProxy(GS.Api.ClanManager.currentClan.id, onSuccess, onError);
        }

        public static ClanProxy GetClanProxy(string clanId)
        {
            if (cachedClans.ContainsKey(clanId))
            {
                return cachedClans[clanId];
            }
            else
            {
                var entry = new ClanProxy(clanId);
                cachedClans.Add(clanId, entry);

                // A new proxy with no Clan yet, for the player's own clan, is filled from the
                // locally known current clan without a server call.
                if (entry.Clan == null && GS.Api.ClanManager.currentClan != null && GS.Api.ClanManager.currentClan.id == clanId)
                {
                    entry.UpdateClan(GS.Api.ClanManager.currentClan);
                }

                return entry;
            }
        }

        public static void UpdateClanProxy(string clanId, System.Action onSuccess = null, System.Action onError = null)
        {
            UpdateClanProxy(new[] { clanId }, onSuccess, onError);
        }

        public static void UpdateClanProxy(ICollection<string> clanIds, System.Action onSuccess = null, System.Action onError = null)
        {
            // A limit of -1 tells SearchClanOp to use the number of ids as the limit, so three ids
            // fetch at most three clans. The callbacks report only success or failure, not the
            // operation itself.
            var task = new SearchClanOp(clanIds.ToArray(), -1, 0);
            if (onSuccess != null)
            {
                task.OperationSucceeded += (obj) =>
                {
                    onSuccess();
                };
            }

            if (onError != null)
            {
                task.OperationFailed += (obj) =>
                {
                    onError();
                };
            }

            task.StartTask();
        }

        public static ClanProxy CacheClan(Clan clan)
        {
            var entry = GetClanProxy(clan.id);
            // A cached clan is replaced only by one with a newer updatedAt, so an older copy that
            // arrives late cannot overwrite fresher data. CacheClans below has no such check.
            if (entry.Clan == null || entry.Clan.updatedAt < clan.updatedAt)
            {
                entry.UpdateClan(clan);
            }

            return entry;
        }

        public static void CacheClans(IEnumerable<Clan> clans)
        {
            foreach (var entry in clans)
            {
                var c = GetClanProxy(entry.id);
                c.UpdateClan(entry);
            }
        }

        public static void RemoveClan(string clanId)
        {
            if (cachedClans.ContainsKey(clanId))
            {
                cachedClans.Remove(clanId);
            }
        }

        public static void ClearCache()
        {
            // Proxies handed out before this call stay with their holders. Later lookups create
            // new proxies.
            cachedClans = new Dictionary<string, ClanProxy>();
        }

        private static Dictionary<string, ClanProxy> cachedClans = new Dictionary<string, ClanProxy>();

        #endregion
    }
}
