/*
 * Drives the social hub, clan, chat and standalone inbox buttons on the HUD. Init wires up the
 * competition notification UI and the clan badge. It also subscribes to clan connect and
 * disconnect and registers with the social notification center for hub and clan counts. Dispose
 * reverses those steps, so the two calls must be paired. A global flag decides whether the social
 * hub buttons or only the standalone inbox appear. Notification callbacks turn the count badges on
 * and off.
 */
using Talrora.DataModel;
using Talrora.Managers;
using Talrora.Social;
using Talrora.Social.Clans;
using Talrora.UI.Popup;
using UnityEngine;
namespace Talrora.GameStates.World
{
	// SocialHudRegion is the region of the hud for the social hub, clan and inbox buttons.
	public class SocialHudRegion : HudRegion, ISocialNotificationListener
	{
		[SerializeField]
		private GameObject socialHubButton;
		[SerializeField]
		private GameObject socialNotificationGO;
		[SerializeField]
		private TMPro.TextMeshPro socialNotificationLabel;

		[SerializeField]
		private GameObject clanButton;
		[SerializeField]
		private GameObject clanNotificationGO;
		[SerializeField]
		private TMPro.TextMeshPro clanNotificationLabel;

		[SerializeField]
		private GameObject chatButton;

		[SerializeField]
		private StandaloneInboxButton standaloneInboxButton;

		[SerializeField]
		private CompetitionNotificationUI compNotifUI;

		[SerializeField]
		private ClanBadgeRenderer clanBadgeRenderer;

		public StandaloneInboxButton StandaloneInboxButton { get { return standaloneInboxButton; } }

		public override void Init()
		{
			base.Init();

			compNotifUI.Init();

			// The badge proxy is refreshed here, on every clan connect or disconnect, and whenever
			// the clan button is switched on.
			clanBadgeRenderer.ClanProxy = ClientClanManager.ClientClanProxy();

			gs.GS.Api.ClanManager.OnConnect += OnClanConnectionChange;
			gs.GS.Api.ClanManager.OnDisconnect += OnClanConnectionChange;

			// Both notification types report to this object through OnNotificationUpdate.
			SocialNotificationCenter.Instance.Register(SocialNotificationType.SocialHub, this, true);
			SocialNotificationCenter.Instance.Register(SocialNotificationType.ClanHub, this, true);
		}

		public override void Dispose()
		{
			compNotifUI.Dispose();
			gs.GS.Api.ClanManager.OnConnect -= OnClanConnectionChange;
			gs.GS.Api.ClanManager.OnDisconnect -= OnClanConnectionChange;

			SocialNotificationCenter.Instance.Deregister(SocialNotificationType.SocialHub, this);
			SocialNotificationCenter.Instance.Deregister(SocialNotificationType.ClanHub, this);
		}

		protected override bool Unlocked()
		{
			return PlayerModel.Instance.SocialFeaturesUnlocked;
		}

		public override void Show( bool immediate = false )
		{
			// The clan button's visibility is brought up to date with the current clan unlock
			// before the base show runs.
			TryEnableClan();
			base.Show( immediate );
		}

		protected override void SetRegionActive( bool active )
		{
			if( active )
			{
				// The global flag picks the layout. When it is true, the hub, the clan button and
				// competition notifications are shown and chat and the standalone inbox are
				// hidden. When it is false, only the standalone inbox is shown.
				bool isNewSocialFeatures = GlobalsManager.Get<bool>( "social-features-enabled" );
				if ( isNewSocialFeatures == true )
				{
					socialHubButton.SetActive( true );
					TryEnableClan();
					chatButton.SetActive( false );
					compNotifUI.Show();
					standaloneInboxButton.gameObject.SetActive( false );
				}
				else
				{
					// disable any buttons that should be hidden if social features are disabled
					SetRegionActive( false );
					// The recursive call above hid every button and the competition UI, so the
					// inbox is re-enabled afterward.
					standaloneInboxButton.gameObject.SetActive( true );
				}
			}
			else
			{
				socialHubButton.SetActive( false );
				clanButton.SetActive( false );
				chatButton.SetActive( false );
				standaloneInboxButton.gameObject.SetActive( false );
				compNotifUI.Hide();
			}
		}

		private void TryEnableClan()
		{
			if ( ClientClanManager.ClanFeatureUnlocked )
			{
				// The proxy is fetched again only when the button goes from inactive to active,
				// not on every show.
				if ( !clanButton.activeSelf )
				{
					clanButton.SetActive( true );
					clanBadgeRenderer.ClanProxy = ClientClanManager.ClientClanProxy();
				}

				compNotifUI.Show();
			}
			else
			{
				clanButton.SetActive( false );
			}
		}

		public void OnNotificationUpdate(SocialNotificationType type, int value)
		{
			switch( type )
			{
			case SocialNotificationType.SocialHub:
				{
					// A positive count shows the badge with the number; zero or a negative count
					// hides the badge.
					if( value > 0 )
					{
						socialNotificationGO.SetActive( true );
						socialNotificationLabel.text = value.ToString();
					}
					else
					{
						socialNotificationGO.SetActive( false );
					}
					break;
				}
			case SocialNotificationType.ClanHub:
				{
					if( value > 0 )
					{
						clanNotificationGO.SetActive( true );
						clanNotificationLabel.text = value.ToString();
					}
					else
					{
						clanNotificationGO.SetActive( false );
					}
					break;
				}
			}
		}

		/// <summary>
		/// One handler serves both connect and disconnect, since either can change which clan proxy
		/// applies.
		/// </summary>
		private void OnClanConnectionChange(object sender, gs.clan.ClanManagerEventArgs e)
		{
			clanBadgeRenderer.ClanProxy = ClientClanManager.ClientClanProxy();
		}
	}
}
