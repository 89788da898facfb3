/*
 * Builds a boot scene with a UI root holding Veil and OverlayContainer, an InputManager and a game
 * state controller, then starts PopupManager through its async init task. The tests push popups on
 * PopupManager.Queue and tap their buttons, checking how many are shown, whether the veil is on
 * and which close callbacks run. The queue shows one popup at a time and keeps the veil up until
 * the last one closes. It also drops unknown popup names and repeats of an instance already
 * queued.
 */
using System.Collections.Generic;
using Core;
using Talrora.AsyncTasks;
using Talrora.GameStates;
using Talrora.Managers;
using Talrora.UI.Popup;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.Commands
{
	public class PopupTests : EngineTest
	{
		/// <summary>The boot scene's UI root (veil, overlay container) and its game state controller, on a plain state.</summary>
		internal static void BootScene()
		{
			var uiRoot = new GameObject("UI Root");
			new GameObject("Veil").transform.SetParent(uiRoot.transform, false);
			new GameObject("OverlayContainer").transform.SetParent(uiRoot.transform, false);
			new GameObject("InputManager").AddComponent<InputManager>();
			var controller = new GameObject("GameStateController");
			// Unity runs Awake on a component of an inactive object only once the object is
			// activated, so the private definition is set first by reflection and the object is
			// activated after.
			controller.SetActive(false);
			var def = Resources.Load("Tests/PlainControllerDef", typeof(ScriptableObject));
			var field = typeof(GameStateController).GetField("gameStateControllerDefinition", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			field.SetValue(controller.AddComponent<TalroraGameStateController>(), def);
			controller.SetActive(true);
		}

		static void StartPopups()
		{
			BootScene();
			// Clears PopupManager before the init task loads it again.
			PopupManager.Dispose();
			bool loaded = false;
			var init = new PopupManagerInitAsyncTask();
			init.TaskCompleted += t => loaded = true;
			init.StartTask();
			// Allows up to 30 frames for the task to complete; the assert fails if it never does.
			for (int i = 0; i < 30 && !loaded; i++) Host.Frame();
			Assert.True(loaded);
		}

		[Fact]
		public void QueuedPopupsShowOneAfterTheOtherBehindTheVeil()
		{
			StartPopups();

			var closed = new List<string>();
			PopupManager.Queue.Push("generic", p => closed.Add("first"), null, new PropertyContainer("numButtons", 1, "titleText", "First", "isModal", true));
			PopupManager.Queue.Push("generic", p => closed.Add("second"), null, new PropertyContainer("numButtons", 1, "titleText", "Second", "isModal", true));
			// Both popups are queued, but after a second only the first is in the overlay.
			Host.Advance(1f);

			var veil = TalroraGameStateController.Instance.UIRootTransform.Find("Veil").gameObject;
			var overlay = TalroraGameStateController.Instance.OverlayContainer;
			Assert.True(veil.activeSelf);
			Assert.Equal(1, overlay.childCount);
			var first = overlay.GetChild(0).GetComponent<GenericPopup>();
			Assert.True(first.Showing);
			Assert.Equal("First", first.transform.Find("Title").GetComponent<TMPro.TextMeshPro>().text);

			UICamera.Tap(first.transform.Find("Button1").gameObject);
			Host.Advance(1f);
			Assert.Equal(new[] { "first" }, closed);
			// Takes the last child, since the first popup may still sit in the overlay while it
			// closes.
			var second = overlay.GetChild(overlay.childCount - 1).GetComponent<GenericPopup>();
			Assert.True(second.Showing);
			Assert.Equal("Second", second.transform.Find("Title").GetComponent<TMPro.TextMeshPro>().text);
			// The veil stays on while the queue moves from the first popup to the second.
			Assert.True(veil.activeSelf);

			UICamera.Tap(second.transform.Find("Button1").gameObject);
			Host.Advance(1f);
			Assert.Equal(new[] { "first", "second" }, closed);
			Assert.False(veil.activeSelf);
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void QueueRules()
		{
			StartPopups();
			var veil = TalroraGameStateController.Instance.UIRootTransform.Find("Veil").gameObject;
			var overlay = TalroraGameStateController.Instance.OverlayContainer;

			// an unknown popup is not queued: no veil
			PopupManager.Queue.Push("nosuchpopup");
			Host.Advance(0.5f);
			Assert.False(veil.activeSelf);

			// a popup instance already queued is not queued again
			int closed = 0;
			var data = new PropertyContainer("numButtons", 1, "isModal", true);
			// The same data and the same instance name "quit" are pushed twice; the second push is
			// dropped, so one popup shows and closed reaches only 1.
			PopupManager.Queue.Push("generic", p => closed++, null, data, "quit");
			PopupManager.Queue.Push("generic", p => closed++, null, data, "quit");
			Host.Advance(1f);
			Assert.Equal(1, overlay.childCount);
			UICamera.Tap(overlay.GetChild(0).Find("Button1").gameObject);
			Host.Advance(1f);
			Assert.Equal(1, closed);
			Assert.False(veil.activeSelf);
			Assert.Empty(Host.Exceptions);
		}
	}
}
