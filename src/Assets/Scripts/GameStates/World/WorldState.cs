/*
 * Runs the world game state: it times loading through analytics around init, load and enter,
 * starts quests, music and managers on enter, and tears them down on exit. Incoming state machine
 * events are either routed to a nested action state machine (push, change, dispatch or pop) or
 * switch the outer controller to "Landing" or "Visit". A linked list of queued actions, filled
 * through QueueAction, is read when the enter transition finishes to choose between playing the
 * intro and going straight to idle. The action state machine is created in OnInit, and
 * InitializeWorld, event handling, back-button handling and OnExit all dereference it.
 */
using System;
using System.Collections.Generic;

using Core;
using Core.Profiling;
using UnityEngine;
using gs.data;

using Talrora.GameStates.World.Actions;
using Talrora.Analytics;
using Talrora.Managers;
using Talrora.UI.Popup;

using TalroraManagers = Talrora.Managers;
using TalroraDataModel = Talrora.DataModel;
using TalroraCommands = Talrora.Command;

namespace Talrora.GameStates.World
{
    public class WorldState : WorldViewerState<WorldUI>
    {
		#region - constants -

		public const string EXIT_WORLD_EVENT = "exit_world_event";
		public const string ADD_PLACEABLE_EVENT = "add_placeable_event";
		public const string ADD_CAT_EVENT = "add_cat_event";
		public const string ADD_KITTEN_EVENT = "add_kitten_event";
		public const string TOGGLE_PROFILER_EVENT = "toggle_profiler_event";
		public const string ROTATE_PLACEABLE_EVENT = "rotate_placeable_event";
		public const string STORE_PLACEABLE_EVENT = "store_placeable_event";
		public const string CANCEL_PLACEABLE_EDIT_EVENT = "cancel_placeable_edit_event";
		public const string CONFIRM_PLACEABLE_EDIT_EVENT = "confirm_placeable_edit_event";
		public const string BEGIN_TERRAIN_EDIT_EVENT = "begin_terrain_edit_event";
		public const string END_TERRAIN_EDIT_EVENT = "end_terrain_edit_event";
		public const string USE_DEBUG_CAMERA_EVENT = "use_debug_camera_event";
        public const int PRELOAD_BUNDLES_DELAY_SECONDS = 5;
        #endregion
        
        #region - classes -
        /// <summary>
        /// Pairs an action with its optional property container; both fields are mutable so
        /// QueueAction can overwrite an existing entry in place when uniqueness is enforced.
        /// </summary>
        public class QueuedAction
        {
            public BaseAction Action;
            public PropertyContainer PropertyContainer;

            public QueuedAction(BaseAction action, PropertyContainer propertyContainer = null)
            {
                Action = action;
                PropertyContainer = propertyContainer;
            }
        }

		#endregion
		
		#region - members -

		private ActionStateMachine actionStateMachine;
        /// <summary>
        /// Actions waiting to run, in insertion order. Entries are appended at the tail or replaced
        /// in place, and only the head is inspected here, when the enter transition finishes;
        /// nothing in this class removes entries.
        /// </summary>
        private LinkedList<QueuedAction> queuedActions = new LinkedList<QueuedAction>();

		#endregion

		#region - properties -

		/// <summary>
		/// The world's saved state is the "world" entry of the data manager's state dictionary,
		/// looked up on every access rather than cached.
		/// </summary>
		public override IDictionary<string, object> State
        {
            get
            {
                return Data.Get<IDictionary<string, object>>(TalroraManagers.TalroraDataManager.State, "world");
            }
        }

        public ActionStateMachine ActionStateMachine
        {
            get
            {
                return actionStateMachine;
            }
        }
        
        public LinkedList<QueuedAction> QueuedActions
        {
            get
            {
                return queuedActions;
            }
        }

        #endregion

        #region - public methods -

        /// <summary>
        /// The "worldoninit" start and end events bracket both the base init and the creation of
        /// the action state machine, which is given this state as its owner.
        /// </summary>
        public override void OnInit()
        {
            AnalyticsManager.TrackEvent(new ItemLoadStartTracking("worldoninit", -1));
            base.OnInit();
            
            actionStateMachine = new ActionStateMachine(this);
            
            AnalyticsManager.TrackEvent(new ItemLoadEndTracking("worldoninit"));
        }

        /// <summary>
        /// The "world" and "worldassets" timings start here; "worldassets" ends in OnLoaded, while
        /// "world" ends only near the end of OnEnter, so its span covers both loading and entering.
        /// </summary>
        public override void OnLoad()
        {
            AnalyticsManager.TrackEvent(new ItemLoadStartTracking("world", -1));
            AnalyticsManager.TrackEvent(new ItemLoadStartTracking("worldassets", -1));
            
            base.OnLoad();
        }
		
