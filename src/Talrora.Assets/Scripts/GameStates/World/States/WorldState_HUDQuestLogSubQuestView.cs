/*
 * Shows one sub-quest entry inside a chain card, with its icon, panel depth, ready badge, progress
 * bar and click handling. Init binds the entry to its parent chain and model. A stacked background
 * entry has its button collider disabled and its badge and bar hidden, while a front entry draws
 * them from the model's state. Clicks toggle selection and can activate a "pull" quest through
 * TalroraQuestManager, reporting through OnSelected and OnDeselected, which the chain wires to its
 * relays. Animation-end hooks raise the events the chain uses to advance the stack, and the pool
 * hooks reset the bar, badge, glow and colliders between uses.
 */
using UnityEngine;
using System;
using Talrora.DataModel;
using Talrora.Managers;
using Talrora.UI;
using Talrora.UI.State;

namespace Talrora.GameStates.World
{
	public class QuestLogSubQuestView : MonoBehaviour, IDisposable, Core.Pool.IPoolable
	{
		public const string ANIM_COMPLETE = "UI_Animation_HUDQuestLog_CompleteAChip";
		public const string ANIM_MOVE_TO_FRONT = "UI_Animation_HUDQuestLog_MoveSecondChipToFront";
		public const string ANIM_BACK_IDLE = "UI_Animation_HUDQuestLog_SecondChipIdle";
		public const string ANIM_PROGRESS = "UI_Animation_HUDQuestLog_QuestProgressChipVer";
		public const string ANIM_ABLE_TO_COMPLETE = "UI_Animation_HUDQuestLog_QuestProgressToCompleteChipVer";
		public const string ANIM_ABLE_TO_COMPLETE_TO_PROGRESS = "UI_Animation_HUDQuestLog_QuestCompleteToProgressChipVer";
		public const string ANIM_SELECTED = "UI_Animation_HUDQuestLog_ToSelectedChipVer";
		public const string ANIM_DESELECTED = "UI_Animation_HUDQuestLog_ToUnselectedChipVer";

		public const string PROGRESS_BAR_UI_STATE_HIDDEN = "Hidden";
		public const string PROGRESS_BAR_UI_STATE_IN_PROGRESS = "InProgress";
		public const string PROGRESS_BAR_UI_STATE_COMPLETE = "Complete";

		public const string HIDE_READY_BADGE = "HideReadyBadge";
		public const string SHOW_READY_BADGE = "ShowReadyBadge";

		private const float FAKE_ANIM_TIME = 2f;

		[SerializeField]
		private UIPanel uiPanel = null;
		[SerializeField]
		private Animation animationController = null;
		[SerializeField]
		private UIAsyncTexture questIconTexture = null;
		/// <summary>
		/// Seconds TweenProgressBar takes to move the bar to a new value.
		/// </summary>
		[SerializeField]
		private float progressTweenTime = 0.2f;
		[SerializeField]
		private UIProgressBar progressBar = null;
		[SerializeField]
		private BoxCollider buttonCollider;
		[SerializeField]
		private UIStateController readyBadgeUIStateController = null;
		/// <summary>
		/// Not serialized; it is fetched from progressBar in Init, so UpdateProgressBar needs Init
		/// to have run.
		/// </summary>
		private UIStateController progressBarStateController;
		[SerializeField]
		private GameObject completeGlow = null;

		private QuestLogSubQuestChainView parentChain;
		private SubQuestModel model;

		/// <summary>
		/// Time.time of this entry's last pull activation attempt; 0 until then.
		/// </summary>
		private float activatedTimestamp;
		private bool shouldStack = false;

		private bool selected = false;

		public Action<string> OnSelected;
		public Action<string> OnDeselected;

		public Action<QuestLogSubQuestView> AnimationCompleteEvent;
		public Action<QuestLogSubQuestView> CompletedAnimatedOutEvent;
		public Action<QuestLogSubQuestView> AnimatedInFromBackgroundEvent;

