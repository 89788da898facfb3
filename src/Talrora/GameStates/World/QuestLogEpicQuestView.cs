/*
 * Drives the epic-quest panel of the quest log. UpdateView maps the EpicQuestModel's integer state
 * to a named UI state, fills the text and icon, and tweens the progress bar toward completed over
 * total visible sub-quests. It keeps the last quest id and state, so the meter animation replays
 * only when one of them changes or the caller forces it. Init must run first, because it connects
 * the tooltip receiver to OnShowTooltip. OnClick asks the parent QuestLogView to start an unlocked
 * quest, and ShowCompleteFlow runs the completion animation, its callback and a delayed particle
 * burst.
 */
using System;
using Talrora.DataModel;
using Talrora.Managers;
using Talrora.UI;
using Talrora.UI.State;
using Talrora.UI.Tooltips;
using Talrora.Utils;
using UnityEngine;
using TMPro;
using Core;
using System.Collections.Generic;

namespace Talrora.GameStates.World
{
    public class QuestLogEpicQuestView : MonoBehaviour
    {
        /// <summary>
        /// Names of UI states passed to uiStateController; GetUIStateFromQuestState chooses one of
        /// these three from the model's integer state.
        /// </summary>
        public const string STATE_IN_PROGRESS = "InProgress";
        public const string STATE_START = "Start";
        public const string STATE_LEVEL_LOCKED = "LevelLocked";

        public const string ANIMATION_LOOP_CAT_HEAD_BOUNCE = "UI_Animation_HUDQuestLog_EpicQuestCatHeadBounce";
        public const string ANIMATION_QUEST_PROGRESS = "UI_Animation_HUDQuestLog_EpicQuestProgress";
        public const string ANIMATION_QUEST_COMPLETE = "UI_Animation_HUDQuestLog_EpicQuestComplete";

        public const string DEFAULT_QUEST_BTN_CLICK = "UI_Anim_But_TxtReg_Click";
        public const string START_EPIC_QUEST_BTN_CLICK = "UI_Animation_HUDQuestLog_EpicQuestBeginAltButtonClick";

        [SerializeField]
        private UIStateController uiStateController;
        [SerializeField]
        private TextMeshPro ctaText;
        [SerializeField]
        private TextMeshPro lockedText;
        [SerializeField]
        private UIAsyncTexture questIconTexture;
        [SerializeField]
        private TextMeshPro progressText;
        [SerializeField]
        private UIProgressBar progressBar;
        /// <summary>
        /// Duration in seconds of each progress bar tween started by TweenProgressBar.
        /// </summary>
        [SerializeField]
        private float progressTweenTime = 0.2f;
        [SerializeField]
        private TooltipReceiver tooltipReceiver;
        [SerializeField]
        private ParticleSystem finishParticleSystem;
        /// <summary>
        /// Seconds between the start of ShowCompleteFlow and the particle burst.
        /// </summary>
        [SerializeField]
        private float finishQuestBurstDelay = 0.6f;
        [SerializeField]
        private VelvoVikUIButton button;
        [SerializeField]
        private Animation buttonAnimation;
        [SerializeField]
        private Utils.AnimatorProxy buttonAnimatorProxy;
        [SerializeField]
        private Utils.AnimatorProxy catHeadAnimatorProxy;
        [SerializeField]
        private Animation catHeadAnimation;
        [SerializeField]
        private Animation meterAnimation;

        private EpicQuestModel model;
        private QuestLogView parentView;
        /// <summary>
        /// Last quest state shown, compared in UpdateView. On the first call questId is still null,
        /// so a quest with a non-null id plays the meter animation whatever this holds.
        /// </summary>
        private int lastState;
        private string questId;

        public EpicQuestModel Model
        {
            get { return model; }
        }

        public QuestLogView ParentView
        {
            get { return parentView; }
        }

        public VelvoVikUIButton Button
        {
            get { return button; }
        }

        public void Init(QuestLogView parentView)
        {
            this.parentView = parentView;

            // The receiver is optional and Dispose nulls it, so both Init and Dispose check for it
            // before using it.
            if (tooltipReceiver != null)
            {
                tooltipReceiver.Init();
                tooltipReceiver.ShowTooltipEvent = OnShowTooltip;
            }
        }

