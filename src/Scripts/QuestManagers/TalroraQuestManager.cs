/*
 * Coordinates quest progress on top of the gs quest manager. LoadDefs reads quest definitions from
 * config into a map and links epic quests into a doubly linked chain by their unlock requirement,
 * then reorders and prunes that chain. Begin hooks state-change events and a LateUpdate handler.
 * Each state change queues that phase's command data; the handler runs check passes,
 * auto-activates available quests and passes sorted command chains to the world state's action
 * queue. Fast-forward methods complete quests through nested asynchronous callbacks while command
 * queueing is paused. LoadDefs must run before Begin, and End and Dispose undo them.
 */
using System.Linq;
using Talrora.DataModel;
using Talrora.Tracking;
using UnityEngine;
using Talrora.GameStates;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Actions;
using Talrora.Command;
using Talrora.DataModel.Buildings;

namespace Talrora.Managers {
    public static class TalroraQuestManager {
        /// <summary>
        /// Re-raised at the end of OnQuestStateChangedInternal with the sender and args it
        /// received. When TryMarkQuestAsComplete forces a completion, the sender is null.
        /// </summary>
        public static event System.EventHandler OnQuestStateChanged;
        /// <summary>
        /// Raised after every RunChecksInternal pass, so one LateUpdate can raise it several times
        /// when state changes make the pass repeat.
        /// </summary>
        public static event System.Action OnChecksRun;

        /// <summary>
        /// Same string as PHASE_KEYS[2]. It is used wherever command data for the in-progress phase
        /// is looked up by name.
        /// </summary>
        public const string COMMAND_PHASE_IN_PROGRESS = "inprogress";

        /// <summary>
        /// Keys written into each quest's state dictionary beside its "state" value. start_ts holds
        /// the activation time in milliseconds as a double. activated is read by the fast-forward
        /// path to decide whether the opening phases still need running.
        /// </summary>
        public const string START_TIMESTAMP_KEY = "start_ts";
        public const string ACTIVATED_KEY = "activated";
        public const string ENTRY_VISIBILITY_OVERRIDE_KEY = "entry_visibility_override";
        public const string PROGRESS_KEY = "progress";
        public const string REPLAY_COMMAND_KEY = "replay";

        /// <summary>
        /// Indexed by the numeric quest state, so the state picks which CommandsMap entry runs:
        /// state 2 selects "inprogress" and state 4 selects "completed". Index 6 has no matching
        /// private constant here.
        /// </summary>
        public static readonly string[] PHASE_KEYS = new string[]{
            "locked",
            "available",
            "inprogress",
            "abletocomplete",
            "completed",
            "rewardsgranted",
            "expired"
        };

        /// <summary>
        /// Marks quests kept out of processing by WhitelistEpicQuestProcessing. It lies outside
        /// PHASE_KEYS, so AddToPendingCommandChain logs an error instead of queueing commands for
        /// it. IsQuestLocked still counts it as locked.
        /// </summary>
        public const int QUEST_STATE_UNPROCESSABLE = -1;

        /// <summary>
        /// Each value equals the index of its phase name in PHASE_KEYS. IsQuestCompleted tests for
        /// at least STATE_REWARDS_GRANTED, so a quest in STATE_COMPLETE still reads as not
        /// completed until MarkQuestAsRewardsGranted runs.
        /// </summary>
        private const int STATE_LOCKED = 0;
        private const int STATE_AVAILABLE = 1;
        private const int STATE_IN_PROGRESS = 2;
        private const int STATE_ABLE_TO_COMPLETE = 3;
        private const int STATE_COMPLETE = 4;
        private const int STATE_REWARDS_GRANTED = 5;

        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger("Talrora.Managers.TalroraQuestManager");

        /// <summary>
        /// Assigned in LoadDefs and cleared in Dispose. Most members dereference it without a
        /// check, so LoadDefs has to run before any query.
        /// </summary>
        private static gs.quest.DefaultQuestManager questManager;
        /// <summary>
        /// Built lazily by GetActiveEpicQuestModel from the first incomplete epic at the time of
        /// the first call. End disposes it, and the next call builds a fresh one.
        /// </summary>
        private static Talrora.DataModel.ActiveEpicQuestModel activeEpicQuestModel;

        /// <summary>
        /// Holds only epic and sub quest defs. Ids with another model type are logged and left out,
        /// so GetQuestDef returns null for them.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, Talrora.DataModel.BaseQuestDef> questDefMap = new System.Collections.Generic.Dictionary<string, Talrora.DataModel.BaseQuestDef>();
        /// <summary>
        /// Filled by AddToPendingCommandChain, then sorted and emptied by
        /// QueuePendingCommandChainActions. Entries wait here while the world state is absent or
        /// command chains are paused.
        /// </summary>
        private static System.Collections.Generic.List<Core.PropertyContainer> pendingCommandChains = new System.Collections.Generic.List<Core.PropertyContainer>();
        /// <summary>
        /// Holds a "questId.stateIndex" string for every chain queued. It is emptied only in End,
        /// so between Begin and End each quest phase is queued at most once, even if the quest
        /// re-enters that state.
        /// </summary>
        private static System.Collections.Generic.HashSet<string> uniqueQueuedCommandChains = new System.Collections.Generic.HashSet<string>();
        /// <summary>
        /// Ids whose state changed during this session. AddReplayableCommands skips them because
        /// their phase commands were already queued by the change itself.
        /// </summary>
        private static System.Collections.Generic.HashSet<string> updatedQuests = new System.Collections.Generic.HashSet<string>();

        /// <summary>
        /// Cleared by FastForwardThroughEpicQuest so that pending chains accumulate instead of
        /// being queued while quests are completed automatically. It is set again when the
        /// fast-forward finishes or fails, or through RunCommandChains.
        /// </summary>
        private static bool runCommandChains = true;
        /// <summary>
        /// runChecks requests a pass on the next LateUpdate. runningChecks stops a nested call from
        /// starting a second pass. rerunChecks makes an active pass run again after a state change.
        /// </summary>
        private static bool runChecks = true;
        private static bool runningChecks = false;
        private static bool rerunChecks = false;

        public const float RUN_CHECKS_DELAY = 500f / 1000f;

        /// <summary>
        /// Set once ReorderEpicQuestList moves any quest. After that, the chain order no longer
        /// follows unlock requirements, so ForceCompleteEpicQuest skips its unlock check.
        /// </summary>
        private static bool epicQuestsReordered = false;

        /// <summary>
        /// Head of the chain built by LoadDefs. RebuildEpicQuestRoot can move it forward past
        /// completed epics.
        /// </summary>
        private static Talrora.DataModel.EpicQuestDef epicQuestChainRoot = null;
        public static Talrora.DataModel.EpicQuestDef EpicQuestChainRoot => epicQuestChainRoot;

        /// <summary>
        /// Rebuilds everything from config. It clears the map and chain, creates one def per valid
        /// quest entry, then links each epic to the epic named by its first unlock requirement.
        /// Afterwards the chain is reordered around the epic now in progress, completed epics are
        /// unlinked, and the root is moved past them.
        /// </summary>
        public static void LoadDefs() {
            // The cast throws InvalidCastException if the API returns another quest manager type.
            // The class relies on DefaultQuestManager members such as IsDirty, Update and
            // SessionStore.
            questManager = (gs.quest.DefaultQuestManager)gs.GS.Api.QuestManager;
            questDefMap.Clear();
            epicQuestChainRoot = null;

            var epicQuestList = new System.Collections.Generic.List<Talrora.DataModel.EpicQuestDef>();

            // Data.Get is used here rather than Opt, so the "__gs.quests" entry must exist in
            // config.
            var questDict = gs.data.Data.Get<System.Collections.Generic.IDictionary<string, object>>(TalroraDataManager.Config, "__gs.quests");
            foreach (var questId in questDict.Keys) {
                var questData = gs.data.Data.Opt<System.Collections.Generic.IDictionary<string, object>>(questDict, questId, null);
                // Entries whose value is not a dictionary come back as null from Opt and are
                // skipped with an error.
                if (questData == null) {
                    logger.Error("Quest with key '{0}' is malformed!", questId);
                    continue;
                }

                string questModelType = gs.data.Data.Opt<string>(questData, "questmodeltype", null);
                Talrora.DataModel.BaseQuestDef baseQuestDef;
                // Only "epic" and "sub" are accepted. Epics also go to a temporary list for the
                // linking pass below.
                if (questModelType == "epic") {
                    baseQuestDef = new Talrora.DataModel.EpicQuestDef(questId);
                    epicQuestList.Add(baseQuestDef as Talrora.DataModel.EpicQuestDef);
                } else if (questModelType == "sub") {
                    baseQuestDef = new Talrora.DataModel.SubQuestDef(questId);
                } else {
                    logger.Error("Quest with key '{0}' has unsupported quest model type '{1}'!", questId, questModelType);
                    continue;
                }

                // Keys come from one dictionary and the map was cleared above, so Add cannot meet
                // a duplicate here.
                questDefMap.Add(questId, baseQuestDef);
            }

            // Setup the quest chain linkage
            foreach (var epicQuestDef in epicQuestList) {
                // Each epic points back to the quest that unlocks it, and the linking below builds
                // the forward direction from that.
                var unlockQuestIds = epicQuestDef.UnlockRequirement.RequirementQuestIds;

                // Check if this EpicQuestDef is the root
                if (unlockQuestIds == null || unlockQuestIds.Count == 0) {
                    // An epic with no unlock requirement becomes the root. If several qualify, the
                    // last one in iteration order wins.
                    epicQuestChainRoot = epicQuestDef;
                    continue;
                }

                // NOTE: We're expecting exactly 1 unlock quest per EpicQuestDef
                string unlockQuestId = unlockQuestIds[0];
                // Only the first id is used; the rest are logged and ignored.
                if (unlockQuestIds.Count > 1) {
                    logger.Error("EpicQuestDef with id '{0}' has more than one unlock quest requirement!", epicQuestDef.Id);
                }

                // Returns null both for an unknown id and for a sub quest id, because the type
                // test fails. Either way, this epic is left unlinked.
                var unlockQuestDef = GetQuestDef<Talrora.DataModel.EpicQuestDef>(unlockQuestId);
                if (unlockQuestDef == null) {
                    logger.Error("EpicQuestDef with id '{0}' has quest unlock requirement with invalid quest id '{1}'!", epicQuestDef.Id, unlockQuestId);
                    continue;
                }

                // Links both ways: if epic B is unlocked by A, then A.Next is B and B.Prev is A.
                // When two epics name the same unlock quest, the second one processed replaces the
                // first as A.Next.
                epicQuestDef.Prev = unlockQuestDef;
                unlockQuestDef.Next = epicQuestDef;
            }
            // The list only served the linking pass; the chain is now reachable through
            // epicQuestChainRoot.
            epicQuestList.Clear();
            epicQuestList = null;

            // Order matters here. The reorder reads the states of epics ahead of the one in
            // progress. The prune and root rebuild that follow then unlink completed epics and
            // move the root past them.
            ReorderEpicQuestList();

            // Check and prune what we can of the current chain
            PruneCompletedEpicQuests(epicQuestChainRoot);

            // We need to verify the epicQuestChainRoot one more time here
            RebuildEpicQuestRoot(epicQuestChainRoot);
        }

