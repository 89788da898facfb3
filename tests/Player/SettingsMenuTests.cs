/*
 * Each test boots the shipped world through Open, which taps the HUD's settings region and returns
 * the SettingsMenu, then drives the menu with Tap. Tap fails on a hidden target, advances one
 * second and checks that no exceptions were raised. Results are read from the overlay popup, the
 * player model, the host's list of opened pages and the music AudioSource.
 */
using Talrora.GameStates;
using Talrora.GameStates.World;
using Talrora.UI.Popup;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.Player
{
	/// <summary>The HUD's settings menu in the shipped world (player/'s boot): its Facebook, page and music buttons.</summary>
	public class SettingsMenuTests : EngineTest
	{
		/// <summary>
		/// The world is entered before the tap so WorldUI.Instance exists. GetComponentInChildren
		/// skips inactive objects, so this finds the menu only if the tap left it shown.
		/// </summary>
		static SettingsMenu Open()
		{
			ShippedWorld.Enter();
			Tap(WorldUI.Instance.transform.Find("Foreground/SettingsRegion"));
			return WorldUI.Instance.GetComponentInChildren<SettingsMenu>();
		}

		/// <summary>
		/// The check comes first so that a hidden button fails the test with its name in the
		/// message. The advance lets the tap's effects settle before the caller's assertions.
		/// </summary>
		static void Tap(Transform target)
		{
			Assert.True(target.gameObject.activeInHierarchy, target.name + " is not shown");
			UICamera.Tap(target.gameObject);
			Host.Advance(1f);
			AssertNoExceptions();
		}

		[Fact]
		public void FacebookConnectIsRefusedBySignInWithTheGamesErrorAndTheMenuWorksAgain()
		{
			SettingsMenu menu = Open();
			Transform facebook = menu.transform.Find("FacebookButton");
			Tap(facebook);
			GenericPopup popup = TalroraGameStateController.Instance.OverlayContainer.GetComponentInChildren<GenericPopup>();
			Assert.Equal("Could not connect to Facebook.", popup.transform.Find("Body").GetComponent<TMPro.TextMeshPro>().text);
			Assert.False(Facebook.Unity.FB.IsLoggedIn);
			Assert.Null(gs.GS.Api.SocialId);
			Assert.Equal("Standard", facebook.GetComponent<Talrora.UI.State.UIStateController>().CurrentStateName);
			Assert.True(facebook.GetComponent<UIButton>().enabled);
			// Button1 closes the popup, and Unity's overloaded == makes a destroyed popup compare
			// equal to null.
			Tap(popup.transform.Find("Button1"));
			Assert.True(popup == null);
		}

		[Fact]
		public void TheAdditionalSettingsSwitchOffTheGemSpendConfirmation()
		{
			Tap(Open().transform.Find("AdditionalSettingsButton"));
			AdditionalSettingsMenu additional = WorldUI.Instance.GetComponentInChildren<AdditionalSettingsMenu>();
			Transform toggle = additional.transform.Find("ScrollView/ConfirmGemSpendToggle");
			// The toggle starts on, so one tap must turn the player model's setting off.
			Assert.True(toggle.GetComponent<UIToggle>().value);
			Tap(toggle);
			Assert.False(Talrora.DataModel.PlayerModel.Instance.ConfirmGemSpend);
		}

		[Fact]
		public void HowToPlayAndSupportOpenTheirPages()
		{
			SettingsMenu menu = Open();
			Tap(menu.transform.Find("HowToPlayButton"));
			Tap(menu.transform.Find("SupportButton"));
			// Assert.Equal on sequences also checks order and count, so no other page may have
			// been opened.
			Assert.Equal(new[] { "http://www.games.example/talrora/how-to-play", "http://www.games.example/talrora/support" }, Host.OpenedURLs);
		}

		[Fact]
		public void TheGamesMusicPlaysAndTheMusicToggleMutesIt()
		{
			SettingsMenu menu = Open();
			AudioSource music = Object.FindObjectOfType<Talrora.Audio.MusicSource>().AudioSource;
			Assert.Equal("mus_gameloop", Talrora.Managers.AudioManager.CurrentMusicId);
			Assert.True(music.isPlaying && !music.mute);
			Tap(menu.transform.Find("MusicToggle"));
			Assert.True(music.mute);
		}
	}
}
