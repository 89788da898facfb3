using System.Linq;
using Talrora.DebugConsole;
using Talrora.GameStates;
using Talrora.GameStates.World;
using Talrora.Managers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Talrora.Tests.Player
{
	/// <summary>The game booted through player/'s own code on the shipped data, run until the World state is up.</summary>
	public static class ShippedWorld
	{
		public static WorldState Enter(float settleSeconds = 3f)
		{
			// Static offset: reset to zero so this boot runs at unshifted server time.
			ServerTimestampManager.TimeOffsetSeconds = 0;
			Talrora.Player.Boot.BuildScene();
			// Capped at 600 frames; if World never comes, IsType below fails with the state found.
			for (int i = 0; i < 600 && !(TalroraGameStateController.Instance.CurrentState is WorldState); i++)
			{
				Host.Frame();
			}
			// Lets the World state finish its entry actions before the caller asserts.
			Host.Advance(settleSeconds);
			return Assert.IsType<WorldState>(TalroraGameStateController.Instance.CurrentState);
		}

		/// <summary>The player collects a ready sub quest: a tap on its quest log entry opens its details, a tap on their Complete (shown only when it is ready) closes them.</summary>
		public static void CollectSubQuest(string questId)
		{
			UICamera.Tap(WorldUI.Instance.QuestLogView.GetSubQuestView(questId).gameObject);
			// One frame lets the details view open after the tap.
			Host.Frame();
			QuestDetailsView details = WorldUI.Instance.QuestLogView.QuestDetailsView;
			Assert.True(details.CompleteButton.gameObject.activeInHierarchy, questId + " is ready: its Complete shows");
			UICamera.Tap(details.CompleteButton.gameObject);
			// Complete must close the details at once, without a frame in between.
			Assert.False(details.gameObject.activeSelf, "Complete closes the details");
		}

		/// <summary>The tester opens the debug menu (the boot scene's drop-down) and taps an option's row.</summary>
		public static void SelectDebugOption(string option)
		{
			Transform menu = TalroraGameStateController.Instance.UIRootTransform.FindChild("DebugPanel/DebugDropDownMenu");
			Assert.True(menu.gameObject.activeInHierarchy);
			UICamera.Tap(menu.gameObject);
			// The drop-down list is a sibling of the menu, and each row is named after its option.
			UICamera.Tap(menu.parent.FindChild("Drop-down List/" + option).gameObject);
		}

		/// <summary>The debug console, opened from the debug menu.</summary>
		public static DebugConsole.DebugConsole OpenConsole()
		{
			SelectDebugOption("Debug Console");
			// One frame lets the console come up before Instance is read.
			Host.Frame();
			return Talrora.DebugConsole.DebugConsole.Instance;
		}

		/// <summary>The console's item shown under that name.</summary>
		public static ConsoleItem ConsoleItem(DebugConsole.DebugConsole console, string name)
		{
			// Single throws if no item or more than one item shows that name.
			return console.GetComponentsInChildren<ConsoleItem>().Single(i => i.transform.FindChild("NamePanel/NameText").GetComponent<Text>().text == name);
		}

		/// <summary>The player taps the text field, types the keys and a frame runs.</summary>
		public static void Type(Component field, string keys)
		{
			UICamera.Tap(field.gameObject);
			// The keys are read by the next frame: "\n" ends the edit and "\b" is a backspace.
			Input.inputString = keys;
			Host.Frame();
		}

		/// <summary>A tester taps a command's button on the debug console's first tab, then closes the console.</summary>
		public static void RunInConsole(string name)
		{
			DebugConsole.DebugConsole console = OpenConsole();
			UICamera.Tap(ConsoleItem(console, name).transform.FindChild("ValuePanel/DebugConsoleMethodEditor/Button").gameObject);
			CloseConsole(console);
		}

		static void CloseConsole(DebugConsole.DebugConsole console)
		{
			UICamera.Tap(console.transform.Find("CloseButton").gameObject);
			// Half a second lets the hiding console hand its values to the game.
			Host.Advance(0.5f);
		}

		/// <summary>A tester types a count (gems, or a good's on its tab) in the debug console, then closes it, which hands the counts to the game.</summary>
		public static void SetInConsole(string tab, string name, long count)
		{
			DebugConsole.DebugConsole console = OpenConsole();
			UICamera.Tap(console.transform.Find("Tabs/Tab-" + tab).gameObject);
			// A count of 25 is typed as "25\n", so the edit ends and commits.
			Type(ConsoleItem(console, name).GetComponentInChildren<InputField>(), count + "\n");
			CloseConsole(console);
		}
	}
}