        /// <summary>
        /// Finds the first epic in progress or able to complete, and gathers the locked or
        /// available epics in front of it. Those without ForceExecute are completed on the spot
        /// through the bypass. The others are moved behind the active epic in their original order,
        /// so they run after it.
        /// </summary>
        private static void ReorderEpicQuestList() {

            if (epicQuestChainRoot == null) {
                return;
            }

            // Without an active epic there is nothing to reorder around, so the chain is left as
            // linked.
            var currentActiveQuestDef = FindActiveInProgressAbleToCompleteEpicQuestDef(epicQuestChainRoot);
            if (currentActiveQuestDef == null) {
                return;
            }

            System.Collections.Generic.List<Talrora.DataModel.EpicQuestDef> questsForReorder = null;
            // The list stays null when no locked or available epic sits ahead of the active one.
            GetEpicQuestsForReorder(epicQuestChainRoot, currentActiveQuestDef, ref questsForReorder);

            if (questsForReorder == null) {
                return;
            }

            Talrora.DataModel.EpicQuestDef previousEpicQuestDef = null;
            foreach (var q in questsForReorder) {
                if (!q.ForceExecute) {
                    ForceCompleteEpicQuestBypass(q);
                    continue;
                }

                // Example: chain A, B, C, where A and B are force-execute and C is in progress. A
                // is inserted after C, then B after A, giving C, A, B from that point on.
                if (previousEpicQuestDef == null) {
                    currentActiveQuestDef.InsertNodeAfter(q);
                } else {
                    previousEpicQuestDef.InsertNodeAfter(q);
                }

                // Set only when a node is actually moved; bypassed quests do not set it.
                epicQuestsReordered = true;
                previousEpicQuestDef = q;
            }
        }

        /// <summary>
        /// Recurses from root until it reaches the active epic or the end, collecting matching
        /// nodes in chain order. IsQuestLocked also matches state -1. The list is created on the
        /// first match, so callers can test it for null.
        /// </summary>
        private static void GetEpicQuestsForReorder(Talrora.DataModel.EpicQuestDef root, Talrora.DataModel.EpicQuestDef currentActiveQuestDef, ref System.Collections.Generic.List<Talrora.DataModel.EpicQuestDef> questsForReorder) {
            if (root == null || root == currentActiveQuestDef) {
                return;
            }

            // Collect the locked and available quests ahead of the current one
            // 0 = locked, 1 = available
            if (IsQuestLocked(root.Id) || IsQuestAvailable(root.Id)) {
                if (questsForReorder == null) {
                    questsForReorder = new System.Collections.Generic.List<Talrora.DataModel.EpicQuestDef>();
                }

                questsForReorder.Add(root);
            }

            GetEpicQuestsForReorder(root.Next, currentActiveQuestDef, ref questsForReorder);
        }

        /// <summary>
        /// Unlinks each completed epic from its neighbours. The removed node keeps its own Prev and
        /// Next, so the recursion can still step from it to the next node. When the root itself is
        /// completed, only its successor's Prev is cleared, and epicQuestChainRoot still points at
        /// the old node.
        /// </summary>
        private static void PruneCompletedEpicQuests(Talrora.DataModel.EpicQuestDef root) {
            if (root == null) {
                return;
            }

            if (IsQuestCompleted(root.Id)) {
                if (root.Prev != null) {
                    root.Prev.Next = root.Next;
                }

                if (root.Next != null) {
                    root.Next.Prev = root.Prev;
                }
            }

            PruneCompletedEpicQuests(root.Next);
        }

        /// <summary>
        /// Walks forward from root and makes the Prev of the first node that has one the new root.
        /// Trace for A, B, C, D with A and B completed: pruning leaves B.Prev and C.Prev null and
        /// D.Prev as C. The walk passes A, B and C, stops at D, and makes C the root. If no node
        /// has a Prev, the root is unchanged.
        /// </summary>
        private static void RebuildEpicQuestRoot(Talrora.DataModel.EpicQuestDef root) {
            if (root == null) {
                return;
            }

            if (root.Prev != null) {
                epicQuestChainRoot = root.Prev;
                return;
            }

            RebuildEpicQuestRoot(root.Next);
        }

        /// <summary>
        /// Debug aid that logs every id from root to the tail in chain order.
        /// </summary>
        public static void PrintEpicQuestChain(Talrora.DataModel.EpicQuestDef root) {
            if (root != null) {
                Debug.LogFormat("<color=orange>EpicQuestDef '{0}'</color>", root.Id);
                PrintEpicQuestChain(root.Next);
            }
        }

        /// <summary>
        /// Completes an epic without running any command chains. Every sub quest in each of its
        /// chains is completed first, then the epic itself, each through ForceCompleteQuest.
        /// </summary>
        private static void ForceCompleteEpicQuestBypass(Talrora.DataModel.EpicQuestDef epicQuestDef) {

            // If it's already complete no need to complete it again
            if (IsQuestCompleted(epicQuestDef.Id)) {
                return;
            }

            // Process each of the SubQuests that will be contained within the EpicQuest
            foreach (var subQuestChainDef in epicQuestDef.SubQuestChainList) {
                // A fresh model is built per chain only to walk its sub quests. Chains whose model
                // has no root contribute nothing.
                Talrora.DataModel.SubQuestChainModel subQuestChainModel = new Talrora.DataModel.SubQuestChainModel(subQuestChainDef);
                if (subQuestChainModel.Root == null) {
                    continue;
                }

                ForceCompleteSubQuestBypass(subQuestChainModel.Root);
            }

            ForceCompleteQuest(epicQuestDef.Id);
        }

        /// <summary>
        /// Recurses along Next, completing each sub quest that is not already at rewards-granted or
        /// beyond.
        /// </summary>
        private static void ForceCompleteSubQuestBypass(Talrora.DataModel.SubQuestModel root) {

            if (root == null) {
                return;
            }

            if (!IsQuestCompleted(root.Def.Id)) {
                ForceCompleteQuest(root.Def.Id);
            }

            ForceCompleteSubQuestBypass(root.Next);
        }

        /// <summary>
        /// First asks the quest manager to complete the quest normally. If it refuses and a state
        /// exists, the quest's tracker counters are reset and the state is set straight to
        /// STATE_COMPLETE; then the manager is marked dirty and updated. IsQuestCompleted still
        /// reads false for it until rewards are marked granted.
        /// </summary>
        private static void ForceCompleteQuest(string questId) {
            bool complete = questManager.CompleteManualQuest(questId);
            if (!complete) {
                var qState = questManager.GetQuestState(questId);
                if (qState != null) {
                    CleanupQuestTracking(questId);
                    gs.data.Data.Set(qState, "state", STATE_COMPLETE);
                    questManager.IsDirty = true;
                    questManager.Update();
                }
            }
        }

        /// <summary>
        /// Returns the first epic along Next that is not yet completed (state below
        /// STATE_REWARDS_GRANTED), or null when all are. Passing null starts from the chain root. A
        /// warning is logged only when that root is also null.
        /// </summary>
        public static Talrora.DataModel.EpicQuestDef FindActiveEpicQuestDef(Talrora.DataModel.EpicQuestDef root = null) {

            root = root == null ? EpicQuestChainRoot : root;
            if (root == null) {
                logger.Warn("FindActiveEpicQuestDef could not find an active epic quest.");
                return null;
            }

            if (!IsQuestCompleted(root.Id)) {
                return root;
            }

            return root.Next != null ? FindActiveEpicQuestDef(root.Next) : null;
        }

        /// <summary>
        /// Returns the first epic along Next in state 2 or 3; locked or available epics before it
        /// are passed over.
        /// </summary>
        public static Talrora.DataModel.EpicQuestDef FindActiveInProgressAbleToCompleteEpicQuestDef(Talrora.DataModel.EpicQuestDef root) {
            if (root == null) {
                return null;
            }

            if (IsQuestInProgress(root.Id) || IsQuestAbleToComplete(root.Id)) {
                return root;
            }

            return FindActiveInProgressAbleToCompleteEpicQuestDef(root.Next);
        }

        /// <summary>
        /// Follows Next to the node with no successor. For a one-node chain, that is root itself.
        /// </summary>
        public static Talrora.DataModel.EpicQuestDef FindLastEpicQuestDef(Talrora.DataModel.EpicQuestDef root) {
            if (root == null) {
                return null;
            }

            Talrora.DataModel.EpicQuestDef currentRoot = root;
            while (currentRoot != null) {
                if (currentRoot.Next == null) {
                    return currentRoot;
                }
                currentRoot = currentRoot.Next;
            }
            return null;
        }

        /// <summary>
        /// Later calls return the same model even after the active epic changes. The model reports
        /// such changes through OnUpdate, which Begin listens to.
        /// </summary>
        public static Talrora.DataModel.ActiveEpicQuestModel GetActiveEpicQuestModel() {
            if (activeEpicQuestModel == null) {
                activeEpicQuestModel = new Talrora.DataModel.ActiveEpicQuestModel(
                    FindActiveEpicQuestDef(epicQuestChainRoot)
                );
            }

            return activeEpicQuestModel;
        }

        public static void LoadModels() {
        }

