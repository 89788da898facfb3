// Stand-in for the maker's gs game-services SDK (gs.inbox, gs.identity): the inbox and the player's
// identity (display name/image, friends, game accounts), both kept by the game's server (the local stand-in).
using System;
using System.Collections.Generic;
using gs.data;

namespace gs.inbox
{
	public class Inbox
	{
		private readonly Client api;

		public Inbox(Client api)
		{
			this.api = api;
		}

		private void Call(string op, IDictionary<string, object> request, Action<object, string> done)
		{
			api.AsyncOp(op, request, response =>
			{
				string error = Data.Opt<string>(response, "_error.message", null);
				done(error == null ? Data.Opt<object>(response, "r", null) : null, error);
			});
		}

		/// <summary>Sends a message to one user id or a list of them; done gets "" or the error.</summary>
		public void Send(object target, string type, string subject, IDictionary<string, object> data, Action<string> done)
		{
			var targets = target is string ? new List<object> { target } : Data.Opt<List<object>>(target, null, null);
			Call("inbox.send", Data.Obj("to", targets, "type", type, "subject", subject, "data", data),
				(result, error) => { if (done != null) done(error ?? string.Empty); });
		}

		/// <summary>Lists the acting user's messages (newest first); clear removes them; offset is 1-based and
		/// max 0 means all. done gets the list, or null and the error.</summary>
		public void List(Action<object, string> done, bool clear = false, int offset = 0, int max = 0)
		{
			Call("inbox.list", Data.Obj("clear", clear, "offset", offset, "max", max),
				(result, error) => done(error == null ? Data.Opt<IList<object>>(result, "messages", null) ?? new List<object>() : null, error));
		}

		/// <summary>Deletes message(s) by id; done gets "" or the error.</summary>
		public void Del(object ids, Action<string> done)
		{
			var list = ids is string ? new List<object> { ids } : Data.Opt<List<object>>(ids, null, null);
			Call("inbox.del", Data.Obj("ids", list), (result, error) => { if (done != null) done(error ?? string.Empty); });
		}
	}
}

namespace gs.identity
{
	public class IdentityManager
	{
		private readonly Client api;

		public IdentityManager(Client api)
		{
			this.api = api;
		}

		private IDictionary<string, object> Profile
		{
			get
			{
				IDictionary<string, object> profile = null;
				api.AsyncOp("identity.get", null, r => profile = Data.Opt<IDictionary<string, object>>(r, "r", null));
				return profile;
			}
		}

		public string UserId { get { return api.UserId; } }
		public string DisplayName { get { return Data.Opt<string>(Profile, "displayName", null); } }
		public string DisplayImage { get { return Data.Opt<string>(Profile, "displayImage", null); } }
		/// <summary>True while a social identity is connected.</summary>
		public bool Connected { get { return !string.IsNullOrEmpty(api.SocialId); } }

		private void Call(string op, IDictionary<string, object> request, Action<IDictionary<string, object>> ok, Action<APIError> fail)
		{
			api.AsyncOp(op, request, response =>
			{
				string error = Data.Opt<string>(response, "_error.message", null);
				if (error != null) { if (fail != null) fail(new APIError(error)); }
				else if (ok != null) ok(Data.Opt<IDictionary<string, object>>(response, "r", null) ?? new Dictionary<string, object>());
			});
		}

		public void changeDisplayName(string name, Action<IDictionary<string, object>> ok, Action<APIError> fail) { Call("identity.change", Data.Obj("displayName", name), ok, fail); }
		public void changeDisplayImage(string image, Action<IDictionary<string, object>> ok, Action<APIError> fail) { Call("identity.change", Data.Obj("displayImage", image), ok, fail); }
		/// <summary>The acting user's friends: {friends:[{id}]}.</summary>
		public void getFriends(Action<IDictionary<string, object>> ok, Action<APIError> fail) { Call("identity.friends", null, ok, fail); }
		/// <summary>Whether a game account name is taken: {exists}.</summary>
		public void verify(string accountName, Action<IDictionary<string, object>> ok, Action<APIError> fail) { Call("identity.verify", Data.Obj("account", accountName), ok, fail); }
		/// <summary>Creates a game account (name, password) for the acting user.</summary>
		public void create(string accountName, string password, Action<IDictionary<string, object>> ok, Action<APIError> fail) { Call("identity.create", Data.Obj("account", accountName, "password", password), ok, fail); }
		/// <summary>Logs in to a game account: its user ({userId}) becomes the acting user.</summary>
		public void login(string accountName, string password, Action<IDictionary<string, object>> ok, Action<APIError> fail)
		{
			Call("identity.login", Data.Obj("account", accountName, "password", password), r =>
			{
				api.SocialId = Data.Get<string>(r, "userId");
				if (ok != null) ok(r);
			}, fail);
		}
		/// <summary>Logs out of the game account: the device's own user acts again.</summary>
		public void logout(Action<IDictionary<string, object>> ok, Action<APIError> fail)
		{
			if (string.IsNullOrEmpty(api.SocialId)) { if (fail != null) fail(new APIError("Not logged in")); return; }
			api.SocialId = null;
			if (ok != null) ok(Data.Obj("userId", api.UserId));
		}
		/// <summary>Asks for a password reset; the code goes to the account user's inbox.</summary>
		public void resetPassword(string accountName, Action<IDictionary<string, object>> ok, Action<APIError> fail) { Call("identity.resetPassword", Data.Obj("account", accountName), ok, fail); }
		/// <summary>Public info of users: {users:{id:{displayName, displayImage, level, cityName, clanId}}}.</summary>
		public void getUsers(IList<string> userIds, Action<IDictionary<string, object>> ok, Action<APIError> fail) { Call("identity.users", Data.Obj("ids", userIds), ok, fail); }
	}
}