        public void Dispose()
        {
            if (tooltipReceiver != null)
            {
                tooltipReceiver.Dispose();
                // Clearing the field stops a second Dispose from disposing the receiver again. It
                // also means a later Init skips the tooltip wiring.
                tooltipReceiver = null;
            }

            // With the model cleared, OnShowTooltip returns without showing anything.
            model = null;
        }

        public void Show()
        {
            ResetButtonState();
        }

        public void UpdateView(EpicQuestModel model, bool forcePlayProgress = false)
        {
            this.model = model;

            int questState = model.State;

            // A level-locked model is shown as unlocked once the player's level meets the
            // requirement. For example, a requirement of 10 and a player level of 12 gives
            // STATE_UNLOCKED and the "Start" UI state. Only the local questState changes;
            // model.State keeps its value.
            if (questState == EpicQuestModel.STATE_LEVEL_LOCKED)
            {
                if (PlayerModel.Instance.Level >= model.Def.UnlockRequirement.LevelRequirement)
                {
                    questState = EpicQuestModel.STATE_UNLOCKED;
                }
            }

            uiStateController.ChangeState(GetUIStateFromQuestState(questState));

            // Reads the state back from the controller and plays the looping cat-head bounce only
            // in the Start state.
            if (uiStateController.CurrentStateName == STATE_START)
            {
                PlayAnimation(catHeadAnimation, ANIMATION_LOOP_CAT_HEAD_BOUNCE);
            }
            else
            {
                // Outside Start, the button scale is restored and the cat-head loop is stopped.
                button.transform.localScale = Vector3.one;
                StopAnimation(catHeadAnimation);
            }

            ctaText.text = LocalizationUtils.Get(model.Def.CTAStringId);
            // The locked label is filled in every state, with the required level substituted for
            // {LEVEL}.
            lockedText.text = LocalizationUtils.Get("level-locked", new Dictionary<string, string>() { { "{LEVEL}", model.Def.UnlockRequirement.LevelRequirement.ToString() } });
            questIconTexture.TextureAssetId = model.Def.IconId;
            int completedQuests = model.VisibleCompletedSubQuests;
            int totalQuests = model.VisibleTotalSubQuests;
            progressText.text = LocalizationUtils.Get("n-of-m", new Dictionary<string, string>() { { "{NUMERATOR}", completedQuests.ToString() }, { "{DENOMINATOR}", totalQuests.ToString() } });

            // With no visible sub-quests the bar targets 0, which avoids a division by zero.
            // Otherwise it is a fraction: 3 of 4 completed gives 0.75.
            float percentCompleted = 0;
            if (totalQuests > 0)
            {
                percentCompleted = completedQuests / (float)totalQuests;
            }

            TweenProgressBar(percentCompleted);

            // Repeated updates for the same quest in the same state only tween the bar. A new
            // quest id, a state change or forcePlayProgress also replays the meter animation.
            if (forcePlayProgress || model.Def.Id != questId || questState != lastState)
            {
                PlayAnimation(meterAnimation, ANIMATION_QUEST_PROGRESS);
            }

            // These are stored after the comparison above, so the next call compares against this
            // call's values.
            questId = model.Def.Id;

            lastState = questState;

            // An unlocked quest's button waits 1 second before its click registers and uses the
            // begin-quest click animation. Every other state turns the delay off and restores the
            // default click animation.
            if (questState == EpicQuestModel.STATE_UNLOCKED)
            {
                button.VelvoVikUIButtonStateMachine.DelayToClick = true;
                button.VelvoVikUIButtonStateMachine.DelayToClickTime = 1.0f;
                button.VelvoVikUIButtonStateMachine.ChangeAnimation("clickedAnim", START_EPIC_QUEST_BTN_CLICK);
            }
            else
            {
                button.VelvoVikUIButtonStateMachine.DelayToClick = false;
                button.VelvoVikUIButtonStateMachine.ChangeAnimation("clickedAnim", DEFAULT_QUEST_BTN_CLICK);
            }
        }

        private void TweenProgressBar(float progress)
        {
            // Any tween still running on the bar is cancelled so two tweens cannot write the value
            // at once. The new tween starts from the bar's current value, so a quick second update
            // continues from wherever the bar is.
            LeanTween.cancel(progressBar.gameObject);
            LeanTween.value(progressBar.gameObject, progressBar.value, progress, progressTweenTime)
                .setOnUpdate(
                (float newVal) =>
                {
                    progressBar.value = newVal;
                });
        }

