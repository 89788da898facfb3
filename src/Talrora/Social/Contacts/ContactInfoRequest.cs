/*
 * Gets contact info for a set of contacts. StartTask asks the game server only for user ids that
 * lack cached info, or for all of them when forced. OnUsers stores each returned user through
 * ContactsManager.CacheInfo, and Finish then fills Results from that shared cache before
 * completing. A server error goes to OnError instead and leaves Results null.
 */
using System.Collections.Generic;
using System.Linq;
using Core.AsyncTasks;
using gs;
using gs.data;

namespace Talrora.Social.Contacts
{
	/// <summary>
	/// Fetches the info of contacts from the game server (cached by ContactsManager unless forced). Results holds
	/// every contact the server knows, with its info; unknown users are left out.
	/// </summary>
	public class ContactInfoRequest : AsyncTask
	{
		private readonly Contact[] contacts;
		private readonly bool force;

		public ContactInfoRequest(IEnumerable<Contact> contacts, bool force) : base(null)
		{
			this.contacts = contacts.Where(c => c != null).Distinct().ToArray();
			this.force = force;
		}

		public IDictionary<Contact, ContactInfo> Results { get; private set; }

		public APIError ErrorResult { get; private set; }

		public override void StartTask()
		{
			// For example, with three contacts, two of them already cached and force false, only
			// the third id is asked for.
			var missing = contacts.Where(c => force || ContactsManager.GetCachedInfo(c.UserId) == null).Select(c => c.UserId).ToList();
			// When there is nothing to fetch, the task completes from the cache inside StartTask,
			// with no server call.
			if (missing.Count == 0)
			{
				Finish();
				return;
			}

			GS.Api.IdentityManager.getUsers(missing, OnUsers, OnError);
		}

		private void OnUsers(IDictionary<string, object> result)
		{
			foreach (var user in Data.Opt<IDictionary<string, object>>(result, "users", null) ?? Data.Obj())
			{
				// Absent fields get defaults: the name falls back to the user id, the level to 1
				// and the city to empty.
				ContactsManager.CacheInfo(user.Key, new ContactInfo
				{
					DisplayInfo = new DisplayInfo
					{
						Name = Data.Opt<string>(user.Value, "displayName", user.Key),
						Image = Data.Opt<string>(user.Value, "displayImage", null)
					},
					PlayerInfo = new PlayerInfo
					{
						PlayerLevel = Data.Opt<int>(user.Value, "level", 1),
						CityName = Data.Opt<string>(user.Value, "cityName", string.Empty)
					},
					ClanId = Data.Opt<string>(user.Value, "clanId", null)
				});
			}

			Finish();
		}

		private void OnError(APIError error)
		{
			ErrorResult = error;
			AsyncTaskError = new AsyncTaskError(error.Message, AsyncTaskError.TaskError);
			Error();
		}

		private void Finish()
		{
			// Results is read back from the cache for every contact. Cached contacts join it, and
			// asked ids that the server did not return and that were never cached are left out.
			Results = new Dictionary<Contact, ContactInfo>();
			foreach (var contact in contacts)
			{
				var info = ContactsManager.GetCachedInfo(contact.UserId);
				if (info != null)
				{
					contact.Info = info;
					Results[contact] = info;
				}
			}

			Complete();
		}
	}
}
