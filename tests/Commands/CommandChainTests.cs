/*
 * Checks that a quest phase's command chain, pushed as an action on the world state's action
 * machine, runs its commands in order. It checks that a WAIT holds the chain in game time and
 * that, once the chain ends, the machine returns to the state beneath it and the quest manager
 * moves the quest on. It also covers a push without chain data and an unknown command, and checks
 * that AutoCommandChain runs a whole chain at once. Each test first calls StartQuests to build the
 * game, the managers and the machine.
 */
using System.Collections.Generic;
using System.Reflection;
using Core;
using Talrora.Command;
using Talrora.DataModel;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Actions;
using Talrora.Managers;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.Commands
{
	public class CommandChainTests : EngineTest
	{
		/// <summary>
		/// Single-quoted JSON that StartQuests turns into double-quoted JSON. q1's "completed"
		/// chain adds 3 wheat, waits 1 second, then consumes 1 wheat, so the count reads 3 at once
		/// and 2 after the wait.
		/// </summary>
		const string Config = @"{
			'goods':{'wheat':{}}, 'debrisclearers':{}, 'buildings':{}, 'miscitems':{}, 'characters':{}, 'buildingmaterials':{},
			'buildingupgradematerials':{}, 'fishingtools':{}, 'fish':{}, 'lockboxes':{},
			'__gs':{'quests':{'q1':{'questmodeltype':'sub', 'priority':1, 'activatemethod':'push', 'visible':true,
				'unlock':{'eval':'true'}, 'commands':{'completed':[
					{'command':'ADD_INVENTORY_ITEM', 'item-id':'wheat', 'item-quantity':3, 'replay':true},
					{'command':'WAIT', 'duration':1.0},
					{'command':'CONSUME_INVENTORY_ITEM', 'item-id':'wheat', 'item-quantity':1}]}}}}}";
		/// <summary>
		/// q1 starts in quest state 4; the tests expect 5 once its chain reports and still 4 when
		/// no chain ran.
		/// </summary>
		const string State = @"{'account':{'level':1}, 'inventory':{}, 'quests':{'q1':{'state':4}}}";

		/// <summary>
		/// The quest data started, and the world state's action machine (on a world UI holding only what actions touch
		/// on exit) in a plain action.
		/// </summary>
		static ActionStateMachine StartQuests(out Core.State<WorldState> idle)
		{
			// initManagers is false, so the item, inventory and quest managers are loaded by hand
			// on the next lines.
			TestGame.Start(Config.Replace('\'', '"'), State.Replace('\'', '"'), initManagers: false);
			ItemManager.LoadDefs();
			InventoryManager.Init();
			TalroraQuestManager.LoadDefs();
			var worldState = new WorldState();
			var ui = Object.Instantiate(Resources.Load<GameObject>("Tests/CommandWorldUI"));
			// The container field is private on BaseGameState, so reflection hands the world state
			// the loaded WorldUI.
			typeof(BaseGameState).GetField("container", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(worldState, ui.GetComponent<WorldUI>());
			var actions = new ActionStateMachine(worldState);
			idle = new Core.State<WorldState>();
			// The idle state sits under every chain action pushed later, so a finished chain falls
			// back to it.
			actions.PushState(idle, null);
			return actions;
		}

		[Fact]
		public void QuestPhaseChainRunsItsCommandsInOrderAndTellsTheQuestManager()
		{
			Core.State<WorldState> world;
			var actions = StartQuests(out world);
			var chain = TalroraQuestManager.GetQuestDef<BaseQuestDef>("q1").CommandsMap["completed"];
			actions.PushState(new CommandChainExecutionAction(), new PropertyContainer(
				CommandChainExecutionAction.QUEST_ID_KEY, "q1", CommandChainExecutionAction.QUEST_PHASE_KEY, "completed",
				CommandChainExecutionAction.CHAIN_DATA_KEY, chain));

			// The ADD command has already run during the push, while the WAIT still keeps the
			// chain action current.
			Assert.Equal(3, InventoryManager.InventoryItemCount("wheat"));
			Assert.IsType<CommandChainExecutionAction>(actions.CurrentState);
			// 1.1 seconds passes the 1.0 second WAIT, so the consume runs: 3 - 1 = 2.
			Host.Advance(1.1f);
			Assert.Equal(2, InventoryManager.InventoryItemCount("wheat"));
			Assert.Same(world, actions.CurrentState);
			Assert.Equal(5, TalroraQuestManager.GetQuestState("q1"));
			// a replayable command is tracked as played
			Assert.Equal(1, Talrora.Tracking.ActionTracker.GetTrackCount("q1.completed.0"));
			Assert.Equal(0, Talrora.Tracking.ActionTracker.GetTrackCount("q1.completed.1"));
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void ChainRules()
		{
			Core.State<WorldState> world;
			var actions = StartQuests(out world);

			// an action without chain data ends at once, without a chain to report
			actions.PushState(new CommandChainExecutionAction(), new PropertyContainer(CommandChainExecutionAction.QUEST_ID_KEY, "q1"));
			Assert.Same(world, actions.CurrentState);
			Assert.Equal(4, TalroraQuestManager.GetQuestState("q1"));

			// an unknown command is left out and the rest runs
			actions.PushState(new CommandChainExecutionAction(), new PropertyContainer(
				CommandChainExecutionAction.QUEST_ID_KEY, "q1", CommandChainExecutionAction.QUEST_PHASE_KEY, "inprogress",
				CommandChainExecutionAction.CHAIN_DATA_KEY, new List<object> { Command("NO_SUCH_COMMAND"), Command("ADD_INVENTORY_ITEM", "item-id", "wheat", "item-quantity", 2) }));
			Assert.Same(world, actions.CurrentState);
			Assert.Equal(2, InventoryManager.InventoryItemCount("wheat"));

			// force-completing (debug console) runs every command at once, waits included, and completes once
			int completions = 0;
			// The 5 second WAIT does not hold this run, so the consume happens and the callback
			// fires once; advancing 6 seconds afterwards fires nothing more.
			AutoCommandChain.Run(new List<object> { Command("WAIT", "duration", 5.0), Command("CONSUME_INVENTORY_ITEM", "item-id", "wheat", "item-quantity", 1) }, c => completions++);
			Assert.Equal(1, completions);
			Assert.Equal(1, InventoryManager.InventoryItemCount("wheat"));
			Host.Advance(6f);
			Assert.Equal(1, completions);
			Assert.Empty(Host.Exceptions);
		}

		/// <summary>
		/// Builds a command dictionary from alternating key/value arguments, so data needs an even
		/// length with a string at each even index; a repeated key keeps its last value.
		/// </summary>
		static Dictionary<string, object> Command(string type, params object[] data)
		{
			var command = new Dictionary<string, object> { { "command", type } };
			for (int i = 0; i < data.Length; i += 2) command[(string)data[i]] = data[i + 1];
			return command;
		}
	}
}
