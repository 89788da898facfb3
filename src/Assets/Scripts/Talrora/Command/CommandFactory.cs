/*
 * Turns a command type string from data into a configured command object. Each public constant is
 * one accepted type string, and the private map ties each mapped string to the concrete class to
 * build. Create looks the string up, builds that class by reflection through its parameterless
 * constructor, then hands it the chain action, data dictionary, completion callback and identifier
 * before returning it unstarted; starting it is left to the caller. Unknown strings are logged and
 * yield null rather than an exception. CommandMap exposes the same map for code that needs to list
 * or check the known types.
 */
using System;
using System.Collections.Generic;
using gs;
using gs.log;
using Talrora.GameStates.World.Actions;
using Talrora.Utils;

namespace Talrora.Command {
    /// <summary>
    /// Static only, so the map and logger exist once and are built before the first call that reads
    /// them; every Create call shares them.
    /// </summary>
    public static class CommandFactory {
        /// <summary>
        /// Every constant's value equals its own name except SHOW_ARROW_AND_SPEECH_BUBBLE. Matching
        /// in Create is exact and case-sensitive, so "add_inventory_item" would not be found even
        /// though "ADD_INVENTORY_ITEM" is.
        /// </summary>
        public const string ADD_INVENTORY_ITEM = "ADD_INVENTORY_ITEM";
        public const string ASSIGN_CHARACTER_TO_MARKER = "ASSIGN_CHARACTER_TO_MARKER";
        public const string BLACKLIST_TOUCHES_BY_OBJECT_ID = "BLACKLIST_TOUCHES_BY_OBJECT_ID";
        public const string CAMERA_FOCUS_ON_BUILDING = "CAMERA_FOCUS_ON_BUILDING";
        public const string CAMERA_FOCUS_ON_N_BUILDINGS = "CAMERA_FOCUS_ON_N_BUILDINGS";
        public const string CAMERA_FOCUS_ON_CHARACTER = "CAMERA_FOCUS_ON_CHARACTER";
        public const string CAMERA_FOLLOW_CHARACTER = "CAMERA_FOLLOW_CHARACTER";
        public const string CAMERA_FOCUS_ON_MARKER = "CAMERA_FOCUS_ON_MARKER";
        public const string CAMERA_STOP_FOLLOW = "CAMERA_STOP_FOLLOW";
        public const string CHANGE_CITY_NAME = "CHANGE_CITY_NAME";
        public const string CHECK_CRM_TRIGGER = "CHECK_CRM_TRIGGER";
        public const string CONSUME_INVENTORY_ITEM = "CONSUME_INVENTORY_ITEM";
        public const string CREATE_CHARACTER = "CREATE_CHARACTER";
        public const string CREATE_PLACEABLE_SPAWNER = "CREATE_PLACEABLE_SPAWNER";
        public const string DESTROY_CHARACTER = "DESTROY_CHARACTER";
        public const string DESTROY_PLACEABLE = "DESTROY_PLACEABLE";
        public const string DESTROY_PLACEABLE_SPAWNER = "DESTROY_PLACEABLE_SPAWNER";
        public const string DISABLE_ALL_TOUCHES = "DISABLE_ALL_TOUCHES";
        public const string DISABLE_HUD = "DISABLE_HUD";
        public const string DISABLE_HUD_BUTTONS = "DISABLE_HUD_BUTTONS";
        public const string DISABLE_PLACEABLE_SHOP_BUTTON = "DISABLE_PLACEABLE_SHOP_BUTTON";
        public const string ENABLE_ALL_TOUCHES = "ENABLE_ALL_TOUCHES";
        public const string ENABLE_QUEST_STATUS = "ENABLE_QUEST_STATUS";
        public const string ENABLE_HUD = "ENABLE_HUD";
        public const string ENABLE_HUD_BUTTONS = "ENABLE_HUD_BUTTONS";
        public const string ENABLE_PLACEABLE_SHOP_BUTTON = "ENABLE_PLACEABLE_SHOP_BUTTON";
        public const string FORCE_CLEAN_BUILDING = "FORCE_CLEAN_BUILDING";
        public const string FORCE_CLEAR_DEBRIS = "FORCE_CLEAR_DEBRIS";
        public const string GET_KAPPY_OFF_TRAIN = "GET_KAPPY_OFF_TRAIN";
        public const string DISABLE_QUEST_LOG = "DISABLE_QUEST_LOG";
        public const string LOG = "LOG";
        public const string PLAY_CHARACTER_ANIMATION = "PLAY_CHARACTER_ANIMATION";
        public const string PLACE_BUILDING_IN_WORLD = "PLACE_BUILDING_IN_WORLD";
        public const string PLACE_CHARACTERS_BUILDING_IN_WORLD = "PLACE_CHARACTERS_BUILDING_IN_WORLD";
        public const string PLACE_TRAIN_OFF_SCREEN = "PLACE_TRAIN_OFF_SCREEN";
        public const string PUT_KAPPY_ON_TRAIN = "PUT_KAPPY_ON_TRAIN";
        public const string PRODUCTION_FTUE = "PRODUCTION_FTUE";
        public const string REENABLE_QUEST_LOG = "REENABLE_QUEST_LOG";
        public const string SHOW_REVIEW_PROMPT = "SHOW_REVIEW_PROMPT";
        public const string SPAWN_PLACEABLE = "SPAWN_PLACEABLE";
        public const string SET_BUILDING_STATE = "SET_BUILDING_STATE";
        public const string SET_CHARACTER_ANIM_TRIGGER = "SET_CHARACTER_ANIM_TRIGGER";
        public const string SET_CHARACTER_STATE = "SET_CHARACTER_STATE";
        public const string SET_HUD_REGION_ACTIVE = "SET_HUD_REGION_ACTIVE";
        public const string SHOW_BOUNCING_ARROW = "SHOW_BOUNCING_ARROW";
        /// <summary>
        /// The value is the longer SHOW_BOUNCING_ARROW_AND_NARRATIVE_SPEECH_BUBBLE, not the
        /// constant's name, so command data must carry that longer string to reach
        /// ShowBouncingArrowAndNarrativeSpeechBubbleCommand.
        /// </summary>
        public const string SHOW_ARROW_AND_SPEECH_BUBBLE = "SHOW_BOUNCING_ARROW_AND_NARRATIVE_SPEECH_BUBBLE";
        public const string SHOW_NARRATIVE_SPEECH_BUBBLE = "SHOW_NARRATIVE_SPEECH_BUBBLE";
        public const string SHOW_QUEST_MENU = "SHOW_QUEST_MENU";
        public const string SHOW_QUEST_TOASTER = "SHOW_QUEST_TOASTER";
        public const string SHOW_UI_SPACE_CHARACTER_DIALOG = "SHOW_UI_SPACE_CHARACTER_DIALOG";
        public const string SHOW_WORLD_SPACE_CHARACTER_DIALOG = "SHOW_WORLD_SPACE_CHARACTER_DIALOG";
        public const string SKIP_INTRO = "SKIP_INTRO";
        public const string SPAWN_DEBRIS = "SPAWN_DEBRIS";
        public const string SPAWN_LOCKBOX = "SPAWN_LOCKBOX";
        public const string SWAP_PLACEABLE = "SWAP_PLACEABLE";
        public const string SWITCH_CAMERA = "SWITCH_CAMERA";
        public const string TELEPORT_CHARACTER_IN = "TELEPORT_CHARACTER_IN";
        public const string TELEPORT_CHARACTER_OUT = "TELEPORT_CHARACTER_OUT";
        public const string UNLOCK_TRAIN = "UNLOCK_TRAIN";
        public const string WAIT = "WAIT";
        public const string WAIT_FOR_ANIMATION_STATE = "WAIT_FOR_ANIMATION_STATE";
        public const string WHITELIST_TOUCHES_BY_OBJECT_ID = "WHITELIST_TOUCHES_BY_OBJECT_ID";
        public const string WHITELIST_QUEST_LOG_ENTRY = "WHITELIST_QUEST_LOG_ENTRY";
        public const string FORCE_TOUCH_BUILDING = "FORCE_TOUCH_BUILDING";
        public const string SHOW_FTUE_VIDEO = "SHOW_FTUE_VIDEO";

