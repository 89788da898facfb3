/*
 * Shows a character dialog for the character named in command data and completes when the dialog
 * finishes. Start validates the character and its comma-separated dialog ids, optionally reads
 * animation ids and takes the camera offset from the character's definition. It then reuses the
 * one CharacterDialog kept in a static field or loads its prefab asynchronously, and parents it to
 * the overlay container before calling Init with OnDialogComplete as the callback. The static
 * dialog and load proxy are shared by every instance of both subclasses, which differ only in the
 * dialog type passed to Init.
 */
using Core;
using Core.AssetManager;
using gs.data;
using Talrora.DataModel;
using Talrora.GameStates;
using Talrora.GameStates.World;
using Talrora.GameStates.World.UI.Dialog;
using System.Text.RegularExpressions;
using Talrora.Managers;
using UnityEngine;

namespace Talrora.Command {
    public abstract class BaseShowCharacterDialogCommand : BaseCommand {
        private const string ASSET_KEY = "CharacterDialog";
        private const string GIFT_ITEM_ID_KEY = "gift-item-id";
        private const string GIFT_ITEM_QUANTITY_KEY = "gift-item-quantity";

        public const string DIALOG_IDS_KEY = "dialog-ids";
        public const string ANIMATION_IDS_KEY = "animation-ids";

        /// <summary>
        /// Static, so one dialog object outlives each command; by default it is only deactivated on
        /// completion and the next command reuses it without loading the asset again.
        /// </summary>
        protected static CharacterDialog dialog;
        protected Character targetCharacter;
        protected string[] dialogIds;
        protected string[] animationIds;
        protected Vector3 cameraOffset = Vector3.zero;

        protected static AssetLoadProxy assetLoadProxy;

        private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<BaseShowCharacterDialogCommand>();

        protected BaseShowCharacterDialogCommand() {}

        protected abstract CharacterDialog.DialogTypes DialogType { get; }

        public override void Start() {
            // On replay, a gift item named in data is removed only if at least that quantity is
            // held, so too few items means nothing is removed; quantity defaults to 1.
            if (IsReplay) {
                string giftItemId = gs.data.Data.Opt<string>(data, GIFT_ITEM_ID_KEY, null);
                if (!string.IsNullOrEmpty(giftItemId)) {
                    int giftItemQuantity = gs.data.Data.Opt<int>(data, GIFT_ITEM_QUANTITY_KEY, 1);
                    if (InventoryManager.HasAtleast(giftItemId, giftItemQuantity)) {
                        Talrora.Managers.InventoryManager.RemoveGiftItem(giftItemId, giftItemQuantity, string.Empty);
                    }
                }
            }

            string characterId = gs.data.Data.Opt<string>(data, CHARACTER_ID_KEY, null);
            if (string.IsNullOrEmpty(characterId)) {
                logger.Error("Missing character id");
                Complete();
                return;
            }

            targetCharacter = Characters.CharacterManager.GetCharacter(characterId);
            if (targetCharacter == null) {
                logger.Error("Can't find character {0}", characterId);
                Complete();
                return;
            }

            // Get dialog ids from cmd
            string multipleDialogIds = gs.data.Data.Opt<string>(data, DIALOG_IDS_KEY, null);
            if (string.IsNullOrEmpty(multipleDialogIds)) {
                logger.Error("Missing dialog id(s)");
                Complete();
                return;
            }
            // All whitespace is stripped before splitting, so " intro_a, intro_b " becomes
            // ["intro_a", "intro_b"]; a doubled comma leaves an empty entry in the array.
            multipleDialogIds = Regex.Replace(multipleDialogIds, @"\s+", string.Empty);
            dialogIds = multipleDialogIds.Split(',');

            // Get animation ids for the opening animations
            string multipleAnimationIds = gs.data.Data.Opt<string>(data, ANIMATION_IDS_KEY, null);
            // Optional; when absent, animationIds stays null on a freshly created command.
            if (!string.IsNullOrEmpty(multipleAnimationIds)) {
                multipleAnimationIds = Regex.Replace(multipleAnimationIds, @"\s+", string.Empty);
                animationIds = multipleAnimationIds.Split(',');
            }

            // Override the default camera offset with the one from data
            cameraOffset = targetCharacter.CharacterDef.UIDialogCameraOffset;

            LoadUI();

            // Runs after LoadUI returns: for a reused dialog, Init has already been called by
            // then, while a first load may still be in progress.
            WorldUI.Instance.HideHud(false, true, false);
        }

