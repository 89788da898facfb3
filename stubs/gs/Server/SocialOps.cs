// Stands in for the game's server (the maker's gs game server): identity (display name and image,
// friends, other users' public info, game accounts: verify, create, login, password reset) and the inbox (send, list, delete) of this machine's users.
using System.Collections.Generic;
using System.Linq;
using gs.data;

namespace gs.server
{
	public partial class LocalGameServer
	{
		private void RegisterIdentityOps()
		{
			ops["identity.get"] = (user, req) =>
			{
				var u = User(user);
				return Data.Obj("userId", user, "displayName", u["displayName"], "displayImage", u["displayImage"]);
			};
			ops["identity.change"] = (user, req) =>
			{
				var u = User(user);
				string name = Data.Opt<string>(req, "displayName", null);
				if (name != null)
				{
					if (name.Trim().Length == 0) throw new ServerError("Display name can't be empty");
					u["displayName"] = name.Trim();
				}
				string image = Data.Opt<string>(req, "displayImage", null);
				if (image != null) u["displayImage"] = image;
				return Data.Obj("displayName", u["displayName"], "displayImage", u["displayImage"]);
			};
			ops["identity.friends"] = (user, req) =>
				Data.Obj("friends", Data.Opt<IDictionary<string, object>>(User(user), "friends", null).Keys.Select(id => (object)Data.Obj("id", id)).ToList());
			ops["identity.addFriend"] = (user, req) =>
			{
				string other = Data.Opt<string>(req, "id", null);
				if (other == user) throw new ServerError("Can't befriend yourself");
				Data.Set(ExistingUser(other ?? string.Empty), "friends." + user, true);
				Data.Set(User(user), "friends." + other, true);
				return Data.Obj("id", other);
			};
			ops["identity.removeFriend"] = (user, req) =>
			{
				string other = Data.Opt<string>(req, "id", string.Empty);
				Data.Del(User(user), "friends." + other);
				Data.Del(Data.Opt<object>(store, "users." + other, null), "friends." + user);
				return Data.Obj("id", other);
			};
			ops["identity.verify"] = (user, req) => Data.Obj("exists", Account(req, false) != null);
			ops["identity.create"] = (user, req) =>
			{
				string name = Data.Opt<string>(req, "account", string.Empty).Trim().ToLowerInvariant();
				string password = Data.Opt<string>(req, "password", string.Empty);
				if (name.Length == 0 || name.Contains(".")) throw new ServerError("An account needs a name without dots");
				if (password.Length < 6) throw new ServerError("A password needs at least 6 characters");
				if (Account(req, false) != null) throw new ServerError("The account name {0} is taken", name);
				if (Data.Has(User(user), "account")) throw new ServerError("This player already has an account");
				string salt = NewId("s");
				Data.Set(store, "accounts." + name, Data.Obj("userId", user, "salt", salt, "hash", Hash(salt, password)));
				User(user)["account"] = name;
				return Data.Obj("account", name, "userId", user);
			};
			ops["identity.login"] = (user, req) =>
			{
				var account = Account(req, true);
				if (Hash(Data.Get<string>(account, "salt"), Data.Opt<string>(req, "password", string.Empty)) != Data.Get<string>(account, "hash"))
				{
					throw new ServerError("Wrong account name or password");
				}
				account.Remove("resetCode");
				return Data.Obj("userId", account["userId"]);
			};
			ops["identity.resetPassword"] = (user, req) =>
			{
				var account = Account(req, true);
				string code = NewId("r");
				account["resetCode"] = code;
				string owner = Data.Get<string>(account, "userId");
				Deliver(new[] { owner }, owner, "adminMessage", "Password reset", Data.Obj("resetCode", code));
				return Data.Obj("sent", true);
			};
			ops["identity.users"] = (user, req) =>
			{
				var result = Data.Obj();
				foreach (var id in Data.Opt<List<string>>(req, "ids", null) ?? new List<string>())
				{
					var u = Data.Opt<IDictionary<string, object>>(store, "users." + id, null);
					if (u == null) continue;
					var clan = ClanOf(id);
					result[id] = Data.Obj("displayName", u["displayName"], "displayImage", u["displayImage"],
						"level", Data.Opt<long>(u, "level", 1), "cityName", Data.Opt<string>(u, "cityName", null),
						"clanId", clan == null ? null : clan["id"]);
				}
				return Data.Obj("users", result);
			};
		}

		private IDictionary<string, object> Account(IDictionary<string, object> req, bool required)
		{
			string name = Data.Opt<string>(req, "account", string.Empty).Trim().ToLowerInvariant();
			var account = Data.Opt<IDictionary<string, object>>(store, "accounts." + name, null);
			if (account == null && required) throw new ServerError("No account {0}", name);
			return account;
		}

		private static string Hash(string salt, string password)
		{
			using (var sha = System.Security.Cryptography.SHA256.Create())
			{
				return System.Convert.ToBase64String(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(salt + ":" + password)));
			}
		}

		private IList<object> Messages(string userId)
		{
			return Data.GetOSD<IList<object>>(store, "inbox." + userId, new List<object>());
		}

		/// <summary>Puts a message in users' inboxes (also used by clan ops, e.g. "clanAccepted").</summary>
		private void Deliver(IEnumerable<string> to, string fromId, string type, string subject, IDictionary<string, object> data)
		{
			foreach (var target in to)
			{
				ExistingUser(target);
				Messages(target).Add(Data.Obj("id", NewId("m"), "type", type, "subject", subject ?? string.Empty,
					"timestamp", Now(), "fromId", fromId, "data", data ?? Data.Obj()));
			}
		}

		private void RegisterInboxOps()
		{
			ops["inbox.send"] = (user, req) =>
			{
				var to = Data.Opt<List<string>>(req, "to", null);
				string type = Data.Opt<string>(req, "type", null);
				if (to == null || to.Count == 0) throw new ServerError("No recipient");
				if (string.IsNullOrEmpty(type)) throw new ServerError("No message type");
				Deliver(to, user, type, Data.Opt<string>(req, "subject", null), Data.Opt<IDictionary<string, object>>(req, "data", null));
				return Data.Obj("sent", (long)to.Count);
			};
			ops["inbox.list"] = (user, req) =>
			{
				var all = Messages(user);
				var newestFirst = all.Reverse().ToList();
				int offset = System.Math.Max(1, Data.Opt<int>(req, "offset", 1));
				int max = Data.Opt<int>(req, "max", 0);
				var page = newestFirst.Skip(offset - 1).Take(max > 0 ? max : int.MaxValue).ToList();
				if (Data.Opt<bool>(req, "clear", false))
				{
					foreach (var m in page) all.Remove(m);
				}
				return Data.Obj("messages", page);
			};
			ops["inbox.del"] = (user, req) =>
			{
				var ids = new HashSet<string>(Data.Opt<List<string>>(req, "ids", null) ?? new List<string>());
				var all = Messages(user);
				var gone = all.Where(m => ids.Contains(Data.Opt<string>(m, "id", null))).ToList();
				if (gone.Count < ids.Count) throw new ServerError("No such message");
				foreach (var m in gone) all.Remove(m);
				return Data.Obj("deleted", (long)gone.Count);
			};
		}
	}
}