        public const string FTUE_TIMED_ORDERS_RESET = "FTUE_TIMED_ORDERS_RESET";
        public const string FTUE_TIMED_ORDERS_CLICK_BUILDING = "FTUE_TIMED_ORDERS_CLICK_BUILDING";
        public const string FTUE_TIMED_ORDERS_CLICK_BAY_BUTTON = "FTUE_TIMED_ORDERS_CLICK_BAY_BUTTON";
        public const string FTUE_TIMED_ORDERS_CLICK_TRUCK_CARGO = "FTUE_TIMED_ORDERS_CLICK_TRUCK_CARGO";
        public const string FTUE_TIMED_ORDERS_CLICK_LOADING_PANEL = "FTUE_TIMED_ORDERS_CLICK_LOADING_PANEL";
        public const string FTUE_TIMED_ORDERS_COMPLETE_ORDER = "FTUE_TIMED_ORDERS_COMPLETE_ORDER";

        public const string FTUE_UNTIMED_ORDERS_RESET = "FTUE_UNTIMED_ORDERS_RESET";
        public const string FTUE_UNTIMED_ORDERS_CLICK_WORLD_TRAIN = "FTUE_UNTIMED_ORDERS_CLICK_WORLD_TRAIN";
        public const string FTUE_UNTIMED_ORDERS_CLICK_LOADING_PANEL = "FTUE_UNTIMED_ORDERS_CLICK_LOADING_PANEL";
    
