using System.Linq;
using Talrora.DataModel;
using Talrora.GameStates;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Actions;
using Talrora.Managers;
using Talrora.Utils;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.Commands
{
	/// <summary>
	/// The shipped world (player/'s boot, config0's epic quests q1 then q2): a quest's phase chains are queued by the
	/// quest manager and run by the World state's action machine, the quest log shows the active epic quest, and
	/// reaching q1's goal readies its sub quest q1_1, which the player collects with its details' Complete (manualcomplete):
	/// that pays q1_1 and completes q1, which runs its completed chain, grants its rewards once and starts q2. The log's sub
	/// quests (q1_1, q2_1) open their details and show their start toasters; q2's chain has the owl's dialog, with its gift.
	/// </summary>
	public class QuestFlowTests : EngineTest
	{
		static WorldState World { get { return (WorldState)TalroraGameStateController.Instance.CurrentState; } }

		/// <summary>Frames until the World state's current action is q's chain of that phase; then until it is over.</summary>
		static void RunChain(string questId, string phase)
		{
			CommandChainExecutionAction chain = null;
			for (int i = 0; i < 300 && chain == null; i++)
			{
				Host.Frame();
				chain = World.ActionStateMachine.CurrentState as CommandChainExecutionAction;
			}
			Assert.True(chain != null, "no command chain ran for " + questId + "." + phase + ": " + World.ActionStateMachine.CurrentState + ", quest state " + TalroraQuestManager.GetQuestState(questId));
			Assert.Equal(questId + "." + phase, chain.QuestId + "." + chain.QuestPhase);
			for (int i = 0; i < 600 && World.ActionStateMachine.CurrentState == chain; i++) Host.Frame();
			Assert.IsType<IdleAction>(World.ActionStateMachine.CurrentState);
		}

		static string LogText(QuestLogEpicQuestView view)
		{
			return view.transform.Find("Button/CTA").GetComponent<TMPro.TextMeshPro>().text;
		}

		[Fact]
		public void AShippedQuestRunsItsPhaseChainsCompletesOnItsGoalPaysOnceAndStartsTheNext()
		{
			Talrora.DataModel.PlayerModel.SkipQuests = false;
			Talrora.Tests.Player.ShippedWorld.Enter(0f);

			// q1 is pushed on the player at once; its "inprogress" chain makes its log entry visible, then waits
			Assert.Equal(2, TalroraQuestManager.GetQuestState("q1"));
			RunChain("q1", "inprogress");
			Assert.True(TalroraQuestManager.IsQuestEntryVisibile("q1"));
			Assert.True(gs.data.Data.Opt(TalroraQuestManager.GetQuestProgress("q1"), "c1.progress", 0) == 3, "q1's goal reads the corn count");
			QuestLogEpicQuestView epic = WorldUI.Instance.QuestLogView.GetComponentInChildren<QuestLogEpicQuestView>(true);
			Assert.Equal("q1", epic.Model.Def.Id);
			Assert.Equal(LocalizationUtils.Get("Build a farm"), LogText(epic));
			Assert.Equal(0, TalroraQuestManager.GetQuestState("q2"));

			// a tap on the log's sub quest opens its details, a second tap closes them
			QuestLogSubQuestView sub = WorldUI.Instance.QuestLogView.GetSubQuestView("q1_1");
			UICamera.Tap(sub.gameObject);
			Host.Frame();
			QuestDetailsView details = WorldUI.Instance.QuestLogView.QuestDetailsView;
			Assert.IsType<QuestDetailsAction>(World.ActionStateMachine.CurrentState);
			Assert.True(details.gameObject.activeInHierarchy && details.IsShowing);
			Assert.Equal("Grow corn", details.transform.Find("Title").GetComponent<TMPro.TextMeshPro>().text);
			Assert.Equal("3/5", details.GetComponentInChildren<QuestReqMeterCell>().transform.Find("Progress").GetComponent<TMPro.TextMeshPro>().text);
			Assert.False(details.CompleteButton.gameObject.activeInHierarchy, "q1_1 isn't ready: no Complete");
			QuestRewardItemView reward = details.QuestRewardsView.QuestRewardItems[0];
			Assert.Equal(QuestRewardItemView.COIN_REWARD_STRING.Replace("{soft}", "15"), reward.transform.Find("Label").GetComponent<TMPro.TextMeshPro>().text);
			UICamera.Tap(sub.gameObject);
			Host.Frame();
			Assert.IsType<IdleAction>(World.ActionStateMachine.CurrentState);
			Assert.False(details.gameObject.activeSelf);

			// the player harvests the corn q1_1 asks for: it waits for its collection, q1 for it
			long xp = PlayerModel.Instance.Xp;
			int soft = PlayerModel.Instance.CurrencyBalance("soft");
			long bread = InventoryManager.InventoryItemCount("bread");
			InventoryManager.AddInventoryItem("corn", 2, null).Apply();
			Host.Advance(0.5f);
			Assert.Equal(3, TalroraQuestManager.GetQuestState("q1_1"));
			Assert.Equal(2, TalroraQuestManager.GetQuestState("q1"));
			// the player collects q1_1 with its Complete: the details close, it pays, and q1 completes, pays its rewards and runs its "completed" chain
			Talrora.Tests.Player.ShippedWorld.CollectSubQuest("q1_1");
			Vector3 from = TalroraGameStateController.Instance.OverlayContainer.GetComponentsInChildren<Talrora.GameStates.World.Doobers.Doober>().Single().transform.position;
			Assert.True(from != Vector3.zero && (from - reward.DooberSpawnPosition).magnitude < 0.001f, "q1_1's coins leave from its reward item, not " + from);
			Host.Advance(3f); // the log plays its chain's and epic quest's completion first
			Assert.Equal(xp + 10, PlayerModel.Instance.Xp);
			Assert.Equal(soft + 15 + 20, PlayerModel.Instance.CurrencyBalance("soft"));
			Assert.Equal(bread + 1, InventoryManager.InventoryItemCount("bread"));
			Assert.Equal(5, TalroraQuestManager.GetQuestState("q1"));

			// q1's rewards granted unlock q2, pushed on the player: its chain moves the quest log on to it
			Assert.Equal(2, TalroraQuestManager.GetQuestState("q2"));
			// q2's chain has the owl speak: the player taps through its dialog and its gift lands in the inventory
			long wheat = InventoryManager.InventoryItemCount("wheat");
			Talrora.GameStates.World.UI.Dialog.CharacterDialog dialog = null;
			for (int i = 0; i < 300 && (dialog == null || !dialog.gameObject.activeSelf); i++)
			{
				Host.Frame();
				dialog = TalroraGameStateController.Instance.OverlayContainer.GetComponentInChildren<Talrora.GameStates.World.UI.Dialog.CharacterDialog>(true);
			}
			CommandChainExecutionAction q2Chain = Assert.IsType<CommandChainExecutionAction>(World.ActionStateMachine.CurrentState);
			Assert.Equal("q2.inprogress", q2Chain.QuestId + "." + q2Chain.QuestPhase);
			TMPro.TextMeshPro line = dialog.transform.Find("Box/Text").GetComponent<TMPro.TextMeshPro>();
			Assert.Equal(LocalizationUtils.Get("owl-dialog-1"), line.text);
			UICamera.Tap(dialog.gameObject);
			Host.Advance(1f);
			Assert.Equal(LocalizationUtils.Get("owl-dialog-2"), line.text);
			UICamera.Tap(dialog.gameObject);
			Host.Frame();
			UICamera.Tap(dialog.gameObject); // a second tap while the dialog plays out gives no second gift
			RunChain("q2", "inprogress");
			Assert.False(dialog.gameObject.activeSelf);
			Assert.Equal(wheat + 3, InventoryManager.InventoryItemCount("wheat"));
			Assert.True(TalroraQuestManager.IsQuestEntryVisibile("q2"));
			Assert.NotNull(WorldUI.Instance.QuestLogView.GetSubQuestView("q2_1"));
			Assert.Equal("q2", epic.Model.Def.Id);
			Assert.Equal(LocalizationUtils.Get("Bake bread"), LogText(epic));
			// q2_1's details list its coins and its eggs, the eggs with their icon
			UICamera.Tap(WorldUI.Instance.QuestLogView.GetSubQuestView("q2_1").gameObject);
			Host.Advance(0.5f);
			Talrora.UI.UIAsyncTexture eggs = details.QuestRewardsView.QuestRewardItems[1].GetComponentInChildren<Talrora.UI.UIAsyncTexture>();
			Assert.Equal(new[] { QuestRewardItemView.COIN_REWARD_STRING.Replace("{soft}", "25"), "2" }, details.QuestRewardsView.QuestRewardItems.Where(r => r.gameObject.activeSelf).Select(r => r.transform.Find("Label").GetComponent<TMPro.TextMeshPro>().text));
			Assert.True(eggs != null && eggs.TextureAssetId == "icon_egg" && eggs.mainTexture != null, "the eggs' icon shows");
			UICamera.Tap(WorldUI.Instance.QuestLogView.GetSubQuestView("q2_1").gameObject);
			Host.Frame();

			// nothing is paid twice, nothing runs again
			Host.Advance(5f);
			Assert.Equal(xp + 10, PlayerModel.Instance.Xp);
			Assert.Equal(soft + 15 + 20, PlayerModel.Instance.CurrencyBalance("soft"));
			Assert.Equal(bread + 1, InventoryManager.InventoryItemCount("bread"));
			Assert.Equal(5, TalroraQuestManager.GetQuestState("q1_1"));
			Assert.Equal(5, TalroraQuestManager.GetQuestState("q1"));
			Assert.Equal(2, TalroraQuestManager.GetQuestState("q2"));
			Assert.IsType<IdleAction>(World.ActionStateMachine.CurrentState);
			Assert.Equal(1f, WorldUI.Instance.QuestLogView.Widget.alpha);
			Assert.True(Host.Exceptions.Count == 0, string.Join("\n", Host.Exceptions.Select(e => (e.InnerException ?? e).ToString())));
		}

		[Fact]
		public void AStartedSubQuestShowsItsToasterThatATapSendsAway()
		{
			Talrora.DataModel.PlayerModel.SkipQuests = false;
			Talrora.Tests.Player.ShippedWorld.Enter(0f);
			Talrora.UI.Toaster.QuestToaster toaster = null;
			for (int i = 0; i < 300 && toaster == null; i++)
			{
				Host.Frame();
				toaster = WorldUI.Instance.GetComponentInChildren<Talrora.UI.Toaster.QuestToaster>();
			}
			Assert.Equal(LocalizationUtils.Get("new-quest"), toaster.transform.Find("Title").GetComponent<TMPro.TextMeshPro>().text);
			Assert.Equal(LocalizationUtils.Get("quest-q1_1-toaster"), toaster.transform.Find("Body").GetComponent<TMPro.TextMeshPro>().text);
			Host.Advance(0.5f); // shown, idling
			UICamera.Tap(toaster.gameObject);
			Host.Advance(1f);
			Assert.True(toaster == null);
			AssertNoExceptions();
		}

		[Fact]
		public void ALongPressOnTheEpicQuestShowsItsTooltipUntilRelease()
		{
			Talrora.DataModel.PlayerModel.SkipQuests = false;
			Talrora.Tests.Player.ShippedWorld.Enter();
			QuestLogEpicQuestView epic = WorldUI.Instance.QuestLogView.GetComponentInChildren<QuestLogEpicQuestView>(true);
			UICamera.LongPress(epic.Button.gameObject, Vector2.zero);
			Talrora.UI.Tooltips.BodyTooltip tooltip = TalroraGameStateController.Instance.OverlayContainer.GetComponentInChildren<Talrora.UI.Tooltips.BodyTooltip>();
			Assert.Equal(LocalizationUtils.Get("Build a farm"), tooltip.GetComponentInChildren<TMPro.TextMeshPro>().text);
			Host.Frame();
			Assert.True(tooltip == null, "the release hides it");
			AssertNoExceptions();
		}
	}
}
