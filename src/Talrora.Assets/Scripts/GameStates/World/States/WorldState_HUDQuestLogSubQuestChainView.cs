/*
 * Builds and drives one quest chain's card in the HUD quest log, made of a stack of pooled
 * sub-quest entry views. Init walks the chain's linked list from Root through Next and takes an
 * entry from the pool for each visible sub-quest that is not yet completed. The first entry sits
 * in front and the rest are stacked behind it with descending panel depth. Entry 0 is the active
 * sub-quest: the Handle methods act on it, and the nested state data compares its current and
 * previous state and progress, which its Update refreshes. Completing a sub-quest animates the
 * front entry out, moves the second entry forward, and returns the old front entry to the pool
 * once its exit animation reports back. Selection callbacks from entries are relayed outward
 * through the chain's own Action fields.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Talrora.DataModel;
using Talrora.Managers;
using Talrora.UI;
using Talrora.UI.State;
using Talrora.Utils;

namespace Talrora.GameStates.World
{
	/// <summary>
	/// Pooled MonoBehaviour whose OnGet and OnFree do nothing, so all per-use setup happens in Init
	/// and all teardown happens in Dispose.
	/// </summary>
	public class QuestLogSubQuestChainView : MonoBehaviour, IDisposable, Core.Pool.IPoolable
	{
		/// <summary>
		/// Clip names handed to animationController through PlayAnimation, so they must match clips
		/// on that Animation component.
		/// </summary>
		public const string ANIM_REVEAL = "UI_Animation_HUDQuestLog_SpawnNewStack";
		public const string ANIM_NEW = "UI_Animation_HUDQuestLog_ShowNewToaster";
		public const string ANIM_PROGRESS = "UI_Animation_HUDQuestLog_QuestProgress";
		public const string ANIM_ABLE_TO_COMPLETE = "UI_Animation_HUDQuestLog_QuestProgressToComplete";
		public const string ANIM_SELECTED = "UI_Animation_HUDQuestLog_ToSelected";
		public const string ANIM_DESELECTED = "UI_Animation_HUDQuestLog_ToUnselected";

		/// <summary>
		/// State names for toasterUIStateController; OnSubQuestSelected compares CurrentStateName
		/// against TOASTER_UI_STATE_NEW, so these strings must match the controller's state names
		/// exactly.
		/// </summary>
		public const string TOASTER_UI_STATE_NONE = "NoToaster";
		public const string TOASTER_UI_STATE_NEW = "ShowNew";
		public const string TOASTER_UI_STATE_COMPLETE = "ShowComplete";

		/// <summary>
		/// Minimum gap, in the units of ServerTimestampManager.NowTimestamp, between
		/// gained-progress animations in HandleQuestInProgress; a progress loss ignores it.
		/// </summary>
		public const float SECONDS_BETWEEN_PROGRESS_UPDATE = 1f;

		[SerializeField]
		private Transform subQuestViewsContainer = null;
		[SerializeField]
		private Animation animationController = null;
		[SerializeField]
		private UIStateController toasterUIStateController = null;
		[SerializeField]
		private Utils.AnimatorProxy animatorProxy = null;

		private Transform cachedTransform;
		/// <summary>
		/// Entries in front-to-back order. Index 0 is the front entry read by every Handle method,
		/// PlaySelected, PlayDeselected and the state data, so those need a non-empty list.
		/// </summary>
		private List<QuestLogSubQuestView> subQuestViews = new List<QuestLogSubQuestView>();
		private SubQuestChainModel subQuestChainModel;
		private Core.Pool.GameObjectPool<QuestLogSubQuestView> subQuestEntryPool;
		private SubQuestChainStateData subQuestChainStateData;

		public Action<QuestLogSubQuestChainView> RevealAnimationCompleteEvent;
		public Action CompletedQuestAnimatedOutEvent;
		public Action<string> SubQuestSelectedEvent;
		public Action SubQuestDeselectedEvent;

		/// <summary>
		/// The depth passed in goes to the first entry and drops by one per entry added, so 10
		/// gives 10, 9, 8 and earlier entries draw over later ones. The state data is created while
		/// the list is still empty on a fresh or disposed view, so its constructor's Reset returns
		/// early and leaves its values unset.
		/// </summary>
		public void Init(SubQuestChainModel subQuestChainModel, Core.Pool.GameObjectPool<QuestLogSubQuestView> subQuestEntryPool, int subQuestViewDepth)
		{
			this.subQuestChainModel = subQuestChainModel;
			this.subQuestEntryPool = subQuestEntryPool;
			subQuestChainStateData = new SubQuestChainStateData(this);
			bool stackView = false;
			for (var subQuestModel = subQuestChainModel.Root; subQuestModel != null; subQuestModel = subQuestModel.Next)
			{
				// Completed or hidden sub-quests get no entry, so a chain with nothing left to
				// show has IsComplete true right after Init.
				if (!TalroraQuestManager.IsQuestCompleted(subQuestModel.Def.Id) && subQuestModel.Def.Visible)
				{
					var subQuestView = subQuestEntryPool.Get();
					subQuestView.gameObject.SetActive(true);
					// Passing false keeps the pooled entry's local position, rotation and scale
					// under the container instead of preserving its world placement.
					subQuestView.transform.SetParent(subQuestViewsContainer, false);
					subQuestView.Init(this, subQuestModel, subQuestViewDepth, stackView);
					subQuestView.OnSelected = OnSubQuestSelected;
					subQuestView.OnDeselected = OnSubQuestDeselected;
					subQuestViews.Add(subQuestView);
					// stackView is false only while the first entry is added, so only that entry
					// is created unstacked.
					if (!stackView)
					{
						stackView = true;
					}
					subQuestViewDepth--;
				}
			}
		}

		/// <summary>
		/// Disposes each entry and empties the list, which makes IsComplete true and makes the
		/// state data's model lookups return null.
		/// </summary>
		public void Dispose()
		{
			SubQuestSelectedEvent = null;
			SubQuestDeselectedEvent = null;
			foreach (var subQuestView in subQuestViews)
			{
				subQuestView.Dispose();
			}
			subQuestViews.Clear();
		}

		public bool IsComplete
		{
			get
			{
				return subQuestViews.Count == 0;
			}
		}

		public Transform CachedTransform
		{
			get
			{
				if (cachedTransform == null)
				{
					cachedTransform = transform;
				}
				return cachedTransform;
			}
		}

		public UIStateController ToasterUIStateController
		{
			get
			{
				return toasterUIStateController;
			}
		}

		public SubQuestChainStateData SubQuestChainState
		{
			get
			{
				return subQuestChainStateData;
			}
		}

		public List<QuestLogSubQuestView> SubQuestViews
		{
			get
			{
				return subQuestViews;
			}
		}

		public SubQuestChainModel SubQuestChainModel
		{
			get
			{
				return subQuestChainModel;
			}
		}

		#region Updates / Animation State Handling

		/// <summary>
		/// Both compare values captured by SubQuestChainStateData.Update, which moves current into
		/// previous on every call, so they only see changes between two consecutive Updates.
		/// </summary>
		private bool IsQuestProgressLost()
		{
			return (subQuestChainStateData.ActiveQuestCurrentProgress < subQuestChainStateData.ActiveQuestPreviousProgress);
		}

		private bool IsQuestProgressGained()
		{
			return (subQuestChainStateData.ActiveQuestCurrentProgress > subQuestChainStateData.ActiveQuestPreviousProgress);
		}

		public void HandleQuestAvailable()
		{
			toasterUIStateController.ChangeState(TOASTER_UI_STATE_NEW);
		}

		/// <summary>
		/// A loss is shown at once. A gain is shown only when more than
		/// SECONDS_BETWEEN_PROGRESS_UPDATE has passed since ActiveQuestLastProgressShownTimestamp:
		/// shown at 100, a gain at 101 is skipped (1 is not &gt; 1) and one at 102 plays. This
		/// method never writes that timestamp; only Reset and the public setter do.
		/// </summary>
		public void HandleQuestInProgress()
		{
			var currentTimestamp = ServerTimestampManager.NowTimestamp;
			if (IsQuestProgressLost() || (IsQuestProgressGained() && (currentTimestamp - subQuestChainStateData.ActiveQuestLastProgressShownTimestamp) > SECONDS_BETWEEN_PROGRESS_UPDATE))
			{
				subQuestViews[0].UpdateReadyBadge();
				toasterUIStateController.ChangeState(TOASTER_UI_STATE_NONE);

				if (IsQuestProgressGained())
				{
					subQuestViews[0].PlayAnimation(QuestLogSubQuestView.ANIM_PROGRESS); // Update the icon
					PlayAnimation(ANIM_PROGRESS); // Animate the card
					subQuestViews[0].UpdateProgressBar();
				}
				else
				{
					// Sets the bar at once rather than tweening it down.
					subQuestViews[0].UpdateProgressBar(true); // Stop the progress downgrade
					subQuestViews[0].PlayAnimation(QuestLogSubQuestView.ANIM_ABLE_TO_COMPLETE_TO_PROGRESS); // Update the icon
				}
			}
		}

		/// <summary>
		/// The card and icon animate only on the Update where the state actually changed; on later
		/// calls the complete toaster is set directly.
		/// </summary>
		public void HandleQuestAbleToComplete()
		{
			if (subQuestChainStateData.ActiveQuestCurrentState != subQuestChainStateData.ActiveQuestPreviousState)
			{
				toasterUIStateController.ChangeState(TOASTER_UI_STATE_NONE);
				PlayAnimation(ANIM_ABLE_TO_COMPLETE);
				subQuestViews[0].PlayAnimation(QuestLogSubQuestView.ANIM_ABLE_TO_COMPLETE); // Update the icon
			}
			else
			{
				OnAbleToCompleteAnimationComplete();
			}
			subQuestViews[0].UpdateReadyBadge();
		}

		private void OnAbleToCompleteAnimationComplete()
		{
			toasterUIStateController.ChangeState(TOASTER_UI_STATE_COMPLETE);
		}

		/// <summary>
		/// The button collider is disabled first so the finishing entry cannot be clicked while it
		/// leaves. A selected entry first plays the deselect animation and waits for
		/// animatorProxy.AnimationComplete; the handler unsubscribes itself, so it runs once.
		/// </summary>
		public void HandleQuestComplete()
		{
			subQuestViews[0].ButtonCollider.enabled = false;
			toasterUIStateController.ChangeState(TOASTER_UI_STATE_NONE);

			if (subQuestViews[0].Selected)
			{
				animatorProxy.AnimationComplete += OnReadyToPlayQuestComplete;
				PlayDeselected();
			}
			else
			{
				OnReadyToPlayQuestComplete(null);
			}

		}
		/// <summary>
		/// animationId is ignored and is null on the direct path; removing a handler that was never
		/// added leaves the delegate unchanged.
		/// </summary>
		private void OnReadyToPlayQuestComplete(string animationId)
		{
			animatorProxy.AnimationComplete -= OnReadyToPlayQuestComplete;

			subQuestViews[0].CompletedAnimatedOutEvent += OnCompletedSubQuestAnimatedOut;
			subQuestViews[0].PlayAnimation(QuestLogSubQuestView.ANIM_COMPLETE);

			// The second entry stops stacking and moves forward. Its AnimatedInFromBackgroundEvent
			// comes from OnAnimatedInFromBackground, which also re-enables its button collider.
			if (subQuestViews.Count > 1)
			{
				subQuestViews[1].ShouldStack = false;
				subQuestViews[1].AnimatedInFromBackgroundEvent += OnBackgroundSubQuestAnimatedIn;
				subQuestViews[1].PlayAnimation(QuestLogSubQuestView.ANIM_MOVE_TO_FRONT);
			}
		}

		/// <summary>
		/// The Contains guard makes a repeated completion callback a no-op, so an entry is never
		/// disposed or freed twice. Removing index 0 makes the former second entry the new front.
		/// The entry's Dispose clears its CompletedAnimatedOutEvent, so this handler does not stay
		/// attached when the pool reuses it.
		/// </summary>
		private void OnCompletedSubQuestAnimatedOut(QuestLogSubQuestView subQuestView)
		{
			if (!subQuestViews.Contains(subQuestView))
			{
				return;
			}
			subQuestViews.Remove(subQuestView);
			subQuestView.Dispose();
			subQuestEntryPool.Free(subQuestView);

			if (CompletedQuestAnimatedOutEvent != null)
			{
				CompletedQuestAnimatedOutEvent();
			}
		}

		/// <summary>
		/// AVAILABLE plays the New animation on the card. INCOMPLETE, the state UpdateReadyBadge
		/// treats as ready, sets the complete toaster and the icon animation. Every non-AVAILABLE
		/// state refreshes the badge and snaps the bar without a tween.
		/// </summary>
		private void OnBackgroundSubQuestAnimatedIn(QuestLogSubQuestView subQuestView)
		{
			subQuestView.AnimatedInFromBackgroundEvent -= OnBackgroundSubQuestAnimatedIn;
			if (subQuestView.Model.CurrentState == Properties.QuestState.AVAILABLE)
			{
				PlayAnimation(ANIM_NEW);
			}
			else
			{
				if (subQuestView.Model.CurrentState == Properties.QuestState.INCOMPLETE)
				{
					ToasterUIStateController.ChangeState(TOASTER_UI_STATE_COMPLETE);
					subQuestView.PlayAnimation(QuestLogSubQuestView.ANIM_ABLE_TO_COMPLETE);
				}

				subQuestView.UpdateReadyBadge();
				subQuestView.UpdateProgressBar(true);
			}
		}

		/// <summary>
		/// Activates this object first when it is not active in the hierarchy, then plays the clip
		/// on the card's Animation.
		/// </summary>
		public void PlayAnimation(string animationName)
		{
			if (!gameObject.activeInHierarchy)
			{
				gameObject.SetActive(true);
			}
			animationController.Play(animationName);
		}

		/// <summary>
		/// Animates both the card and its front entry.
		/// </summary>
		public void PlaySelected()
		{
			PlayAnimation(ANIM_SELECTED);
			subQuestViews[0].PlayAnimation(QuestLogSubQuestView.ANIM_SELECTED);
		}

		public void PlayDeselected()
		{
			PlayAnimation(ANIM_DESELECTED);
			subQuestViews[0].PlayAnimation(QuestLogSubQuestView.ANIM_DESELECTED);
		}

		/// <summary>
		/// Selecting dismisses only a New toaster; a Complete toaster stays visible.
		/// </summary>
		public void OnSubQuestSelected(string questId)
		{
			if (toasterUIStateController.CurrentStateName == TOASTER_UI_STATE_NEW)
			{
				toasterUIStateController.ChangeState(TOASTER_UI_STATE_NONE);
			}

			if (SubQuestSelectedEvent != null)
			{
				SubQuestSelectedEvent(questId);
			}
		}

		/// <summary>
		/// The quest id is dropped because SubQuestDeselectedEvent takes no argument.
		/// </summary>
		public void OnSubQuestDeselected(string questId)
		{
			if (SubQuestDeselectedEvent != null)
			{
				SubQuestDeselectedEvent();
			}
		}
		#endregion

		#region IPoolable

		public void OnGet()
		{
		}

		public void OnFree()
		{
		}
		#endregion

		/// <summary>
		/// EventPipe from PlayMaker for handling the end state of our reveal animation
		/// </summary>
		public void OnRevealAnimationComplete()
		{
			if (RevealAnimationCompleteEvent != null)
			{
				RevealAnimationCompleteEvent(this);
			}
		}

		#region SubClasses

		/// <summary>
		/// Snapshot of the front entry's state and progress. Update shifts current into previous
		/// and then re-reads, so each comparison spans two consecutive Updates. Reset sets both to
		/// the same values, so no change is detected right after it, and it restarts the progress
		/// timestamp.
		/// </summary>
		public class SubQuestChainStateData
		{
			public SubQuestChainStateData(QuestLogSubQuestChainView subQuestChainView)
			{
				this.subQuestChainView = subQuestChainView;
				Reset();
			}

			/// <summary>
			/// Call this every frame.
			/// </summary>
			public void Update()
			{
				var subQuestModel = GetCurrentSubQuestModel();
				// With no entries nothing is touched, so the last values remain.
				if (subQuestModel == null)
				{
					return;
				}
				activeQuestPreviousState = activeQuestCurrentState;
				activeQuestPreviousProgress = activeQuestCurrentProgress;
				activeQuestCurrentState = subQuestModel.CurrentState;
				activeQuestCurrentProgress = TalroraQuestManager.GetQuestCompletionPercentage(subQuestModel.Def.Id);
			}

			/// <summary>
			/// Call only if the states of the elements don't matter AND it needs to be called manually.
			/// </summary>
			public void Reset()
			{
				var subQuestModel = GetCurrentSubQuestModel();
				if (subQuestModel == null)
				{
					return;
				}
				activeQuestCurrentState = subQuestModel.CurrentState;
				activeQuestCurrentProgress = TalroraQuestManager.GetQuestCompletionPercentage(subQuestModel.Def.Id);
				activeQuestPreviousState = activeQuestCurrentState;
				activeQuestPreviousProgress = activeQuestCurrentProgress;
				activeQuestLastProgressShownTimestamp = ServerTimestampManager.NowTimestamp;
			}

			private SubQuestModel GetCurrentSubQuestModel()
			{
				// Returns the front entry's model, or null once the list is empty.
				if (!subQuestChainView.SubQuestViews.Any())
				{
					return null;
				}
				return subQuestChainView.SubQuestViews[0].Model;
			}

			private QuestLogSubQuestChainView subQuestChainView;

			/// <summary>
			/// Quest states as ints, compared against the Properties.QuestState constants.
			/// </summary>
			private int activeQuestPreviousState;
			private int activeQuestCurrentState;
			private float activeQuestPreviousProgress;
			private float activeQuestCurrentProgress;
			private long activeQuestLastProgressShownTimestamp;

			#region Properties

			public int ActiveQuestPreviousState
			{
				get
				{
					return activeQuestPreviousState;
				}
			}
			public int ActiveQuestCurrentState
			{
				get
				{
					return activeQuestCurrentState;
				}
			}
			public float ActiveQuestPreviousProgress
			{
				get
				{
					return activeQuestPreviousProgress;
				}
			}
			public float ActiveQuestCurrentProgress
			{
				get
				{
					return activeQuestCurrentProgress;
				}
			}
			public long ActiveQuestLastProgressShownTimestamp
			{
				get
				{
					return activeQuestLastProgressShownTimestamp;
				}
				set
				{
					activeQuestLastProgressShownTimestamp = value;
				}
			}

			#endregion

		}
		#endregion
	}
}