        protected override void OnLoaded()
        {
            AnalyticsManager.TrackEvent(new ItemLoadEndTracking("worldassets"));
            base.OnLoaded();
        }

        /// <summary>
        /// Quests begin and replays are added before base.OnEnter, timed as "worldquest"; the debug
        /// menu, tooltips, toaster and game loop music start only after the base enter.
        /// </summary>
        public override void OnEnter()
        {
            AnalyticsManager.TrackEvent(new ItemLoadStartTracking("worldquest", -1));
            
            TalroraManagers.TalroraQuestManager.Begin();
            TalroraManagers.TalroraQuestManager.AddReplays();
            
            AnalyticsManager.TrackEvent (new ItemLoadEndTracking ("worldquest"));
            
            base.OnEnter();
            
            TalroraGameStateController.Instance.ToggleDebugMenu(true);
            TalroraManagers.TooltipManager.Init();
            TalroraManagers.ToasterManager.Instance.Init();

            TalroraManagers.AudioManager.PlayMusic("mus_gameloop", TalroraManagers.AudioManager.MusicTransition.CROSSFADE);

            AnalyticsManager.TrackEvent (new ItemLoadEndTracking ("world"));
            AnalyticsManager.TrackEvent ("APP_INIT_END");
            AnalyticsManager.Flush();

            // delay this since it's slow.
            if (Talrora.DataModel.PlayerModel.Instance.IsInstall == false)
            {
                // Session data is tracked one second later, and only when the player model does
                // not report an install.
                Core.DelayedCallController.DelayCall(1.0f, Talrora.Analytics.SessionDataTracking.TrackSessionData);
            }

            // This static flag is set before the bundle preload is scheduled; required asset
            // bundles are then preloaded PRELOAD_BUNDLES_DELAY_SECONDS (5) seconds after entering.
            IdleAction.HasEnteredTheWorld = true;
			DelayedCallController.DelayCall(WorldState.PRELOAD_BUNDLES_DELAY_SECONDS, ()=>
            {
                Talrora.Utils.AssetBundleUtils.PreloadRequiredAssetBundles();
            });
        }

        /// <summary>
        /// The action state machine is disposed first, then the debug menu, quests, music, toaster
        /// and world trains started in OnEnter and InitializeWorld are shut down before the base
        /// exit runs.
        /// </summary>
        public override void OnExit()
        {
            actionStateMachine.Dispose();

            TalroraGameStateController.Instance.ToggleDebugMenu(false);
            TalroraManagers.TalroraQuestManager.End();
            TalroraManagers.AudioManager.StopMusic();
            TalroraManagers.ToasterManager.Instance.Dispose();
            Talrora.Managers.WorldTrainsManager.Instance.Dispose();
            
            base.OnExit();
        }

