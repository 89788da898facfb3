/*
 * Each test starts the game on a minimal config and state, then switches users by setting
 * GS.Api.SocialId and runs clan ops through Run. Run asserts that each op answers within
 * StartTask. Mine and ClanDataManager's checks read whatever the current user sees, and Fetch
 * refreshes a clan's proxy before reading it. Dispose clears the client clan cache and GS so clans
 * and users do not carry into the next test.
 */
using System.Linq;
using gs;
using gs.clan;
using gs.data;
using Talrora.AsyncTasks;
using Talrora.GameStates.World;
using Talrora.Managers;
using Talrora.Social.Clans;
using Talrora.Social.Clans.Ops;
using Xunit;

namespace Talrora.Tests.Social
{
	/// <summary>Clans through the game's clan ops against the local game-server stand-in, users switched by social id; its ping.</summary>
	public class ClanTests : EngineTest
	{
		/// <summary>
		/// Empty sections let the config load, and the clan sections define the single setting "s".
		/// That setting caps clans at 2 members, maps the three roles to the server's leader,
		/// officer and member ranks, and maps the two join permissions. The constant is internal so
		/// other tests can reuse these sections.
		/// </summary>
		internal const string Sections = @"""goods"": {}, ""debrisclearers"": {}, ""buildings"": {}, ""characters"": {}, ""buildingmaterials"": {}, ""buildingupgradematerials"": {}, ""fishingtools"": {}, ""fish"": {}, ""lockboxes"": {}, ""rushcurvemultipliers"": {}, ""buildingbonustypes"": {}, ""buildingbonuses"": {}, ""buildingbonusrequirements"": {}, ""buildingbonusreqcurves"": {}, ""kittenbonuses"": {}, ""lockboxthemes"": {}, ""lockboxqualities"": {}, ""fishspawncurves"": {}, ""placeablespawners"": {}, ""region"": {}, ""characterbark"": {}, ""shop"": {}, ""shopitems"": {}, ""trains"": {}, ""buildingupgradescurve"": {}, ""storageupgradecurve"": {}, ""productionbuildingslots"": {}, ""globals"": {}, ""rushcurve"": [], ""softcurrencyconversioncurve"": [], ""world"": {""placeables"": {}, ""celltypes"": {}, ""worlds"": {}, ""sectors"": {}}, ""__gs"": {""quests"": {}},
			""clandefaults"": {""settingid"": ""s""},
			""clansettings"": {""s"": {""maxmembercount"": 2, ""requestagaindelay"": ""1h"", ""role0"": ""leader"", ""role1"": ""officer"", ""role2"": ""member"", ""joinpermission0"": ""open"", ""joinpermission1"": ""approval""}},
			""clanroles"": {""leader"": {""gsrank"": ""leader""}, ""officer"": {""gsrank"": ""officer""}, ""member"": {""gsrank"": ""member""}},
			""clanpermission"": {""open"": {""gspermission"": ""OPEN""}, ""approval"": {""gspermission"": ""APPROVAL""}}, ";
		const string Config = "{" + Sections + @"""miscitems"": {}, ""leagues"": {}, ""tasks"": [], ""taskpoints"": {}, ""tasktypeinfo"": {}}";
		/// <summary>
		/// Account level 5 is below High Club's minLevel of 10, which is why bob is refused with
		/// "Level Too Low".
		/// </summary>
		const string State = @"{""account"": {""level"": 5}}";

		public override void Dispose()
		{
			ClientClanManager.ClearCache();
			GS.Reset();
			base.Dispose();
		}

		/// <summary>
		/// The op must finish inside StartTask, because its response is checked right after. The
		/// message names the op and, on an unexpected failure, the error's text. The op is returned
		/// so callers can cast it and read its results.
		/// </summary>
		internal static AsyncOpTask Run(AsyncOpTask op, bool succeeds = true)
		{
			op.StartTask();
			Assert.True(succeeds ? op.SuccessResponse != null : op.ErrorResponse != null,
				op.GetType().Name + (succeeds ? " failed: " + (op.ErrorResponse == null ? "no answer" : op.ErrorResponse.Message) : " was not refused"));
			return op;
		}

		/// <summary>
		/// This follows the current SocialId, so after switching users it shows that user's clan,
		/// or null.
		/// </summary>
		static Clan Mine { get { return GS.Api.ClanManager.currentClan; } }

