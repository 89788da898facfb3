/*
 * Runs a quest's command chain as an action state and, while it runs, limits which colliders
 * respond to input. OnEnter checks the state data for the chain list, quest id and phase, then
 * builds and starts a CommandChain that reports back through OnCommandChainComplete. The chain can
 * call the whitelist and blacklist methods on this action. Each of those methods first undoes
 * earlier changes, then scans the colliders under the UI root and the current world, recording
 * every collider it disables in changedColliders. ReturnCollidersToPreviousState undoes those
 * records, and Complete always calls it. If the chain finishes while another action sits on top,
 * completion waits until Resume.
 */
using Core;
using Talrora.Command;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Talrora.GameStates.World.Actions {

    public class CommandChainExecutionAction : BaseAction {

        /// <summary>
        /// Keys into stateData that OnEnter reads; ShouldSkipIntro also reads CHAIN_DATA_KEY from a
        /// container it is given.
        /// </summary>
        public const string CHAIN_DATA_KEY = "chaindatakey";
        public const string QUEST_ID_KEY = "questid";
        public const string QUEST_PHASE_KEY = "phase";
        /// <summary>
        /// Colliders on these layers are skipped by both the whitelist and blacklist passes, so
        /// they are never disabled or recorded.
        /// </summary>
        private static readonly string[] IGNORED_COLLIDER_LAYERS = { "ShadowReceiver" };

        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<CommandChainExecutionAction>();
        /// <summary>
        /// MapIds adds these ids to every whitelist but not to blacklists, so matching objects stay
        /// enabled even under DisableAllColliders.
        /// </summary>
        private static HashSet<string> defaultWhitelistedObjectIds = new HashSet<string>() { "6aeb9823-fcb9-4c13-b16a-ff404a48a925" };

        public string QuestId { get { return questId;} }
        public string QuestPhase { get {return questPhase;} }

        private CommandChain commandChain;
        /// <summary>
        /// Each collider this action changed maps to [enabled before the change, state this action
        /// set]; the second value lets the restore step detect later changes made by something
        /// else.
        /// </summary>
        private Dictionary<Collider, bool[]> changedColliders = new Dictionary<Collider, bool[]>();
        /// <summary>
        /// Filled in the constructor with LayerMask.NameToLayer; an unknown layer name gives -1,
        /// which matches no real layer, so nothing would be skipped.
        /// </summary>
        private int[] ignoredColliderLayers;
        /// <summary>
        /// Set when the chain finishes while another state is current, so that Resume completes
        /// instead.
        /// </summary>
        private bool completeOnResume;
        private string questId;
        private string questPhase;

        public CommandChainExecutionAction() {
            ignoredColliderLayers = IGNORED_COLLIDER_LAYERS.Select(LayerMask.NameToLayer).ToArray();
        }

        public override void OnEnter() {
            base.OnEnter();
            try {
                // A missing or wrongly typed entry is expected to surface here as a
                // UnityException.
                AssertStateData(new List<StateDataValidator> {
                    new StateDataValidator(CHAIN_DATA_KEY, typeof(List<object>)),
                    new StateDataValidator(QUEST_ID_KEY, typeof(string)),
                    new StateDataValidator(QUEST_PHASE_KEY, typeof(string))
                });
            }
            catch (UnityException e) {
                logger.Error(e.Message);
                // Completing here leaves commandChain null, so Complete skips the quest manager
                // notification and only restores colliders.
                Complete();
                return;
            }

            List<object> chainData = stateData.Get<List<object>>(CHAIN_DATA_KEY);
            questId = stateData.Get<string>(QUEST_ID_KEY);
            questPhase = stateData.Get<string>(QUEST_PHASE_KEY);
            // The chain receives this action so its commands can drive the collider restrictions;
            // OnCommandChainComplete is its completion callback.
            commandChain = new CommandChain(this, questId, questPhase, chainData, OnCommandChainComplete);
            commandChain.Start();
        }

        /// <summary>
        /// Only the first chain entry is inspected. A null or empty list gives false, and so does a
        /// first entry without a "command" value, because Opt then returns null.
        /// </summary>
        public static bool ShouldSkipIntro(PropertyContainer data) {
            List<object> list = data.Get<List<object>>(CHAIN_DATA_KEY);
            if (list == null || list.Count == 0) {
                return false;
            }

            string firstCommand = gs.data.Data.Opt(list[0], "command", (string)null);
            return firstCommand == "SKIP_INTRO";
        }

        public override void Resume() {
            // Without a deferred completion, Resume does nothing, so the chain simply carries on.
            if (completeOnResume) {
                Complete();
            }
        }

        public override void Complete() {
            // Order matters: the quest manager is told about the chain first, then colliders are
            // restored, then the base completes the state.
            if (commandChain != null) TalroraQuestManager.OnCommandChainComplete(commandChain);
            ReturnCollidersToPreviousState();
            base.Complete();
        }

        public override bool HandleBackButton() {
            // This action should not be interrupted by back button.
            return true;
        }

        /// <summary>
        /// Pushing rather than changing keeps this action on the stack in a suspended state, which
        /// is why a chain that finishes meanwhile is completed later in Resume.
        /// </summary>
        protected override void HandleChangeAction(BaseAction action, PropertyContainer properties) {
            stateMachine.PushState(action, properties);
        }

        public void DisableAllColliders() {
            // A null list leaves only the default ids whitelisted, so nearly every collider is
            // switched off.
            WhitelistCollidersByObjectId(null);
        }

        public void BlacklistCollidersByObjectId(List<string> blacklist) {
            // Restoring first keeps successive restrictions from stacking on top of each other.
            ReturnCollidersToPreviousState();
            // isWhitelist false keeps the default ids out of the blacklist.
            HashSet<string> blacklistedIds = MapIds(blacklist, false);
            Collider[] colliders = TalroraGameStateController.Instance.UIRootTransform.GetComponentsInChildren<Collider>();
            BlacklistCollidersByObjectId(colliders, blacklistedIds);

            colliders = WorldManager.CurrentWorld.transform.GetComponentsInChildren<Collider>();
            BlacklistCollidersByObjectId(colliders, blacklistedIds);
        }

        public void WhitelistCollidersByObjectId(List<string> whitelist) {
            ReturnCollidersToPreviousState();
            HashSet<string> whitelistedIds = MapIds(whitelist);
            Collider[] colliders = TalroraGameStateController.Instance.UIRootTransform.GetComponentsInChildren<Collider>();
            WhitelistCollidersByObjectId(colliders, whitelistedIds);

            colliders = WorldManager.CurrentWorld.transform.GetComponentsInChildren<Collider>();
            WhitelistCollidersByObjectId(colliders, whitelistedIds);
        }

        public void WhitelistQuestLogEntry(string questId) {
            ReturnCollidersToPreviousState();
            // DisableAllColliders restores again before disabling; the quest log entry is then
            // handled by QuestLogView and is not recorded in changedColliders.
            DisableAllColliders();
            WorldUI.Instance.QuestLogView.WhitelistEntry(questId);
        }

        /// <summary>
        /// A collider with no ObjectId, or with an id outside the set, is disabled and recorded
        /// with new state false. A whitelisted collider is forced on without being recorded, so if
        /// it was off before, it stays on after a restore.
        /// </summary>
        private void WhitelistCollidersByObjectId(Collider[] colliders, HashSet<string> whitelistedObjectIds) {
            for (int i = 0; i < colliders.Length; i++) {
                Collider collider = colliders[i];
                if (ignoredColliderLayers.Contains(collider.gameObject.layer)) {
                    continue;
                }

                ObjectId objectId = collider.GetComponent<ObjectId>();
                if (objectId == null || !whitelistedObjectIds.Contains(objectId.Id)) {
                    changedColliders.Add(collider, new bool[] {collider.enabled, false});
                    collider.enabled = false;
                }
                else {
                    collider.enabled = true;
                }
            }
        }

        /// <summary>
        /// Only colliders whose ObjectId is in the set are disabled and recorded; all others keep
        /// their current state.
        /// </summary>
        private void BlacklistCollidersByObjectId(Collider[] colliders, HashSet<string> blacklistedObjectIds) {
            for (int i = 0; i < colliders.Length; i++) {
                Collider collider = colliders[i];
                if (ignoredColliderLayers.Contains(collider.gameObject.layer)) {
                    continue;
                }

                ObjectId objectId = collider.GetComponent<ObjectId>();
                if (objectId != null && blacklistedObjectIds.Contains(objectId.Id)) {
                    changedColliders.Add(collider, new bool[] { collider.enabled, false });
                    collider.enabled = false;
                }
            }
        }

        public void WhitelistCollidersByBuildingId(string[] whitelist) {
            ReturnCollidersToPreviousState();
            // Everything is disabled first, then each building found by id re-enables its own
            // colliders; unknown ids are skipped.
            DisableAllColliders();
            for (int i = 0; i < whitelist.Length; i++) {
                BaseBuilding building = BuildingManager.GetBuilding(whitelist[i]);
                if (building == null) {
                    continue;
                }
                building.EnableColliders();
            }
            
            // The flag is cleared again by ReturnCollidersToPreviousState.
            handlesBuildingSelection = true;
        }

        public void WhitelistCollidersByShopItemId(string[] whitelist) {
            // DisableAllColliders performs the restore itself, so this path also starts from a
            // clean state; if the shop is missing, every collider stays disabled.
            DisableAllColliders();
            PlaceableShop shop = WorldUI.Instance.PlaceableShop;
            if (shop == null) {
                return;
            }

            for (int i = 0; i < whitelist.Length; i++) {
                PlaceableShopItem shopItem = shop.GetShopItemById(whitelist[i]);
                if (shopItem == null) {
                    continue;
                }

                Collider collider = shopItem.GetComponent<Collider>();
                if (collider == null) {
                    continue;
                }

                // The DisableAllColliders pass may already have recorded this collider, and
                // Dictionary.Add throws on a duplicate key, so the original prior state is kept.
                if (!changedColliders.ContainsKey(collider)) {
                    changedColliders.Add(collider, new bool[] { collider.enabled, true });
                }
                collider.enabled = true;
            }
            
        }

        /// <summary>
        /// Builds the id set for the passes. A whitelist starts with the default ids, a null list
        /// adds nothing, and each id has all whitespace removed, not only the ends, so " ab c "
        /// becomes "abc".
        /// </summary>
        private HashSet<string> MapIds(List<string> ids, bool isWhitelist = true) {
            HashSet<string> mappedIds = new HashSet<string>();
            if (isWhitelist) {
                mappedIds.UnionWith(defaultWhitelistedObjectIds);
            }

            if (ids != null) {
                for (int i = 0; i < ids.Count; i++) {
                    string objectId = Regex.Replace(ids[i], @"\s+", string.Empty); //trim spaces, then add
                    if (!mappedIds.Contains(objectId)) {
                        mappedIds.Add(objectId);
                    }
                }
            }
            return mappedIds;
        }

        /// <summary>
        /// Walks every recorded collider, skips destroyed ones (they compare equal to null),
        /// restores the rest when allowed, then clears all records and building selection.
        /// </summary>
        public void ReturnCollidersToPreviousState() {
            foreach (Collider collider in changedColliders.Keys) {
                if (collider != null) {
                    // Example: a record of [true, false] turns the collider back on only if it is
                    // still off; if something turned it on meanwhile, it is left alone.
                    bool previousState = changedColliders[collider][0];
                    bool newState = changedColliders[collider][1];

                    // Only restore if nothing else changed this since we did
                    if (collider.enabled == newState) {
                        collider.enabled = previousState;
                    }
                }
            }

            changedColliders.Clear();
            handlesBuildingSelection = false;
        }

        private void OnCommandChainComplete(CommandChain commandChain) {
            // Completion only happens directly when this action is on top; otherwise it is
            // deferred to Resume through completeOnResume.
            if (stateMachine.CurrentState == this) {
                Complete();
            }
            else {
                completeOnResume = true;
            }
        }
    }
}
