/*
 * Holds the game's config and state dictionaries. These are either bundled defaults from the
 * "config0" and "state0" assets or the live GS.Api ones, and OfflineMode chooses between them on
 * every property read. Load fetches both assets asynchronously and parses them as JSON. It reports
 * the first failure through the failure callback and calls success only when both parse.
 * OnStateChangeForced sorts changed paths by prefix into flags, then reinitialises the player
 * model or the inventory, or returns to the Landing state. Init subscribes to the GS state-change
 * event.
 */
using System.Collections.Generic;
using Core;
using Core.AssetManager;
using gs;
using gs.data;
using Talrora.DataModel;
using Talrora.GameStates;
using Talrora.GameStates.World;
using Talrora.Utils;
using System;
using UnityEngine;
using Talrora.Audio;

namespace Talrora.Managers {

    public static class TalroraDataManager {

        #region Events

        /// <summary>
        /// Values are powers of two, so several kinds can be ORed together for one batch of paths.
        /// </summary>
        private enum UpdateTypes {
            None = 0,
            Account = 1,
            World = 2,
            Inventory = 4
        };

        #endregion

        #region Constants

        private const string state0AssetId      = "state0";
        private const string config0AssetId     = "config0";

        /// <summary>
        /// The prefixes include the trailing dot, so "account.coins" matches but a path starting
        /// with "accounts" does not.
        /// </summary>
        private const string RELOAD_ACCOUNT_KEY  = "account.";
        private const string RELOAD_INVENTORY_KEY = "inventory.";

        #endregion

        private static Dictionary<string, object> config0;
        private static Dictionary<string, object> state0;
        /// <summary>
        /// World-reload prefixes; any path starting with one of them sets the World flag.
        /// </summary>
        private static List<string> reloadWorldKeys = new List<string>(){
            "timewarp"
        };
		private static gs.log.Logger logger = LoggerFactory.GetLogger<DefaultLogger>();

        public static bool OfflineMode = false;

		public static void Load(Action successCallback, Action<string> failureCallback) {

			AssetManager.Instance.LoadAssetsAsync(new List<string>{
                config0AssetId,
                state0AssetId
			}, (loadProxy) => {
				var textAsset = AssetManager.Instance.Instantiate<TextAsset>(config0AssetId);
				if (textAsset == null) {
					var error = "Config0 cannot be found";
					logger.Error(error);
					if (failureCallback != null) {
						failureCallback(error);
					}
					return;
				}
				// Config is parsed before state, so a config failure returns before the state
				// asset is touched.
				config0 = JSON.Parse<Dictionary<string, object>>(textAsset.text);
				if (config0 == null) {
					var error = "Config0 cannot be parsed: " + textAsset.text;
					logger.Error(error);
					if (failureCallback != null) {
						failureCallback(error);
					}
					return;
				}
				textAsset = AssetManager.Instance.Instantiate<TextAsset>(state0AssetId);
				if (textAsset == null) {
					var error = "State0 cannot be found";
					logger.Error(error);
					if (failureCallback != null) {
						failureCallback(error);
					}
					return;
				}
				state0 = JSON.Parse<Dictionary<string, object>>(textAsset.text);
				if (state0 == null) {
					var error = "State0 cannot be parsed: " + textAsset.text;
					logger.Error(error);
					if (failureCallback != null) {
						failureCallback(error);
					}
					return;
				}
				if (successCallback != null) {
					successCallback();
				}
			});
		}

		public static void Init() {
            GS.Api.OnStateChange += OnStateChange;
        }

        public static void ForceDiskCommit() {
            GlobalEventDispatcher.DispatchEvent("STATE_FLUSH_REQUESTED", null);
        }

        #region Handlers

        public static void OnStateChange(object sender, EventArgs e)
        {
        }

        private static UpdateTypes HandleStateChange(string path)
        {
            // IndexOf equal to 0 is a prefix test. Account is checked before inventory, inventory
            // before the world keys, and an unmatched path yields None.
            if (path.IndexOf(RELOAD_ACCOUNT_KEY) == 0) {
                return UpdateTypes.Account;
            }
            else if (path.IndexOf(RELOAD_INVENTORY_KEY) == 0) {
                return UpdateTypes.Inventory;
            }
            else {
                for (int i = 0; i < reloadWorldKeys.Count; i++) {
                    if (path.IndexOf(reloadWorldKeys[i]) == 0) {
                        return UpdateTypes.World;
                    }
                }
            }

            return UpdateTypes.None;
        }

        public static void OnStateChangeForced(List<string> paths)
        {
            UpdateTypes updateType = UpdateTypes.None;
            for (int i = 0; i < paths.Count; i++) {
                // Paths "account.x" and "inventory.y" combine to Account|Inventory = 5.
                updateType |= HandleStateChange(paths[i]);
            }

            // Account changes reinitialise the player model in any game state.
            if ((updateType & UpdateTypes.Account) == UpdateTypes.Account) {
                PlayerModel.Instance.Init();
            }
            // World and inventory reloads happen only in WorldState. A world change goes to
            // Landing and takes precedence, so InventoryManager.Init is skipped when both flags
            // are set.
            if (TalroraGameStateController.Instance.CurrentState is WorldState) {
                if ((updateType & UpdateTypes.World) == UpdateTypes.World) {
                    TalroraGameStateController.Instance.ChangeState("Landing");
                }
                else if ((updateType & UpdateTypes.Inventory) == UpdateTypes.Inventory) {
                    InventoryManager.Init();
                }
            }
        }

        #endregion

        #region Properties

		public static Dictionary<string, object> Config0 {
			get { return config0; }
		}

        public static IDictionary<string, object> Config {
            // Evaluated on every read, so toggling OfflineMode switches the source at once.
            // Config0 and State0 always return the bundled copies.
            get { return OfflineMode ? config0 : GS.Api.Config; }
        }

        public static Dictionary<string, object> State0 {
            get { return state0; }
        }

        public static IDictionary<string, object> State {
            get { return OfflineMode ? state0 : GS.Api.State; }
        }

        #endregion
    }
}