		[Fact]
		public void AClanIsCreatedFoundJoinedOnApprovalItsMemberPromotedAndKickedAndLeft()
		{
			TestGame.Start(Config, State);
			GS.Api.SocialId = "alice";
			Run(new CreateClanOp("Sunny Farmers"));
			Assert.Equal("Sunny Farmers", Mine.displayName);
			Assert.Equal(Rank.leader, ClanDataManager.GetSelfRoleDef().GSRank);
			Run(new ChangeJoinPermissionClanOp(Mine, JoinPermission.APPROVAL));

			GS.Api.SocialId = "bob";
			var search = (SearchClanOp)Run(new SearchClanOp("sunny", 10));
			var found = ClientClanManager.GetClanProxy(search.FoundClanIds.Single()).Clan;
			InvalidActionParams why;
			Assert.True(ClanDataManager.CanJoinClan(found, out why));
			// Under APPROVAL the join only files a request, so bob is not yet in a clan.
			var join = Run(new JoinClanOp(found, Data.Obj("joinMessage", "let me in")));
			Assert.Equal("requested", join.SuccessResponse["status"]);
			Assert.Null(Mine);
			// Logging the request starts bob's join cooldown for that clan.
			ClanDataManager.LogJoinRequest(found.id);
			Assert.True(ClanDataManager.HasCooldownToJoin(found.id));

			GS.Api.SocialId = "alice";
			Assert.True(ClanDataManager.CanManageRequests());
			Assert.Equal("let me in", ClanDataManager.GetRequestToJoinMessage("bob"));
			Run(new AcceptClanOp(Mine, "bob", Data.Obj()));
			Assert.Equal(Rank.member, ClanDataManager.GetClanRoleDef(Mine, "bob").GSRank);
			Assert.True(ClanDataManager.CanManagePlayer("bob"));

			Run(new PromoteClanOp(Mine, "bob", Rank.officer));
			Assert.Equal(Rank.officer, ClanDataManager.GetClanRoleDef(Mine, "bob").GSRank);
			Run(new KickClanOp(Mine, "bob"));
			Assert.False(Mine.players.ContainsKey("bob"));

			// The id is kept because Mine becomes null once alice leaves.
			string clanId = Mine.id;
			Run(new LeaveClanOp(Mine));
			Assert.Null(Mine);
			GS.Api.SocialId = "bob";
			Assert.Null(Mine);
			// After bob was kicked, alice was the only member, and a search by the clan's id now
			// finds nothing.
			Assert.Empty(((SearchClanOp)Run(new SearchClanOp(clanId))).FoundClanIds);
		}

		static Clan Fetch(string clanId)
		{
			// The proxy is updated first so changes made under another user are seen.
			ClientClanManager.UpdateClanProxy(clanId);
			return ClientClanManager.GetClanProxy(clanId).Clan;
		}

		[Fact]
		public void JoiningIsRefusedForAClosedFullOrTooHighClanAndWhileInAClan()
		{
			TestGame.Start(Config, State);
			GS.Api.SocialId = "bob";
			GS.Api.SocialId = "alice";
			Run(new CreateClanOp("Closed Club"));
			Run(new ChangeJoinPermissionClanOp(Mine, JoinPermission.INVITE));
			string closed = Mine.id;
			GS.Api.SocialId = "carol";
			Run(new CreateClanOp("High Club", Data.Obj("minLevel", 10)));
			string high = Mine.id;
			GS.Api.SocialId = "dave";
			Run(new CreateClanOp("Full Club"));
			string full = Mine.id;
			GS.Api.SocialId = "erin";
			// Erin's join gives Full Club its second member, which reaches the maxmembercount of
			// 2.
			Run(new JoinClanOp(Fetch(full), Data.Obj()));

			GS.Api.SocialId = "bob";
			// A clan set to INVITE does not show up in bob's search.
			Assert.Empty(((SearchClanOp)Run(new SearchClanOp("closed", 10))).FoundClanIds);
			Run(new JoinClanOp(Fetch(closed), Data.Obj()), false);
			InvalidActionParams why;
			Assert.False(ClanDataManager.CanJoinClan(Fetch(high), out why));
			Assert.Equal("Level Too Low", why.FloatingText);
			Assert.False(ClanDataManager.CanJoinClan(Fetch(full), out why));
			Assert.Equal("Club Full", why.FloatingText);
			GS.Api.SocialId = "carol";
			// Carol already owns High Club, so she is refused before the clan's own rules are
			// checked.
			Assert.False(ClanDataManager.CanJoinClan(Fetch(closed), out why));
			Assert.Equal("Already in a Club", why.FloatingText);
			Run(new JoinClanOp(Fetch(full), Data.Obj()), false);
		}

		[Fact]
		public void OnlyHigherRanksManageMembersAndTheLeaderLeavingHandsOnTheLead()
		{
			TestGame.Start(Config, State);
			GS.Api.SocialId = "alice";
			Run(new CreateClanOp("Sunny Farmers"));
			string clanId = Mine.id;
			GS.Api.SocialId = "bob";
			// Under the default join permission, bob's join answers "joined" at once.
			Assert.Equal("joined", Run(new JoinClanOp(Fetch(clanId), Data.Obj())).SuccessResponse["status"]);
			GS.Api.SocialId = "carol";
			Run(new JoinClanOp(Fetch(clanId), Data.Obj("joinMessage", "hi")));

			GS.Api.SocialId = "bob";
			Assert.False(ClanDataManager.CanManagePlayer("carol"));
			Assert.False(ClanDataManager.CanManageRequests());
			// A plain member can neither kick carol nor promote himself.
			Run(new KickClanOp(Mine, "carol"), false);
			Run(new PromoteClanOp(Mine, "bob", Rank.officer), false);

			GS.Api.SocialId = "alice";
			Run(new PromoteClanOp(Mine, "bob", Rank.officer));
			GS.Api.SocialId = "bob";
			Assert.True(ClanDataManager.CanManagePlayer("carol"));
			// As an officer, bob can manage carol but not alice, who is the leader.
			Assert.False(ClanDataManager.CanManagePlayer("alice"));
			Run(new KickClanOp(Mine, "alice"), false);
			Run(new KickClanOp(Mine, "carol"));
			GS.Api.SocialId = "carol";
			Assert.Null(Mine);

			GS.Api.SocialId = "alice";
			Run(new LeaveClanOp(Mine));
			GS.Api.SocialId = "bob";
			// When the leader leaves, the lead passes to bob, the remaining officer.
			Assert.Equal(Rank.leader, ClanDataManager.GetSelfRoleDef().GSRank);
		}
	}
}
