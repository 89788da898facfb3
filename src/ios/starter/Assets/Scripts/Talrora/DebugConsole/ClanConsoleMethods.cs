/*
 * Turns clan operations into debug console commands. Each public method is tagged with its command
 * name and reads its arguments from two console properties: clan-input-value, a plain string or
 * enum name, and clan-input-data, a JSON object. It then calls the clan manager or the current
 * clan, sending success to LogApiResult, which logs the response as JSON, and failure to
 * Debug.LogException. Most commands go through the Do*ClanFunc helpers, which check membership
 * first and fill the target method's parameters from the matching input readers. The join command
 * instead chains two async ops: a search whose completion handler starts the join.
 */
using System.Collections.Generic;
using System.Linq;
using Core.AsyncTasks;
using gs;
using gs.clan;
using gs.data;
using Talrora.Social.Clans;
using Talrora.Social.Clans.Ops;
using UnityEngine;

namespace Talrora.DebugConsole
{
    public static class ClanDebugConsoleMethods
    {
        [DebugConsoleMethod("dump-clan-info")]
        public static void DumpClanInfo()
        {
            // Only a manager that implements Persistable can be dumped, and its persist("dump")
            // output is logged as JSON.
            var persistable = GS.Api.ClanManager as gs.persist.Persistable;
            if (persistable != null)
            {
                Debug.Log(JSON.Stringify(persistable.persist("dump")));
            }
            else
            {
                Debug.LogError("Clan manager is not Persistable");
            }
        }

        [DebugConsoleMethod("leave-clan")]
        public static void LeaveClan()
        {
            // Throws an APIError at once when there is no current clan, so leave is never called
            // on null.
            CheckCurrentClan();
            GS.Api.ClanManager.currentClan.leave(LogApiResult, Debug.LogException);
        }

        [DebugConsoleMethod("create-new-clan")]
        public static void CreateNewClan()
        {
            // clan-input-data is parsed only when it is non-empty. With no data, the overload
            // taking just the value is used, so a blank data field never reaches JSON.Parse.
            if (!string.IsNullOrEmpty(DebugConsole.Instance.GetPropertyValue("clan-input-data")))
            {
                GS.Api.ClanManager.create(GetClanValueInput(), GetClanDataInput(), LogApiResult, Debug.LogException);
            }
            else
            {
                GS.Api.ClanManager.create(GetClanValueInput(), LogApiResult, Debug.LogException);
            }
        }

        [DebugConsoleMethod("search-clans")]
        public static void SearchClans()
        {
            // Unlike create, this always parses clan-input-data, even when it is blank. Missing
            // keys fall back to empty filter and ordering lists, limit 10 and offset 0. For
            // example, data {"limit":25} searches with limit 25, offset 0 and no filters.
            var parameters = GetClanDataInput();
            GS.Api.ClanManager.search(Data.Opt<IList<object>>(parameters, "filters", new string[0]),
                Data.Opt<IList<object>>(parameters, "ordering", new string[0]),
                (int)Data.Opt(parameters, "limit", 10L), (int)Data.Opt(parameters, "offset", 0L),
                LogApiResult,
                Debug.LogException);
        }

        [DebugConsoleMethod("join-clan-with-id")]
        public static void JoinClanWithId()
        {
            // clan-input-value is the search term. The join is started only from the search's
            // completion handler, so it runs after the results arrive.
            var search = new SearchClanOp(GetClanValueInput());
            search.TaskCompleted += _s =>
                {
                    // Only the first found id is used; FirstOrDefault gives null when the search
                    // found none.
                    var proxy = ClientClanManager.GetClanProxy(search.FoundClanIds.FirstOrDefault());
                    var clan = proxy.Clan;
                    // When the proxy holds no clan, the command ends here without logging
                    // anything.
                    if (clan != null)
                    {
                        // Joins with an empty data object. The handlers read the response from the
                        // captured op rather than from the callback argument.
                        var join = new JoinClanOp(clan, (Dictionary<string, object>)Data.Obj());
                        join.TaskCompleted += _j => { LogApiResult(join.SuccessResponse); };
                        join.TaskError += _j => { Debug.LogException(join.ErrorResponse); };
                        join.StartTask();
                    }
                };
            search.TaskError += _j => { Debug.LogException(search.ErrorResponse); };
            search.StartTask();
        }