        public override void Complete() {
			// Reached from every error path too, including ones before any UI was requested. When
			// true, the asset load is released and the dialog is disposed, unparented and
			// destroyed, clearing the static field so the next command loads it again; otherwise
			// the dialog is only deactivated for reuse.
			if(UnloadUIOnComplete) {
				if(assetLoadProxy != null) {
					AssetManager.Instance.UnloadAssets(assetLoadProxy.LoadId);
                	assetLoadProxy = null;
				}

				if(dialog != null && dialog.gameObject != null) {
	                dialog.Dispose();
					dialog.transform.SetParent(null);
	                UnityEngine.Object.Destroy(dialog.gameObject);
	                dialog = null;
				}
			} else if(dialog != null && dialog.gameObject != null){
                dialog.gameObject.SetActive(false);
            }

            // Dispose of the dialog so that it can unsubscribe from any events.
			if(dialog != null) {
				dialog.Dispose();
			}

            // The HUD is shown on every completion path, even when Start returned before hiding
            // it.
            if (WorldUI.Instance != null)
            {
                WorldUI.Instance.ShowHud(true, false);
            }

            base.Complete();
        }

        protected virtual void LoadUI() {
            if (dialog != null) {
                // Already instantiated
                OnUIInstantiated();
            } else {
                // Load dialog UI asset
                assetLoadProxy = AssetManager.Instance.LoadAssetAsync(ASSET_KEY, OnUILoaded, null, false);
            }
        }

        /// <summary>
        /// Looks the prefab up by ASSET_KEY rather than through the parameter, which shadows the
        /// static field of the same name.
        /// </summary>
        protected virtual void OnUILoaded(AssetLoadProxy assetLoadProxy) {
            GameObject uiPrefab;
            if (AssetManager.Instance.TryGet(ASSET_KEY, out uiPrefab)) {
                InstantiateUI(uiPrefab);
            } else {
                logger.Error("Could not find Dialog UI prefab with id '{0}'!", ASSET_KEY);
                Complete();
            }
        }

        /// <summary>
        /// Any failure here logs and completes, so the chain does not wait on a dialog that never
        /// appears.
        /// </summary>
        protected virtual void InstantiateUI(GameObject uiPrefab) {
            GameObject uiInstance;
            if (!AssetManager.Instance.TryInstantiate(ASSET_KEY, out uiInstance)) {
                logger.Error("Could not instantiate Dialog UI with asset id '{0}'", ASSET_KEY);
                Complete();
                return;
            }
            dialog = uiInstance.GetComponent<CharacterDialog>();
            if (dialog == null) {
                logger.Error("Could not find BaseDialog component on instantiated object with asset id '{0}'", ASSET_KEY);
                Complete();
                return;
            }

            OnUIInstantiated();
        }

        protected virtual void OnUIInstantiated() {
            dialog.transform.SetParent(TalroraGameStateController.Instance.OverlayContainer, false);
            dialog.Init(DialogType, OnDialogComplete, targetCharacter, dialogIds, animationIds, cameraOffset, data, questId);
        }

        protected virtual void OnDialogComplete() {
            Complete();
        }

        /// <summary>
        /// Neither subclass here overrides this, so both keep and reuse the dialog rather than
        /// unloading it.
        /// </summary>
        protected virtual bool UnloadUIOnComplete {
            get { return false; }
        }
    }

    public class ShowUISpaceCharacterDialogCommand : BaseShowCharacterDialogCommand {
        public ShowUISpaceCharacterDialogCommand() {}

        protected override CharacterDialog.DialogTypes DialogType {
            get { return CharacterDialog.DialogTypes.UI; }
        }
    }

    public class ShowWorldSpaceCharacterDialogCommand : BaseShowCharacterDialogCommand {
        public ShowWorldSpaceCharacterDialogCommand() {}

        protected override CharacterDialog.DialogTypes DialogType {
            get { return CharacterDialog.DialogTypes.World; }
        }
    }
}