        /// <summary>
        /// Starts runtime processing and must follow LoadDefs. Every quest parked in state -1 goes
        /// back to locked, and a check pass runs at once. Then locked quests outside the current
        /// epic and its successor are parked again, and the LateUpdate hook takes over checks and
        /// command queueing each frame.
        /// </summary>
        public static void Begin() {
            questManager.OnQuestStateChanged += OnQuestStateChangedInternal;

            // Reset the quest states, knowing they have to be reloaded anyway
            foreach (var val in questManager.GetQuestStates(QUEST_STATE_UNPROCESSABLE)) {
                gs.data.Data.Set(val.Value, "state", STATE_LOCKED);
            }

            // RunChecks leaves runChecks set, so the first LateUpdate runs another pass as well.
            // The direct call produces current states before the active epic model is built below.
            RunChecks();
            RunChecksInternal(); // Run checks right here to kickstart the start-up process

            // This local shadows the field, and the lambda captures the same instance that
            // GetActiveEpicQuestModel stored.
            var activeEpicQuestModel = GetActiveEpicQuestModel();
            activeEpicQuestModel.OnUpdate += (_, e) => {
                // When the active epic changes, only the new epic's quests and its successor move
                // from -1 to locked. Quests of the previous epic keep their states.
                if (e.ActiveEpicQuestChanged) {
                    EnableEpicQuestProcessing(activeEpicQuestModel.EpicQuestModel);
                    RunChecks();
                }
            };

            WhitelistEpicQuestProcessing(activeEpicQuestModel.EpicQuestModel);
            MonoBehaviourProxy.Instance.LateUpdateEvent += RunChecksAndQueueCommands;
        }

        // NOTE: This is a 'white lister' because it marks quests as 'unprocessable'.
        // This ultimately means the current epic and (sub-) quests will be check during the processing phase
        // It also presumes that the current epic quest is active
        private static void WhitelistEpicQuestProcessing(Talrora.DataModel.EpicQuestModel epicQuest) {
            if (epicQuest == null) {
                return;
            }

            // Only quests currently in state 0 are touched: those not in the whitelist become -1.
            // Quests already unlocked keep their state, whichever epic they belong to.
            var allQuests = GetEpicQuestWhitelist(epicQuest);
            // Debug logging lists the locked quests, split by whitelist membership, before any of
            // them is changed.
            if (logger.IsDebugEnabled) {
                var states = questManager.GetQuestStates(STATE_LOCKED);
                logger.Debug("Quests marked unprocessable: " + string.Join(",",
                    System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(
                        System.Linq.Enumerable.Where(states, x => !allQuests.Contains(x.Key)),
                        x => x.Key)
                )));
                logger.Debug("Whitelisted quests: " + string.Join(",",
                    System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(
                        System.Linq.Enumerable.Where(states, x => allQuests.Contains(x.Key)),
                        x => x.Key)
                )));
            }