        public const string FTUE_FARM_CONFIGURE = "FTUE_FARM_CONFIGURE";
        public const string FTUE_FARM_SHOW_ARROW_AND_DIALOG = "FTUE_FARM_SHOW_ARROW_AND_DIALOG";
        public const string FTUE_FARM_FORCE_HARVEST_CROPS = "FTUE_FARM_FORCE_HARVEST_CROPS";
        public const string FTUE_FARM_FORCE_PLANT_CROPS = "FTUE_FARM_FORCE_PLANT_CROPS";
        public const string FTUE_FARM_FORCE_RUSH_CROP = "FTUE_FARM_FORCE_RUSH_CROP";
        public const string FTUE_FARM_PLANT_CROP = "FTUE_FARM_PLANT_CROP";
        public const string FTUE_FORCE_CLEAN_BUILDING = "FTUE_FORCE_CLEAN_BUILDING";
        public const string FTUE_PLACE_CHARACTERS_BUILDING_IN_WORLD = "FTUE_PLACE_CHARACTERS_BUILDING_IN_WORLD";
        public const string FTUE_FORCE_RUSH_BUILDING_CONSTRUCTION = "FTUE_FORCE_RUSH_BUILDING_CONSTRUCTION";
        public const string SET_ACTION_TRACKER_IF_BUILDING_STATE = "SET_ACTION_TRACKER_IF_BUILDING_STATE";

