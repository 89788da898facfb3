using System.Linq;
using gs;
using Talrora.DataModel;
using Talrora.GameStates;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Buildings;
using Talrora.GameStates.World.UI.Social.Inbox;
using Talrora.Managers;
using Talrora.Social;
using Talrora.Social.Clans;
using Talrora.Social.Inbox;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.Social
{
	/// <summary>
	/// The social screens as the player reaches them in the shipped world (player/'s boot, state0/config0 with the
	/// clubhouse): the HUD's social hub and its inbox tab, the clubhouse's clan hub and its clan screens.
	/// </summary>
	public class SocialScreenTests : EngineTest
	{
		/// <summary>player/'s boot into the World state.</summary>
		static void Boot()
		{
			ServerTimestampManager.TimeOffsetSeconds = 0;
			Talrora.Player.Boot.BuildScene();
			for (int i = 0; i < 600 && !(TalroraGameStateController.Instance.CurrentState is WorldState); i++)
			{
				Host.Frame();
			}
			Host.Advance(3f);
			Assert.IsType<WorldState>(TalroraGameStateController.Instance.CurrentState);
		}

		public override void Dispose()
		{
			WorldTrainsManager.Instance.Dispose(); // as WorldState does when it is left
			Talrora.Characters.CharacterManager.End(); // as WorldViewerState.OnExit does (static character map)
			Talrora.Connection.OnlineOnlyManager.Instance.Dispose();
			ClientClanManager.ClearCache();
			base.Dispose();
		}

		static void Tap(Component root, string path)
		{
			Transform target = root.transform.Find(path);
			Assert.True(target != null && target.gameObject.activeInHierarchy, path + " is not shown");
			UICamera.Tap(target.gameObject);
			Host.Advance(1f);
			Assert.True(Host.Exceptions.Count == 0, string.Join("\n", Host.Exceptions.Select(e => (e.InnerException ?? e).ToString())));
		}

		static SocialHubVH Hub { get { return WorldUI.Instance.GetComponentInChildren<SocialHubVH>(); } }

		[Fact]
		public void AGiftFromAnotherPlayerIsListedInTheSocialHubsInboxAndCollectedByItsRowIntoTheInventory()
		{
			// before the player's session, another local user of this machine sends the player a gift
			TestGame.Start(TestGame.ShippedConfig, TestGame.ShippedState, initManagers: false);
			string me = ServerIdentityManager.ClientIdentity;
			GS.Api.SocialId = "alice";
			CommonInboxMessages.CreateSendGiftRequest(me, "for you", new Gift("wheat", 3)).StartTask();
			GS.Api.SocialId = null;
			GS.Reset();
			Host.Reset();
			Boot();
			Assert.Equal(me, ServerIdentityManager.ClientIdentity);
			long wheat = InventoryManager.InventoryItemCount("wheat");

			Tap(WorldUI.Instance, "Foreground/SocialRegion/SocialHubButton");
			SocialVH hub = WorldUI.Instance.GetComponentInChildren<SocialVH>();
			Tap(hub, "Tabs/Tab" + SocialVH.INBOX_TAB);
			InboxMessageUIController row = hub.Inbox.GetComponentsInChildren<InboxMessageUIController>().Single();
			Assert.Equal("alice", row.Message.Sender.Id);
			Assert.Equal("for you", row.transform.Find("Message").GetComponent<TMPro.TextMeshPro>().text);

			Tap(row, "ActionButton");
			Host.Advance(3f); // the doober flies to the storage
			Assert.Equal(wheat + 3, InventoryManager.InventoryItemCount("wheat"));
			Assert.Empty(hub.Inbox.GetComponentsInChildren<InboxMessageUIController>());
			var list = InboxManager.GetInboxMessages(true);
			list.StartTask();
			Assert.Empty(list.Messages);
		}

		[Fact]
		public void AClanCreatedOnTheClubhousesCreateScreenIsShownAsThePlayersClan()
		{
			Boot();
			int premium = PlayerModel.Instance.CurrencyBalance("premium");
			BaseBuilding clubhouse = PlaceableManager.GetPlaceable("clubhouse").Building;
			UICamera.Tap(null, WorldCamera.ActiveInstance.Camera.WorldToScreenPoint(clubhouse.transform.position));
			Host.Advance(1f);
			ClanContentVH clanVH = Hub.ClanVH;
			Assert.Equal(ClanContentVH.NO_CLAN, clanVH.GetContentState());

			Tap(clanVH, "CreateClanButton");
			CreateEditClanUI create = Hub.GetComponentInChildren<CreateEditClanUI>();
			create.transform.Find("NameInput").GetComponent<TMPro.TMP_InputFieldNGUI>().text = "Sunny Farmers";
			create.transform.Find("DescriptionInput").GetComponent<TMPro.TMP_InputFieldNGUI>().text = "We grow wheat";
			Tap(create, "CreateButton");

			Assert.True(Hub.GetComponentInChildren<CreateEditClanUI>() == null, "the create screen is still open");
			Assert.Equal(ClanContentVH.MY_CLAN, clanVH.GetContentState());
			Assert.Equal("Sunny Farmers", clanVH.transform.Find("ClanInfo/Name").GetComponent<TMPro.TextMeshPro>().text);
			Assert.Equal("We grow wheat", GS.Api.ClanManager.currentClan.description);
			Assert.Equal(premium - ClanDataManager.ClanSettings.CostToCreate, PlayerModel.Instance.CurrencyBalance("premium"));
		}
	}
}