            foreach (var val in System.Linq.Enumerable.Where(questManager.GetQuestStates(STATE_LOCKED), x => !allQuests.Contains(x.Key))) {
                gs.data.Data.Set(val.Value, "state", QUEST_STATE_UNPROCESSABLE);
            }
        }

        /// <summary>
        /// Reverse of the whitelist step: quests in state -1 that belong to the given epic or its
        /// successor return to locked, so the next check pass can unlock them. Quests outside the
        /// list stay parked.
        /// </summary>
        private static void EnableEpicQuestProcessing(Talrora.DataModel.EpicQuestModel epicQuest) {
            if (epicQuest == null) {
                return;
            }

            var allQuests = GetEpicQuestWhitelist(epicQuest);

            if (logger.IsDebugEnabled) {
                logger.Debug("Quests now processable: " + string.Join(",",
                    System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(
                        System.Linq.Enumerable.Where(questManager.GetQuestStates(QUEST_STATE_UNPROCESSABLE), x => allQuests.Contains(x.Key)),
                        x => x.Key)
                )));
            }
            
            foreach (var val in System.Linq.Enumerable.Where(questManager.GetQuestStates(QUEST_STATE_UNPROCESSABLE), x => allQuests.Contains(x.Key))) {
                gs.data.Data.Set(val.Value, "state", STATE_LOCKED);
            }
        }

        /// <summary>
        /// Returns the ids the model lists plus the id of the next epic in the chain, so that epic
        /// can unlock while the current one is still running. For the last epic, only the model's
        /// ids are returned.
        /// </summary>
        private static System.Collections.Generic.List<string> GetEpicQuestWhitelist(Talrora.DataModel.EpicQuestModel epicQuest) {

            var allQuests = epicQuest.AllQuestIds.ToList();

            // If there is an epic quest after this one, we add that so players can easily progress to it
            if (epicQuest.Def.Next != null) {
                allQuests.Add(epicQuest.Def.Next.Id);
            }

            return allQuests;
        }

        /// <summary>
        /// Detaches from the quest manager and the frame loop and drops queued work, including the
        /// dedup set, so a later Begin can queue the same quest phases again. The def map, the
        /// chain and updatedQuests are kept.
        /// </summary>
        public static void End() {
            // Guards the unsubscribe for the case where LoadDefs never ran.
            // MonoBehaviourProxy.Instance below is used without a check.
            if (questManager != null) {
                questManager.OnQuestStateChanged -= OnQuestStateChangedInternal;
            }

            MonoBehaviourProxy.Instance.LateUpdateEvent -= RunChecksAndQueueCommands;

            pendingCommandChains.Clear();
            uniqueQueuedCommandChains.Clear();

            if (activeEpicQuestModel != null) {
                activeEpicQuestModel.Dispose();
                activeEpicQuestModel = null;
            }
        }

        /// <summary>
        /// Also drops the defs and the quest manager, so LoadDefs is needed before the class is
        /// used again.
        /// </summary>
        public static void Dispose() {
            End();
            questDefMap.Clear();
            questManager = null;
        }

        /// <summary>
        /// A missing id is logged and yields null. A def of another type yields null without a log.
        /// A null questId makes TryGetValue throw ArgumentNullException.
        /// </summary>
        public static T GetQuestDef<T>(string questId) where T : Talrora.DataModel.BaseQuestDef {
            if (!questDefMap.TryGetValue(questId, out var bqd)) {
                logger.Error("Could not find BaseQuestDef with id {0}", questId);
            }

            if (bqd != null && bqd is T) {
                return (T)bqd;
            }

            return null;
        }

        /// <summary>
        /// Returns a lazy concatenation of the key collections for states 1, 2 and 3. It is
        /// evaluated when enumerated, so it reflects the states at that time rather than at the
        /// call.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<string> GetCurrentQuests() {
            System.Collections.Generic.IEnumerable<string> availableQuestIds = questManager.GetQuestStates(STATE_AVAILABLE).Keys;
            availableQuestIds = availableQuestIds.Concat(questManager.GetQuestStates(STATE_IN_PROGRESS).Keys);
            availableQuestIds = availableQuestIds.Concat(questManager.GetQuestStates(STATE_ABLE_TO_COMPLETE).Keys);
            return availableQuestIds;
        }

        /// <summary>
        /// Concatenates lazily in the order given. An empty array returns null rather than an empty
        /// sequence.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<string> GetQuestsInStates(int[] states) {
            System.Collections.Generic.IEnumerable<string> questIds = null;
            for (int i = 0; i < states.Length; i++) {
                if (questIds == null) {
                    questIds = questManager.GetQuestStates(states[i]).Keys;
                    continue;
                }
                questIds = questIds.Concat(questManager.GetQuestStates(states[i]).Keys);
            }
            return questIds;
        }

        /// <summary>
        /// Sums the key counts per state. A state listed twice is counted twice, and an empty array
        /// gives 0.
        /// </summary>
        public static int GetNumQuestsInStates(int[] states) {
            int questCount = 0;
            for (int i = 0; i < states.Length; i++) {
                questCount += questManager.GetQuestStates(states[i]).Keys.Count;
            }
            return questCount;
        }

        /// <summary>
        /// Handles every state change from the quest manager, plus forced completions from
        /// TryMarkQuestAsComplete. The state is read fresh instead of taken from the args, the
        /// quest is recorded as updated, and the command chain for its new phase is queued.
        /// Analytics and tracking follow per state, and outside listeners are notified last.
        /// </summary>
        private static void OnQuestStateChangedInternal(object sender, System.EventArgs e) {
            var args = (gs.quest.QuestEventArgs)e;
            var questId = args.Id;
            var newState = GetQuestState(questId);

            updatedQuests.Add(questId);

            // isReplay is false, so every command of the phase is queued, not only those flagged
            // for replay.
            AddToPendingCommandChain(questId, newState, false);

            switch (newState) {
                case STATE_IN_PROGRESS: {
                        AnalyticsManager.TrackEvent(new Analytics.QuestStartTracking(questId));
                        break;
                    }
                case STATE_COMPLETE: {
                        // Counts every completion toward the "totalquestscompleted" tracker before
                        // rewards are handled.
                        ActionTracker.Track("totalquestscompleted", 1);

                        AnalyticsManager.TrackEvent(new Analytics.QuestEndTracking(questId));

                        var baseQuestDef = GetQuestDef<Talrora.DataModel.BaseQuestDef>(questId);
                        // Auto-complete quests get their rewards here; for other quests, the
                        // fast-forward code adds rewards after TryMarkQuestAsComplete.
                        // Auto-complete sub quests also have their requirement items consumed
                        // here, because TryResolveCompletionReqs skips them.
                        if (baseQuestDef != null && baseQuestDef.AutoComplete) {
                            for (int i = 0; i < baseQuestDef.RewardDefList.Count; i++) {
                                var rewardDef = baseQuestDef.RewardDefList[i];

                                // A null delta means nothing to apply for that reward. A non-null
                                // delta must be applied for the grant to take effect.
                                var delta = InventoryManager.AddQuestInventoryItem(rewardDef.Type, rewardDef.Value, questId);
                                if (delta != null) {
                                    delta.Apply();
                                }
                            }

                            if (baseQuestDef is Talrora.DataModel.SubQuestDef) {
                                TryConsumeQuestRequirements(baseQuestDef as Talrora.DataModel.SubQuestDef);
                            }
                        }

                        // Zeroes every tracker key returned for the quest id once the quest
                        // completes.
                        CleanupQuestTracking(questId);
                        break;
                    }
            }

            // After the event, rerunChecks is set. It is only read inside the loop of
            // RunChecksAndQueueCommands, so it repeats a pass already running. It does not start a
            // pass on its own, and RunChecks clears it.
            OnQuestStateChanged?.Invoke(sender, e);

            // Make sure that if a quest state is changed, we re-check immediately (if there are no checks in progress)
            rerunChecks = true;
        }

        /// <summary>
        /// Goes through each quest in each state and re-adds the commands.
        /// </summary>
        public static void AddReplays() {
            // Replays states 1 to 4. Locked, rewards-granted, expired and parked quests get
            // nothing.
            AddReplayableCommands(STATE_AVAILABLE);
            AddReplayableCommands(STATE_IN_PROGRESS);
            AddReplayableCommands(STATE_ABLE_TO_COMPLETE);
            AddReplayableCommands(STATE_COMPLETE);
        }

        /// <summary>
        /// Skips quests that changed state this session, since that change already queued their
        /// commands. The rest get only the commands marked with the replay flag.
        /// </summary>
        private static void AddReplayableCommands(int questState) {
            foreach (var questId in questManager.GetQuestStates(questState).Keys) {
                if (!updatedQuests.Contains(questId)) {
                    logger.Info("Quest {0} for replay {1}", questId, questState);
                    AddToPendingCommandChain(questId, questState, true);
                }
            }
        }

        /// <summary>
        /// Builds one pending entry per quest phase. stateIndex must be 0 to 6 and quests must not
        /// be skipped by the player model; otherwise an error is logged. The def lookup uses the
        /// indexer, so an id missing from the map throws KeyNotFoundException. With no usable
        /// commands, a completed quest moves to rewards-granted at once, and an in-progress sub
        /// quest may show its start toaster.
        /// </summary>
        private static void AddToPendingCommandChain(string questId, int stateIndex, bool isReplay) {
            if (stateIndex >= 0 && stateIndex < PHASE_KEYS.Length && !Talrora.DataModel.PlayerModel.SkipQuests) {
                var questPhase = PHASE_KEYS[stateIndex];
                var questDef = questDefMap[questId];

                logger.Info("Quest {0}: is adding commands for phase: {1}", questId, questPhase);

                if (!string.IsNullOrEmpty(questPhase)) {
                    if (questDef.CommandsMap.ContainsKey(questPhase) && questDef.CommandsMap[questPhase].Count > 0) {
                        var commandChainData = new System.Collections.Generic.List<object>();
                        foreach (var commandData in questDefMap[questId].CommandsMap[questPhase]) {
                            // During a replay, only commands whose "replay" value is true pass;
                            // outside a replay, all pass.
                            if (!isReplay || gs.data.Data.Opt<bool>(commandData, REPLAY_COMMAND_KEY, false)) {
                                commandChainData.Add(commandData);
                            }
                        }

                        if (commandChainData != null && commandChainData.Count > 0) {
                            // Example: quest "q1" in state 2 gives "q1.2". The same key from a
                            // later change or a replay is dropped by the check below.
                            string uniqueQuestPhase = string.Format("{0}.{1}", questDef.Id, stateIndex);

                            // Prevent the queueing of the same command chain for a quest.
                            //
                            // This can happen when a quest has multiple legs that finish before the
                            // command chain action is reached. This means that multiple quest state
                            // changes have occurred and we shouldn't proceed
                            if (uniqueQueuedCommandChains.Contains(uniqueQuestPhase)) {
                                // The early return also skips the rewards-granted and toaster
                                // branches below.
                                return;
                            }

                            // priority and phase feed SortPendingCommandChainData. The inner
                            // container is what CommandChainExecutionAction receives.
                            pendingCommandChains.Add(new Core.PropertyContainer(
                                "phase", stateIndex,
                                "priority", questDef.Priority,
                                "commandChainData", new Core.PropertyContainer(
                                    "questid", questId,
                                    "phase", questPhase,
                                    "uniqueQuestPhase", uniqueQuestPhase,
                                    "chaindatakey", commandChainData
                                )
                            ));

                            uniqueQueuedCommandChains.Add(uniqueQuestPhase);
                        } else if (stateIndex == STATE_COMPLETE) {
                            MarkQuestAsRewardsGranted(questId);
                        }
                    } else if (stateIndex == STATE_COMPLETE) {
                        // With no commands at all for the completed phase, no chain ends for
                        // OnCommandChainComplete to handle, so rewards-granted is set directly.
                        MarkQuestAsRewardsGranted(questId);
                    } else if (stateIndex == STATE_IN_PROGRESS
                        && questDef is Talrora.DataModel.SubQuestDef
                        && (questDef as Talrora.DataModel.SubQuestDef).AutoShowStartToaster) {
                        // Reached only when the in-progress phase has no commands. With commands,
                        // OnCommandChainComplete shows the toaster after the chain ends.
                        ShowQuestToaster(questId, (questDef as Talrora.DataModel.SubQuestDef).StartToasterStringId);
                    }
                }
            } else {
                logger.Error("Quest:{0} is in an invalid state of {1}", questId, stateIndex.ToString());
            }
        }

        /// <summary>
        /// Only flags a request; the pass runs on the next LateUpdate through
        /// RunChecksAndQueueCommands. Clearing rerunChecks drops any stale repeat request.
        /// </summary>
        public static void RunChecks() {
            runChecks = true;
            rerunChecks = false;
        }

        /// <summary>
        /// One pass: the quest manager evaluates requirements, then each available quest that is
        /// not pull-activated is activated, stamped with a start time and flagged as not activated.
        /// Pull quests stay available until TryActivateQuest.
        /// </summary>
        private static void RunChecksInternal() {
            if (questManager == null) {
                return;
            }

            questManager.RunChecks();

            // Grab states that are unlocked / available to be unlocked
            var unlockedQuestStates = questManager.GetQuestStates(STATE_AVAILABLE);
            foreach (string questId in unlockedQuestStates.Keys) {
                var questDef = GetQuestDef<Talrora.DataModel.BaseQuestDef>(questId);
                if (questDef == null || questDef.ActivateMethod == "pull") {
                    continue;
                }

                // Activate the configured quests
                questManager.ActivateQuest(questId);

                var questState = questManager.GetQuestState(questId);
                // Written as a double of milliseconds. The sorts in GetActiveQuestIds and
                // GetAvailableAndActiveQuestIds read it back as a double, with 0 when absent.
                gs.data.Data.Set(questState, START_TIMESTAMP_KEY, (double)Core.DateUtils.GetTimestampMS());

                // Passes false here; only the fast-forward path sets the flag to true.
                MarkQuestAsActivated(questId, false);
            }

            // Listeners run after every pass, including repeats.
            OnChecksRun?.Invoke();
        }

        /// <summary>
        /// Runs on every LateUpdate after Begin. A requested pass repeats until one finishes with
        /// no state change. runningChecks keeps the call that TryMarkQuestAsComplete makes from
        /// inside a pass from starting a nested one. Pending command chains are flushed every frame
        /// while allowed, whether or not a pass ran.
        /// </summary>
        private static void RunChecksAndQueueCommands() {
            if (runChecks && !runningChecks) {
                runningChecks = true;

                RunChecksInternal();

                while (rerunChecks) {
                    rerunChecks = false;
                    RunChecksInternal();
                }

                runChecks = false;
                runningChecks = false;
            }

            if (runCommandChains) {
                QueuePendingCommandChainActions();
            }
        }

        /// <summary>
        /// The current game state must be a WorldState: the cast throws for any other type, and
        /// only a null state is skipped.
        /// </summary>
        private static void QueueCommandChainAction(Core.PropertyContainer commandChainData) {
            // Guard against the world not being set
            if (!runCommandChains) {
                return;
            }

            var worldState = (WorldState)TalroraGameStateController.Instance.CurrentState;
            if (worldState == null) {
                return;
            }

            worldState.QueueAction(new CommandChainExecutionAction(), commandChainData);
        }

        /// <summary>
        /// Drains the pending list. It sorts the list, queues each entry's inner container as a
        /// CommandChainExecutionAction in sorted order, then clears it. With no world state, the
        /// entries stay for a later frame.
        /// </summary>
        private static void QueuePendingCommandChainActions() {

            var worldState = (WorldState)TalroraGameStateController.Instance.CurrentState;
            if (worldState == null) {
                return;
            }

            pendingCommandChains.Sort(SortPendingCommandChainData);

            if (pendingCommandChains.Count == 0) {
                return;
            }

            // Read before queuing, so the action that was idle can afterwards be told to pick up
            // the new actions.
            var currentAction = (BaseAction)worldState.ActionStateMachine.CurrentState;

            // Queue all command chains for initialization
            foreach (var q in pendingCommandChains) {
                QueueCommandChainAction(q.Get<Core.PropertyContainer>("commandChainData"));
            }

            pendingCommandChains.Clear();

            // This is a nasty case to handle, but exists when the game state
            // is in the middle of loading and we get a quest update. Upon these updates, we expect
            // to find the worldState actionStatemachine to be on the 'idle' action.
            // Upon updating the command chains, we want to transition OUT of the current idle action,
            // so we grab it and poke it manually to activate the queued actions.
            if (currentAction is IdleAction) {
                (currentAction as IdleAction).TryRunQueuedActions();
            }
        }

        /// <summary>
        /// Orders lower priority values first, then lower phase index. While a command chain action
        /// is running, entries whose priority equals that quest's priority move to the front.
        /// Example: the running quest has priority 5 and the entries have priorities 1 and 5, so
        /// the 5 sorts first. Two entries at 5 fall back to phase order.
        /// </summary>
        private static int SortPendingCommandChainData(Core.PropertyContainer a, Core.PropertyContainer b) {

            var aPriority = a.Get<int>("priority");
            var bPriority = b.Get<int>("priority");

            // Check to see if the current command chain is being worked on to promote that priority
            var worldState = (WorldState)TalroraGameStateController.Instance.CurrentState;
            // The comparer reads the world state on each comparison, so the promotion reflects the
            // action running at sort time.
            if (worldState != null && worldState.ActionStateMachine.CurrentState is CommandChainExecutionAction) {
                var questDef = GetQuestDef<Talrora.DataModel.BaseQuestDef>((worldState.ActionStateMachine.CurrentState as CommandChainExecutionAction).QuestId);
                if (questDef != null) {
                    if (questDef.Priority == aPriority && questDef.Priority == bPriority) {
                        return SortPendingCommandChainDataOnPhase(a, b);
                    }

                    if (questDef.Priority == aPriority) {
                        return -1;
                    } else if (questDef.Priority == bPriority) {
                        return 1;
                    }
                }
            }

            var compare = aPriority.CompareTo(bPriority);
            if (compare != 0) {
                return compare;
            }

            return SortPendingCommandChainDataOnPhase(a, b);
        }

        /// <summary>
        /// Example: phase 2 sorts before phase 4, so a quest's in-progress commands come before its
        /// completed commands.
        /// </summary>
        private static int SortPendingCommandChainDataOnPhase(Core.PropertyContainer a, Core.PropertyContainer b) {
            var phaseA = a.Get<int>("phase");
            var phaseB = b.Get<int>("phase");
            return phaseA.CompareTo(phaseB);
        }

        /// <summary>
        /// Lists available ids first, then in-progress and able-to-complete ids. With sort, the
        /// whole list is ordered by start timestamp, ascending; quests without one count as 0 and
        /// come first. List.Sort is not stable, so equal timestamps may change order.
        /// </summary>
        public static System.Collections.Generic.List<string> GetAvailableAndActiveQuestIds(bool sort = false) {
            var list = new System.Collections.Generic.List<string>();

            var availableStates = questManager.GetQuestStates(STATE_AVAILABLE);

            list.AddRange(availableStates.Keys);
            // Passes false because the combined list is sorted here when requested.
            list.AddRange(GetActiveQuestIds(false));

            if (sort) {
                list.Sort((string questIdA, string questIdB) => {
                    var a = gs.data.Data.Opt<double>(questManager.GetQuestState(questIdA), START_TIMESTAMP_KEY, 0);
                    var b = gs.data.Data.Opt<double>(questManager.GetQuestState(questIdB), START_TIMESTAMP_KEY, 0);
                    return a.CompareTo(b);
                });
            }

            return list;
        }

        /// <summary>
        /// Covers states 2 and 3 only; sorting works as in GetAvailableAndActiveQuestIds.
        /// </summary>
        public static System.Collections.Generic.List<string> GetActiveQuestIds(bool sort = false) {
            var list = new System.Collections.Generic.List<string>();

            var inProgressStates = questManager.GetQuestStates(STATE_IN_PROGRESS);
            var ableToCompleteStates = questManager.GetQuestStates(STATE_ABLE_TO_COMPLETE);

            list.AddRange(inProgressStates.Keys);
            list.AddRange(ableToCompleteStates.Keys);

            if (sort) {
                list.Sort((string questIdA, string questIdB) => {
                    var a = gs.data.Data.Opt<double>(questManager.GetQuestState(questIdA), START_TIMESTAMP_KEY, 0);
                    var b = gs.data.Data.Opt<double>(questManager.GetQuestState(questIdB), START_TIMESTAMP_KEY, 0);
                    return a.CompareTo(b);
                });
            }

            return list;
        }

        /// <summary>
        /// Includes every def in the map whose state is below rewards-granted, so locked, parked
        /// and unknown-state quests are counted too.
        /// </summary>
        public static System.Collections.Generic.List<string> GetIncompleteQuestIds() {
            return System.Linq.Enumerable.Select(
                System.Linq.Enumerable.Where(questDefMap.Values, qId => !IsQuestCompleted(qId.Id)),
                qId => qId.Id
            ).ToList();
        }

        /// <summary>
        /// Walks the chain from the root, so epics unlinked by pruning are not visited. A completed
        /// root that was not moved is filtered out by the state test.
        /// </summary>
        public static System.Collections.Generic.List<string> GetIncompleteEpicQuestIds() {
            var incompleteEpicQuests = new System.Collections.Generic.List<string>();
            var next = epicQuestChainRoot;
            while (next != null) {
                if (!IsQuestCompleted(next.Id)) {
                    incompleteEpicQuests.Add(next.Id);
                }

                next = next.Next;
            }

            return incompleteEpicQuests;
        }

        /// <summary>
        /// False for sub quests and for ids not in the map.
        /// </summary>
        public static bool IsEpicQuest(string questId) {
            return questDefMap.ContainsKey(questId) && questDefMap[questId] is Talrora.DataModel.EpicQuestDef;
        }

        /// <summary>
        /// Returns 0 when the quest has no state or no start time.
        /// </summary>
        public static long GetQuestStartTimestamp(string questId) {
            var qState = questManager.GetQuestState(questId);
            if (qState != null) {
                return gs.data.Data.Opt<long>(qState, START_TIMESTAMP_KEY, 0);
            }
            return 0;
        }

        /// <summary>
        /// A quest with no state record, such as an unknown id, reads as locked.
        /// </summary>
        public static int GetQuestState(string questId) {
            var qState = questManager.GetQuestState(questId);
            if (qState == null) {
                return STATE_LOCKED;
            }

            var state = gs.data.Data.Opt<int>(qState, "state", STATE_LOCKED);
            return state;
        }

        public static System.Collections.Generic.IDictionary<string, object> GetQuestProgress(string questId) {
            return questManager.GetProgress(questId);
        }

        /// <summary>
        /// Only a quest in state 1 can be activated here; this is the path for pull quests. After
        /// activation, a check pass is requested for the next frame and the start time is recorded.
        /// </summary>
        public static bool TryActivateQuest(string questId) {
            var qState = questManager.GetQuestState(questId);
            // Data.Get assumes the "state" value exists.
            if (qState == null || gs.data.Data.Get<int>(qState, "state") != STATE_AVAILABLE) {
                return false;
            }

            questManager.ActivateQuest(questId);
            RunChecks();

            var questState = questManager.GetQuestState(questId);
            gs.data.Data.Set(questState, START_TIMESTAMP_KEY, (double)Core.DateUtils.GetTimestampMS());

            MarkQuestAsActivated(questId, false);
            return true;
        }

        /// <summary>
        /// Attempts to mark the quest with the following questId to complete.  If forceCompletion is true, 
        /// it will forcibly set the quest state to complete.
        /// </summary>
        /// <param name="questId">The quest to mark as complete.</param>
        /// <param name="forceCompletion">Forcibly set the quest to mark as complete.</param>
        public static bool TryMarkQuestAsComplete(string questId, bool forceCompletion = true) {
            // Requirement items of manual sub quests are consumed first, so they are already spent
            // when CompleteManualQuest runs.
            var resolved = TryResolveCompletionReqs(questId);
            if (!resolved) {
                logger.Error("Could not resolove completion requirements for quest with id '{0}'!", questId);
                return false;
            }

            bool complete = questManager.CompleteManualQuest(questId);
            // When the manager refuses and forcing is on, the state is set to STATE_COMPLETE
            // directly. The internal handler is then called by hand with a null sender, so
            // analytics, auto-complete rewards and the completed-phase command chain follow as for
            // a normal change.
            if (forceCompletion && !complete) {
                var qState = questManager.GetQuestState(questId);
                if (qState != null) {
                    CleanupQuestTracking(questId);
                    gs.data.Data.Set(qState, "state", STATE_COMPLETE);
                    complete = true;
                    var args = new gs.quest.QuestEventArgs(questId);
                    OnQuestStateChangedInternal(null, args);
                    questManager.IsDirty = true;
                    questManager.Update();
                }
            }

            // Flushes pending chains at once. If a check pass is already running, the check part
            // is skipped because of runningChecks.
            if (complete) RunChecksAndQueueCommands();
            return complete;
        }

        /// <summary>
        /// Resets to 0 every tracker key returned for the quest id.
        /// </summary>
        private static void CleanupQuestTracking(string questId) {
            var trackingKeys = ActionTracker.GetTrackingKeysThatContainString(questId);

            foreach (var key in trackingKeys) {
                ActionTracker.Track(key, 0);
            }
        }

        /// <summary>
        /// Epic quests and auto-complete sub quests resolve without consuming anything. Manual sub
        /// quests must consume their requirements first.
        /// </summary>
        private static bool TryResolveCompletionReqs(string questId) {
            var baseQuestDef = GetQuestDef<Talrora.DataModel.BaseQuestDef>(questId);
            if (baseQuestDef == null) {
                logger.Error("Could not find QuestDef id '{0}'!", questId);
                return false;
            }

            if (baseQuestDef is Talrora.DataModel.SubQuestDef && !baseQuestDef.AutoComplete) {
                if (!TryConsumeQuestRequirements(baseQuestDef as Talrora.DataModel.SubQuestDef)) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Does nothing and returns true unless ConsumeCompletionItems is set. Currency is spent
        /// through the player model and other items through the inventory. The first failure
        /// returns false, and requirements consumed before it stay consumed.
        /// </summary>
        private static bool TryConsumeQuestRequirements(Talrora.DataModel.SubQuestDef questDef) {
            for (int i = 0; i < questDef.CompletionReqList.Count; i++) {
                var req = questDef.CompletionReqList[i];

                if (questDef.ConsumeCompletionItems) {
                    var itemDef = ItemManager.GetItemDef(req.ItemId);
                    if (itemDef == null) {
                        logger.Error("Could not find ItemDef for req item with id '{0}'!", req.ItemId);
                        return false;
                    }

                    if (itemDef.Type == ItemDef.ItemType.Currency) {
                        if (PlayerModel.Instance.CurrencyConsume(itemDef.Id, req.ItemValue) == null) {
                            logger.Error("Could not consume currency type with id '{0}'!", itemDef.Id);
                            return false;
                        }
                    } else if (!InventoryManager.TryConsumeInventoryItem(itemDef.Type, itemDef.Id, (uint)req.ItemValue)) {
                        logger.Error("Could not consume inventory item with id '{0}'!", itemDef.Id);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// State -1 is below 0, so parked quests are neither unlocked nor available.
        /// </summary>
        public static bool IsQuestUnlocked(string questId) {
            return GetQuestState(questId) > STATE_LOCKED;
        }

        /// <summary>
        /// Includes parked quests in state -1.
        /// </summary>
        public static bool IsQuestLocked(string questId) {
            return GetQuestState(questId) <= STATE_LOCKED;
        }

        public static bool IsQuestAvailable(string questId) {
            return GetQuestState(questId) == STATE_AVAILABLE;
        }

        public static bool IsQuestInProgress(string questId) {
            return GetQuestState(questId) == STATE_IN_PROGRESS;
        }

        public static bool IsQuestAbleToComplete(string questId) {
            return GetQuestState(questId) == STATE_ABLE_TO_COMPLETE;
        }

        /// <summary>
        /// Rewards-granted and expired both count as completed; STATE_COMPLETE does not.
        /// </summary>
        public static bool IsQuestCompleted(string questId) {
            return GetQuestState(questId) >= STATE_REWARDS_GRANTED;
        }

        private static bool IsQuestActivated(string questId) {
            var qState = questManager.GetQuestState(questId);
            return gs.data.Data.Opt<bool>(qState, ACTIVATED_KEY, false);
        }

        /// <summary>
        /// Defaults to true. The activation paths pass false, and the fast-forward path uses the
        /// default.
        /// </summary>
        private static void MarkQuestAsActivated(string questId, bool activated = true) {
            var qState = questManager.GetQuestState(questId);
            gs.data.Data.Set(qState, TalroraQuestManager.ACTIVATED_KEY, activated);
        }

        /// <summary>
        /// Stores an override that IsQuestEntryVisibile reads when the def is not visible.
        /// </summary>
        public static void SetQuestEntryVisibility(string questId, bool visibility) {
            var qState = questManager.GetQuestState(questId);
            gs.data.Data.Set(qState, TalroraQuestManager.ENTRY_VISIBILITY_OVERRIDE_KEY, visibility);
        }

        /// <summary>
        /// The def's Visible flag wins; otherwise the stored override decides, false by default.
        /// The def is dereferenced without a null check, so the id must be known.
        /// </summary>
        public static bool IsQuestEntryVisibile(string questId) {
            var qDef = GetQuestDef<Talrora.DataModel.BaseQuestDef>(questId);
            if (qDef.Visible) {
                return true;
            }
            var qState = questManager.GetQuestState(questId);
            return gs.data.Data.Opt(qState, TalroraQuestManager.ENTRY_VISIBILITY_OVERRIDE_KEY, false);
        }

        public static System.Collections.Generic.IDictionary<string, object> GetQuestRewards(string questId) {
            return questManager.GetReward(questId);
        }

        /// <summary>
        /// Reads progress[completionReqId]["progress"]. A missing quest or requirement entry is
        /// logged and gives 0.
        /// </summary>
        public static int GetCompletionReqProgressValue(string questId, string completionReqId) {
            var qProgress = GetQuestProgress(questId);
            if (qProgress == null) {
                logger.Error("Could not find progress data for quest with id '{0}'", questId);
                return 0;
            }

            var reqProgress = gs.data.Data.Opt<System.Collections.Generic.IDictionary<string, object>>(qProgress, completionReqId, null);
            if (reqProgress == null) {
                logger.Error("Could not find completion requirement '{0}' for quest with id '{1}'", completionReqId, questId);
                return 0;
            }
            return gs.data.Data.Opt<int>(reqProgress, PROGRESS_KEY, 0);
        }

        /// <summary>
        /// Example: requirements of 3 and 5 give 8. The sum is an int returned as a float, and an
        /// unknown id gives 0.
        /// </summary>
        public static float GetQuestCompletionTotal(string questId) {
            var qDef = GetQuestDef<Talrora.DataModel.BaseQuestDef>(questId);
            if (qDef == null) {
                return 0;
            }

            var questTotal = 0;

            // Process each requirement
            foreach (var req in qDef.CompletionReqList) {
                questTotal += req.ItemValue;
            }

            return questTotal;
        }

        /// <summary>
        /// Returns a fraction from 0 to 1, not a percent. Each requirement's progress is capped at
        /// its own target before summing: targets 10 and 5 with progress 12 and 2 give (10 + 2) /
        /// 15 = 0.8. Quests not in state 2, 3 or 4 give 0, as do quests with no targets.
        /// </summary>
        public static float GetQuestCompletionPercentage(string questId) {
            var qDef = GetQuestDef<Talrora.DataModel.BaseQuestDef>(questId);
            if (qDef == null) {
                return 0;
            }

            var questState = GetQuestState(questId);
            if (!ShouldShowQuestProgress(questState)) {
                return 0f;
            }

            var totalProgress = 0;
            var maxProgress = 0;

            // Process each requirement
            foreach (var req in qDef.CompletionReqList) {
                var reqMaxValue = req.ItemValue;
                var reqProgressValue = Mathf.Min(GetCompletionReqProgressValue(questId, req.Id), reqMaxValue);

                totalProgress += reqProgressValue;
                maxProgress += reqMaxValue;
            }

            float reqProgress = 0;
            if (maxProgress > 0) {
                reqProgress = (float)totalProgress / maxProgress;
            }

            return reqProgress;
        }

        /// <summary>
        /// Rewards-granted quests are excluded, so a fully finished quest reports 0 progress.
        /// </summary>
        private static bool ShouldShowQuestProgress(int questState) {
            return questState == STATE_IN_PROGRESS
                || questState == STATE_ABLE_TO_COMPLETE
                || questState == STATE_COMPLETE;
        }

        /// <summary>
        /// Fast-forwards up to the tail of the chain. completeCallback is still invoked when there
        /// is no chain or no tail.
        /// </summary>
        public static void ForceCompleteAllQuests(System.Action completeCallback = null) {
            if (epicQuestChainRoot == null) {
                logger.Error("No epic quest root.");
                if (completeCallback != null) {
                    completeCallback();
                }
                return;
            }

            var lastEpicQuestDef = FindLastEpicQuestDef(epicQuestChainRoot);
            if (lastEpicQuestDef == null) {
                if (completeCallback != null) {
                    completeCallback();
                }
                return;
            }
            FastForwardThroughEpicQuest(lastEpicQuestDef.Id, completeCallback);
        }

        /// <summary>
        /// Completes every epic from the active one up to epicQuestId, in chain order, running each
        /// quest's command data on the way. subQuestChainIndeces gives, per sub quest chain of the
        /// target epic, the last index to complete. A negative value drops the chain, a too-large
        /// value is clamped, and null means the whole chain.
        /// </summary>
        public static void FastForwardThroughEpicQuest(string epicQuestId, System.Action completeCallback = null, int[] subQuestChainIndeces = null) {
            var epicQuestDef = GetQuestDef<Talrora.DataModel.EpicQuestDef>(epicQuestId);
            if (epicQuestDef == null) {
                logger.Error("Missing epic quest def: {0}", epicQuestId);
                return;
            }

            var epicQuest = new Talrora.DataModel.EpicQuestModel(epicQuestDef);

            if (subQuestChainIndeces != null && subQuestChainIndeces.Length != epicQuestDef.SubQuestChainList.Count) {
                logger.Error("Parameter mismatch, subQuestIds should be the same length as the number of chains in: {0}. ", epicQuestId);
                return;
            }

            if (subQuestChainIndeces == null) {
                // By default this is the last index of each chain, so whole chains run; for
                // example, chains of 3 and 2 give [2, 1].
                subQuestChainIndeces = new int[epicQuest.SubQuestChains.Length];
                for (int i = 0; i < epicQuest.SubQuestChains.Length; i++) {
                    subQuestChainIndeces[i] = epicQuest.SubQuestChains[i].Count - 1;
                }
            }

            for (int i = 0; i < subQuestChainIndeces.Length; i++) {
                int subQuestIndex = subQuestChainIndeces[i];
                if (subQuestIndex < 0) {
                    // A chain set to null is skipped by ForceCompleteEpicSubQuestChains.
                    epicQuest.SubQuestChains[i] = null;
                    continue;                    
                } else if (subQuestIndex >= epicQuest.SubQuestChains[i].Count) {
                    subQuestIndex = epicQuest.SubQuestChains[i].Count - 1;
                    if (subQuestIndex < 0) {
                        continue;
                    }
                }

                // Cuts the link after the chosen sub quest in both directions, on this model only.
                var questModel = epicQuest.SubQuestChains[i][subQuestIndex];
                if (questModel != null) {
                    if (questModel.Next != null) {
                        questModel.Next.Prev = null;
                    }
                    questModel.Next = null;
                }
            }

            // The active epic is the first incomplete one from the root. If all are complete,
            // there is nothing to run.
            var currentQuest = FindActiveEpicQuestDef(epicQuestChainRoot);
            if (currentQuest == null) {
                if (completeCallback != null) {
                    completeCallback();
                }
                return;
            }
            var epicQuestToRun = new System.Collections.Generic.List<Talrora.DataModel.EpicQuestModel>();
            epicQuestToRun.Add(epicQuest);

            // Walks back along Prev from the target to the active epic, then reverses the list.
            // Example: chain A, B, C, D with B active and target D gives D, C, B, reversed to B,
            // C, D. If the active epic is never reached, the walk goes to the head.
            epicQuestDef = epicQuest.Def.Prev;
            while (epicQuestDef != null) {
                epicQuestToRun.Add(new Talrora.DataModel.EpicQuestModel(epicQuestDef));
                if (epicQuestDef.Id == currentQuest.Id)
                    break;
                epicQuestDef = epicQuestDef.Prev;
            }
            epicQuestToRun.Reverse();

            // Paused while the epics run; ForceCompleteEpicQuest restores it on finish or failure.
            runCommandChains = false;
            ForceCompleteEpicQuest(epicQuestToRun, 0, completeCallback);
        }

        /// <summary>
        /// Runs the epics one after another: the next starts only from the previous one's success
        /// callback. A failure stops the list, restores queueing and calls completeCallback.
        /// </summary>
        private static void ForceCompleteEpicQuest(System.Collections.Generic.List<Talrora.DataModel.EpicQuestModel> epicQuestModels, int epicQuestIndex, System.Action completeCallback = null) {
            if (epicQuestIndex >= epicQuestModels.Count) {
                if (completeCallback != null) {
                    completeCallback();
                }
                runCommandChains = true;
                return;
            }
            ForceCompleteEpicQuest(epicQuestModels[epicQuestIndex], (success) => {
                if (success) {
                    ForceCompleteEpicQuest(epicQuestModels, epicQuestIndex + 1, completeCallback);
                } else {
                    runCommandChains = true;
                    if (completeCallback != null) {
                        completeCallback();
                    }
                }
            });
        }

        /// <summary>
        /// Collects command data from each phase in the order given. Phases without entries are
        /// skipped, and no replay filter applies.
        /// </summary>
        private static System.Collections.Generic.List<object> GetCommandDataForQuestPhases(Talrora.DataModel.BaseQuestDef questDef, System.Collections.Generic.List<string> phases) {
            var commandChainData = new System.Collections.Generic.List<object>();

            foreach (var phase in phases) {
                if (questDef.CommandsMap.ContainsKey(phase)) {
                    commandChainData.AddRange(questDef.CommandsMap[phase]);
                }
            }

            return commandChainData;
        }

        /// <summary>
        /// Brings one epic to rewards-granted. The player is raised to the unlock level if needed,
        /// and the unlock requirement is checked unless the chain was reordered. If the epic was
        /// never activated, its available and in-progress commands run first. Then the sub quest
        /// chains are completed, each requirement is simulated, the epic is marked complete and
        /// manual rewards are added. The able-to-complete and completed commands run before
        /// rewards-granted is set.
        /// </summary>
        private static void ForceCompleteEpicQuest(Talrora.DataModel.EpicQuestModel epicQuestModel, System.Action<bool> completeCallback) {
            var questDef = epicQuestModel.Def;

            int requiredLevel = questDef.UnlockRequirement.LevelRequirement;
            if (requiredLevel > PlayerModel.Instance.Level) {
                // Example: with a required level of 7 and the player below it, this adds level 7's
                // MinXp minus the player's current Xp.
                XPCurveDef.XPCurveEntry curveEntry = PlayerModel.Instance.AccountXpCurve.GetLevelEntryByLevel(requiredLevel);
                PlayerModel.Instance.AddXp(curveEntry.MinXp - PlayerModel.Instance.Xp);
            }

            if(!epicQuestsReordered && !questManager.CheckUnlockedRequirements(questDef.Id, gs.GS.Api.State)) {
                Debug.LogError(string.Format("Trying to complete epic quest {0} that has not met unlock requirements.", questDef.Id));
                if (completeCallback != null) {
                    completeCallback(false);
                }
                return;
            }

            System.Action<CommandChain> commandChainsCompleteCallback =
                (obj) => {
                    // Force complete the sub quest chains that need to be complete for the epic quest to be complete
                    ForceCompleteEpicSubQuestChains(epicQuestModel, 0, 0, () => {
                        // Complete the epic quest in the quest system
                        if (!questManager.CheckCompletionRequirements(questDef.Id, gs.GS.Api.State)) {
                            if (completeCallback != null) {
                                completeCallback(false);
                            }
                            return;
                        }

                        // Complete all requirements so tracking information is updated
                        foreach (var req in questDef.CompletionReqList) {
                            // Each requirement is simulated even after the completion check
                            // passed, so tracker counters and inventory match what the player
                            // would have done.
                            ForceCompleteQuestRequirement(req);
                        }

                        // Try to mark the quest complete
                        if (TryMarkQuestAsComplete(questDef.Id)) {
                            // The AutoComplete test sits in the loop condition. Auto-complete
                            // quests already received rewards in OnQuestStateChangedInternal
                            // during TryMarkQuestAsComplete.
                            for (int i = 0; !questDef.AutoComplete && i < questDef.RewardDefList.Count; i++) {
                                var rewardDef = questDef.RewardDefList[i];

                                var delta = InventoryManager.AddInventoryItem(rewardDef.Type, rewardDef.Value);
                                if (delta != null) {
                                    delta.Apply();
                                }
                            }

                            AutoCommandChain.Run(
                                data: GetCommandDataForQuestPhases(questDef, new System.Collections.Generic.List<string> { "abletocomplete", "completed" }),
                                completeCallback: (c) => {
                                    // Mark the quest as granted after initializing the command chain for the completed phase
                                    // This prevents the quest system from restarting the command chain
                                    MarkQuestAsRewardsGranted(questDef.Id);

                                    if (completeCallback != null) {
                                        completeCallback(true);
                                    }
                                }
                            );
                        } else {
                            logger.Error("Could not complete quest with id '{0}'!", questDef.Id);
                            if (completeCallback != null) {
                                completeCallback(false);
                            }
                        }
                    });
                };

            // If it has been activated, the rest of the process can flow smoothly
            if (IsQuestActivated(questDef.Id)) {
                // The continuation ignores its CommandChain argument, so null is passed when no
                // chain ran.
                commandChainsCompleteCallback(null);
            } else {
                // Resolve the first phase of the quest, so we can activate it next
                AutoCommandChain.Run(
                    data: GetCommandDataForQuestPhases(questDef, new System.Collections.Generic.List<string> { "available" }),
                    completeCallback: (c) => {

                        // Hack to mark the required use of the talrora quest 'unlocked && -> available'
                        MarkQuestAsActivated(questDef.Id);

                        // Resolve the in progress phase completion, this will really only show any command chain info for tutorial quests
                        // NOTE: As of writing this code, we're not sure about any depenencies on the sequences the commands are executed SYNCHRONOUSLY
                        // and how they interact with the quest system
                        AutoCommandChain.Run(
                            data: GetCommandDataForQuestPhases(questDef, new System.Collections.Generic.List<string> { TalroraQuestManager.COMMAND_PHASE_IN_PROGRESS }),
                            completeCallback: commandChainsCompleteCallback
                        );
                    }
                );
            }

        }

        /// <summary>
        /// Walks the chains by (chain, index) pairs through callbacks: each sub quest's completion
        /// advances the index. Running past a chain's Count, or meeting a dropped chain, moves to
        /// index 0 of the next chain. completeCallback runs after the last chain.
        /// </summary>
        private static void ForceCompleteEpicSubQuestChains(Talrora.DataModel.EpicQuestModel epicQuestModel, int chainIndex, int chainSubQuestIndex, System.Action completeCallback) {
            if (chainIndex >= epicQuestModel.SubQuestChains.Length) {
                if (completeCallback != null) {
                    completeCallback();
                }
                return;
            }

            if (epicQuestModel.SubQuestChains[chainIndex] == null || chainSubQuestIndex >= epicQuestModel.SubQuestChains[chainIndex].Count) {
                ForceCompleteEpicSubQuestChains(epicQuestModel, chainIndex + 1, 0, completeCallback);
                return;
            }

            ForceCompleteSubQuest(epicQuestModel.SubQuestChains[chainIndex][chainSubQuestIndex].Def, () => {
                ForceCompleteEpicSubQuestChains(epicQuestModel, chainIndex, chainSubQuestIndex + 1, completeCallback);
            });
        }

        /// <summary>
        /// A completed sub quest returns at once. Otherwise its available and in-progress commands
        /// run, its requirements are simulated, the quest is marked complete and manual rewards are
        /// added. The able-to-complete and completed commands then run before rewards-granted is
        /// set.
        /// </summary>
        private static void ForceCompleteSubQuest(Talrora.DataModel.BaseQuestDef questDef, System.Action completeCallback) {
            if (IsQuestCompleted(questDef.Id)) {
                if (completeCallback != null) {
                    completeCallback();
                }
                return;
            }

            // Run the required commands
            AutoCommandChain.Run(
                data: GetCommandDataForQuestPhases(questDef, new System.Collections.Generic.List<string> { "available", TalroraQuestManager.COMMAND_PHASE_IN_PROGRESS }),
                completeCallback: (c) => {

                    // Complete all requirements
                    foreach (var req in questDef.CompletionReqList) {
                        ForceCompleteQuestRequirement(req);
                    }

                    // Mark the quest as complete
                    if (TryMarkQuestAsComplete(questDef.Id)) {
                        // Reward the player the goods
                        for (int i = 0; !questDef.AutoComplete && i < questDef.RewardDefList.Count; i++) {
                            var rewardDef = questDef.RewardDefList[i];

                            var delta = InventoryManager.AddInventoryItem(rewardDef.Type, rewardDef.Value);
                            if (delta != null) {
                                delta.Apply();
                            }
                        }

                        // Run the completed phase command
                        AutoCommandChain.Run(
                            data: GetCommandDataForQuestPhases(questDef, new System.Collections.Generic.List<string> { "abletocomplete", "completed" }),
                            completeCallback: (c2) => {
                                MarkQuestAsRewardsGranted(questDef.Id);
                                if (completeCallback != null) {
                                    completeCallback();
                                }
                            }
                        );

                    } else {
                        logger.Error("Could not complete quest with id '{0}'!", questDef.Id);
                    }
                }
            );
        }

        /// <summary>
        /// Simulates the player action behind one requirement. Most cases bump tracker counters,
        /// many also grant items, and some change world state such as buildings, orders or regions.
        /// A delta set by a case is applied at the end, and ids with no case do nothing.
        /// </summary>
        private static void ForceCompleteQuestRequirement(Talrora.DataModel.BaseQuestDef.CompletionReqDef req) {

            IDeltaContext delta = null;

            switch (req.RequirementId) {

                case "buildings_type_constructed": {
                        // Only constructs when no building with that id exists yet; an existing
                        // building is left as it is.
                        var building = BuildingManager.GetBuilding(req.ItemId);
                        if (building == null) {
                            var placeableDef = PlaceableManager.GetPlaceableDefFromBuildingId(req.ItemId);
                            if (placeableDef == null) {
                                logger.Error("Missing placeable def {0}", req.ItemId);
                                return;
                            }
                            Placeable placeable;
                            PlaceableModel placeableModel;
                            PlaceableManager.CreatePlaceable(placeableDef, out placeable, out placeableModel);
                            if (placeable == null) {
                                logger.Error("Placeable could not be created {0}.", placeableDef.Id);
                                return;
                            }
                            Talrora.GameStates.World.Grid grid = null;
                            int cellIndex = -1;

                            // Initialised with a null grid; the free position is looked up
                            // afterwards.
                            placeable.Init(placeableModel, grid);
                            if (!WorldManager.CurrentWorld.GetFirstAvailableGridPosition(placeable, out grid, out cellIndex)) {
                                logger.Error("There is nowwhere to place this placeable {0}.", placeableDef.Id);
                                return;
                            }

                            // Move building into place and construct
                            placeable.Editing = true;
                            // Placement follows a manual edit: the anchor cell comes from the grid
                            // search, the position is snapped by the grid, and ConfirmEdit commits
                            // it.
                            placeable.ParentGrid = grid;
                            placeable.AnchorCellIndex = cellIndex;
                            placeable.CachedTransform.position = placeable.ParentGrid.GetSnappedPlaceablePosition(placeable);

                            // Confirm placement
                            if (!placeable.ConfirmEdit()) {
                                logger.Error("Cannot confirm editing for placeable {0}.", placeableDef.Id);
                                return;
                            }

                            // Now we can force build this
                            placeable.Building.ForceBuildingConstructed();

                            // Set back to initial state
                            placeable.Building.Model.BuildingState = BaseBuildingModel.BuildingStates.Idling;

                            // XP and three construction counters (overall, per group and per
                            // building) are recorded only when a def is found.
                            var buildingDef = BuildingManager.GetBuildingDef(placeable.Building.Id);
                            if (buildingDef != null) {
                                PlayerModel.Instance.AddXp(buildingDef.ConstructionXpGranted).Apply();
                                
                                ActionTracker.Track(
                                    ActionTracker.ConstructPath("buildings", "constructed"), 1
                                );

                                ActionTracker.Track(
                                    ActionTracker.ConstructPath("buildings", buildingDef.GroupId, "constructed"), 1
                                );

                                ActionTracker.Track(
                                    ActionTracker.ConstructPath("buildings", buildingDef.Id, "constructed"), 1
                                );
                            }
                        }
                        break;
                    }
                case "buildings_type_repaired": {
                        // Repair is only finished for a building that already exists.
                        var building = BuildingManager.GetBuilding(req.ItemId);
                        if (building != null) {
                            building.FinishBuildingRepair();
                        }
                        break;
                    }
                case "goods_type_inventory": {
                        delta = InventoryManager.AddInventoryItem(req.ItemId, req.ItemValue);
                        break;
                    }
                case "goods_type_producedcollected": {
                        ActionTracker.Track(ActionTracker.ConstructPath(req.ItemId, "goodsproducedcollected"), req.ItemValue);
                        delta = InventoryManager.AddInventoryItem(req.ItemId, req.ItemValue);
                        break;
                    }

                case "item_type_collected": {
                        ActionTracker.Track(ActionTracker.ConstructPath(req.ItemId, "itemscollected"), req.ItemValue);
                        delta = InventoryManager.AddInventoryItem(req.ItemId, req.ItemValue);
                        break;
                    }
                case "good_type_planted": {
                        ActionTracker.Track(ActionTracker.ConstructPath(req.ItemId, "goodplanted"), req.ItemValue);
                        delta = InventoryManager.AddInventoryItem(req.ItemId, req.ItemValue);
                        break;
                    }
                case "good_type_rushed": {
                        ActionTracker.Track(ActionTracker.ConstructPath(req.ItemId, "goodrushed"), req.ItemValue);
                        break;
                    }
                case "item_type_consumed": {
                        ActionTracker.Track(ActionTracker.ConstructPath(req.ItemId, "itemsconsumed"), req.ItemValue);
                        break;
                    }
                case "currency_type_inventory": {
                        // Currency goes through CurrencyAdd with the "soft" source, and the
                        // returned delta is applied after the switch.
                        delta = PlayerModel.Instance.CurrencyAdd(req.ItemId, req.ItemValue, "soft", false);
                        break;
                    }
                case "account_xp": {
                        // Tops XP up to the target: Xp 40 with an ItemValue of 100 adds 60.
                        // Nothing happens at or above the target.
                        if (PlayerModel.Instance.Xp < req.ItemValue) {
                            delta = PlayerModel.Instance.AddXp(req.ItemValue - PlayerModel.Instance.Xp);
                        }
                        break;
                    }
                case "account_level": {
                        if (PlayerModel.Instance.Level < req.ItemValue) {
                            PlayerModel.Instance.OverrideLevel(req.ItemValue);
                        }
                        break;
                    }
                case "timed_order_filled": {
                        // We need to refill the timed orders first
                        var timedOrderManager = TimedOrdersManager.Instance;
                        // Models are recreated first so that order sets exist to draw from.
                        timedOrderManager.CreateTimedOrdersModel(forceRecreateModel: true);

                        for (int t = 0; t < req.ItemValue; t++) {
                            // Cycles through order sets by modulo: with 3 sets and an ItemValue of
                            // 5, sets 0, 1, 2, 0 and 1 are used.
                            var orderSetModelIndex = t % timedOrderManager.TimedOrdersModel.OrderSetModels.Count;
                            var orderSetModel = timedOrderManager.TimedOrdersModel.OrderSetModels[orderSetModelIndex];
                            // Coin and XP rewards for each cargo are applied immediately, as if
                            // each order were filled.
                            foreach (var cargoModel in orderSetModel.CargoModels) {
                                // For each cargo model, we simulate the redemption of the item as if it was fulfilled,
                                // but do not go through the process of removing the item from the timed orders train
                                PlayerModel.Instance.CurrencyAdd("soft", cargoModel.CoinReward, "soft", false).Apply();
                                PlayerModel.Instance.AddXp(cargoModel.XpReward).Apply();
                            }

                            delta = InventoryManager.AddInventoryItem(orderSetModel.RewardId, orderSetModel.RewardCount);
                        }

                        ActionTracker.Track(ActionTracker.ConstructPath(req.ItemId, "timed-order-filled"), req.ItemValue);
                        break;
                    }
                case "untimed_order_filled": {
                        for (int i = 0; i < req.ItemValue; i++) {
                            // A new train model is created for each filled order, and every car's
                            // coin and XP rewards are applied at once.
                            var trainModel = UntimedOrdersManager.CreateTrainModel("train_1", false);
                            for (int j = 0; j < trainModel.TrainCarModels.Count; j++) {
                                var trainCarModel = trainModel.TrainCarModels[j];

                                PlayerModel.Instance.CurrencyAdd("soft", trainCarModel.CoinReward, "soft", false).Apply();
                                PlayerModel.Instance.AddXp(trainCarModel.XpReward).Apply();

                                delta = InventoryManager.AddInventoryItem(trainCarModel.RewardId, 1);
                            }
                        }
                        ActionTracker.Track(ActionTracker.ConstructPath(req.ItemId, "untimed-order-filled"), req.ItemValue);
                        break;
                    }
                case "num_regions_unlocked": {
                        // Unlocks the next ItemValue regions, then flushes the state changes once.
                        var nextUnlockableRegions = RegionManager.GetNextNUnlockableRegions(req.ItemValue);
                        foreach (var region in nextUnlockableRegions) {
                            RegionManager.UnlockRegion(region.Id);
                        }

                        RegionManager.FlushRegionStateChanges();

                        break;
                    }
                case "good_production_started": {
                        ActionTracker.Track(ActionTracker.ConstructPath(req.ItemId, "goodproductionstarted"), req.ItemValue);
                        delta = InventoryManager.AddInventoryItem(req.ItemId, req.ItemValue);
                        break;
                    }
                case "region_unlocked": {
                        // Unlocks one named region and turns off the unlock flow before flushing.
                        RegionManager.UnlockRegion(req.ItemId);
                        RegionManager.DisableUnlockFlow();
                        RegionManager.FlushRegionStateChanges();
                        break;
                    }
                // This case and the ones after it only add to tracker counters.
                case "num_fish_caught": {
                        ActionTracker.Track(ActionTracker.ConstructPath("num-fish-caught"), req.ItemValue);
                        break;
                    }
                case "cat_fed_count": {
                        ActionTracker.Track(ActionTracker.ConstructPath("catfeeding", req.ItemId), req.ItemValue);
                        break;
                    }
                case "quest_completed": {
                        ActionTracker.Track("totalquestscompleted", req.ItemValue);
                        break;
                    }
                case "crops_harvested": {
                        ActionTracker.Track("totalcropsharvested", req.ItemValue);
                        break;
                    }
                case "goods_collected": {
                        ActionTracker.Track("totalgoodscollected", req.ItemValue);
                        break;
                    }
                case "total_cats_fed": {
                        ActionTracker.Track("totalcatsfed", req.ItemValue);
                        break;
                    }
                case "buildings_type_cleaned": {
                        // Counts a single cleaning regardless of ItemValue.
                        ActionTracker.Track(ActionTracker.ConstructPath("buildings", req.ItemId, "cleaned"), 1);
                        break;
                    }
            }
            if (delta != null) {
                delta.Apply();
            }
        }

        /// <summary>
        /// Writes a value into the quest manager's session store, creating the store on first use,
        /// and requests a check pass so requirements can see the value. Does nothing before
        /// LoadDefs.
        /// </summary>
        public static void SetSessionState(string path, object value) {
            if (questManager == null) {
                return;
            }

            if (questManager.SessionStore == null) {
                questManager.SessionStore = new System.Collections.Generic.Dictionary<string, object>();
            }

            gs.data.Data.Set(questManager.SessionStore, path, value);
            RunChecks();
        }

        /// <summary>
        /// Called when a quest command chain ends. The completed phase marks rewards granted, and
        /// the in-progress phase shows a start toaster for sub quests configured for it. Other
        /// phases need nothing here.
        /// </summary>
        public static void OnCommandChainComplete(Talrora.Command.CommandChain commandChain) {

            if (commandChain.QuestPhase == "completed") {
                MarkQuestAsRewardsGranted(commandChain.QuestId);
            } else if (commandChain.QuestPhase == TalroraQuestManager.COMMAND_PHASE_IN_PROGRESS) {
                var questDef = GetQuestDef<Talrora.DataModel.BaseQuestDef>(commandChain.QuestId);
                if (questDef == null) {
                    logger.Error("Could not find a QuestDef tied to questId '{0}'", commandChain.QuestId);
                    return;
                }

                if (questDef is Talrora.DataModel.SubQuestDef && (questDef as Talrora.DataModel.SubQuestDef).AutoShowStartToaster) {
                    ShowQuestToaster(commandChain.QuestId, (questDef as Talrora.DataModel.SubQuestDef).StartToasterStringId);
                }
            }
        }

        /// <summary>
        /// The icon defaults to the def's icon and the title to "new-quest" when not given; the
        /// body string is used as passed. Unknown or empty ids are logged and nothing is shown.
        /// </summary>
        public static void ShowQuestToaster(string questId, string toasterStringId, string toasterIconId = null, string toasterTitleStringId = null) {

            if (string.IsNullOrEmpty(questId)) {
                logger.Error("questId was null or empty!");
                return;
            }

            var questDef = GetQuestDef<Talrora.DataModel.BaseQuestDef>(questId);
            if (questDef == null) {
                logger.Error("Could not find a QuestDef tied to questId '{0}'", questId);
                return;
            }

            var toasterMetadata = new Core.PropertyContainer();
            toasterMetadata.Add("icon_asset_id", string.IsNullOrEmpty(toasterIconId) ? questDef.IconId : toasterIconId);
            toasterMetadata.Add("title_loc_id", string.IsNullOrEmpty(toasterTitleStringId) ? "new-quest" : toasterTitleStringId);
            toasterMetadata.Add("body_loc_id", toasterStringId);
            toasterMetadata.Add("quest_id", questId);

            ToasterManager.Instance.ShowToaster(Talrora.UI.Toaster.ToasterTypes.QUEST, toasterMetadata);
        }

        /// <summary>
        /// Sets state 5 directly on the state record. No state change event is raised here, and
        /// nothing happens for an id without a state.
        /// </summary>
        public static void MarkQuestAsRewardsGranted(string questId) {
            var qState = questManager.GetQuestState(questId);
            if (qState != null) {
                gs.data.Data.Set(qState, "state", STATE_REWARDS_GRANTED);
            }
        }

        /// <summary>
        /// Currency and XP values are scaled by their quest bonus; other item types pass through
        /// unchanged. The item def is used without a null check, so the id must be known.
        /// </summary>
        public static int GetBonusModifiedRewardValue(string itemId, int baseValue) {
            var itemDef = ItemManager.GetItemDef(itemId);
            switch (itemDef.Type) {
                case ItemDef.ItemType.Currency: {
                    return KittenBonusManager.GetCeiledBonusModifiedItemValue(baseValue, "kitten-bonus-quest-coin");
                }
                case ItemDef.ItemType.XP: {
                    return KittenBonusManager.GetCeiledBonusModifiedItemValue(baseValue, "kitten-bonus-quest-xp");
                }
                default: {
                    return baseValue;
                }
            }
        }

        /// <summary>
        /// Setting this to true also flushes pending chains at once, instead of waiting for the
        /// next LateUpdate.
        /// </summary>
        public static bool RunCommandChains {
            get {
                return runCommandChains;
            }

            set {
                runCommandChains = value;

                if (runCommandChains) {
                    QueuePendingCommandChainActions();
                }
            }
        }
    }
}
