using Core;
using gs;
using gs.data;
using Talrora.Characters;
using Talrora.DataModel;
using Talrora.Managers;
using Talrora.UI;
using Talrora.UI.State;
using Talrora.Utils;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Talrora.GameStates.World.UI.Dialog
{
	/// <summary>
	/// Shows a character's dialog lines one at a time, advancing on click or back button. The UI
	/// type renders the character into a texture and lifts its panels above the UI.
	/// </summary>
	public class CharacterDialog : MonoBehaviour
	{
		#region Enums

		public enum DialogTypes
		{
			World,
			UI
		}
		#endregion

		#region Constants and Consts
		public const int UI_DIALOG_DEPTH = 20000;
		private const string NO_GIFT = "NoGift";
		private const string GIFT = "Gift";
		private const string INTRO_ANIM_NAME = "UI_CharacterDialog_Trans_In";
		private const string OUTRO_ANIM_NAME = "UI_CharacterDialog_Trans_Out";
		private const string CHANGE_TEXT_ANIM_NAME = "UI_CharacterDialog_ChangeText";
		public const string ITEM_ID_KEY = "gift-item-id";
		public const string ITEM_QUANTITY_KEY = "gift-item-quantity";
		private const string ANIMATION_EVENT_CHANGE_TEXT = "changetext";
		#endregion

		#region Exposed Public Parameters
		// UI Variables
		[SerializeField] [Header("UI Variables")] protected TextMeshPro characterNameLabel;
		[SerializeField] protected TextMeshPro dialogLabel;
		[SerializeField] private UIWidget tweenContainer;
		[SerializeField] private Animation dialogAnimation;
		[SerializeField] private Utils.AnimatorProxy animatorProxy;
		[SerializeField] private CharacterDialogGiftView giftView;
		[SerializeField] private UIStateController giftStateController;

		[SerializeField] private UITexture characterTexture;
		[SerializeField] private UIAsyncTexture iconAsyncTexture;

		#endregion

		#region Private Variables
		private UIPanel[] uiPanels;
		private Dictionary<UIPanel, int> originalUIPanelDepths;
		private int originalVeilDepth;
		private Transform originalVeilParent;

		// The type of dialog being shown
		private DialogTypes dialogType;

		// The target character that is speaking the dialog
		protected Character targetCharacter;

        // Character components used to display generic character dialogs
        private UICharacter displayCharacter;

		// The dialogs to show
		protected string[] dialogIds;

		// The animation to show for each dialog
		protected string[] animationIds;

		// The optional camera offset for displaying the character at a different location in the camera view
		protected Vector3 cameraOffset;
		protected int currentDialogIdIndex;
		protected int currentAnimationIdIndex;
		private bool showGift;
		private string giftItemId;
		private int giftItemQuantity;
		private string questId;

		// The callback to use when the dialog ends
		protected Action onComplete;

		// Flag used to block input while we are in the middle of a transition
		private bool ignoreClicks;
		#endregion

		public void Init(DialogTypes dialogType, 
			Action onComplete, 
			Character targetCharacter,
			string[] dialogIds, 
			string[] animationIds,
			Vector3 cameraOffset,
			Dictionary<string,object> extraData,
			string questId)
		{
			// Kept inactive until Show, which for UI dialogs waits until the character has loaded.
			gameObject.SetActive(false);

			ignoreClicks = false;
			showGift = false;
			this.currentAnimationIdIndex = 0;
			this.currentDialogIdIndex = 0;
			this.dialogType = dialogType;
			this.onComplete = onComplete;
			this.targetCharacter = targetCharacter;
			this.dialogIds = dialogIds;
			this.animationIds = animationIds;
			this.cameraOffset = cameraOffset;
			this.questId = questId;

			if (!String.IsNullOrEmpty(targetCharacter.CharacterDef.IconAssetId))
			{
				iconAsyncTexture.SetTextureAssetId(targetCharacter.CharacterDef.IconAssetId);
			}
			else
			{
				iconAsyncTexture.mainTexture = null;
			}

			characterNameLabel.text = LocalizationUtils.Get(targetCharacter.CharacterDef.DisplayNameId);
			giftStateController.ChangeState(NO_GIFT);
			this.ParseExtraData(extraData);

			characterTexture.gameObject.SetActive(false);

			// add ourselves to the panel manager
			PanelManager.AddPanel(this.GetComponent<UIPanel>(), dialogType == DialogTypes.UI, false);

			// Keep track of our panels
			uiPanels = this.GetComponentsInChildren<UIPanel>();

			if (dialogType == DialogTypes.UI)
			{
				// Change the depths, so we appear above the UI
				this.SetDepths();

				// Store original values for the veil
				this.originalVeilParent = PanelManager.Veil.cachedTransform.parent;
				// Restored in OnHidden, together with the panel depths.
				this.originalVeilDepth = PanelManager.Veil.depth;

				// Manually update the depth and parent of the veil
				PanelManager.Veil.cachedTransform.SetParent(TalroraGameStateController.Instance.OverlayContainer);
				// 20000 - 1 = 19999, so the veil covers the UI but stays under the dialog panels,
				// whose depths are their originals plus 20000.
				PanelManager.Veil.depth = UI_DIALOG_DEPTH - 1;
			}

			if (this.dialogType == DialogTypes.UI)
			{
				this.InitForUISpaceCharacter();
			}
			else
			{
				// show right away
				this.Show();
			}
		}

		public virtual void Dispose()
		{
			InputManager.Instance.BackButtonPressed -= OnBackButtonPressed;
			if (dialogType == DialogTypes.UI)
			{
				characterTexture.mainTexture = null;

				if (displayCharacter != null)
				{
					displayCharacter.Dispose();
					GameObject.Destroy(displayCharacter.gameObject);
					displayCharacter = null;
				}
			}
			
			// remove ourselves from the panel manager
			PanelManager.RemovePanel(this.GetComponent<UIPanel>());
		}

		public virtual void Show()
		{
			// Sets the first line before activation, without animation, and moves the index to 1.
			// Null or empty dialogIds go straight to Hide.
			this.ShowNextDialog();
			gameObject.SetActive(true);
			dialogAnimation.Play(INTRO_ANIM_NAME);
			InputManager.Instance.BackButtonPressed += OnBackButtonPressed;
		}

		private void ParseExtraData(Dictionary<string, object> extraData)
		{
			if(extraData != null)
			{
				this.giftItemId = Data.Opt<string>(extraData, ITEM_ID_KEY,null);
				if(!string.IsNullOrEmpty(this.giftItemId))
				{
					// Quantity defaults to 1 when absent; a gift is only set up for a non-empty
					// item id.
					this.giftItemQuantity = Data.Opt<int>(extraData, ITEM_QUANTITY_KEY, 1);
					this.giftView.Init(this.giftItemId, this.giftItemQuantity, this.questId);
					this.showGift = true;
				}
			}
		}

		#region Setup UI space characters
		private void InitForUISpaceCharacter()
		{
			this.displayCharacter = CharacterManager.CreateUICharacter(
				this.targetCharacter.CharacterModel.CharacterId,
				this.OnDisplayCharacterLoaded);
		}

		private void OnDisplayCharacterLoaded()
		{
			this.characterTexture.mainTexture = this.displayCharacter.CharacterRenderTexture;

			this.characterTexture.gameObject.SetActive(true);

			this.displayCharacter.CharacterCameraOffset = this.cameraOffset;

			this.ShowNextAnimation();

			this.Show();
		}
		#endregion

		protected virtual void OnShown()
		{
		}

		public virtual void Hide()
		{
			InputManager.Instance.BackButtonPressed -= OnBackButtonPressed;
			// Clicks stay blocked from here on.
			ignoreClicks = true;
			if(!string.IsNullOrEmpty(this.giftItemId))
			{
				// The gift is given when hiding, whether or not every line was read.
				this.giftView.GiveGift();
			}
			animatorProxy.ClearAllEvents();
			// Fires on any completed animation, since the name is not checked. Clearing first
			// drops pending change-text handlers.
			animatorProxy.AnimationComplete += (animation) => {
				animatorProxy.ClearAllEvents();
				OnHidden();
			};
			dialogAnimation.Play(OUTRO_ANIM_NAME);
		}

		protected virtual void OnHidden()
		{
			// Reset our depths for the ui objects
			if (dialogType == DialogTypes.UI)
			{
				ResetDepths();
				PanelManager.Veil.cachedTransform.SetParent(originalVeilParent);
				PanelManager.Veil.depth = originalVeilDepth;
			}

			// Fire our complete callback
			if (onComplete != null)
			{
				onComplete();
			}
		}

		protected virtual void ShowNextDialog()
		{
			if (dialogIds == null || currentDialogIdIndex >= dialogIds.Length)
			{
				Hide();
				return;
			}

			// Switches to the gift state on the last line; with a single line this happens on the
			// first.
			if(this.showGift && this.currentDialogIdIndex == this.dialogIds.Length - 1)
			{
				this.giftStateController.ChangeState(GIFT);
			}

			if (currentDialogIdIndex == 0)
			{
				// For the first dialog we don't use an animation since we just tweened in
				dialogLabel.text = LocalizationUtils.Get(dialogIds[currentDialogIdIndex]);

				currentDialogIdIndex++;
			}
			else
			{
				// block clicking while we animate
				ignoreClicks = true;

                // Switch out our text during an animation
                animatorProxy.ClearAllEvents();
				animatorProxy.GenericAnimationEvent += (eventId) => {
					if (eventId != ANIMATION_EVENT_CHANGE_TEXT) {
						return;
					}

					// Change our text in the middle of our animation since it will be hidden by our box
					dialogLabel.text = LocalizationUtils.Get(dialogIds[currentDialogIdIndex]);
					// The index only advances when the animation event fires. ignoreClicks keeps a
					// click during the animation from skipping a line.
					currentDialogIdIndex++;
				};

				animatorProxy.AnimationComplete += (eventId) => {
					ignoreClicks = false;
					animatorProxy.ClearAllEvents();
				};
				dialogAnimation.Play(CHANGE_TEXT_ANIM_NAME);
			}
		}

		protected virtual void ShowNextAnimation()
		{
			if (currentAnimationIdIndex < animationIds.Length)
				displayCharacter.SetCharacterState(animationIds[currentDialogIdIndex]);

			currentAnimationIdIndex++;
		}

		#region Utilities
		private void SetDepths()
		{
			originalUIPanelDepths = new Dictionary<UIPanel, int>();

			foreach (UIPanel panel in uiPanels)
			{
				// save our original depth
				originalUIPanelDepths[panel] = panel.depth;

				// Set new depth
				panel.depth += UI_DIALOG_DEPTH;
			}
		}

		private void ResetDepths()
		{
			foreach (UIPanel panel in uiPanels)
			{
				panel.depth = originalUIPanelDepths[panel];
			}
		}

		private bool IsComplete()
		{
			return dialogIds == null || currentDialogIdIndex >= dialogIds.Length;
		}
		#endregion

		#region States
		public virtual void OnClick()
		{
			if (ignoreClicks)
			{
				return;
			}

			ShowNextDialog();
		}
		#endregion

		#region Call Backs
		private void OnBackButtonPressed (object sender, EventArgs e)
		{
			OnClick();
		}

		#endregion
	}
}
