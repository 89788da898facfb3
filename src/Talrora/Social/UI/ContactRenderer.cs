/*
 * Redraws every field through UpdateView whenever Contact or the clan flags are set. Each
 * serialized label, root and texture is optional and is skipped when unassigned. The rank comes
 * from the current clan's role definition for the contact's user id.
 */
using gs;
using Talrora.DataModel.Clans;
using Talrora.Managers;
using Talrora.Social.Contacts;
using Talrora.UI;
using Talrora.Utils;
using TMPro;
using UnityEngine;

namespace Talrora.Social.UI
{
	/// <summary>
	/// Shows a contact: name, level, city, avatar and, when asked, its rank in the player's clan and its clan.
	/// Empty fields are left blank when the contact has no info yet.
	/// </summary>
	public class ContactRenderer : MonoBehaviour
	{
		[SerializeField]
		private TextMeshPro nameLabel;

		[SerializeField]
		private TextMeshPro levelLabel;

		[SerializeField]
		private TextMeshPro cityLabel;

		[SerializeField]
		private TextMeshPro clanRankLabel;

		[SerializeField]
		private GameObject clanRankRoot;

		[SerializeField]
		private GameObject clanNameRoot;

		[SerializeField]
		private UIAsyncTexture avatarTexture;

		private Contact contact;
		private bool showClanRank;
		private bool showClanName;

		public Contact Contact
		{
			get { return contact; }
			set
			{
				// Info that arrives later on the same contact is not shown until Contact is set
				// again.
				contact = value;
				UpdateView();
			}
		}

		public void SetShowClanRank(bool showRank, bool showClanName = false)
		{
			showClanRank = showRank;
			this.showClanName = showClanName;
			UpdateView();
		}

		private void UpdateView()
		{
			var info = contact == null ? null : contact.Info;
			// Without display info the name falls back to the user id; with no contact it is
			// empty.
			SetText(nameLabel, info != null && info.DisplayInfo != null ? info.DisplayInfo.Name : (contact == null ? string.Empty : contact.UserId));
			SetText(levelLabel, info != null && info.PlayerInfo != null ? info.PlayerInfo.PlayerLevel.ToString() : string.Empty);
			SetText(cityLabel, info != null && info.PlayerInfo != null ? info.PlayerInfo.CityName : string.Empty);

			if (avatarTexture != null)
			{
				avatarTexture.SetTextureAssetId(info != null && info.DisplayInfo != null ? info.DisplayInfo.Image : null);
			}

			ClanRoleDef role = null;
			// GS.Api is read only after GS.GetAPI() is non-null. With no API, no clan, no contact
			// or the flag off, role stays null, which hides the rank root and clears its label.
			var clan = GS.GetAPI() == null ? null : GS.Api.ClanManager.currentClan;
			if (showClanRank && contact != null && clan != null)
			{
				role = ClanDataManager.GetClanRoleDef(clan, contact.UserId);
			}

			if (clanRankRoot != null)
			{
				clanRankRoot.SetActive(role != null);
			}

			SetText(clanRankLabel, role != null ? LocalizationUtils.Get(role.DisplayId) : string.Empty);

			if (clanNameRoot != null)
			{
				// Only the root is toggled, and only for a nonempty ClanId with the flag set; no
				// clan name text is set here.
				clanNameRoot.SetActive(showClanName && info != null && !string.IsNullOrEmpty(info.ClanId));
			}
		}

		private static void SetText(TextMeshPro label, string text)
		{
			if (label != null)
			{
				label.text = text ?? string.Empty;
			}
		}
	}
}