		/// <summary>
		/// EnableColliders re-enables every child collider first, and the stacked branch then turns
		/// the button off again.
		/// </summary>
		public void Init(QuestLogSubQuestChainView parentChain, SubQuestModel model, int depth, bool shouldStack)
		{
			this.parentChain = parentChain;
			this.model = model;
			selected = false;
			EnableColliders();

			questIconTexture.SetTextureAssetId(model.Def.IconId);

			uiPanel.depth = depth;
			this.shouldStack = shouldStack;

			progressBarStateController = progressBar.GetComponent<UIStateController>();

			if (shouldStack)
			{
				buttonCollider.enabled = false;
				readyBadgeUIStateController.ChangeState(HIDE_READY_BADGE);
				progressBarStateController.ChangeState(PROGRESS_BAR_UI_STATE_HIDDEN);
			}
			else
			{
				UpdateReadyBadge();
				UpdateProgressBar();
			}
		}

		public void Dispose()
		{
			OnSelected = null;
			OnDeselected = null;
			AnimationCompleteEvent = null;
			CompletedAnimatedOutEvent = null;
			AnimatedInFromBackgroundEvent = null;
			model = null;
			if (questIconTexture != null)
			{
				questIconTexture.TextureAssetId = null;
			}
		}

		/// <summary>
		/// Unity calls this each time the object is activated, so a stacked entry restarts its
		/// background idle clip whenever it reappears.
		/// </summary>
		public void OnEnable()
		{
			if (shouldStack)
			{
				PlayAnimation(ANIM_BACK_IDLE);
			}
		}

		/// <summary>
		/// Only INCOMPLETE shows the badge, and every other state hides it. model must be set,
		/// since Dispose nulls it.
		/// </summary>
		public void UpdateReadyBadge()
		{
			if (model.CurrentState == Properties.QuestState.INCOMPLETE)
			{
				readyBadgeUIStateController.ChangeState(SHOW_READY_BADGE);
			}
			else
			{
				readyBadgeUIStateController.ChangeState(HIDE_READY_BADGE);
			}
		}

		/// <summary>
		/// This relies on QuestState values being ordered ints. At INPROGRESS or above the bar is
		/// shown, and at COMPLETED or above it switches to the complete state without setting a
		/// value. Between those, the completion percentage is applied at once or tweened.
		/// </summary>
		public void UpdateProgressBar(bool immediate = false)
		{
			if (ShouldShowProgressBar(model.CurrentState, model.Def.Id))
			{
				if (model.CurrentState >= Properties.QuestState.COMPLETED)
				{
					progressBarStateController.ChangeState(PROGRESS_BAR_UI_STATE_COMPLETE);
				}
				else
				{
					progressBarStateController.ChangeState(PROGRESS_BAR_UI_STATE_IN_PROGRESS);
					float f = TalroraQuestManager.GetQuestCompletionPercentage(model.Def.Id);
					if (immediate)
					{
						progressBar.value = f;
					}
					else {
						TweenProgressBar(f);
					}
				}
			}
			else
			{
				progressBarStateController.ChangeState(PROGRESS_BAR_UI_STATE_HIDDEN);
			}
		}

		/// <summary>
		/// Cancelling first stops an earlier tween from fighting the new one. The new tween starts
		/// from the displayed value, for example moving 0.3 to 0.6 over progressTweenTime.
		/// </summary>
		private void TweenProgressBar(float progress)
		{
			LeanTween.cancel(progressBar.gameObject);
			LeanTween.value(progressBar.gameObject, progressBar.value, progress, progressTweenTime).setOnUpdate((float newVal) => { progressBar.value = newVal; });
		}

		private bool ShouldShowProgressBar(int questState, string questId)
		{
			return questState >= Properties.QuestState.INPROGRESS;
		}