        /// <summary>
        /// The base handler sees every event first; afterwards the event name selects one route,
        /// and names not listed here get no further handling.
        /// </summary>
        public override void OnStateMachineEvent (string e, PropertyContainer data)
		{
			base.OnStateMachineEvent (e, data);
			
			switch (e)
			{
				case "EnterWorldStateTransition.TRANSITION_FINISHED_EVENT":
					// Only a CommandChainExecutionAction at the head of the queue lets its
					// property container decide whether to skip the intro; an empty queue or any
					// other head type always plays IntroAction. For example, with such a head
					// whose container asks to skip, the camera is pre-positioned and IdleAction
					// replaces the current action. The head stays in the queue either way.
					if (queuedActions.First != null && queuedActions.First.Value.Action is CommandChainExecutionAction)
                    {
                        bool skipIntro = CommandChainExecutionAction.ShouldSkipIntro(queuedActions.First.Value.PropertyContainer);

                        if (skipIntro)
                        {
                            TalroraCommands.SkipIntroCommand.TryPrePositionCamera(queuedActions.First.Value.PropertyContainer);
                            actionStateMachine.ChangeState(new IdleAction(), null, true);
                        }
                        else
                        {
                            actionStateMachine.ChangeState(new IntroAction(), null, true);
                        }
                    }
                    else
                    {
                        actionStateMachine.ChangeState(new IntroAction(), null, true);
                    }
					break;

				case EXIT_WORLD_EVENT:
                    controller.ChangeState("Landing");
					break;	

				case ADD_PLACEABLE_EVENT:
					// Placement is pushed with the event data, so the current action stays
					// underneath and resumes once AddPlaceableAction is popped.
					actionStateMachine.PushState(new AddPlaceableAction(), data);
					break;
				
				case ROTATE_PLACEABLE_EVENT:
					// Rotate, store, cancel and confirm carry no data and are forwarded to
					// whichever action is current, so their effect depends on that action.
					actionStateMachine.DispatchEvent(ROTATE_PLACEABLE_EVENT, null);
					break;

				case STORE_PLACEABLE_EVENT:
					actionStateMachine.DispatchEvent(STORE_PLACEABLE_EVENT, null);
					break;				

				case CANCEL_PLACEABLE_EDIT_EVENT:
					actionStateMachine.DispatchEvent(CANCEL_PLACEABLE_EDIT_EVENT, null);
					break;	
				
				case CONFIRM_PLACEABLE_EDIT_EVENT:
					actionStateMachine.DispatchEvent(CONFIRM_PLACEABLE_EDIT_EVENT, null);
					break;

				case BEGIN_TERRAIN_EDIT_EVENT:
					// Terrain editing is pushed like placement, but ending it is only dispatched
					// as an event, leaving EditTerrainAction to finish itself.
					actionStateMachine.PushState(new EditTerrainAction(), null);
					break;

				case END_TERRAIN_EDIT_EVENT:
					actionStateMachine.DispatchEvent(END_TERRAIN_EDIT_EVENT, null);
					break;

                case "OnShowFireAndForgetPopup":
                    // Fire-and-forget popups are queued rather than run at once; uniqueness is not
                    // enforced, so several of the same type can accumulate.
                    this.QueueAction(new ShowFireAndForgetPopupAction(), data);
                    break;

				case "OnVisitWorld":
					// The container is written to directly, so data must not be null here; the
					// current world name travels to the Visit state as "returnWorldName".
					data.Add("returnWorldName", WorldName);
                    controller.ChangeState("Visit", data);
					break;

                case "OnShowModalUI":
                    // Show pushes ModalUiAction and hide pops the top action, so the two must
                    // pair; a hide without a matching show pops whatever action is on top.
                    actionStateMachine.PushState(new ModalUiAction(), null);
                    break;

                case "OnHideModalUI":
                    actionStateMachine.PopState();
                    break;
            }
        }
        
        #endregion

        /// <summary>
        /// Extends the base list with world-specific prefab, tooltip, toaster and UI keys plus the
        /// social and clan asset id lists, adding to the list object the base returned.
        /// </summary>
        public override List<string> AssetKeysToLoad
        {
            get
            {
                List<string> assetKeys = base.AssetKeysToLoad;
                
                assetKeys.Add("FTUEHandWidget");
                assetKeys.Add("FTUEVideoPopup");
                assetKeys.Add("CellMarker");
                assetKeys.Add("UIBouncingArrow");
                assetKeys.Add("NarrativeSpeechBubble");
                assetKeys.Add("FireworksParticleSystem");
                assetKeys.Add("HeartBurstParticleSystem");
                assetKeys.Add("CharacterPoofParticleSystem");
                assetKeys.Add("productionbuildingmenu");
                assetKeys.Add("animalproductionbuildingmenu");
                assetKeys.Add("debrisbuildingmenu");
                assetKeys.Add("FarmBuildingUI");
                assetKeys.Add("TimedOrdersWorldUI");
                assetKeys.Add("FishingShopUI");
                assetKeys.Add("HarvestableTreeBuildingUI");
                assetKeys.Add("BuildingSwipeMenu");
                assetKeys.Add("HeaderBodyTooltip");
                assetKeys.Add("BodyTooltip");
                assetKeys.Add("RecipeTooltip");
                assetKeys.Add("IconGridTooltip");
                assetKeys.Add("BuildingShopItemTooltip");
                assetKeys.Add("HarvestableToolTip");
                assetKeys.Add("AnimalProductionBuildingTooltip");
                assetKeys.Add("HCSpendConfirmationTooltip");
                assetKeys.Add("QuestToaster");
                assetKeys.Add("AchievementToaster");
                assetKeys.AddRange(Talrora.Social.SocialContentController.AssetIds);
                assetKeys.AddRange(Talrora.Social.ClanContentVH.AssetIds);
                assetKeys.Add("InstantCompleteTimerWidget");
                assetKeys.Add("a0264a09d888449a7b4468458d56f67c");
                assetKeys.Add("e2413ace7eddfa1428c9d6f24202eec9");                
                assetKeys.Add("fb13bb1e9c3f24788af0e2ef2c8793a9");
                assetKeys.Add("RegionUnlockUI");
                assetKeys.Add(QuestLogView.ASSET_ID);
                assetKeys.Add(QuestDetailsView.ASSET_ID);
                assetKeys.Add("GlobalLoadingUI");
                assetKeys.Add("PlaceableShop");
                assetKeys.Add("editplaceablemenu");
                assetKeys.Add("FarmPlotStatusTooltip");
                assetKeys.Add(NewOrderSystemLoadingPanel.ASSET_ID);
                assetKeys.Add("BarkTechToolTip");
                assetKeys.Add("Lockbox");
                assetKeys.Add("WorldTrainCrate");
                assetKeys.Add("WorldTimedOrderCrate");
                return assetKeys;
            }
        }

