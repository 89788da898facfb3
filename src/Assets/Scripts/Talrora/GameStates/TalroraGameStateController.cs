/*
 * Drives the top-level game states and the shared UI around them. Awake sets profiling and loading
 * options, clears the GS cache when the stored game version is older, finds the veil, overlay
 * container and debug menu under the "UI Root" object, and only then calls Begin. The static
 * Instance and ErrorAndReset let other states, such as the loading state, show a full-screen error
 * whose click sends the game back to the Loading state. The remaining methods build debug console
 * tab entries as JSON objects and respond to the debug drop-down, the back button and focus
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Core;
using Core.AssetManager;
using Core.AsyncTasks;
using Core.Profiling;
using gs;
using gs.data;
using gs.log;
using gs.util;
using Talrora.Analytics;
using Talrora.AsyncTasks;
using Talrora.Connection;
using Talrora.DataModel;
using Talrora.DataModel.Fishing;
using Talrora.GameStates.Transitions;
using Talrora.Managers;
using Talrora.UI;
using Talrora.UI.Errors;
using Talrora.Utils;
using Talrora.Misc;
using UnityEngine;

namespace Talrora.GameStates {
	
	public class TalroraGameStateController : GameStateController {
		
		/// <summary>
		/// Raising this number makes Awake clear the GS cache once on each device whose stored
		/// "gameversion" is lower, including fresh installs that read the default of 0.
		/// </summary>
		const int GAME_VERSION = 29;
		
		// this will host debug functions
		const string        DEBUG_OPTION_CONSOLE             = "Debug Console";
		/// <summary>
		/// Each option string is both a label in the debug drop-down and a case in
		/// OnDebugOptionSelected, so renaming one changes both.
		/// </summary>
		const string        DEBUG_OPTION_CAMERA              = "Debug Camera";
		const string        DEBUG_OPTION_PROFILER            = "Show Profiler";
		const string        DEBUG_OPTION_EXIT_WORLD          = "Exit World";

		// veil for blocking clicks everywhere during start up and transitions
		GameObject          veil;
	
		// overlay for loading screen notification, timer display, idle timer
		GameObject 	        overlayContainer;

		Transform           uiRootTransform;
		
		GameObject			debugMenu;
		
		
		void Awake() {
			// increase profile sample buffer -- otherwise profiler warns that we exceeded it in chain loading
			Profiler.maxNumberOfSamplesPerFrame = 8000000;			// -sample-buffer-size is not working to actually support up to 1GB for buffering -- Facepalm
			Core.Logger.LoggingEnabled          = true;
			Application.backgroundLoadingPriority = ThreadPriority.Low;

			// Example: a stored value of 28 is below 29, so 29 is written and the cache is
			// cleared; on the next launch 29 is not below 29 and nothing is cleared.
			if (PlayerPrefs.GetInt("gameversion", 0) < GAME_VERSION) {
				PlayerPrefs.SetInt("gameversion", GAME_VERSION);
				GameUtils.KillGSCache();
			}

			// SessionProfiler samples bracket each startup phase, so moving a step between them
			// shifts its cost into a different phase.
			SessionProfiler.RecordSample();
			
			// The veil is looked up and then hidden right away, so startup begins with clicks
			// unblocked.
			InitVeil();
			HideVeil();
			
			InitOverlayContainer();
			
			SessionProfiler.RecordSample();
			
			ToggleDebugMenu(false);
			InitDebugProperties();
			
			SessionProfiler.RecordSample();

			// Begin runs last, after the veil, overlay container and debug menu have been looked
			// up.
			Begin();
			
			SessionProfiler.RecordSample();
		}

		void Start()
		{
			Core.InputManager.Instance.BackButtonPressed += OnBackButtonPressed;
		}

		/// <summary>
		/// Static, so any code can raise it, and it works through Instance. Tracking is sent only
		/// when given; a null or empty message id falls back to "error-general". Clicking the error
		/// destroys it and calls Reset, which restarts from the Loading state.
		/// </summary>
		public static void ErrorAndReset(string messageStringId = null, AppErrorTracking appErrorTracking = null)
		{
			if (appErrorTracking != null ) {
				AnalyticsManager.TrackEvent(appErrorTracking);
			}
			
			ErrorHandlingUI errorUI = AssetManager.Instance.Instantiate<GameObject>("ErrorHandlingUI").GetComponent<ErrorHandlingUI>();
			// Passing false keeps the prefab's local layout instead of its world position under
			// the UI root.
			errorUI.transform.SetParent(Instance.UIRootTransform, false);
			
			errorUI.Init();
			errorUI.Style = ErrorHandlingUI.StyleType.Large;
			errorUI.Clicked += delegate {
				UnityEngine.Object.Destroy(errorUI.gameObject);
				Instance.Reset();
			};
			errorUI.PrimaryText = string.IsNullOrEmpty(messageStringId) ? "error-general" : messageStringId;
			
			errorUI.Show();
		}

		public void Reset()
		{
			// Global handlers are purged before the state change, so handlers added during the
			// last session do not keep firing after the return to Loading.
			GlobalEventDispatcher.PurgeEventHandlers(true);

			// Reset goes back to the loading state
			ChangeState("Loading", null, true);
		}

		public void InitDebugProperties()
		{
			DebugConsole.DebugConsole.PropertyUpdated += OnPropertyUpdated;
		}
		
		void OnPropertyUpdated(string propertyName, string propertyValue)
		{
		}
		
		/// <summary>
		/// Null whenever the base controller's instance is not a TalroraGameStateController.
		/// </summary>
		public static TalroraGameStateController Instance
		{
			get { return GameStateController.instance as TalroraGameStateController; }
		}
		
		/// <summary>
		/// Leaves veil unset if there is no UI root or no "Veil" child; ShowVeil and HideVeil then
		/// do nothing.
		/// </summary>
		public void InitVeil()
		{
			// Get the veil object for blocking clicks during transitions
			if ( UIRootTransform != null ) {
				Transform transformVeil = UIRootTransform.FindChild("Veil");
				if ( transformVeil != null ) {
					veil = transformVeil.gameObject;
				}
			}
		}
		
		public void ShowVeil()
		{
			if ( veil != null ) {
				veil.SetActive(true);
			}
		}
		
		public void HideVeil()
		{
			if ( veil != null ) {
				veil.SetActive(false);
			}
		}
		
		/// <summary>
		/// Looks up the "OverlayContainer" child of the UI root; if there is no UI root or no such
		/// child, overlayContainer is left unset.
		/// </summary>
		public void InitOverlayContainer()
		{
			// Get the overlay container object
			if ( UIRootTransform != null ) {
				Transform transformContainer = UIRootTransform.FindChild("OverlayContainer");
				if ( transformContainer != null ) {
					overlayContainer = transformContainer.gameObject;
				}
			}
		}
		
		/// <summary>
		/// This and the other Init...DebugConsoleTab methods are registered by name in LoadingState
		/// once loading completes; each appends its entries to the supplied list.
		/// </summary>
		public void InitGoodsDebugConsoleTab(string tabName, List<JSONObject> entryList)
		{
			// Add good
			AddItemDefsToDebugEntryList(GoodsManager.GetGoodsDefs().OrderBy(x => x, itemDefSorter).Cast<ItemDef>(),
			  entryList);
		}

		/// <summary>
		/// Orders item defs by their localized display names, so the list order follows the current
		/// language rather than the ids.
		/// </summary>
		static Comparer<ItemDef> itemDefSorter = ComparisonUtils.Create<ItemDef>(
			(a, b) => LocalizationUtils.Get(a.DisplayNameId).CompareTo(LocalizationUtils.Get(b.DisplayNameId))
		);
		
		public void InitFishDebugConsoleTab(string tabName, List<JSONObject> entryList)
		{
			// Add Fish
			AddItemDefsToDebugEntryList(ItemManager.GetItemDefs<FishItemDef>().OrderBy(x => x, itemDefSorter).Cast<ItemDef>(),
			  entryList);

			// Add Rods
			AddItemDefsToDebugEntryList(ItemManager.GetItemDefs<FishingToolDef>().OrderBy(x => x, itemDefSorter).Cast<ItemDef>(),
			  entryList);
		}

		public void InitDebrisClearersDebugConsoleTab(string tabName, List<JSONObject> entryList)
		{
			// Add debris clearers
			AddItemDefsToDebugEntryList(BuildingManager.GetDebrisClearers().OrderBy(x => x, itemDefSorter).Cast<ItemDef>(),
			  entryList);
		}

		public void InitBuildingMaterialsDebugConsoleTab(string tabName, List<JSONObject> entryList)
		{
			// Add building materials
			AddItemDefsToDebugEntryList(ItemManager.GetItemDefs<BuildingMaterialDef>().OrderBy(x => x, itemDefSorter).Cast<ItemDef>(),
			  entryList);
		}
		
		public void InitBuildingUpgradeMaterialsDebugConsoleTab(string tabName, List<JSONObject> entryList)
		{
			// Add building upgrade materials
			AddItemDefsToDebugEntryList(ItemManager.GetItemDefs<BuildingUpgradeMaterialDef>().OrderBy(x => x, itemDefSorter).Cast<ItemDef>(),
			  entryList);
		}

		public void InitQuestDebugConsoleTab(string tabName, List<JSONObject> entryList)
		{
			// Add incomplete epic quests
			var incompleteEpicQuestIds = TalroraQuestManager.GetIncompleteEpicQuestIds();
			// One "Complete" action button per incomplete epic quest, carrying the quest id as the
			// param of the "auto-complete-quests" action.
			foreach ( var incompleteEpicQuestId in incompleteEpicQuestIds ) {
				
				// Button entry
				JSONObject buttonEntry = new JSONObject();
				buttonEntry.AddField("name", incompleteEpicQuestId);
				buttonEntry.AddField("type", "action");

				// Button configuration
				JSONObject buttonConfig = new JSONObject();
				buttonConfig.AddField("action", "auto-complete-quests");
				buttonConfig.AddField("param", incompleteEpicQuestId);
				buttonConfig.AddField("text", "Complete");
				buttonEntry.AddField("config", buttonConfig);

				entryList.Add( buttonEntry );
			}
		}
		
		public void InitTestCrashLoggingDebugConsoleTab(string tabName, List<JSONObject> entryList)
		{
			// One button per CrasherMethod value; its name, param and text are all the value's
			// name.
			foreach (CrasherGameObject.CrasherMethod crasherMethod in Enum.GetValues(typeof(CrasherGameObject.CrasherMethod))) {
				// Button entry
				JSONObject buttonEntry = new JSONObject();
				buttonEntry.AddField("name", crasherMethod.ToString());
				buttonEntry.AddField("type", "action");

				// Button configuration
				JSONObject buttonConfig = new JSONObject();
				buttonConfig.AddField("action", "test-crash-logging");
				buttonConfig.AddField("param", crasherMethod.ToString());
				buttonConfig.AddField("text", crasherMethod.ToString());
				buttonEntry.AddField("config", buttonConfig);
				
				entryList.Add(buttonEntry);
			}
		}
		
		public void InitKittensDebugConsoleTab(string tabName, List<JSONObject> entryList)
		{
			// Probes ids kitten1, kitten2 and so on and stops at the first id with no
			// CharacterDef; if kitten1 and kitten2 exist but kitten3 does not, kitten4 and later
			// are never listed.
			var loop = 1;
			while (true) {
				var itemDefId = "kitten"+loop;
				var characterDef = ItemManager.GetItemDef<CharacterDef>( itemDefId );
				
				if ( characterDef == null ) {
					break;
				}

				var kittenCharacter = KittenManager.GetKittenModel( characterDef.Id );
				// A kitten with no model shows level 0, so the label reads like "<BonusDefId>
				// (0)".
				var kittenLevel = 0;
				if ( kittenCharacter != null ) {
					kittenLevel = kittenCharacter.CurrentLevel;
				}
				var displayNameText = string.Format( "{0} ({1})", characterDef.BonusDefId, kittenLevel );

				// Button entry
				JSONObject buttonEntry = new JSONObject();
				buttonEntry.AddField("name", displayNameText );
				buttonEntry.AddField("type", "action");

				// Button configuration
				JSONObject buttonConfig = new JSONObject();
				buttonConfig.AddField("action", "add-kitten");
				buttonConfig.AddField("param", itemDefId);
				buttonConfig.AddField("text", "Add Kitten");
				buttonEntry.AddField("config", buttonConfig);
				
				entryList.Add(buttonEntry);
				
				loop = loop+1;
			}
		}

		void AddItemDefsToDebugEntryList(IEnumerable<ItemDef> itemDefs, List<JSONObject> entryList)
		{
			// Each def becomes an integer property entry bound to "inventory.<id>.count" with a
			// default of 0, labelled by its localized display name.
			foreach (ItemDef itemDef in itemDefs) {
				// Property entry
				JSONObject propertyEntry = new JSONObject();
				propertyEntry.AddField("name", LocalizationUtils.Get(itemDef.DisplayNameId));
				propertyEntry.AddField("type", "property");
				
				// Property configuration
				JSONObject propertyConfig = new JSONObject();
				propertyConfig.AddField("use-state",			   true);
				propertyConfig.AddField("state-type",			   "integer");
				propertyConfig.AddField("property-name",           "inventory."+itemDef.Id+".count") ;
				propertyConfig.AddField("property-default-value", 0.0f);
				propertyEntry.AddField("config", 	       propertyConfig);

				entryList.Add(propertyEntry);
			}
		}

		void OnBackButtonPressed(object sender, EventArgs e)
		{
			// If no state consumes the back press, the application quits.
			if (!HandleBackButton()) {
				Application.Quit();
			}
		}

		public Transform UIRootTransform
		{
			get
			{
				// The lookup of "UI Root" repeats on each access until it succeeds, then the found
				// transform is cached; until then this returns null.
				if (uiRootTransform == null)
				{
					var uiRootObject = GameObject.Find("UI Root");
					if (uiRootObject != null)
					{
						uiRootTransform = uiRootObject.transform;
					}
				}

				return uiRootTransform;
			}
		}
		
		GameObject DebugMenu
		{
			get
			{
				// Each access repeats the lookup and rewrites the popup's items and text colour;
				// if the lookup fails, the previously found menu, if any, is returned.
				if ( UIRootTransform != null ) {
					Transform transformDebugMenu = UIRootTransform.FindChild("DebugPanel/DebugDropDownMenu");
					if ( transformDebugMenu != null ) {
						debugMenu = transformDebugMenu.gameObject;
						UIPopupList debugMenuPopupList = debugMenu.GetComponent<UIPopupList>();

						if (debugMenuPopupList != null)
						{
							debugMenuPopupList.textColor = Color.black;
							debugMenuPopupList.items = new List<string>
							{
								DEBUG_OPTION_CONSOLE,
								DEBUG_OPTION_CAMERA,
								DEBUG_OPTION_PROFILER,
								DEBUG_OPTION_EXIT_WORLD,
							};
						}
					}
				}
				
				return debugMenu;
			}
		}
		
		public void ToggleDebugMenu(bool on)
		{
			if ( DebugMenu != null ) {
				DebugMenu.SetActive(on);
			}
		}

		public void OnDebugOptionSelected()
		{
			// Get the selection choice and dispatch it as an event through the state machine
			var selection = UIPopupList.current.value;
			// Values that match no option, including the empty string set below, are ignored.
			switch ( selection ) {
				case DEBUG_OPTION_CAMERA:
					ShowDebugCamera();
					break;
				case DEBUG_OPTION_CONSOLE:
					ShowDebugConsole();
					break;
				case DEBUG_OPTION_PROFILER:
					ShowProfiler();
					break;
				case DEBUG_OPTION_EXIT_WORLD:
					ExitWorld();
					break;
			}

			if (UIPopupList.current != null)
			{
				// Clearing the value after handling leaves the drop-down with no selection between
				// uses.
				UIPopupList.current.value = string.Empty;
			}
		}
		
        public void ShowDebugCamera()
        {
            if ( currentState is Talrora.GameStates.World.WorldState ) {
                Talrora.GameStates.World.WorldState world = currentState as Talrora.GameStates.World.WorldState;
                // The event is sent only when the debug camera action is not already current, so a
                // repeat selection does not dispatch it again.
                if ( !( world.ActionStateMachine.CurrentState is Talrora.GameStates.World.Actions.DebugCameraAction ) ) {
                    world.ActionStateMachine.DispatchEvent("use_debug_camera_event", null);
                }
            }
        }
        
        public void ShowDebugConsole()
        {
			DebugConsole.DebugConsole.Instance.ShowConsole();
        }
		
		void ShowProfiler()
		{
			var profiler = GameObject.FindGameObjectWithTag("Profiler");
			if (profiler == null)
			{
				return;
			}
			
			// Show the profiler if it's present
			profiler.GetComponent<ProfilerDisplay>().ShowDisplay = true;
		}
		
		void ExitWorld()
		{
			// Exiting is only dispatched while a WorldState is current; in any other state this
			// option does nothing.
			if ( currentState is Talrora.GameStates.World.WorldState ) {
				DispatchEvent("exit_world_event");
			}
		}
		
		/// <summary>
		/// Unity focus callback, rebroadcast as global events so any listener can react without a
		/// reference to this controller.
		/// </summary>
		void OnApplicationFocus( bool hasFocus )
		{
			if ( hasFocus ) {
				GlobalEventDispatcher.DispatchEvent("APPLICATION_GAINED_FOCUS", null);
			} else {
				GlobalEventDispatcher.DispatchEvent("APPLICATION_LOST_FOCUS", null);
			}
		}

		/// <summary>
		/// Returns the transform of the object found by InitOverlayContainer; LoadingState hands it
		/// to several of its startup tasks.
		/// </summary>
		public Transform OverlayContainer
		{
			get { return overlayContainer.transform; }
		}
	}
}
