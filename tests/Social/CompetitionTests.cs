/*
 * Runs a clan competition end to end inside one process, as the player "alice" in a clan she has
 * just created. Each test starts the game on the inline Config and State and reloads
 * CompetitionDataManager. It then starts a task, fills its three crates from the wheat inventory
 * and completes it for points, and checks the standings, checkpoints, reload and league result.
 * Dispose tears down the singleton manager, the clan cache and GS, so no test sees another's data.
 */
using System.Linq;
using gs;
using Talrora.Managers;
using Talrora.Social.Clans;
using Talrora.Social.Clans.Ops;
using Talrora.Social.Competitions;
using Xunit;

namespace Talrora.Tests.Social
{
	/// <summary>Clan competitions through CompetitionDataManager and its ops against the local game-server stand-in.</summary>
	public class CompetitionTests : EngineTest
	{
		/// <summary>
		/// The turn-in tasks ask for 6, 9 or 12 wheat and are worth 10, 20 or 30 points. league-1
		/// allows 5 tasks and has three checkpoint threshold rows.
		/// </summary>
		const string Config = "{" + ClanTests.Sections + @"""miscitems"": {},
			""goods"": {""wheat"": {""sellprice"": 3, ""storagetype"": ""goods""}},
			""leagues"": {""league-1"": {""leagueid"": ""league-1"", ""tier"": 1, ""displaynameid"": ""l1"", ""taskcount"": 5, ""checkpointtoadvance"": 1,
				""checkpointthresholds"": [[40], [30], [20]]},
				""league-2"": {""leagueid"": ""league-2"", ""tier"": 2, ""displaynameid"": ""l2"", ""taskcount"": 5, ""checkpointtoadvance"": 1}},
			""tasks"": [
				{""taskid"": ""t-easy"", ""level"": 1, ""difficulty"": ""easy"", ""duration"": ""0s"", ""type"": ""TurnIn"", ""bucket"": {""argument"": ""wheat"", ""min"": 6, ""max"": 6}},
				{""taskid"": ""t-medium"", ""level"": 1, ""difficulty"": ""medium"", ""duration"": ""0s"", ""type"": ""TurnIn"", ""bucket"": {""argument"": ""wheat"", ""min"": 9, ""max"": 9}},
				{""taskid"": ""t-hard"", ""level"": 1, ""difficulty"": ""hard"", ""duration"": ""0s"", ""type"": ""TurnIn"", ""bucket"": {""argument"": ""wheat"", ""min"": 12, ""max"": 12}}],
			""taskpoints"": {""easy"": 10, ""medium"": 20, ""hard"": 30},
			""tasktypeinfo"": {""turnin"": {""tasktypenameid"": ""turn-in"", ""tasktypedescid"": ""turn-in-desc""}}}";
		/// <summary>
		/// 20 wheat covers the 6 of the easy task and, after the removal in the second test,
		/// exactly one medium crate of 3.
		/// </summary>
		const string State = @"{""account"": {""level"": 5}, ""inventory"": {""wheat"": {""count"": 20}}}";

		/// <summary>
		/// A singleton shared by every test, which is why Dispose and the restart test dispose it
		/// and StartInClan resets it.
		/// </summary>
		CompetitionDataManager Cdm { get { return CompetitionDataManager.Instance; } }

		public override void Dispose()
		{
			Cdm.Dispose();
			ClientClanManager.ClearCache();
			GS.Reset();
			base.Dispose();
		}

		void StartInClan()
		{
			TestGame.Start(Config, State);
			GS.Api.SocialId = "alice";
			ClanTests.Run(new CreateClanOp("Sunny Farmers"));
			// Reset comes only after the clan exists, and the next assertion shows the data is
			// loaded at once.
			Cdm.Reset();
			Assert.True(Cdm.IsLoaded);
		}

		[Fact]
		public void ATaskIsStartedItsCratesFilledAndCompletedGivingTheClanPointsInTheStandings()
		{
			StartInClan();
			var easy = Cdm.GetTaskChoices().Single(t => t.DefId == "t-easy");
			bool done = false;
			// Every callback here runs before the call returns, so a flag set by the callback can
			// be asserted on the next line.
			Cdm.StartTask(easy, () => done = true);
			Assert.True(done);
			Assert.Equal("t-easy", Cdm.StartedTask.DefId);
			Assert.True(Cdm.CompetitionStarted);
			// The easy task's 6 wheat shows as three crates of 2.
			Assert.Equal(new[] { 2, 2, 2 }, Cdm.StartedTask.BucketStates.Select(b => b.Size));

			for (int i = 0; i < 3; i++)
			{
				done = false;
				Cdm.FillBucket(i, () => done = true);
				Assert.True(done);
			}
			// Three crates of 2 take 6 of the 20 wheat, leaving 14.
			Assert.Equal(14, InventoryManager.InventoryItemCount("wheat"));
			Assert.Equal(6, Cdm.TaskProgress);
			Assert.True(Cdm.StartTaskIsComplete);

			done = false;
			Cdm.CompleteTask(() => done = true);
			Assert.True(done);
			Assert.Null(Cdm.StartedTask);
			// One easy task gives the easy taskpoints, 10. As the only clan, it ranks first.
			Assert.Equal(10, Cdm.ClientClanScore);
			var standing = Cdm.ClanStandings.Single();
			Assert.True(standing.isClientClan);
			Assert.Equal(10, standing.currentScore);
			Assert.Equal(1, standing.rank);
			// league-1's taskcount of 5, minus the one task taken.
			Assert.Equal(4, Cdm.ClientTasksRemaining);
		}

		[Fact]
		public void ACrateIsNotFilledWithoutItsItemsNorTwiceAndAnUnfinishedTaskDoesNotComplete()
		{
			StartInClan();
			// Leaves 3 wheat: enough for one medium crate of 3, not two.
			InventoryManager.RemoveInventoryItem("wheat", 17);
			Cdm.StartTask(Cdm.GetTaskChoices().Single(t => t.DefId == "t-medium"), null);
			bool done = false;
			Cdm.FillBucket(0, () => done = true);
			Assert.True(done);
			done = false;
			Cdm.FillBucket(1, () => done = true);
			// The second crate cannot be filled with 0 wheat, so its callback never runs.
			Assert.False(done);
			Assert.Equal(3, Cdm.TaskProgress);

			InventoryManager.AddInventoryItem("wheat", 3).Apply();
			Cdm.FillBucket(0, () => done = true);
			// Crate 0 is already full, so it takes none of the 3 wheat added back.
			Assert.False(done);
			Assert.Equal(3, InventoryManager.InventoryItemCount("wheat"));

			Cdm.CompleteTask(null);
			// With 3 of 9 wheat delivered, completing is refused and the task stays started.
			Assert.NotNull(Cdm.StartedTask);
			Assert.Equal(0, Cdm.ClientClanScore);
			Cdm.AbortTasks(null);
			Assert.Null(Cdm.StartedTask);
			// The aborted task still counts as taken.
			Assert.Equal(1, Cdm.TotalTasksTaken);
		}

		[Fact]
		public void TheCheckpointsFollowTheNumberOfClanMatesTakingPart()
		{
			StartInClan();
			string clanId = GS.Api.ClanManager.currentClan.id;
			foreach (var user in new[] { "alice", "bob" })
			{
				GS.Api.SocialId = user;
				// alice is already a member as the creator, so only bob joins.
				if (user != "alice") ClanTests.Run(new JoinClanOp(ClientClanManager.GetClanProxy(clanId).Clan, gs.data.Data.Obj()));
				// The task is built from its id rather than picked from GetTaskChoices.
				Cdm.StartTask(new Task("t-easy"), null);
				for (int i = 0; i < 3; i++) Cdm.FillBucket(i, null);
				Cdm.CompleteTask(null);
			}
			Assert.Equal(20, Cdm.ClientClanScore);
			// With two members taking part, the clan's checkpoint list is [20], one of the
			// config's threshold rows. The two easy tasks' 20 points reach it.
			Assert.Equal(new[] { 20 }, Cdm.ClanStandings.Single().checkpoints);
			Assert.True(Cdm.HasReachedFirstCheckpoint);
		}

		[Fact]
		public void TheStartedTaskItsCratesAndTheScoreOutlastARestart()
		{
			StartInClan();
			Cdm.StartTask(Cdm.GetTaskChoices().Single(t => t.DefId == "t-easy"), null);
			Cdm.FillBucket(0, null);
			string taskId = Cdm.StartedTask.Id;
			Cdm.Dispose();
			ClientClanManager.ClearCache();
			GS.Reset();

			// The original State, with 20 wheat, is given again. The assertions show the started
			// task, its filled crate, the 2 wheat spent and the zero score are read back rather
			// than reset.
			TestGame.Start(Config, State);
			Cdm.Reset();
			Assert.True(Cdm.IsLoaded);
			Assert.Equal(taskId, Cdm.StartedTask.Id);
			Assert.Equal(2, Cdm.TaskProgress);
			Assert.Equal(18, InventoryManager.InventoryItemCount("wheat"));
			Assert.Equal(0, Cdm.ClanStandings.Single().currentScore);
		}

		[Fact]
		public void AFinalizedCompetitionMovesTheClanUpALeagueOnlyOnceTheWeekIsOver()
		{
			StartInClan();
			Cdm.StartTask(new Task("t-hard"), null);
			for (int i = 0; i < 3; i++) Cdm.FillBucket(i, null);
			Cdm.CompleteTask(null);
			bool done = false;
			Cdm.FinalizeCompetition(() => done = true);
			// Finalizing before the week is over does not run the callback.
			Assert.False(done);

			// 8 days in milliseconds is 691,200,000. The server clock is moved past the week.
			long later = gs.server.LocalGameServer.Instance.Now() + 8L * 24 * 3600 * 1000;
			gs.server.LocalGameServer.Instance.Now = () => later;
			Cdm.FinalizeCompetition(() => done = true);
			Assert.True(done);
			var result = Cdm.CurrentCompetitionInstanceClanData.FinalizationResult;
			// One hard task's 30 points are enough to move up from league-1 to league-2.
			Assert.Equal("league-2", result.NewLeague);
			Assert.True(result.DoesClanGetBonus);
		}
	}
}