        /// <summary>
        /// Keyed by the constants above with the default ordinal, case-sensitive comparer. The
        /// collection initializer calls Add for each pair, so a repeated key would throw while the
        /// class is initialized and make every later use of CommandFactory fail. Each value must be
        /// a class deriving from BaseCommand with a public parameterless constructor, because
        /// Create instantiates it with Activator.CreateInstance and casts the result to
        /// BaseCommand; otherwise that call or the cast throws.
        /// </summary>
        private static readonly Dictionary<string, Type> commandMap = new Dictionary<string, Type> {
            {ADD_INVENTORY_ITEM, typeof(AddInventoryItemCommand)},
            {ASSIGN_CHARACTER_TO_MARKER, typeof(AssignCharacterToMarkerCommand)},
            {BLACKLIST_TOUCHES_BY_OBJECT_ID, typeof(BlacklistTouchesByObjectId)},
            {CAMERA_FOCUS_ON_BUILDING, typeof(CameraFocusOnBuildingCommand)},
            {CAMERA_FOCUS_ON_N_BUILDINGS, typeof(CameraFocusOnNBuildingsCommand)},
            {CAMERA_FOCUS_ON_CHARACTER, typeof(CameraFocusOnCharacterCommand)},
            {CAMERA_FOLLOW_CHARACTER, typeof(CameraFollowCharacterCommand)},
            {CAMERA_FOCUS_ON_MARKER, typeof(CameraFocusOnMarkerCommand)},
            {CAMERA_STOP_FOLLOW, typeof(CameraStopFollowCommand)},
            {CHANGE_CITY_NAME, typeof(ChangeCityNameCommand)},
            {CHECK_CRM_TRIGGER, typeof(CheckCRMTriggerCommand)},
            {CONSUME_INVENTORY_ITEM, typeof(ConsumeInventoryItemCommand)},
            {CREATE_CHARACTER, typeof(CreateCharacterCommand)},
            {CREATE_PLACEABLE_SPAWNER, typeof(CreatePlaceableSpawnerCommand)},
            {DESTROY_CHARACTER, typeof(DestroyCharacterCommand)},
            {DESTROY_PLACEABLE, typeof(DestroyPlaceableCommand)},
            {DESTROY_PLACEABLE_SPAWNER, typeof(DestroyPlaceableSpawnerCommand)},
            {DISABLE_ALL_TOUCHES, typeof(DisableAllTouchesCommand)},
            {DISABLE_HUD, typeof(DisableUICommand)},
            {DISABLE_HUD_BUTTONS, typeof(DisableHUDButtonsCommand)},
            {DISABLE_PLACEABLE_SHOP_BUTTON, typeof(DisablePlaceableShopButton)},
            {DISABLE_QUEST_LOG, typeof(DisableQuestLogCommand)},
            {ENABLE_ALL_TOUCHES, typeof(EnableAllTouchesCommand)},
            {ENABLE_QUEST_STATUS, typeof(ShowQuestLogEntry)},
            {ENABLE_HUD, typeof(EnableUICommand)},
            {ENABLE_HUD_BUTTONS, typeof(EnableHUDButtonsCommand)},
            {ENABLE_PLACEABLE_SHOP_BUTTON, typeof(EnablePlaceableShopButton)},
            {SET_ACTION_TRACKER_IF_BUILDING_STATE, typeof(SetActionTrackerIfBuildingState)},
            {FORCE_CLEAR_DEBRIS, typeof(ForceClearDebrisCommand)},
            {GET_KAPPY_OFF_TRAIN, typeof(GetKappyOffTrainCommand)},
            {LOG, typeof(LogCommand)},
            {PLAY_CHARACTER_ANIMATION, typeof(PlayCharacterAnimationCommand)},
            {PLACE_BUILDING_IN_WORLD, typeof(PlaceBuildingInWorldCommand)},
            {PLACE_CHARACTERS_BUILDING_IN_WORLD, typeof(PlaceCharactersBuildingInWorldCommand)},
            {PLACE_TRAIN_OFF_SCREEN, typeof(PlaceTrainOffScreenCommand)},
            {PRODUCTION_FTUE, typeof(ProductionFTUECommand)},
            {PUT_KAPPY_ON_TRAIN, typeof(PutKappyOnTrainCommand)},
            {REENABLE_QUEST_LOG, typeof(ReenableQuestLogCommand)},
            {SHOW_REVIEW_PROMPT, typeof(ReviewPromptCommand)},
            {SPAWN_PLACEABLE, typeof(SpawnPlaceableCommand)},
            {SET_BUILDING_STATE, typeof(SetBuildingStateCommand)},
            {SET_CHARACTER_ANIM_TRIGGER, typeof(SetCharacterAnimTrigger)},
            {SET_CHARACTER_STATE, typeof(SetCharacterStateCommand)},
            {SET_HUD_REGION_ACTIVE, typeof(SetHudRegionActiveCommand)},
            {SHOW_BOUNCING_ARROW, typeof(ShowBouncingArrowCommand)},
            {SHOW_ARROW_AND_SPEECH_BUBBLE, typeof(ShowBouncingArrowAndNarrativeSpeechBubbleCommand)},
            {SHOW_NARRATIVE_SPEECH_BUBBLE, typeof(ShowNarrativeSpeechBubbleCommand)},
            {SHOW_QUEST_MENU, typeof(ShowQuestMenu)},
            {SHOW_QUEST_TOASTER, typeof(ShowQuestToaster)},
            {SHOW_UI_SPACE_CHARACTER_DIALOG, typeof(ShowUISpaceCharacterDialogCommand)},
            {SHOW_WORLD_SPACE_CHARACTER_DIALOG, typeof(ShowWorldSpaceCharacterDialogCommand)},
            {SKIP_INTRO, typeof(SkipIntroCommand)},
            {SPAWN_DEBRIS, typeof(SpawnDebrisCommand)},
            {SPAWN_LOCKBOX, typeof(SpawnLockboxCommand)},
            {SWAP_PLACEABLE, typeof(SwapPlaceableCommand)},
            {SWITCH_CAMERA, typeof(SwitchCameraCommand)},
            {TELEPORT_CHARACTER_IN, typeof(TeleportCharacterInCommand)},
            {TELEPORT_CHARACTER_OUT, typeof(TeleportCharacterOutCommand)},
            {UNLOCK_TRAIN, typeof(UnlockTrainCommand)},
            {WAIT, typeof(WaitCommand)},
            {WAIT_FOR_ANIMATION_STATE, typeof(WaitForAnimationStateCommand)},
            {WHITELIST_TOUCHES_BY_OBJECT_ID, typeof(WhitelistTouchesByObjectId)},
            {WHITELIST_QUEST_LOG_ENTRY, typeof(WhitelistQuestLogEntry)},
            {FORCE_TOUCH_BUILDING, typeof(ForceTouchBuildingCommand)},
            {SHOW_FTUE_VIDEO, typeof(FtueVideoModalCommand)},

            {FTUE_TIMED_ORDERS_RESET, typeof(FtueTimedOrdersResetCommand)},
            {FTUE_TIMED_ORDERS_CLICK_BUILDING, typeof(FtueTimedOrdersClickBuildingCommand)},
            {FTUE_TIMED_ORDERS_CLICK_BAY_BUTTON, typeof(FtueTimedOrdersClickBayButtonCommand)},
            {FTUE_TIMED_ORDERS_CLICK_TRUCK_CARGO, typeof(FtueTimedOrdersClickTruckCargoCommand)},
            {FTUE_TIMED_ORDERS_CLICK_LOADING_PANEL, typeof(FtueTimedOrdersClickLoadingPanelCommand)},
            {FTUE_TIMED_ORDERS_COMPLETE_ORDER, typeof(FtueTimedOrdersCompleteOrderCommand)},

            {FTUE_UNTIMED_ORDERS_RESET, typeof(FtueUntimedOrdersResetCommand)},
            {FTUE_UNTIMED_ORDERS_CLICK_WORLD_TRAIN, typeof(FtueUntimedOrdersClickWorldTrainCommand)},
            {FTUE_UNTIMED_ORDERS_CLICK_LOADING_PANEL, typeof(FtueUntimedOrdersClickLoadingPanelCommand)},
            
            {FTUE_FARM_CONFIGURE, typeof(FtueFarmConfigureCommand)},
            {FTUE_FARM_SHOW_ARROW_AND_DIALOG, typeof(FtueFarmShowArrowAndDialog)},
            {FTUE_FARM_FORCE_HARVEST_CROPS, typeof(FtueFarmForceHarvestCommand)},
            {FTUE_FARM_FORCE_PLANT_CROPS, typeof(FtueFarmForcePlantCommand)},
            {FTUE_FARM_FORCE_RUSH_CROP, typeof(FtueFarmForceRushCommand)},
            {FTUE_FARM_PLANT_CROP, typeof(FtueFarmPlantCrop)},
            {FTUE_FORCE_CLEAN_BUILDING, typeof(FtueForceCleanBuildingCommand)},
            {FTUE_PLACE_CHARACTERS_BUILDING_IN_WORLD, typeof(FtuePlaceCharactersBuildingInWorldCommand)},
            {FTUE_FORCE_RUSH_BUILDING_CONSTRUCTION, typeof(FtueForceRushBuildingConstructionCommand)},
        };