        [DebugConsoleMethod("set-clan-name")]
        public static void SetClanName()
        {
            // The lambda returns the clan method instead of a delegate built here. This way
            // currentClan is read only after the helper's membership check, because building the
            // delegate on a null clan would throw before that check ran.
            DoStringClanFunc(() => GS.Api.ClanManager.currentClan.renameClan);
        }

        [DebugConsoleMethod("set-clan-image")]
        public static void SetClanImage()
        {
            DoStringClanFunc(() => GS.Api.ClanManager.currentClan.changeImage);
        }

        [DebugConsoleMethod("set-clan-motto")]
        public static void SetClanMotto()
        {
            DoStringClanFunc(() => GS.Api.ClanManager.currentClan.changeMotto);
        }

        [DebugConsoleMethod("set-clan-description")]
        public static void SetClanDescription()
        {
            DoStringClanFunc(() => GS.Api.ClanManager.currentClan.changeDescription);
        }

        [DebugConsoleMethod("set-clan-language")]
        public static void SetClanLanguage()
        {
            DoStringClanFunc(() => GS.Api.ClanManager.currentClan.changeLanguage);
        }

        [DebugConsoleMethod("set-clan-country")]
        public static void SetClanCountry()
        {
            DoStringClanFunc(() => GS.Api.ClanManager.currentClan.changeCountry);
        }

        [DebugConsoleMethod("set-clan-region")]
        public static void SetClanRegion()
        {
            // The region comes from clan-input-value and must exactly match a Region name, as
            // checked by GetEnumInput.
            DoEnumClanFunc<Region>(() => GS.Api.ClanManager.currentClan.changeRegion);
        }

        [DebugConsoleMethod("set-clan-join-permission")]
        public static void SetClanJoinPermission()
        {
            DoEnumClanFunc<JoinPermission>(() => GS.Api.ClanManager.currentClan.changeJoinPermission);
        }

        [DebugConsoleMethod("set-clan-data")]
        public static void SetClanData()
        {
            CheckCurrentClan();
            GS.Api.ClanManager.currentClan.updateData(
                GetClanDataInput(), LogApiResult, Debug.LogException);
        }

        [DebugConsoleMethod("batch-clan-change")]
        public static void BatchClanChange()
        {
            CheckCurrentClan();
            // Sends the whole clan-input-data object in one change call, rather than changing one
            // field per command.
            GS.Api.ClanManager.currentClan.change(GetClanDataInput(), LogApiResult, Debug.LogException);
        }

        [DebugConsoleMethod("accept-clan-player")]
        public static void AcceptClanPlayer()
        {
            // Accepting and inviting also pass clan-input-data along with the player value;
            // declining takes the value only.
            DoStringDataClanFunc(() => GS.Api.ClanManager.currentClan.acceptPlayer);
        }

        [DebugConsoleMethod("decline-clan-player")]
        public static void DeclineClanPlayer()
        {
            DoStringClanFunc(() => GS.Api.ClanManager.currentClan.declinePlayer);
        }

        [DebugConsoleMethod("invite-clan-player")]
        public static void InviteClanPlayer()
        {
            DoStringDataClanFunc(() => GS.Api.ClanManager.currentClan.invitePlayer);
        }

        [DebugConsoleMethod("uninvite-clan-player")]
        public static void UninviteClanPlayer()
        {
            DoStringClanFunc(() => GS.Api.ClanManager.currentClan.uninvitePlayer);
        }

        [DebugConsoleMethod("promote-clan-player")]
        public static void PromoteClanPlayer()
        {
            DoStringEnumClanFunc<Rank>(() => GS.Api.ClanManager.currentClan.promotePlayer);
        }

        [DebugConsoleMethod("demote-clan-player")]
        public static void DemoteClanPlayer()
        {
            DoStringEnumClanFunc<Rank>(() => GS.Api.ClanManager.currentClan.demotePlayer);
        }

