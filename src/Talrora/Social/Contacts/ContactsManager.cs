using System.Collections.Generic;
using System.Linq;
using Talrora.Social.Identity;

namespace Talrora.Social.Contacts
{
	/// <summary>
	/// Keeps the contacts the player has seen (one Contact per user id), their fetched info and the friend list,
	/// and creates the requests that fill them from the game server.
	/// </summary>
	public static class ContactsManager
	{
		public const string ADMIN_CONTACT_ID = "admin";

		private static readonly Dictionary<string, Contact> contacts = new Dictionary<string, Contact>();
		private static readonly Dictionary<string, ContactInfo> infos = new Dictionary<string, ContactInfo>();
		private static ICollection<Contact> friends;
		private static Contact adminContact;

		/// <summary>The sender shown for admin messages and gifts.</summary>
		public static Contact AdminContact
		{
			get
			{
				if (adminContact == null)
				{
					adminContact = new Contact(ADMIN_CONTACT_ID, BackingNetwork.None);
					adminContact.Info = new ContactInfo { DisplayInfo = new DisplayInfo { Name = "Talrora" }, PlayerInfo = new PlayerInfo() };
				}

				return adminContact;
			}
		}

		public static Contact GetContactById(string userId)
		{
			Contact contact;
			if (!contacts.TryGetValue(userId, out contact))
			{
				contact = new Contact(userId, BackingNetwork.LANVANIA);
				contact.Info = GetCachedInfo(userId);
				contacts[userId] = contact;
			}

			return contact;
		}

		/// <summary>The player's friends: the cached list, or (first time or forced) the server's.</summary>
		public static IFriendListRequest CreateGetFriendsListRequest(bool force)
		{
			if (!force && friends != null)
			{
				return new CachedFriendListRequest(friends);
			}

			var request = new RecommendedFriendsRequest();
			request.TaskCompleted += task => friends = request.Friends.Select(c => GetContactById(c.UserId)).ToList();
			return request;
		}

		public static ContactInfoRequest CreateGetContactInfoRequest(IEnumerable<Contact> contacts, bool force = false)
		{
			return new ContactInfoRequest(contacts, force);
		}

		public static PopulatedFriendListRequest CreateGetPopulateFriendListRequest(bool force = false)
		{
			return new PopulatedFriendListRequest(force);
		}

		/// <summary>Forgets a user's info (e.g. after a clan change) so that the next request fetches it again.</summary>
		public static void InvalidateContactCache(string userId)
		{
			infos.Remove(userId);
			Contact contact;
			if (contacts.TryGetValue(userId, out contact))
			{
				contact.Info = null;
			}
		}

		internal static ContactInfo GetCachedInfo(string userId)
		{
			ContactInfo info;
			return infos.TryGetValue(userId, out info) ? info : null;
		}

		internal static void CacheInfo(string userId, ContactInfo info)
		{
			infos[userId] = info;
			GetContactById(userId).Info = info;
		}
	}
}