        /// <summary>
        /// Shared by every Create call; the only thing it reports here is an unknown command type.
        /// </summary>
        private static readonly Logger logger = LoggerFactory.GetLogger<Talrora.Utils.DefaultLogger>();

        /// <summary>
        /// Only commandType is validated; uniqueIdentifier, data, action and completeCallback are
        /// stored on the command unchanged and are not checked for null. For example,
        /// Create("WAIT", "step-3", data, action, cb) returns a new WaitCommand holding those four
        /// values, while Create("WAITT", ...) logs an error and returns null, so callers must
        /// handle a null return.
        /// </summary>
        public static BaseCommand Create(string commandType, string uniqueIdentifier, Dictionary<string, object> data,
            CommandChainExecutionAction action, Action<BaseCommand> completeCallback) {
            // A null commandType makes ContainsKey throw ArgumentNullException instead of reaching
            // this log-and-return path; an empty or unlisted string logs the error and returns
            // null.
            if (!commandMap.ContainsKey(commandType)) {
                logger.Error("Command not found {0}", commandType);
                return null;
            }

            // A new instance on every call, so two commands built from the same type string never
            // share instance state. The constructor runs before Data and the other properties are
            // assigned, so command classes read their data in Start, not in their constructor.
            BaseCommand command = (BaseCommand) Activator.CreateInstance(commandMap[commandType]);
            // All four properties are set before the command is returned, so by the time a caller
            // starts it, Start can read Data and report back through CompleteCallback.
            command.Action = action;
            command.Data = data;
            command.CompleteCallback = completeCallback;
            command.UniqueIdentifier = uniqueIdentifier;
            return command;
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so entries added or removed through it change
        /// what later Create calls accept.
        /// </summary>
        public static Dictionary<string, Type> CommandMap {
            get { return commandMap; }
        }
    }
}
