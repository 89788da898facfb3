using System;
using System.Collections.Generic;
using Core.AsyncTasks;
using gs;
using gs.clan;
using Talrora.Managers;
using Talrora.Social.Inbox;

namespace Talrora.Social
{
	/// <summary>
	/// Badge counts of the social screens. Inbox follows the player's waiting messages: each read of the inbox
	/// (InboxManager's request, as the inbox poll and the inbox screens make it) gives the count, which the inbox
	/// screens count down as messages are collected; an inbox screen opened or closed has the inbox read afresh
	/// at the next frame. ClanRequest follows the pending join requests of the player's clan (when the player
	/// may handle them). SocialHub totals Inbox, ClanHub totals ClanRequest and ClanChat. Listeners of a type
	/// hear every change of its count, and the Inbox and SocialHub listeners hear each read of the inbox.
	/// </summary>
	public class SocialNotificationCenter
	{
		private static SocialNotificationCenter instance;

		private readonly Dictionary<SocialNotificationType, int> counts = new Dictionary<SocialNotificationType, int>();
		private readonly Dictionary<SocialNotificationType, List<ISocialNotificationListener>> listeners = new Dictionary<SocialNotificationType, List<ISocialNotificationListener>>();
		private ClanManager watchedManager;
		private Clan watchedClan;
		private MonoBehaviourProxy watchedProxy;
		private IGetInboxMessagesRequest watchedInboxRequest;
		private IGetInboxMessagesRequest countedInboxRequest;
		private bool readInbox;

		public static SocialNotificationCenter Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new SocialNotificationCenter();
				}

				instance.WatchClan();
				instance.WatchInbox();
				return instance;
			}
		}

		public void Register(SocialNotificationType type, ISocialNotificationListener listener, bool notifyNow = false)
		{
			List<ISocialNotificationListener> list;
			if (!listeners.TryGetValue(type, out list))
			{
				list = new List<ISocialNotificationListener>();
				listeners[type] = list;
			}

			if (!list.Contains(listener))
			{
				list.Add(listener);
			}

			if (notifyNow)
			{
				listener.OnNotificationUpdate(type, GetNotificationCount(type));
			}

			if (type == SocialNotificationType.Inbox)
			{
				readInbox = true;
			}
		}

		public void Deregister(SocialNotificationType type, ISocialNotificationListener listener)
		{
			List<ISocialNotificationListener> list;
			if (listeners.TryGetValue(type, out list))
			{
				list.Remove(listener);
			}

			if (type == SocialNotificationType.Inbox)
			{
				readInbox = true;
			}
		}

		public int GetNotificationCount(SocialNotificationType type)
		{
			switch (type)
			{
				case SocialNotificationType.SocialHub:
					return Count(SocialNotificationType.Inbox);
				case SocialNotificationType.ClanHub:
					return Count(SocialNotificationType.ClanRequest) + Count(SocialNotificationType.ClanChat);
				default:
					return Count(type);
			}
		}

		public void SetNotificationCount(SocialNotificationType type, int count)
		{
			count = Math.Max(0, count);
			if (type == SocialNotificationType.SocialHub || type == SocialNotificationType.ClanHub || Count(type) == count)
			{
				return;
			}

			counts[type] = count;
			Notify(type);
			Notify(type == SocialNotificationType.Inbox ? SocialNotificationType.SocialHub : SocialNotificationType.ClanHub);
		}

		private int Count(SocialNotificationType type)
		{
			int count;
			return counts.TryGetValue(type, out count) ? count : 0;
		}

		private void Notify(SocialNotificationType type)
		{
			List<ISocialNotificationListener> list;
			if (listeners.TryGetValue(type, out list))
			{
				int count = GetNotificationCount(type);
				foreach (var listener in list.ToArray())
				{
					listener.OnNotificationUpdate(type, count);
				}
			}
		}

		/// <summary>Follows the clan manager of the running API and the player's clan.</summary>
		private void WatchClan()
		{
			var api = GS.GetAPI();
			var manager = api == null ? null : api.ClanManager;
			if (manager == watchedManager)
			{
				return;
			}

			if (watchedManager != null)
			{
				watchedManager.OnConnect -= OnClanConnection;
				watchedManager.OnDisconnect -= OnClanConnection;
			}

			watchedManager = manager;
			if (manager != null)
			{
				manager.OnConnect += OnClanConnection;
				manager.OnDisconnect += OnClanConnection;
			}

			OnClanConnection(null, null);

			// another API is another session: its player's inbox is read afresh
			SetNotificationCount(SocialNotificationType.Inbox, 0);
			readInbox = true;
		}

		private void OnClanConnection(object sender, ClanManagerEventArgs e)
		{
			if (watchedClan != null)
			{
				watchedClan.OnChange -= OnClanChange;
			}

			watchedClan = watchedManager == null ? null : watchedManager.currentClan;
			if (watchedClan != null)
			{
				watchedClan.OnChange += OnClanChange;
			}

			OnClanChange(null, null);
		}

		private void OnClanChange(object sender, ClanEventArgs e)
		{
			bool canManage = watchedClan != null && ClanDataManager.ClanRoles != null && ClanDataManager.ClanRoles.Count > 0 && ClanDataManager.CanManageRequests();
			SetNotificationCount(SocialNotificationType.ClanRequest, canManage ? watchedClan.pending.Count : 0);
		}

		/// <summary>Follows the inbox from frame to frame (the frames of the scene's proxy).</summary>
		private void WatchInbox()
		{
			if (watchedProxy == null || watchedProxy != MonoBehaviourProxy.Instance)
			{
				watchedProxy = MonoBehaviourProxy.Instance;
				watchedProxy.UpdateEvent += OnFrame;
			}
		}

		private void OnFrame()
		{
			if (readInbox && GS.GetAPI() != null)
			{
				readInbox = false;
				InboxManager.GetInboxMessages(true).StartTask();
			}

			var request = InboxManager.GetInboxMessages();
			if (request != watchedInboxRequest)
			{
				if (watchedInboxRequest != null)
				{
					watchedInboxRequest.TaskCompleted -= OnInboxRead;
				}

				watchedInboxRequest = request;
				request.TaskCompleted += OnInboxRead;
				if (request.Messages != null)
				{
					OnInboxRead(request);
				}
			}
		}

		/// <summary>
		/// A read's answer is the count of waiting messages. The same read answering again (the inbox screens show
		/// the read they last made) keeps the count as the screens have counted it down since.
		/// </summary>
		private void OnInboxRead(IAsyncTask task)
		{
			var request = (IGetInboxMessagesRequest)task;
			if (request == countedInboxRequest || request.Messages == null)
			{
				return;
			}

			countedInboxRequest = request;
			counts[SocialNotificationType.Inbox] = request.Messages.Count;
			Notify(SocialNotificationType.Inbox);
			Notify(SocialNotificationType.SocialHub);
		}
	}
}
