/*
 * Shows a call-to-action popup that transitions in, stays up for a hold time, transitions out and
 * then raises Hidden. Init resets the countdown, starts the intro, fills the text and UI state,
 * and adds a click handler that hides the popup before running the caller's action. When the intro
 * finishes, the Hold coroutine counts remainingHoldTime down each frame and then calls Hide.
 * RenewHoldTime resets the countdown, and it replays the intro if the countdown had already
 * expired. OnOutroFinished raises Hidden only when the countdown is not positive, so a renewal
 * during the outro keeps the popup alive.
 */
using System;
using System.Collections;
using CinemaDirector;
using Talrora.UI;
using Talrora.UI.State;
using TMPro;
using UnityEngine;

namespace Talrora.GameStates.World
{
    public class InvalidActionCta : MonoBehaviour, IDisposable
    {
        private const string INTRO_CUTSCENE_ID = "InvalidActionCta_Intro";
        private const string OUTRO_CUTSCENE_ID = "InvalidActionCta_Outro";
        private const string DEFAULT_UI_STATE = "NormalButton";

        [Header("UI Variables")]
        [Tooltip("Main text field for this CTA")]
        [SerializeField]
        private TextMeshPro mainText;

        [Tooltip("Button CTA text")]
        [SerializeField]
        private TextMeshPro buttonText;

        [Tooltip("CTA button")]
        [SerializeField]
        private UIButton button;

        [Tooltip("Menu Transition")]
        [SerializeField]
        private MenuTransition menuTransition;

        [Tooltip("How long to keep this instance visible after finishing the intro cutscene and before playing the outro cutscene")]
        [SerializeField]
        private float holdTimeSeconds;

        [SerializeField]
        private UIStateController uiStateController;

        /// <summary>
        /// This countdown is shared state. Hold decrements it, Hide zeroes it, RenewHoldTime resets
        /// it and OnOutroFinished checks it.
        /// </summary>
        private float remainingHoldTime;

        public event EventHandler Hidden = (a, b) => { };

        public void Init(InvalidActionCtaParams invalidActionCtaParams)
        {
            remainingHoldTime = holdTimeSeconds;

            menuTransition.TransitionIn(OnIntroFinished);
            mainText.text = invalidActionCtaParams.Text;
            // A null or empty UIState falls back to NormalButton.
            uiStateController.ChangeState(string.IsNullOrEmpty(invalidActionCtaParams.UIState) ? DEFAULT_UI_STATE : invalidActionCtaParams.UIState);
            buttonText.text = invalidActionCtaParams.ButtonText;
            // Hide runs before the caller's action, so the outro has already started by the time
            // the action runs.
            button.onClick.Add(new EventDelegate(() =>
                {
                    Hide();
                    invalidActionCtaParams.ClickCallback();
                }));
        }

        public void Dispose()
        {
            // Stopping Hold prevents it from calling Hide after the popup has been disposed.
            StopAllCoroutines();
        }

        public void RenewHoldTime()
        {
            float originalHoldTimeSeconds = remainingHoldTime;
            remainingHoldTime = holdTimeSeconds;
            // A countdown at or below zero means the hold had ended and the outro was under way,
            // so the intro replays. Otherwise the running Hold loop simply sees the larger value.
            if (originalHoldTimeSeconds <= 0)
            {
                menuTransition.TransitionIn(OnIntroFinished);
            }
        }

        /// <summary>
        /// Hides the CTA, aborting any pending actions.
        /// </summary>
        public void Hide()
        {
            remainingHoldTime = 0;
            menuTransition.TransitionOut(OnOutroFinished);
        }

        private void OnIntroFinished()
        {
            StartCoroutine(Hold());
        }

        private IEnumerator Hold()
        {
            while (remainingHoldTime > 0)
            {
                // Waits one frame before subtracting that frame's time; a 3 second hold at 60
                // frames per second runs about 180 iterations.
                yield return 0;
                remainingHoldTime -= Time.deltaTime;
            }
            Hide();
        }

        private void OnOutroFinished()
        {
            // A renewal during the outro has made the countdown positive again, so Hidden is
            // skipped and the owner does not destroy the popup.
            if (remainingHoldTime > 0)
            {
                return;
            }
            Hidden(this, EventArgs.Empty);
        }
    }

    public struct InvalidActionCtaParams
    {
        public string Text { get; set; }
        public string ButtonText { get; set; }
        public string UIState { get; set; }
        public Action ClickCallback { get; set; }
    }
}
