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
using Talrora.Social.Clans.Ops;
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
			Talrora.Tests.Player.ShippedWorld.Enter();
		}

		public override void Dispose()
		{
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

		/// <summary>The player taps the text field and types the keys.</summary>
		static void Type(Component root, string path, string keys)
		{
			Talrora.Tests.Player.ShippedWorld.Type(root.transform.Find(path).GetComponent<TMPro.TMP_InputFieldNGUI>(), keys);
		}

		static SocialHubVH Hub { get { return WorldUI.Instance.GetComponentInChildren<SocialHubVH>(); } }

		/// <summary>A tap on the clubhouse: the clan hub.</summary>
		static ClanContentVH OpenClubhouse()
		{
			BaseBuilding clubhouse = PlaceableManager.GetPlaceable("clubhouse").Building;
			UICamera.Tap(null, WorldCamera.ActiveInstance.Camera.WorldToScreenPoint(clubhouse.transform.position));
			Host.Advance(1f);
			return Hub.ClanVH;
		}

		static string Text(Component root, string path)
		{
			return root.transform.Find(path).GetComponent<TMPro.TextMeshPro>().text;
		}

		/// <summary>The count on the HUD social button's badge, "" while the badge is off.</summary>
		static string HudSocialBadge()
		{
			Transform badge = WorldUI.Instance.transform.Find("Foreground/SocialRegion/SocialHubButton/Notification");
			return badge.gameObject.activeInHierarchy ? badge.Find("Label").GetComponent<TMPro.TextMeshPro>().text : "";
		}

		/// <summary>The count on the social hub's inbox tab badge, "" while the badge is off.</summary>
		static string InboxTabBadge(SocialVH hub)
		{
			Transform badge = hub.transform.Find("Tabs/Tab" + SocialVH.INBOX_TAB + "/Badge");
			return badge.GetComponent<Talrora.UI.State.UIStateController>().CurrentStateName == SocialHubTab.BADGE_ACTIVE ? badge.Find("Label").GetComponent<TMPro.TextMeshPro>().text : "";
		}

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
			Assert.Equal("1", HudSocialBadge());

			Tap(WorldUI.Instance, "Foreground/SocialRegion/SocialHubButton");
			SocialVH hub = WorldUI.Instance.GetComponentInChildren<SocialVH>();
			Assert.Equal("1", InboxTabBadge(hub));
			Tap(hub, "Tabs/Tab" + SocialVH.INBOX_TAB);
			InboxMessageUIController row = hub.Inbox.GetComponentsInChildren<InboxMessageUIController>().Single();
			Assert.Equal("alice", row.Message.Sender.Id);
			Assert.Equal("for you", row.transform.Find("Message").GetComponent<TMPro.TextMeshPro>().text);

			Tap(row, "ActionButton");
			Host.Advance(3f); // the doober flies to the storage
			Assert.Equal(wheat + 3, InventoryManager.InventoryItemCount("wheat"));
			Assert.Empty(hub.Inbox.GetComponentsInChildren<InboxMessageUIController>());
			Tap(hub, "CloseButton");
			Assert.Equal("", HudSocialBadge());
			var list = InboxManager.GetInboxMessages(true);
			list.StartTask();
			Assert.Empty(list.Messages);

			Tap(WorldUI.Instance, "Foreground/SocialRegion/SocialHubButton"); // without a clan, the clan mates' tab offers the clan search
			Tap(hub, "Tabs/Tab" + SocialVH.CLAN_MATES_TAB);
			Tap(hub.ClanMemberList, "FindClanButton");
			Assert.Equal(ClanContentVH.FIND_CLAN, Hub.ClanVH.GetContentState());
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
			Type(create, "NameInput", "Sunny Farmers\n");
			Type(create, "DescriptionInput", "We grow wheat\n");
			Tap(create, "CreateButton");

			Assert.True(Hub.GetComponentInChildren<CreateEditClanUI>() == null, "the create screen is still open");
			Assert.Equal(ClanContentVH.MY_CLAN, clanVH.GetContentState());
			Assert.Equal("Sunny Farmers", clanVH.transform.Find("ClanInfo/Name").GetComponent<TMPro.TextMeshPro>().text);
			Assert.True(clanVH.transform.Find("ClanInfo/EditButton").gameObject.activeInHierarchy); // the leader edits the clan at once
			Assert.Equal("We grow wheat", GS.Api.ClanManager.currentClan.description);
			Assert.Equal(premium - ClanDataManager.ClanSettings.CostToCreate, PlayerModel.Instance.CurrencyBalance("premium"));
		}

		[Fact]
		public void AClanWithoutANameIsNotCreated()
		{
			Boot();
			Tap(OpenClubhouse(), "CreateClanButton");
			CreateEditClanUI create = Hub.GetComponentInChildren<CreateEditClanUI>();
			Assert.False(create.transform.Find("SaveButton").gameObject.activeSelf);
			UICamera.Tap(create.transform.Find("CreateButton").gameObject);
			AssertNoExceptions();
			Assert.NotNull(WorldUI.Instance.transform.Find("Foreground/InvalidActionManager").GetComponentInChildren<InvalidActionFloatingPopup>());
			Assert.Null(GS.Api.ClanManager.currentClan);
			Assert.True(create.gameObject.activeInHierarchy);
		}

		[Fact]
		public void TheLeaderEditsTheClansDescriptionJoinPermissionAndMinimumLevelOnTheEditScreen()
		{
			Boot();
			new CreateClanOp("Sunny Farmers").StartTask();
			ClanContentVH clanVH = OpenClubhouse();
			Assert.False(clanVH.transform.Find("CreateClanButton").gameObject.activeInHierarchy);
			Tap(clanVH, "ClanInfo/EditButton");
			CreateEditClanUI edit = Hub.GetComponentInChildren<CreateEditClanUI>();
			Assert.False(edit.transform.Find("NameInput").gameObject.activeSelf);
			Type(edit, "DescriptionInput", "Only wheat\n");
			Tap(edit, "Permission/Right");
			Tap(edit, "MinLevel/Right");
			Tap(edit, "SaveButton");

			Assert.True(Hub.GetComponentInChildren<CreateEditClanUI>() == null, "the edit screen is still open");
			gs.clan.Clan clan = GS.Api.ClanManager.currentClan;
			Assert.Equal("Only wheat", clan.description);
			Assert.Equal(gs.clan.JoinPermission.APPROVAL, clan.joinPermission);
			int minLevel;
			Assert.True(ClanDataManager.TryGetClanProperty(clan, "minLevel", out minLevel));
			Assert.Equal(ClanDataManager.ClanSettings.LevelReqs[1], minLevel); // the clan had none: the option right of the first
			Assert.EndsWith("Only wheat", Text(clanVH, "ClanInfo/Description"));
		}

		/// <summary>The player's clan, with the given permission to join, and bob's ask to join it (on the server).</summary>
		static void ClanAndBob(gs.clan.JoinPermission permission)
		{
			new CreateClanOp("Sunny Farmers").StartTask();
			new ChangeJoinPermissionClanOp(GS.Api.ClanManager.currentClan, permission).StartTask();
			string clanId = GS.Api.ClanManager.currentClan.id;
			GS.Api.SocialId = "bob";
			ClientClanManager.UpdateClanProxy(clanId);
			new JoinClanOp(ClientClanManager.GetClanProxy(clanId).Clan, gs.data.Data.Obj()).StartTask();
			GS.Api.SocialId = null;
		}

		static void TapPopupButton1()
		{
			Tap(TalroraGameStateController.Instance.OverlayContainer.GetComponentInChildren<Talrora.UI.Popup.GenericPopup>(), "Button1");
		}

		[Fact]
		public void TheLeaderPromotesAMemberToOfficerAndDemotesHimAgainFromHisRow()
		{
			Boot();
			ClanAndBob(gs.clan.JoinPermission.OPEN);
			OpenClubhouse();
			Assert.False(Hub.transform.Find("Tabs/FriendsTabs").gameObject.activeInHierarchy); // the clan hub offers the clan's tabs, not the friends'
			Tap(Hub, "Tabs/GuildsTabs/Tab" + ClanContentController.GUILD_MEMBER_TAB);
			ClanMemberItem bob = Hub.GetComponentsInChildren<ClanMemberItem>().Single(m => m.Contact.UserId == "bob");
			Tap(bob, "Right/ManageButton");
			ClanPromoteUI manage = Hub.GetComponentInChildren<ClanPromoteUI>();
			Assert.Equal("bob", Text(manage, "Name"));
			Tap(manage, "PromoteButton");
			TapPopupButton1();
			Tap(manage, "CloseButton");
			Assert.Equal(gs.clan.Rank.officer, ClanDataManager.GetClanRoleDef(GS.Api.ClanManager.currentClan, "bob").GSRank);

			Tap(bob, "Right/ManageButton");
			Tap(manage, "DemoteButton");
			TapPopupButton1();
			Tap(manage, "CloseButton");
			Assert.Equal(gs.clan.Rank.member, ClanDataManager.GetClanRoleDef(GS.Api.ClanManager.currentClan, "bob").GSRank);
		}

		[Fact]
		public void TheLeaderDeclinesAJoinRequestFromItsRow()
		{
			Boot();
			ClanAndBob(gs.clan.JoinPermission.APPROVAL);
			OpenClubhouse();
			Tap(Hub, "Tabs/GuildsTabs/Tab" + ClanContentController.GUILD_REQUEST_TAB);
			Tap(Hub.GetComponentsInChildren<ClanRequestItem>().Single(), "DenyButton");
			Assert.Empty(GS.Api.ClanManager.currentClan.pending);
			Assert.False(GS.Api.ClanManager.currentClan.players.ContainsKey("bob"));
		}

		[Fact]
		public void AMemberLeavesTheClanFromItsScreenAfterConfirming()
		{
			Boot();
			ClanAndBob(gs.clan.JoinPermission.OPEN);
			GS.Api.SocialId = "bob";
			Tap(WorldUI.Instance, "Foreground/SocialRegion/SocialHubButton"); // the HUD hub's clan mates tab lists the clan's members
			SocialVH social = WorldUI.Instance.GetComponentInChildren<SocialVH>();
			Tap(social, "Tabs/Tab" + SocialVH.CLAN_MATES_TAB);
			Assert.Equal(GS.Api.ClanManager.currentClan.players.Keys.OrderBy(n => n), social.ClanMemberList.GetComponentsInChildren<Talrora.GameStates.World.UI.Social.Friends.FriendEntryUIController>().Select(r => Text(r, "Name")).OrderBy(n => n));
			Tap(social, "CloseButton");
			ClanContentVH clanVH = OpenClubhouse();
			Assert.False(clanVH.transform.Find("ClanInfo/EditButton").gameObject.activeInHierarchy); // a member does not edit the clan
			gs.clan.Clan clan = GS.Api.ClanManager.currentClan;
			Tap(clanVH, "ClanInfo/LeaveButton");
			TapPopupButton1();
			Assert.Null(GS.Api.ClanManager.currentClan);
			Assert.Equal(ClanContentVH.NO_CLAN, clanVH.GetContentState());
			Assert.False(clanVH.transform.Find("ClanInfo/LeaveButton").gameObject.activeInHierarchy);
			Assert.False(WorldUI.Instance.transform.Find("Foreground/SocialRegion/CompNotif/CompetitionButton").gameObject.activeInHierarchy); // no clan, no competition button
			new JoinClanOp(clan, gs.data.Data.Obj()).StartTask();
			Assert.True(WorldUI.Instance.transform.Find("Foreground/SocialRegion/CompNotif/CompetitionButton").gameObject.activeInHierarchy); // in a clan again, it is back
		}

		[Fact]
		public void TheClansCompetitionOpensFromTheHudAndATaskChosenThereHasItsCratesFilledFromItsScreenAndItsPointsShowInTheStandingsRewardsAndLeaderboards()
		{
			Boot();
			Assert.False(WorldUI.Instance.transform.Find("Foreground/SocialRegion/CompNotif/CompetitionButton").gameObject.activeInHierarchy); // no clan, no competition
			GS.Api.SocialId = "bob"; // another player's clan takes part, ahead by a medium task's points
			new CreateClanOp("Rainy Ranchers").StartTask();
			var bobs = new Talrora.Social.Competitions.Ops.StartTaskOp(new Talrora.Social.Competitions.Task("wheat-medium"));
			bobs.StartTask();
			new Talrora.Social.Competitions.Ops.CompleteTaskOp(bobs.Result.Id).StartTask();
			GS.Api.SocialId = null;
			ClientClanManager.ClearCache(); // the player's client has not seen bob's clan
			new CreateClanOp("Sunny Farmers").StartTask();
			Talrora.Tests.Player.ShippedWorld.SetInConsole("Goods", "Wheat", 30);
			Talrora.Tests.Player.ShippedWorld.SetInConsole("Goods", "Corn", 15);

			Tap(WorldUI.Instance, "Foreground/SocialRegion/CompNotif/CompetitionButton");
			CompetitionVH hub = WorldUI.Instance.GetComponentInChildren<CompetitionVH>();
			TaskContentVH tasks = hub.TaskContent;
			Assert.Equal("SelectTask", tasks.stateController.CurrentStateName);
			Assert.False(tasks.transform.Find("Progress/Crates/Crate0").gameObject.activeInHierarchy); // no crates before a task is chosen
			Assert.Equal(new[] { "10", "20", "30" }, Enumerable.Range(0, 3).Select(i => Text(tasks, "Choices/Task" + i + "/Points")));

			Tap(tasks, "Choices/Task0/ChooseButton");
			Assert.Equal("TurnInTask", tasks.stateController.CurrentStateName);
			Assert.False(tasks.transform.Find("Choices/Task1/ChooseButton").gameObject.activeInHierarchy); // the choices go once a task is started
			Assert.EndsWith("-easy", Talrora.Managers.CompetitionDataManager.Instance.StartedTask.DefId);
			Tap(tasks, "Progress/Crates/Crate0");
			Tap(hub.Tooltip, "FillButton");
			Assert.Equal("Filled", tasks.transform.Find("Progress/Crates/Crate0").GetComponent<Talrora.UI.State.UIStateController>().CurrentStateName);
			Assert.Equal(30 + 15 - 1, InventoryManager.InventoryItemCount("wheat") + InventoryManager.InventoryItemCount("corn"));

			for (int i = 1; i < 3; i++)
			{
				Tap(tasks, "Progress/Crates/Crate" + i);
				Tap(hub.Tooltip, "FillButton");
			}
			Host.Advance(1f); // the task's win animation, then the task is completed
			Assert.Null(Talrora.Managers.CompetitionDataManager.Instance.StartedTask);
			Assert.Equal("10", Text(hub, "Score"));
			Assert.Equal(new[] { "Cooldown", "Get now 5 hard-currency-icon" }, new[] { tasks.stateController.CurrentStateName, Text(tasks, "Cooldown/GetNowButton/Label") }); // the next task after a cooldown, or now for gems
			Assert.False(tasks.transform.Find("Choices").gameObject.activeInHierarchy || tasks.transform.Find("NewTasksButton").gameObject.activeInHierarchy);
			Talrora.Tests.Player.ShippedWorld.SetInConsole("General", "Gems", 4); // too few gems: the gems shop opens and the cooldown stays
			Tap(tasks, "Cooldown/GetNowButton");
			Tap(WorldUI.Instance.GetComponentInChildren<Talrora.UI.IAPShopMenu>(), "CloseButton");
			Assert.Equal("Cooldown", tasks.stateController.CurrentStateName);
			Talrora.Tests.Player.ShippedWorld.SetInConsole("General", "Gems", 5);
			Tap(tasks, "Cooldown/GetNowButton");
			Assert.Equal(new object[] { 0, "SelectTask", false }, new object[] { PlayerModel.Instance.CurrencyBalance("premium"), tasks.stateController.CurrentStateName, tasks.transform.Find("Cooldown").gameObject.activeInHierarchy });
			Tap(tasks, "NewTasksButton"); // the offered tasks are trashed for new ones
			TapPopupButton1();
			Assert.Equal(3, Talrora.Managers.CompetitionDataManager.Instance.State.TrashedTask.Length);
			Assert.Equal(3, Talrora.Managers.CompetitionDataManager.Instance.State.TaskChoices.Select(t => t.DefId).Except(Talrora.Managers.CompetitionDataManager.Instance.State.TrashedTask).Count()); // none of those trashed

			Tap(hub, "Tabs/Tab" + CompetitionVH.STANDINGS_TAB);
			Host.Advance(2f); // the riders move to the scores
			var rows = hub.ClanStandings.GetComponentsInChildren<ClanProgressVH>();
			Assert.Equal(new[] { false, true }, rows.Select(r => r.VO.isClientClan));
			Assert.Equal(new[] { "20", "10" }, rows.Select(r => Text(r, "ScrollView/Background/Progress/Score")));

			Tap(hub, "Tabs/Tab" + CompetitionVH.REWARD_TAB);
			Assert.Equal("10", Text(hub.RewardContent, "Header/Score"));
			var checkpoint = hub.RewardContent.GetComponentsInChildren<CompetitionRewardGroup>().Single();
			Assert.Equal("40", Text(checkpoint, "Header/Points"));
			Assert.Equal(new[] { "150", "3" }, checkpoint.GetComponentsInChildren<CompetitionRewardEntry>().Select(e => Text(e, "Quantity"))); // its rewards to choose from

			Tap(hub, "Tabs/Tab" + CompetitionVH.LEADERBOARD_TAB);
			Assert.Equal("10", Text(hub.ClanLeaderboard.GetComponentsInChildren<ClanLeaderboardEntry>().Single(), "Score"));

			Tap(hub, "Tabs/Tab" + CompetitionVH.LEAGUE_TAB);
			Tap(hub.LeagueContent, "Leagues/League0/InfoButton"); // the league's info tooltip offers no crate's Fill
			Assert.False(hub.Tooltip.transform.Find("FillButton").gameObject.activeInHierarchy);
			Tap(hub.LeagueContent, "LeaderboardButton");
			var board = hub.GlobalLeaderboard.GetComponentsInChildren<GlobalLeaderboardEntry>();
			Assert.Equal(new[] { "Rainy Ranchers 1 20", "Sunny Farmers 2 10" }, board.Select(e => string.Join(" ", new[] { "Name", "Rank", "Score" }.Select(l => Text(e, l)))));
			Tap(board[0], "ViewButton"); // the leading clan's info opens over the hub, and closes
			SocialHubVH rainy = TalroraGameStateController.Instance.OverlayContainer.GetComponentInChildren<SocialHubVH>();
			Assert.Equal("Rainy Ranchers", Text(rainy.ClanVH, "ClanInfo/Name"));
			Tap(rainy, "CloseButton");
			Assert.False(rainy.gameObject.activeInHierarchy);

			Tap(hub, "Tabs/Tab0"); // back on the tasks: the league's other four, each after a cooldown waited out
			for (int n = 1; n < 5; n++)
			{
				Tap(tasks, "Choices/Task0/ChooseButton");
				if (n == 1)
				{
					hub = Reopen(hub); // closed and opened again with a task started, its crates fill from their tooltip
					tasks = hub.TaskContent;
				}
				FillCrates(hub, "Progress");
				if (n == 2)
				{
					hub = Reopen(hub); // and during a cooldown, its timer runs and ends the cooldown
					tasks = hub.TaskContent;
					Assert.NotEqual("", Text(tasks, "Cooldown/Timer"));
				}
				ServerTimestampManager.TimeOffsetSeconds += 15 * 60;
				Host.Frame();
			}
			Assert.Equal("Bonus task", Text(TalroraGameStateController.Instance.OverlayContainer.GetComponentsInChildren<Talrora.UI.Popup.GenericPopup>().Single(), "Title")); // all done: the bonus task is offered once
			TapPopupButton1(); // and taken
			Assert.Equal(new object[] { "BonusTurnInTask", "wheat-bonus", true, false }, new object[] { tasks.stateController.CurrentStateName, Talrora.Managers.CompetitionDataManager.Instance.StartedTask.DefId, tasks.transform.Find("BonusProgress").gameObject.activeSelf, tasks.transform.Find("Progress").gameObject.activeSelf });
			FillCrates(hub, "BonusProgress"); // no cooldown follows: no task is left
			Assert.Equal(new object[] { "TasksComplete", "90", null }, new object[] { tasks.stateController.CurrentStateName, Text(hub, "Score"), TalroraGameStateController.Instance.OverlayContainer.GetComponentInChildren<Talrora.UI.Popup.GenericPopup>() });

			Tap(hub, "CloseButton"); // the hub closes and opens again
			Assert.Null(WorldUI.Instance.GetComponentInChildren<CompetitionVH>());
			Tap(WorldUI.Instance, "Foreground/SocialRegion/CompNotif/CompetitionButton");
			Assert.True(WorldUI.Instance.GetComponentInChildren<CompetitionVH>().IsMenuShowing);
			Assert.True(Reopen(WorldUI.Instance.GetComponentInChildren<CompetitionVH>()).IsMenuShowing); // and from its task tab
			Assert.Equal(new object[] { "TasksComplete", null }, new object[] { WorldUI.Instance.GetComponentInChildren<CompetitionVH>().TaskContent.stateController.CurrentStateName, TalroraGameStateController.Instance.OverlayContainer.GetComponentInChildren<Talrora.UI.Popup.GenericPopup>() }); // no bonus popup again
		}

		/// <summary>The player closes the competition hub and opens it again from the HUD.</summary>
		static CompetitionVH Reopen(CompetitionVH hub)
		{
			Tap(hub, "CloseButton");
			Tap(WorldUI.Instance, "Foreground/SocialRegion/CompNotif/CompetitionButton");
			return WorldUI.Instance.GetComponentInChildren<CompetitionVH>();
		}

		/// <summary>The player fills the started task's three crates from its tooltip; the task's win animation runs and it is completed.</summary>
		static void FillCrates(CompetitionVH hub, string progress)
		{
			for (int i = 0; i < 3; i++)
			{
				Tap(hub.TaskContent, progress + "/Crates/Crate" + i);
				Tap(hub.Tooltip, "FillButton");
			}
			Host.Advance(1f);
		}

		[Fact]
		public void AnotherPlayerFindsTheClanAndAsksToJoinOnItsScreensAndTheLeaderAcceptsFromTheRequestRow()
		{
			Boot();
			GS.Api.SocialId = "carol"; // another player's clan, from level 10
			new CreateClanOp("Sunny Heights", gs.data.Data.Obj("minLevel", 10)).StartTask();
			GS.Api.SocialId = "dave"; // and another's, open to all
			new CreateClanOp("Rainy Ranchers").StartTask();
			GS.Api.SocialId = null;
			new CreateClanOp("Sunny Farmers").StartTask();
			new ChangeJoinPermissionClanOp(GS.Api.ClanManager.currentClan, gs.clan.JoinPermission.APPROVAL).StartTask();

			GS.Api.SocialId = "bob"; // another player of this machine
			ClanContentVH clanVH = OpenClubhouse();
			Tap(clanVH, "FindClanButton");
			Assert.Contains("Rainy Ranchers", Hub.GetComponentsInChildren<ClanSearchItem>().Select(r => Text(r, "Container/Name"))); // recommended
			Type(clanVH, "Search/SearchInput", "sunny\n");
			Tap(clanVH, "Search/SearchButton");
			ClanSearchItem[] rows = Hub.GetComponentsInChildren<ClanSearchItem>();
			Assert.Equal(new[] { "Sunny Farmers", "Sunny Heights" }, rows.Select(r => Text(r, "Container/Name")).OrderBy(n => n));
			// the clan from level 10 refuses him with its note; he closes its info
			Tap(rows.Single(r => Text(r, "Container/Name") == "Sunny Heights"), "Container/MoreInfoButton");
			SocialHubVH high = WorldUI.Instance.GetComponentsInChildren<SocialHubVH>().Single(h => h != Hub);
			Tap(high.ClanVH, "ClanInfo/JoinButton");
			Assert.Equal("Level Too Low", Text(WorldUI.Instance.GetComponentInChildren<InvalidActionFloatingPopup>(), "Text"));
			Tap(high, "CloseButton");
			Tap(rows.Single(r => Text(r, "Container/Name") == "Sunny Farmers"), "Container/MoreInfoButton");
			SocialHubVH info = WorldUI.Instance.GetComponentsInChildren<SocialHubVH>().Single(h => h != Hub); // the clan's info hub
			Tap(info.ClanVH, "ClanInfo/JoinButton");
			ClanJoinRequest request = info.GetComponentInChildren<ClanJoinRequest>();
			Type(request, "Message", "let me in\n");
			Tap(request, "SendButton");
			Assert.Null(GS.Api.ClanManager.currentClan); // asked, not yet a member
			WorldUI.Instance.HideSocialHub();
			Host.Advance(1f);

			GS.Api.SocialId = null; // the leader
			clanVH = OpenClubhouse();
			Tap(Hub, "Tabs/GuildsTabs/Tab" + ClanContentController.GUILD_REQUEST_TAB);
			ClanRequestItem ask = Hub.GetComponentsInChildren<ClanRequestItem>().Single();
			Assert.Equal("bob", Text(ask, "Name"));
			Assert.Equal("let me in", Text(ask, "MessageFooter/Message"));
			Tap(ask, "ApproveButton");
			Tap(Hub, "Tabs/GuildsTabs/Tab" + ClanContentController.GUILD_MEMBER_TAB);
			Assert.Contains("bob", Hub.GetComponentsInChildren<ClanMemberItem>().Select(m => m.Contact.UserId));
		}
	}
}
