using System;
using Core;
using Core.AssetManager;
using Core.AsyncTasks;
using Core.Types;
using gs;
using gs.data;
using gs.log;
using gs.util;
using Talrora.AsyncTasks;
using Talrora.Connection;
using Talrora.Tracking;
using Talrora.DataModel;
using Talrora.GameStates.Transitions;
using Talrora.Misc;
using Talrora.Managers;
using Talrora.UI;
using Talrora.Utils;
using Talrora.Analytics;
using Talrora.Versioning;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Talrora.GameStates.Loading {
	/// <summary>
	/// Runs the startup task chain, sets up the managers and moves on to the intro cinematic or
	/// World. Entering again after ErrorAndReset first tears down what the previous load set up.
	/// </summary>
	public class LoadingState : GameState<LoadingContainer>, IDisposable {
		// Set once loading has completed
		static bool loaded;
		
		// How long to wait after the game loads to show the intro cinematic
		const float INTRO_CINEMATIC_DELAY_TIME = 2.0f;
		
		readonly gs.log.Logger logger = LoggerFactory.GetLogger<LoadingState>();
		
		/// <summary>
		/// Whole seconds since the Unix epoch, floored: 1234567890999 ms becomes 1234567890.
		/// </summary>
		double startupTimestamp;

		const int LOADING_UI_INITIALIZE_FRAME_DELAY = 1;  // On the first frame you cannot always initialize the loading UI reliably because
		// if you do UI stuffs on any frame where you are using async to load objects you might end up on screen before the debris is done loading.

		public override void OnEnter() {

			// API server timestamp marked as soon as possible
			startupTimestamp = Math.Floor(DateTime.UtcNow.EpochMilliseconds() / 1000.0);
			
			// Dispose runs on every entry, so managers from an earlier load are released before
			// the chain starts again.
			base.OnEnter();
			Dispose();
			
			ServerTimestampManager.Update(DateUtils.GetTimestamp(true));

			OnlineOnlyManager.Init(TalroraGameStateController.Instance.OverlayContainer);
			
			// Steps run in this order, and each AsyncTaskGroup counts as one step. The popup
			// manager is in the first group because user requirement progress loads through it.
			AsyncTaskChain chain = new AsyncTaskChain(
				new WaitForEndOfNFramesAsyncTask(LOADING_UI_INITIALIZE_FRAME_DELAY),
				new PermanentAssetsLoadTask(),
				
				new AsyncTaskGroup (
					new GSLoadAsyncTask(),
					new PopupManagerInitAsyncTask(), // popup manager must init for user requirement manager to load progress
					new WarmCacheAsyncTask(),
					EnterWorldStateTransition.GetPreloadTask()
				),
				
				
				new OnlineOnlyManager.StartupMaintenanceCheckTask(10.0f),
				new GSInitAsyncTask(TalroraGameStateController.Instance.OverlayContainer, startupTimestamp),
				new DeviceBlacklistCheckAsyncTask(),
				new ForcedUpdateInitTask(TalroraGameStateController.Instance.OverlayContainer),
				
				new AsyncTaskGroup (
					new FacebookInitAsyncTask(),
					new OnlineOnlyManager.BeginMonitoringTask()
				),
				
				new RegisterRemoteAssetLoaderTask(),
				new LoadRemoteAssetManifestTask(), 
				new LoadRemoteBlockingAssetsTask()
			);
			
			// On success the managers are set up. On any failure OnLoadingError shows the error
			// screen, whose click re-enters this state.
			chain.TaskCompleted += (IAsyncTask taskChain) => {
				OnLoadingComplete(taskChain);
			};
			chain.TaskError += (failedTask) => {
				OnLoadingError(failedTask);
			};
			
			chain.StartTask();
		}
		
		public void Dispose() {
			if (OnlineOnlyManager.Instance != null) {
				OnlineOnlyManager.Instance.Dispose();
			}
			
			PopupManager.Dispose();
			
			// Managers from OnLoadingComplete are disposed only after a load has finished. The
			// flag is static, so it carries over to the next LoadingState instance.
			if (loaded) {
				loaded = false;
				DooberManager.Instance.Dispose();
				AccountLevelRewardsManager.Dispose();
				WorldManager.Dispose();
				
				GS.Reset();
			}
		}
		
		// Callback for when async task chain finishes
		void OnLoadingComplete(IAsyncTask taskChain) {
			TimerUtils.Mark("PROFILE:LoadingState:Complete");
			// Set before the manager setup below, so a later Dispose still tears them down if that
			// setup throws partway.
			loaded = true;
			
			AnalyticsManager.TrackEvent(new ItemLoadStartTracking("managers", -1));
			
			// Init manager classes
			WorldManager.LoadDefs();
			UserRequirementManager.Init();
			InventoryManager.Init();
			DooberManager.Instance.Init();
			TalroraDataManager.Init();
			AccountLevelRewardsManager.Init();
			WorldManager.Init();

			AnalyticsManager.TrackEvent(new ItemLoadEndTracking("managers"));
			
			// Debug tabs initialization
			DebugConsole.DebugConsole.Instance.RegisterTabInitCallback("Kittens", 			((TalroraGameStateController) controller).InitKittensDebugConsoleTab );
			DebugConsole.DebugConsole.Instance.RegisterTabInitCallback("Goods", 			    ((TalroraGameStateController) controller).InitGoodsDebugConsoleTab );
			DebugConsole.DebugConsole.Instance.RegisterTabInitCallback("Fish", 		       		((TalroraGameStateController) controller).InitFishDebugConsoleTab );
			DebugConsole.DebugConsole.Instance.RegisterTabInitCallback("Debris Clearers",    ((TalroraGameStateController) controller).InitDebrisClearersDebugConsoleTab );
			DebugConsole.DebugConsole.Instance.RegisterTabInitCallback("Building Materials", ((TalroraGameStateController) controller).InitBuildingMaterialsDebugConsoleTab );
			DebugConsole.DebugConsole.Instance.RegisterTabInitCallback("Building Upgrade Materials", ((TalroraGameStateController) controller).InitBuildingUpgradeMaterialsDebugConsoleTab);
			DebugConsole.DebugConsole.Instance.RegisterTabInitCallback("Quests",             ((TalroraGameStateController) controller).InitQuestDebugConsoleTab );
			DebugConsole.DebugConsole.Instance.RegisterTabInitCallback("Crash Logging",      ((TalroraGameStateController) controller).InitTestCrashLoggingDebugConsoleTab );
			
			// Load the player object
			PlayerModel.Instance.Init();
			// Force server and client timewarp to match when starting in a timewarp
			if (PlayerModel.Instance.TimewarpActive) {
				// Gives the server timestamp offset the player's timewarp, so both sides agree on
				// the current time.
				ServerTimestampManager.TimeOffsetSeconds = PlayerModel.Instance.TimewarpSeconds;
			}
			// Redeem any pending items
			InventoryManager.RedeemAllPending();
			
			// Handle a startup item revert, if needed
			ItemReverterManager.RevertItems();
			
			// Change to the next state (this will change to the cinematic state at some point)
			ChangeToNextState();
			
			// Music off during boot up handling
			if ( Application.isEditor && Core.InputManager.IsKeyPressed( KeyCode.LeftShift ) ) {
				AudioManager.MusicOn = false;
			}
		}
		
		void OnLoadingError(IAsyncTask failedTask) {
			AsyncTaskError error = failedTask.AsyncTaskError;
			// A task that failed without error data gets a generic UnknownError, so tracking and
			// the error screen always have a code and message.
			if (error == null) {
				error = new AsyncTaskError("Unknown Error", (int) ErrorCode.UnknownError);
				logger.Error("An async task failed with no error data.");
			}
			
			logger.Error("Initialization failure: {0}. Retrying.", error);
			
			ErrorCodeUtil.TrackAppError(error.ErrorCode, error.Message);
			// The error screen's click calls Reset, which goes back to Loading and runs the whole
			// chain again.
			TalroraGameStateController.ErrorAndReset( error.UserFacingErrorMessageId );
		}
		
		void ChangeToNextState() {
			// Both paths send World the "default" world, with waitForCutsceneEvent set.
			PropertyContainer worldStateParams = new PropertyContainer(
				"worldName", "default",
				"waitForCutsceneEvent", true
			);
			
			// Show cinematic for first time after tutorial
			if (ActionTracker.GetTrackCount("introcinematicshown") == 0 && !PlayerModel.SkipQuests) {
				// If we show the cinematic we need to save everything before
				GS.Api.Update();
				// we need to force disk commit because the cinematic could be interrupted, 
				//if it is and the code is in a bad state there will be odd values.
				TalroraDataManager.ForceDiskCommit();
				// The cinematic gets World and these same parameters as its next state. The change
				// waits until the frame after the update and disk commit above.
				DelayedCallController.WaitForNextFrame(delegate () {
					controller.ChangeState("IntroCinematic", new PropertyContainer("nextState", Data.Obj("name", "World", "params", worldStateParams)));
				});
			}
			// Else go straight to it
			else {
				controller.ChangeState("World", worldStateParams);
			}
		}
	}
}
