using System;
using gs.clan;

namespace Talrora.Social.Clans
{
	/// <summary>
	/// Cached handle on a clan by id (kept by ClientClanManager). Clan is null until the clan has been fetched;
	/// OnUpdate is raised whenever the clan is set or changes.
	/// </summary>
	public class ClanProxy
	{
		public event Action OnUpdate;

		public ClanProxy(string clanId)
		{
			ClanId = clanId;
		}

		public string ClanId { get; private set; }

		public Clan Clan { get; private set; }

		public bool Initialized { get { return Clan != null; } }

		public void UpdateClan(Clan clan)
		{
			if (Clan != clan)
			{
				if (Clan != null)
				{
					Clan.OnChange -= OnClanChange;
				}

				Clan = clan;

				if (Clan != null)
				{
					Clan.OnChange += OnClanChange;
				}
			}

			RaiseUpdate();
		}

		private void OnClanChange(object sender, ClanEventArgs e)
		{
			RaiseUpdate();
		}

		private void RaiseUpdate()
		{
			if (OnUpdate != null)
			{
				OnUpdate();
			}
		}
	}
}
