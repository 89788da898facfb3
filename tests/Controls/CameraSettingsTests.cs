using System.Linq;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Actions;
using Talrora.Managers;
using Talrora.Tests.World;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.Controls
{
	/// <summary>The world camera under the player's finger and wheel, and the HUD's settings menu.</summary>
	public class CameraSettingsTests : EngineTest
	{
		public override void Dispose()
		{
			WorldScene.Exit();
			// The language test switches to Spanish. Resetting here keeps later tests reading
			// English.
			I2.Loc.LocalizationManager.CurrentLanguage = "English";
			base.Dispose();
		}

		[Fact]
		public void ADragOnTheWorldPansTheCameraByTheDraggedDistanceUpToTheWorldsEdgeAndTheWheelZoomsIt()
		{
			WorldState world = Talrora.Tests.Player.ShippedWorld.Enter();
			WorldCamera camera = WorldCamera.ActiveInstance;
			Vector2 from = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
			Vector2 to = from + new Vector2(200f, 0f);
			Vector3 lookAt = camera.LookAtPosition;
			// the drag starts past NGUI's threshold (the first move); from there the ground under the finger stays under it
			Vector3 dragged = camera.Raycast(Vector2.Lerp(from, to, 0.25f), Vector3.zero) - camera.Raycast(to, Vector3.zero);

			UICamera.Press(null, from);
			Host.Frame();
			// Four moves of 50 pixels each, one frame apart.
			for (int i = 1; i <= 4; i++)
			{
				UICamera.Move(Vector2.Lerp(from, to, i / 4f));
				Host.Frame();
			}
			Assert.IsType<DragCameraAction>(world.ActionStateMachine.CurrentState);
			// The pan must be over one world unit and land within 10% of the dragged distance.
			Assert.True(dragged.magnitude > 1f && Vector3.Distance(lookAt + dragged, camera.LookAtPosition) < dragged.magnitude * 0.1f, lookAt + " + " + dragged + " -> " + camera.LookAtPosition);
			// on past the world's edge: the look-at point settles on the edge, in the dragged direction
			UICamera.Move(to + new Vector2(Screen.width, 0f));
			Host.Frame();
			UICamera.Release();
			Host.Advance(1f);
			WorldScene.AssertNoExceptions();
			Assert.IsType<IdleAction>(world.ActionStateMachine.CurrentState);
			Rect edge = WorldManager.CurrentWorld.WorldSize;
			// Dragging right moves the view toward xMin; compared to 3 decimals.
			Assert.Equal(edge.xMin, camera.LookAtPosition.x, 3);
			// Min and Max keep the range valid whichever of yMin and yMax is larger.
			Assert.InRange(camera.LookAtPosition.z, Mathf.Min(edge.yMin, edge.yMax), Mathf.Max(edge.yMin, edge.yMax));

			float distance = camera.Distance;
			// A negative scroll zooms in, so the distance shrinks. The positive scroll further
			// down zooms back out.
			UICamera.Scroll(-0.5f);
			Host.Advance(1f);
			WorldScene.AssertNoExceptions();
			Assert.True(camera.Distance < distance - 0.01f, distance + " -> " + camera.Distance);

			// the console's camera values reach the camera only once "Use camera overrides" is on (a tap on its toggle)
			Talrora.Tests.Player.ShippedWorld.SetInConsole("Camera", "cameraNearClipPlane", 2);
			// Still at Unity's default near plane of 0.3, because overrides are off.
			Assert.Equal(0.3f, camera.Camera.nearClipPlane);
			var console = Talrora.Tests.Player.ShippedWorld.OpenConsole();
			UICamera.Tap(console.transform.Find("Tabs/Tab-Camera").gameObject);
			UICamera.Tap(Talrora.Tests.Player.ShippedWorld.ConsoleItem(console, "Use camera overrides").transform.FindChild("ValuePanel/ToggleEditor/Toggle").gameObject);
			UICamera.Tap(console.transform.Find("CloseButton").gameObject);
			Host.Advance(0.5f);
			Assert.Equal(2f, camera.Camera.nearClipPlane);
			// the wheel passes the closed console by and zooms the world out again
			distance = camera.Distance;
			UICamera.Scroll(0.5f);
			Host.Advance(1f);
			Assert.True(camera.Distance > distance + 0.01f, "after the console: " + distance + " -> " + camera.Distance);
			WorldScene.AssertNoExceptions();
		}

		[Fact]
		public void MusicSwitchedOffInTheSettingsIsSavedMutesTheMusicAndStaysOffAfterARestart()
		{
			WorldScene.Enter();
			Host.Advance(1.5f);
			AudioSource music = new GameObject("Music").AddComponent<AudioSource>();
			music.gameObject.AddComponent<Talrora.Audio.MusicSource>();
			Assert.False(music.mute);

			UICamera.Tap(WorldUI.Instance.transform.Find("Foreground/SettingsRegion").gameObject);
			Host.Advance(1f);
			SettingsMenu menu = WorldUI.Instance.GetComponentInChildren<SettingsMenu>();
			Assert.True(menu.transform.Find("MusicToggle").GetComponent<UIToggle>().value);
			UICamera.Tap(menu.transform.Find("MusicToggle").gameObject);
			Host.Advance(1f);
			WorldScene.AssertNoExceptions();
			// The switch is written to the saved state, not only applied to the music.
			Assert.False(gs.data.Data.Get<bool>(TalroraDataManager.State, "audiosettings.musicon"));
			Assert.True(music.mute);
			// Only the music is switched off; sound stays on.
			Assert.True(AudioManager.SoundOn);

			// the language button is off ("should be revised if you want to add more languages")
			UICamera.Tap(menu.transform.Find("LanguageButton").gameObject);
			Host.Advance(1f);
			Assert.Null(WorldUI.Instance.GetComponentInChildren<LanguageSelectorMenu>());

			// a restart reads the saved state back
			TalroraDataManager.ForceDiskCommit();
			WorldScene.Exit();
			TestGame.Start(Resources.Load<TextAsset>("Tests/World/config").text, Resources.Load<TextAsset>("Tests/World/state").text, false);
			Assert.False(AudioManager.MusicOn);
			Assert.True(AudioManager.SoundOn);
		}

		[Fact]
		public void TheConsolesLanguageCommandSwitchesTheLanguageOfTheTextsShownNext()
		{
			WorldScene.Enter();
			Host.Advance(1.5f);
			var item = Talrora.DebugConsole.DebugConsole.Instance.GetComponentsInChildren<Talrora.DebugConsole.ConsoleItem>(true)
				.Single(i => i.transform.FindChild("NamePanel/NameText").GetComponent<UnityEngine.UI.Text>().text == "set-lang-spanish");
			((Talrora.DebugConsole.DebugConsoleMethodEditor)item.BaseValueEditor).OnAction();

			Input.SetKey(KeyCode.Escape, true); // the back button asks before quitting
			Host.Frame();
			Input.SetKey(KeyCode.Escape, false);
			Host.Advance(1f);
			WorldScene.AssertNoExceptions();
			Talrora.UI.Popup.GenericPopup question = Object.FindObjectOfType<Talrora.UI.Popup.GenericPopup>();
			// The back button's question is built after the switch, so its labels come out in
			// Spanish.
			Assert.Equal("Sí", question.transform.Find("Button1/Label").GetComponent<TMPro.TextMeshPro>().text);
			Assert.Equal("No", question.transform.Find("Button2/Label").GetComponent<TMPro.TextMeshPro>().text);
		}
	}
}
