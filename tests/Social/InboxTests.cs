/*
 * Sends gifts between two social ids in one process by switching GS.Api.SocialId before each
 * request, so the same game acts first as sender, then as recipient. List runs a fetch to
 * completion and returns its messages. The first test copies what the UI does on collect, then
 * deletes the message. The second advances the host clock past InboxChecker's interval and counts
 * what each poll reports as new.
 */
using System.Collections.Generic;
using System.Linq;
using gs;
using Talrora.Managers;
using Talrora.Social.Inbox;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.Social
{
	/// <summary>The inbox through the game's inbox requests against the local game-server stand-in.</summary>
	public class InboxTests : EngineTest
	{
		const string Config = "{" + ClanTests.Sections + @"""miscitems"": {}, ""leagues"": {}, ""tasks"": [], ""taskpoints"": {}, ""tasktypeinfo"": {},
			""goods"": {""wheat"": {""sellprice"": 3, ""storagetype"": ""goods""}}}";

		public override void Dispose()
		{
			GS.Reset();
			base.Dispose();
		}

		static InboxMessage[] List()
		{
			var request = InboxManager.GetInboxMessages(true);
			// The request finishes within StartTask, so its error and messages can be read
			// straight after.
			request.StartTask();
			Assert.Null(request.ErrorResult);
			return request.Messages.ToArray();
		}

		[Fact]
		public void AGiftIsSentListedCollectedIntoTheInventoryAndDeleted()
		{
			TestGame.Start(Config, @"{""account"": {""level"": 5}}");
			GS.Api.SocialId = "bob";
			GS.Api.SocialId = "alice";
			var send = CommonInboxMessages.CreateSendGiftRequest("bob", "for you", new Gift("wheat", 3));
			bool sent = false;
			// The flag is set only if the send completes during StartTask.
			send.TaskCompleted += t => sent = true;
			send.StartTask();
			Assert.True(sent);

			GS.Api.SocialId = "bob";
			var message = List().Single();
			Assert.Equal(SenderType.Player, message.Sender.Type);
			Assert.Equal("alice", message.Sender.Id);
			Assert.Equal("for you", message.Message);
			Assert.Equal("wheat", message.Gift.Type);

			// what InboxMessageUIController.OnActionButtonClicked and the inbox menus do on "collect"
			InventoryManager.AddGiftInventoryItem(message.Gift.Type, (int)message.Gift.Quantity, message.Sender.Id).Apply();
			message.CreateDeleteRequest().StartTask();
			// The state has no wheat, so the count equals the gift's 3.
			Assert.Equal(3, InventoryManager.InventoryItemCount("wheat"));
			Assert.Empty(List());
		}

		static void Send(string from, string to, Gift gift)
		{
			GS.Api.SocialId = from;
			CommonInboxMessages.CreateSendGiftRequest(to, "gift", gift).StartTask();
			GS.Api.SocialId = to;
		}

		[Fact]
		public void ThePollReportsEachNewMessageOnce()
		{
			TestGame.Start(Config, @"{""account"": {""level"": 5}}");
			GS.Api.SocialId = "bob";
			// One message exists before the checker begins.
			Send("alice", "bob", new Gift("wheat", 1));
			var fresh = new List<int>();
			var checker = new InboxChecker(5f);
			checker.NewMessagesFetched += (s, e) => fresh.Add(e.NewMessages.Length);
			checker.Begin();
			Send("alice", "bob", new Gift("wheat", 2));
			// Each 6 s step is longer than the 5 s interval given to the checker.
			Host.Advance(6f);
			Host.Advance(6f);
			checker.Dispose();
			// Two messages were sent and each poll reports one, so neither is reported twice.
			Assert.Equal(new[] { 1, 1 }, fresh);
			Assert.Empty(Host.Exceptions);
		}
	}
}