		/// <summary>
		/// A selected entry only reports a deselect here; the flag is cleared by Deselected or the
		/// Selected setter. States outside the three cases just refresh the bar.
		/// </summary>
		public void OnClick()
		{
			if (selected)
			{
				OnDeselected(model.Def.Id);
				return;
			}

			switch (model.CurrentState)
			{
				case Properties.QuestState.AVAILABLE:
				case Properties.QuestState.INPROGRESS:
				case Properties.QuestState.INCOMPLETE:
					{
						if (model.CurrentState == Properties.QuestState.AVAILABLE)
						{
							parentChain.ToasterUIStateController.ChangeState(QuestLogSubQuestChainView.TOASTER_UI_STATE_NONE);
							// A pull quest with a non-empty "inprogress" command list is activated
							// and reported as deselected without being marked selected. The break
							// leaves the switch, and the bar is still refreshed.
							if (model.Def.ActivateMethod == "pull")
							{
								activatedTimestamp = Time.time;
								TalroraQuestManager.TryActivateQuest(model.Def.Id);
								if (model.Def.CommandsMap.ContainsKey("inprogress") && model.Def.CommandsMap["inprogress"].Count > 0)
								{
									OnDeselected(model.Def.Id);
									break;
								}
							}
						}
						selected = true;
						if (OnSelected != null)
						{
							OnSelected(model.Def.Id);
						}
					}
					break;
			}
			// Runs after any activation attempt, so the bar reflects the state that attempt
			// produced.
			UpdateProgressBar();
		}

		public void Deselected ()
		{
			selected = false;
		}

		public SubQuestModel Model
		{
			get {
				return model;
			}
		}

		public float ActivatedTimestamp
		{
			get
			{
				return activatedTimestamp;
			}
		}

		public UIPanel UiPanel
		{
			get
			{
				return uiPanel;
			}
		}

		public bool Selected
		{
			get
			{
				return selected;
			}
			set
			{
				selected = value;
			}
		}

		public bool ShouldStack
		{
			get
			{
				return shouldStack;
			}
			set
			{
				shouldStack = value;
			}
		}

		public BoxCollider ButtonCollider
		{
			get
			{
				return buttonCollider;
			}
			set
			{
				buttonCollider = value;
			}
		}

		#region Updates / Animation State Handling
		public void PlayAnimation(string animationName)
		{
			animationController.Play(animationName);
		}

		public void OnAnimationComplete()
		{
			if (AnimationCompleteEvent != null)
			{
				AnimationCompleteEvent(this);
			}
		}
		#endregion

		#region EventPipe
		/// <summary>
		/// The chain subscribes here to remove this entry and free it to the pool.
		/// </summary>
		public void OnCompletedAnimatedOut()
		{
			if (CompletedAnimatedOutEvent != null)
			{
				CompletedAnimatedOutEvent(this);
			}
		}

		public void OnAnimatedInFromBackground()
		{
			// The button collider is re-enabled before listeners run, so the new front entry is
			// clickable.
			buttonCollider.enabled = true;
			if (AnimatedInFromBackgroundEvent != null)
			{
				AnimatedInFromBackgroundEvent(this);
			}
		}
		#endregion

		#region IPoolable
		/// <summary>
		/// Clears what a previous use left behind: a zero bar, a hidden badge and an inactive glow,
		/// with each reference checked before use.
		/// </summary>
		public void OnGet()
		{
			if (progressBar != null)
			{
				progressBar.value = 0;
			}
			if (readyBadgeUIStateController != null)
			{
				readyBadgeUIStateController.ChangeState(HIDE_READY_BADGE);
			}
			if (completeGlow != null)
			{
				if (completeGlow.gameObject.activeSelf)
				{
					completeGlow.gameObject.SetActive(false);
				}
			}
		}

		public void OnFree()
		{
			// Re-enables colliders that HandleQuestComplete or stacking turned off, so the next
			// Init starts from clickable colliders.
			EnableColliders();
			if (questIconTexture != null)
			{
				questIconTexture.TextureAssetId = null;
			}
		}

		private void EnableColliders()
		{
			var colliders = GetComponentsInChildren<Collider>();
			foreach (Collider collider in colliders)
			{
				collider.enabled = true;
			}
		}
		#endregion
	}
}
