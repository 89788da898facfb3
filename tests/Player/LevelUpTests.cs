using System.Linq;
using Talrora.DataModel;
using Talrora.GameStates;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Actions;
using Talrora.Managers;
using Talrora.UI.Popup;
using Talrora.Utils;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.Player
{
	/// <summary>
	/// The shipped world (player/'s boot, config0's accountxpcurve, accountlevelrewards.l2 and milk unlocked at level 2):
	/// XP past a level's threshold queues the level-up popup on the World's action queue; it shows the new level, the
	/// rewards (granted once) and the unlocks, and its done button closes it so the actions queued behind it run.
	/// </summary>
	public class LevelUpTests : EngineTest
	{
		/// <summary>
		/// The cast throws if the current state is not World.
		/// </summary>
		static WorldState World { get { return (WorldState)TalroraGameStateController.Instance.CurrentState; } }

		static string Text(Component root, string path)
		{
			return root.transform.Find(path).GetComponent<TMPro.TextMeshPro>().text;
		}

		[Fact]
		public void XpPastTheThresholdShowsTheLevelUpPopupPaysOnceAndItsDoneButtonLetsTheQueuedActionsRun()
		{
			PlayerModel.SkipQuests = false;
			ShippedWorld.Enter(); // q1's "inprogress" chain runs
			Assert.True(TalroraQuestManager.IsQuestEntryVisibile("q1"), "q1's inprogress chain did not run");
			Assert.IsType<IdleAction>(World.ActionStateMachine.CurrentState);
			Assert.Equal(1, PlayerModel.Instance.Level);
			int soft = PlayerModel.Instance.CurrencyBalance("soft");

			// 45 XP, then q1's goal: the player collects its sub quest q1_1, which completes q1, whose 10 XP reach level 2:
			// the level's loot table's 50 coins are granted (with q1_1's 15 and q1's 20) and the popup shows
			InventoryManager.AddInventoryItem("xp", 45, null).Apply();
			InventoryManager.AddInventoryItem("corn", 2, null).Apply();
			Host.Advance(1f);
			Assert.Equal(1, PlayerModel.Instance.Level);
			// Taken before q1's "completed" chain runs, which adds one bread.
			long bread = InventoryManager.InventoryItemCount("bread");
			ShippedWorld.CollectSubQuest("q1_1");
			Host.Advance(1f);
			Assert.Equal(2, PlayerModel.Instance.Level);
			// The coins paid are 15 + 20 + 50 = 85 over the starting balance.
			Assert.Equal(soft + 15 + 20 + 50, PlayerModel.Instance.CurrencyBalance("soft"));
			Assert.IsType<ShowFireAndForgetPopupAction>(World.ActionStateMachine.CurrentState);
			LevelUpPopup popup = TalroraGameStateController.Instance.OverlayContainer.GetComponentInChildren<LevelUpPopup>();
			Assert.True(popup != null && popup.Showing);
			Assert.Equal("2", Text(popup, "Level"));
			Assert.Equal(LocalizationUtils.Get("level-up-cap-increased"), Text(popup, "Rewards/CapIncreased")); // config0's softcurrencycapcurve has l2
			LevelUpRewardEntryView reward = Assert.Single(popup.GetComponentsInChildren<LevelUpRewardEntryView>());
			Assert.Contains("50", reward.GetComponentInChildren<TMPro.TextMeshPro>().text);
			LevelUpUnlockEntryView unlock = Assert.Single(popup.GetComponentsInChildren<LevelUpUnlockEntryView>());
			Assert.Equal(LocalizationUtils.Get("milk"), Text(unlock, "Name"));

			// q1's chains wait behind the popup until it is done
			Host.Advance(3f);
			Assert.IsType<ShowFireAndForgetPopupAction>(World.ActionStateMachine.CurrentState);
			Assert.Equal(4, TalroraQuestManager.GetQuestState("q1")); // complete; its rewards wait for its chain
			Assert.Equal(bread, InventoryManager.InventoryItemCount("bread"));

			UICamera.Tap(popup.transform.Find("DoneButton").gameObject);
			var chains = new System.Collections.Generic.List<string>();
			Talrora.GameStates.World.UI.Dialog.CharacterDialog dialog = null;
			// Capped at 900 frames. Each distinct quest.phase is recorded as it runs, because a
			// chain can start and finish between two checks.
			for (int i = 0; i < 900 && (dialog == null || !dialog.gameObject.activeSelf); i++)
			{
				Host.Frame();
				var chain = World.ActionStateMachine.CurrentState as CommandChainExecutionAction;
				if (chain != null && !chains.Contains(chain.QuestId + "." + chain.QuestPhase)) chains.Add(chain.QuestId + "." + chain.QuestPhase);
				// Inactive dialogs are included, so the loop can wait for the dialog to become
				// active.
				dialog = TalroraGameStateController.Instance.OverlayContainer.GetComponentInChildren<Talrora.GameStates.World.UI.Dialog.CharacterDialog>(true);
			}
			// Unity's == is true once the popup has been destroyed.
			Assert.True(popup == null, "the popup is closed");
			Assert.Contains("q2.inprogress", chains);
			Assert.Equal(bread + 1, InventoryManager.InventoryItemCount("bread")); // q1's "completed" chain ran
			// q2's chain waits on the owl's two lines: the player taps them through and the game is idle again
			UICamera.Tap(dialog.gameObject);
			Host.Advance(1f);
			// The second tap takes the owl's second line; only then does the queue go back to
			// idle.
			UICamera.Tap(dialog.gameObject);
			Host.Advance(3f);
			Assert.IsType<IdleAction>(World.ActionStateMachine.CurrentState);
			Assert.Equal(5, TalroraQuestManager.GetQuestState("q1"));
			Assert.Equal(2, PlayerModel.Instance.Level);
			// Still 85 more after the chains ran: the level's reward was not paid twice.
			Assert.Equal(soft + 15 + 20 + 50, PlayerModel.Instance.CurrencyBalance("soft")); // q1_1's 15, q1's 20, the level's 50, once
			// Shows each inner exception, as the host wraps what the game throws.
			Assert.True(Host.Exceptions.Count == 0, string.Join("\n", Host.Exceptions.Select(e => (e.InnerException ?? e).ToString())));
		}
	}
}