        [DebugConsoleMethod("kick-clan-player")]
        public static void KickClanPlayer()
        {
            DoStringClanFunc(() => GS.Api.ClanManager.currentClan.kickPlayer);
        }

        [DebugConsoleMethod("update-clan-player")]
        public static void UpdateClanPlayer()
        {
            DoStringDataClanFunc(() => GS.Api.ClanManager.currentClan.updatePlayer);
        }

        [DebugConsoleMethod("ban-clan-player")]
        public static void BanClanPlayer()
        {
            CheckCurrentClan();
            // long.Parse throws on a blank or non-numeric duration, so no ban request is sent in
            // that case.
            var duration = long.Parse(DebugConsole.Instance.GetPropertyValue("clan-duration-input"));
            GS.Api.ClanManager.currentClan.ban(GetClanValueInput(), duration, GetClanDataInput(), LogApiResult,
                Debug.LogException);
        }

        [DebugConsoleMethod("unban-clan-player")]
        public static void UnbanClanPlayer()
        {
            DoStringClanFunc(() => GS.Api.ClanManager.currentClan.unbanPlayer);
        }

        /// <summary>
        /// Throwing here reports a missing clan as an exception from the command itself, not
        /// through the Debug.LogException error callback.
        /// </summary>
        private static void CheckCurrentClan()
        {
            if (GS.Api.ClanManager.currentClan == null)
            {
                throw new APIError("Player is not in a clan.");
            }
        }

        /// <summary>
        /// Each Do* helper fits one clan-method shape. Its arguments are read from the matching
        /// input readers, followed by the shared success and error callbacks.
        /// </summary>
        private static void DoStringClanFunc(
            System.Func<System.Action<string, System.Action<IDictionary<string, object>>, System.Action<APIError>>> func)
        {
            CheckCurrentClan();
            func().Invoke(GetClanValueInput(), LogApiResult, Debug.LogException);
        }

        /// <summary>
        /// T is the enum type the target method takes, and its value is validated by GetEnumInput.
        /// </summary>
        private static void DoEnumClanFunc<T>(
            System.Func<System.Action<T, System.Action<IDictionary<string, object>>, System.Action<APIError>>> func)
        {
            CheckCurrentClan();
            func().Invoke(GetEnumInput<T>(), LogApiResult, Debug.LogException);
        }

        private static void DoStringDataClanFunc(
            System.Func<System.Action<string, IDictionary<string, object>, System.Action<IDictionary<string, object>>, System.Action<APIError>>> func)
        {
            CheckCurrentClan();
            func().Invoke(GetClanValueInput(), GetClanDataInput(), LogApiResult, Debug.LogException);
        }

        private static void DoStringEnumClanFunc<T>(
            System.Func<System.Action<string, T, System.Action<IDictionary<string, object>>, System.Action<APIError>>> func)
        {
            CheckCurrentClan();
            func().Invoke(GetClanValueInput(), GetEnumInput<T>(), LogApiResult, Debug.LogException);
        }

        private static void LogApiResult(object result)
        {
            Debug.Log(JSON.Stringify(result));
        }

        private static string GetClanValueInput()
        {
            return DebugConsole.Instance.GetPropertyValue("clan-input-value");
        }

        private static IDictionary<string, object> GetClanDataInput()
        {
            // The data is parsed at call time, which in the helpers comes after the membership
            // check.
            return JSON.Parse<IDictionary<string, object>>(DebugConsole.Instance.GetPropertyValue("clan-input-data"));
        }

        private static T GetEnumInput<T>()
        {
            var enumValue = GetClanValueInput();
            var acceptedValues = System.Enum.GetNames(typeof(T));
            // Matching is exact and case-sensitive against the declared names. Enum.Parse alone
            // would also accept numeric strings such as "2" or comma-separated names, and this
            // check rejects them.
            if (acceptedValues.All(x => x != enumValue))
            {
                // The error message lists every accepted name, one per line.
                throw new APIError(enumValue + " is not a valid value; accepted values:\n" +
                                   string.Join("\n", acceptedValues));
            }
            return (T)System.Enum.Parse(typeof(T), enumValue);
        }
    }
}