        /// <summary>
        /// With enforceUniqueAction, the first entry whose action has exactly the same runtime type
        /// is overwritten in place and keeps its position; otherwise, or when nothing matches, the
        /// new entry goes to the tail. For example, queue [A1, B1] with QueueAction(A2, c, true)
        /// becomes [A2(c), B1], and with false becomes [A1, B1, A2]. Subclasses do not count as the
        /// same type.
        /// </summary>
        public void QueueAction(BaseAction action, PropertyContainer propertyContainer,  bool enforceUniqueAction = false)
        {
            QueuedAction queuedAction = new QueuedAction(action, propertyContainer);
            QueuedAction matchedAction = null;

            if (enforceUniqueAction == true)
            {
                foreach (QueuedAction qa in queuedActions)
                {
                    if (queuedAction.Action.GetType() == qa.Action.GetType())
                    {
                        matchedAction = qa;
                        break;
                    }
                }
            }

            if (matchedAction != null)
            {
                matchedAction.Action = queuedAction.Action;
                matchedAction.PropertyContainer = queuedAction.PropertyContainer;
            }
            else
            {
                queuedActions.AddLast(queuedAction);
            }
        }

        /// <summary>
        /// When no action consumes the back press, a two-button quit confirmation popup is queued
        /// whose callback calls Application.Quit. The method returns true in every case, so the
        /// back press is always reported as handled.
        /// </summary>
        public override bool HandleBackButton()
        {
            if (actionStateMachine.HandleBackButton() == false)
            {
                TalroraManagers.PopupManager.Queue.Push("generic", (popup) => {
                    UnityEngine.Application.Quit();
                }, null, new PropertyContainer("numButtons", 2, "titleText", Talrora.Utils.LocalizationUtils.Get("quit-confirm-title"), "bodyText", Talrora.Utils.LocalizationUtils.Get("quit-confirm-body"), "button1Text", Talrora.Utils.LocalizationUtils.Get("cta-yes"), "button2Text", Talrora.Utils.LocalizationUtils.Get("cta-no")), string.Empty);
            }
			
			return true;
		}

        #region Overrides
        /// <summary>
        /// The state patrol tool runs before base init with the registered world model and again
        /// afterwards with no parameters; world trains and player attributes are then set up before
        /// the intro actions are queued on the action state machine.
        /// </summary>
        protected override void InitializeWorld()
        {
            SessionProfiler.RecordSample(string.Empty);

            AnalyticsManager.TrackEvent(new ItemLoadStartTracking("initworld", -1));

            Talrora.DataModel.WorldModel worldModel = TalroraManagers.WorldManager.GetRegisteredWorld(worldInstanceId);

            var stateDataParams = new Dictionary<string, object>{
                { "world-model", worldModel }
            };

            TalroraManagers.StatePatrolToolManager.Instance.Run(TalroraDataModel.StatePatrolToolCommandDef.RunLocations.BeforeWorldInit, stateDataParams);

            base.InitializeWorld();
            TalroraManagers.StatePatrolToolManager.Instance.Run(TalroraDataModel.StatePatrolToolCommandDef.RunLocations.AfterWorldInit);
            TalroraManagers.WorldTrainsManager.Instance.Init();

            TalroraManagers.WorldManager.UpdatePlayerAttributes();

            // IntroPrepAction is pushed first; IntroAction replaces it immediately unless waiting
            // for a cutscene event, in which case the transition-finished event later chooses
            // between intro and idle.
            actionStateMachine.PushState(new IntroPrepAction(), null);
			
			// A missing key counts as false; a present value must be a bool, or the cast throws.
			if(!stateData.ContainsKey("waitForCutsceneEvent") || !(bool)stateData["waitForCutsceneEvent"])
			{
				actionStateMachine.ChangeState(new IntroAction(), null, true);
			}

            AnalyticsManager.TrackEvent(new ItemLoadEndTracking("initworld"));
            // Two empty-label profiler samples bracket world initialization before the profiling
            // session is ended.
            SessionProfiler.RecordSample(string.Empty);
            SessionProfiler.End();
            Debug.Log("Cell Model Count : " + TalroraDataModel.CellModel.CellModelCount);
        }
        #endregion
    }
}