        public void EnableButton(bool enable)
        {
            button.isEnabled = enable;
        }

        /// <summary>
        /// Checks model.State directly, so only a model whose own state is STATE_UNLOCKED starts
        /// the quest; other states ignore the click.
        /// </summary>
        public void OnClick()
        {
            if (model.State == EpicQuestModel.STATE_UNLOCKED)
            {
                parentView.StartEpicQuest(model.Def.Id);
            }
        }

        /// <summary>
        /// A level-locked model gets the locked tooltip with the required level filled in, and a
        /// state numerically above STATE_UNLOCKED gets the quest's unlocked tooltip string. For
        /// STATE_UNLOCKED itself, and any other state not above it, the tooltip is shown with an
        /// empty property container.
        /// </summary>
        private void OnShowTooltip(GameObject tooltipTarget)
        {
            if (model == null)
            {
                return;
            }

            PropertyContainer properties = new PropertyContainer();
            if (model.State == EpicQuestModel.STATE_LEVEL_LOCKED)
            {
                properties.Add(new PropertyContainer.Property("loc_id", "epic-quest-locked-tooltip"));
                Dictionary<string, string> replacements = new Dictionary<string, string>() { { "{LEVEL}", model.Def.UnlockRequirement.LevelRequirement.ToString() } };
                properties.Add(new PropertyContainer.Property("loc_replacements", replacements));
            }
            else if (model.State > EpicQuestModel.STATE_UNLOCKED)
            {
                properties.Add(new PropertyContainer.Property("loc_id", model.Def.UnlockedTooltipStringId));
            }

            TooltipManager.ShowTooltip(
                TooltipManager.TooltipType.BODY,
                TooltipManager.TooltipShowSide.RIGHT,
                transform,
                properties);
        }

        public void ShowCompleteFlow(Action onComplete)
        {
            PlayAnimation(meterAnimation, ANIMATION_QUEST_PROGRESS);

            // Clearing earlier handlers first prevents a completion callback from a previous call
            // firing again. onComplete may be null, which the handler checks.
            buttonAnimatorProxy.ClearAllEvents();
            buttonAnimatorProxy.AnimationComplete += (string _) =>
                {
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                };
            buttonAnimation.Play(ANIMATION_QUEST_COMPLETE);

            DelayedCallController.DelayCall(finishQuestBurstDelay, new Action(() =>
            {
                // The particle object is switched on if it is inactive, and then the burst is
                // played.
                if (!finishParticleSystem.gameObject.activeSelf)
                {
                    finishParticleSystem.gameObject.SetActive(true);
                }
                finishParticleSystem.Play();
            }), false);
        }

        public void PlayCatHeadAnimation(string animationName, Action<string> onComplete = null)
        {
            // Earlier handlers are always cleared, even when no new onComplete is given, so a null
            // callback leaves no handler at all.
            catHeadAnimatorProxy.ClearAllEvents();
            if (onComplete != null)
            {
                catHeadAnimatorProxy.AnimationComplete += (string animation) =>
                    {
                        if (onComplete != null)
                        {
                            onComplete(animation);
                        }
                    };
            }

            catHeadAnimation.Play(animationName);
        }

        /// <summary>
        /// Stops whatever the component is playing before starting the named clip. A null component
        /// is ignored by both this method and StopAnimation.
        /// </summary>
        private void PlayAnimation(Animation animation, string animationName)
        {
            StopAnimation(animation);

            if (animation != null)
            {
                animation.Play(animationName);
            }
        }

        private void StopAnimation(Animation animation)
        {
            if (animation != null)
            {
                animation.Stop();
            }
        }

        private void ResetButtonState()
        {
            button.transform.localScale = Vector3.one;
            button.VelvoVikUIButtonStateMachine.PlayIdle();
        }

        /// <summary>
        /// STATE_LEVEL_LOCKED maps to LevelLocked and STATE_UNLOCKED maps to Start. Every other
        /// value, including states not listed here, maps to InProgress.
        /// </summary>
        private string GetUIStateFromQuestState(int questState)
        {
            switch (questState)
            {
                case EpicQuestModel.STATE_LEVEL_LOCKED:
                    return STATE_LEVEL_LOCKED;

                case EpicQuestModel.STATE_UNLOCKED:
                    return STATE_START;

                default:
                    return STATE_IN_PROGRESS;
            }
        }
    }
}
