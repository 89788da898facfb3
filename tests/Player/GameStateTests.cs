using System.Collections.Generic;
using System.IO;
using System.Linq;
using Talrora.AsyncTasks;
using Talrora.DebugConsole;
using Talrora.GameStates;
using Talrora.GameStates.IntroCinematic;
using Talrora.GameStates.Landing;
using Talrora.GameStates.Loading;
using Talrora.GameStates.World;
using Talrora.Managers;
using Talrora.Tracking;
using Talrora.UI.Errors;
using Talrora.UI.Popup;
using Talrora.Utils;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Talrora.Tests.Player
{
	/// <summary>The game-state framework's jobs from player/'s boot: first start, reset after an error, the world picker, the debug menu, the device blacklist, the maintenance check, the no-internet banner.</summary>
	public class GameStateTests : EngineTest
	{
		[Fact]
		public void AFirstStartPlaysTheIntroCinematicThenEntersTheWorldAndMarksItShown()
		{
			Talrora.DataModel.PlayerModel.SkipQuests = false; // a debug command may have set it
			Talrora.Player.Boot.BuildScene();
			// The cinematic must be reached on its own, before World, since the next assertion
			// checks the shown mark while it is still playing.
			Assert.True(RunUntil<IntroCinematicState>(), "the shipped state0 never showed the intro cinematic: it starts in " + Current());
			// The shown mark is still uncounted while the cinematic plays; after World starts it
			// must be counted exactly once.
			Assert.Equal(0, ActionTracker.GetTrackCount(IntroCinematicState.INTRO_CINEMATIC_SHOWN_KEY));
			Assert.True(RunUntil<WorldState>());
			Assert.Equal(1, ActionTracker.GetTrackCount(IntroCinematicState.INTRO_CINEMATIC_SHOWN_KEY));
			AssertNoExceptions();
		}

		[Fact]
		public void AFatalErrorShowsTheErrorPanelWhoseClickReloadsTheGameIntoTheWorld()
		{
			Boot();
			// Raised only after Boot, so the controller and its UI root exist to host the error
			// panel.
			TalroraGameStateController.ErrorAndReset("error-test");
			ErrorHandlingUI errorUI = TalroraGameStateController.Instance.UIRootTransform.GetComponentInChildren<ErrorHandlingUI>();
			Assert.True(errorUI != null && errorUI.gameObject.activeInHierarchy);
			Assert.Equal("error-test", errorUI.PrimaryText);

			UIButton button = errorUI.GetComponentsInChildren<UIButton>().Single();
			UICamera.Tap(button.gameObject);
			// The tap switches to Loading at once, before any frame runs.
			Assert.IsType<LoadingState>(TalroraGameStateController.Instance.CurrentState);
			Assert.True(RunUntil<WorldState>(), "after the reset the game stays in " + Current());
			// Unity's overloaded == is true for a destroyed component, so this passes once the
			// reload has removed the panel.
			Assert.True(errorUI == null);
			AssertNoExceptions();
		}

		[Fact]
		public void TheWorldPickerEntersTheChosenWorld()
		{
			Boot();
			ShippedWorld.SelectDebugOption("Exit World");
			Assert.True(RunUntil<LandingState>());
			LandingContainer landing = TalroraGameStateController.Instance.UIRootTransform.GetComponentInChildren<LandingContainer>();
			UIPopupList worlds = landing.GetComponentsInChildren<UIPopupList>().Single(p => p.name == "WorldSelect");
			Assert.Equal(WorldManager.WorldNames, worlds.items);
			// The picker starts on "default", so a tap on Play with no choice enters that world.
			Assert.Equal("default", worlds.value);
			UICamera.Tap(landing.transform.FindChild("PlayButton").gameObject);
			Assert.True(RunUntil<WorldState>());
			Assert.Equal("default", ((WorldState)TalroraGameStateController.Instance.CurrentState).WorldName);
			AssertNoExceptions();
		}

		[Fact]
		public void TheDebugMenuOpensTheConsoleWhoseFieldsAndButtonsEditTheGame()
		{
			Boot();
			DebugConsole.DebugConsole console = ShippedWorld.OpenConsole();
			Assert.True(console.gameObject.activeSelf);
			Assert.False(TalroraGameStateController.Instance.UIRootTransform.gameObject.activeSelf);
			// the General tab, shown first: Coins takes a typed number at the end of its edit, refuses a mistyped one,
			// and a tap selects what the field shows, so the next typing replaces it (a backspace removes a character)
			InputField coins = ShippedWorld.ConsoleItem(console, "Coins").transform.FindChild("ValuePanel/CurrencyEditor/InputField").GetComponent<InputField>();
			ShippedWorld.Type(coins, "1234\n");
			Assert.Equal(1234, Talrora.DataModel.PlayerModel.Instance.CurrencyBalance("soft"));
			ShippedWorld.Type(coins, "12x4\n");
			// A mistyped value stays in the field, but the balance keeps its last good value.
			Assert.Equal("12x4", coins.text);
			Assert.Equal(1234, Talrora.DataModel.PlayerModel.Instance.CurrencyBalance("soft"));
			// The backspace removes the 9, so "509\b7" commits 507.
			ShippedWorld.Type(coins, "509\b7\n");
			Assert.Equal(507, Talrora.DataModel.PlayerModel.Instance.CurrencyBalance("soft"));
			// an action's button runs its method
			string clearer = BuildingManager.GetDebrisClearers().First().Id;
			long clearers = InventoryManager.InventoryItemCount(clearer);
			UICamera.Tap(ShippedWorld.ConsoleItem(console, "add-one-of-each-debris-clearer-to-inventory").transform.FindChild("ValuePanel/DebugConsoleMethodEditor/Button").gameObject);
			Assert.Equal(clearers + 1, InventoryManager.InventoryItemCount(clearer));

			// the Goods tab edits a state count, which reaches the game when the console hides: a good the player has none of yet
			var good = GoodsManager.GetGoodsDefs().First(def => InventoryManager.InventoryItemCount(def.Id) == 0);
			UICamera.Tap(console.transform.Find("Tabs/Tab-Goods").gameObject);
			ShippedWorld.Type(ShippedWorld.ConsoleItem(console, LocalizationUtils.Get(good.DisplayNameId)).transform.FindChild("ValuePanel/PropertyValueEditor/InputField").GetComponent<InputField>(), "7\n");
			// Still zero while the console is open; the count reaches the game only when it hides.
			Assert.Equal(0, InventoryManager.InventoryItemCount(good.Id));

			// the Camera tab's toggle, tapped, stores its property
			UICamera.Tap(console.transform.Find("Tabs/Tab-Camera").gameObject);
			UICamera.Tap(ShippedWorld.ConsoleItem(console, "Use camera overrides").transform.FindChild("ValuePanel/ToggleEditor/Toggle").gameObject);
			Assert.True(console.GetConsoleBool(WorldCamera.DEBUG_USE_OVERRIDES, false));

			UICamera.Tap(console.transform.Find("CloseButton").gameObject);
			Host.Advance(0.5f);
			Assert.Equal(7, InventoryManager.InventoryItemCount(good.Id));
			Assert.True(TalroraGameStateController.Instance.UIRootTransform.gameObject.activeSelf);
			AssertNoExceptions();
		}

		[Fact]
		public void ABlacklistedDeviceGetsTheNotSupportedPopupAndTheLoadingNeverEnds()
		{
			var lastConfig0 = TalroraDataManager.Config0;
			Talrora.Player.Boot.BuildScene();
			// the config names this device (as config0 would), before the chain checks it
			for (int i = 0; i < 600 && TalroraDataManager.Config0 == lastConfig0; i++) Host.Frame();
			// The device model is the second entry, so the check must match any entry, not only
			// the first.
			TalroraDataManager.Config0[DeviceBlacklistCheckAsyncTask.DEVICE_BLACKLIST_KEY] = new List<object> { "other-phone", SystemInfo.deviceModel };
			Host.Advance(5f);

			Assert.IsType<LoadingState>(TalroraGameStateController.Instance.CurrentState);
			GenericPopup popup = Object.FindObjectOfType<GenericPopup>();
			Assert.True(popup != null && popup.Showing);
			Assert.Equal(LocalizationUtils.Get("device-not-supported-title"), popup.transform.Find("Title").GetComponent<TMPro.TextMeshPro>().text);
			Assert.False(popup.transform.Find("CloseButton").gameObject.activeInHierarchy); // hideCloseButton: quit or more games only
			UICamera.Tap(popup.transform.Find("Button1").gameObject);
			Host.Advance(1f);
			// Button1 asks the host to quit rather than continuing the loading.
			Assert.True(Host.QuitRequested);
			AssertNoExceptions();
		}

		[Fact]
		public void AMaintenanceWindowThatBeginsDuringOnlinePlayIsFoundByThePeriodicCheckAndShowsTheMaintenancePanel()
		{
			string appStatus = Path.Combine(BootOnline(), "cdn.example", "talrora", "appstatus.json");

			// the player plays on past the first minute's periodic checks (the state is saved), then the window begins
			Host.Advance(70f);
			long now = ServerTimestampManager.NowTimestamp;
			// The down window starts now and ends an hour later (now + 3600 seconds), so the next
			// check falls inside it.
			File.WriteAllText(appStatus, @"{""android"": {""up"": true, ""down"": {""start"": " + now + @", ""end"": " + (now + 3600) + "}}}");
			// Forty seconds must cover at least one periodic check after the file changes.
			Host.Advance(40f);
			ErrorHandlingUI errorUI = TalroraGameStateController.Instance.UIRootTransform.GetComponentInChildren<ErrorHandlingUI>();
			Assert.True(errorUI != null && errorUI.gameObject.activeInHierarchy, "no error panel during the maintenance window");
			// the CDN says down while the internet answers: the maintenance panel, whose tap reloads the game
			Assert.Equal("error-maintenance-primary", errorUI.PrimaryText);
			Assert.Equal(ErrorHandlingUI.StyleType.Large, errorUI.Style);
			AssertNoExceptions();
		}

		[Fact]
		public void TheInternetLostDuringOnlinePlayIsFoundByThePeriodicCheckAndShowsTheNoInternetBanner()
		{
			string web = BootOnline();
			// the player plays on, then nothing on the web answers: not the CDN, not the internet check's page
			Host.Advance(80f);
			// The recursive delete removes both the CDN files and the status page, so neither
			// answers.
			Directory.Delete(web, true);
			Host.Advance(40f);
			ErrorHandlingUI errorUI = TalroraGameStateController.Instance.UIRootTransform.GetComponentInChildren<ErrorHandlingUI>();
			Assert.True(errorUI != null && errorUI.gameObject.activeInHierarchy, "no error banner without the internet");
			Assert.Equal(ErrorHandlingUI.StyleType.Small, errorUI.Style);
			Assert.Equal("Talrora can't reach the internet right now.", errorUI.transform.Find("Small/Label").GetComponent<UILabel>().text);
			// the web answers again: the next check takes the banner away
			WriteWeb(web);
			Host.Advance(40f);
			// Passes whether the banner was destroyed or only hidden.
			Assert.False(errorUI != null && errorUI.gameObject.activeInHierarchy, "the banner stays with the internet back");
			AssertNoExceptions();
		}

		// an online build: the tester's server URL, the web (a folder of this machine, returned) with the internet check's page
		// and a CDN holding the asset manifest that config0 names and the app status; then frames until the World state runs
		string BootOnline()
		{
			string web = WriteWeb(Path.Combine(DataPath, "web"));
			// The web root and server URL are set before BuildScene, so the boot can read them.
			System.Environment.SetEnvironmentVariable("TALRORA_WEB_ROOT", web);
			PlayerPrefs.SetString("_debug_gs_serverurl", "http://localhost/gs/");
			Talrora.Player.Boot.BuildScene();
			// The CDN root is set after BuildScene builds the environment but before any frame
			// runs the boot.
			Talrora.Utils.Environment.Instance.environmentJson.SetField(Talrora.Utils.Environment.DLC_CDN_ROOT, JSONObject.CreateStringObject("http://cdn.example/talrora/"));
			Assert.True(RunUntil<WorldState>(), "the online boot stays in " + Current());
			// The boot must stay online; an offline fallback would never run the periodic checks.
			Assert.False(TalroraDataManager.OfflineMode);
			return web;
		}

		static string WriteWeb(string web)
		{
			Directory.CreateDirectory(Path.Combine(web, "status-cdn.example"));
			File.WriteAllText(Path.Combine(web, "status-cdn.example", "crossdomain.xml"), "<cross-domain-policy/>");
			string cdn = Path.Combine(web, "cdn.example", "talrora");
			Directory.CreateDirectory(Path.Combine(cdn, "android"));
			// File.Copy without overwrite throws if a manifest is already there.
			File.Copy(Path.Combine(System.AppContext.BaseDirectory, "Resources", "Manifest", "AssetManifest.json"), Path.Combine(cdn, "android", "manifest-1.json"));
			// Up with no down window, so the boot passes its app status check.
			File.WriteAllText(Path.Combine(cdn, "appstatus.json"), @"{""android"": {""up"": true}}");
			return web;
		}

		static string Current()
		{
			// Instance is null before any boot, so a failure message can still be built.
			object state = TalroraGameStateController.Instance != null ? TalroraGameStateController.Instance.CurrentState : null;
			return state == null ? "no state" : state.GetType().Name;
		}

		// player/'s own boot scene, then frames until the World state runs
		static void Boot()
		{
			Talrora.Player.Boot.BuildScene();
			Assert.True(RunUntil<WorldState>(), "the boot stays in " + Current());
			AssertNoExceptions();
		}

		static bool RunUntil<T>()
		{
			// Capped at 600 frames, so a state that is never reached fails the assertion instead
			// of hanging.
			for (int i = 0; i < 600 && !(TalroraGameStateController.Instance.CurrentState is T); i++)
			{
				Host.Frame();
			}
			// Read before the extra frames, so a state that is left during them still counts as
			// reached.
			bool reached = TalroraGameStateController.Instance.CurrentState is T;
			// Ten more frames always run, so the state's entry work settles before the caller
			// asserts.
			for (int i = 0; i < 10; i++)
			{
				Host.Frame();
			}
			return reached;
		}

	}
}
