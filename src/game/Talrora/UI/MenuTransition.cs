/*
 * Plays a menu's show and hide transitions. It uses an Animation clip when one is set and found on
 * the Animation component, and otherwise falls back to a LeanTween scale tween, with a fade added
 * on hide. Each transition stores one completion callback, and starting a new transition first
 * fires any callback still pending.
 */
using System;
using UnityEngine;

namespace Talrora.UI {
    [RequireComponent(typeof(UIRect))]
    public class MenuTransition : MonoBehaviour {
        private const float DEFAULT_TWEEN_IN_TIME = 0.35f;
        private const float DEFAULT_TWEEN_OUT_TIME = 0.35f;

        [SerializeField]
        Animation menuAnimator;
        [SerializeField]
        Utils.AnimatorProxy animatorProxy;
        [SerializeField]
        AnimationClip menuInAnim;
        [SerializeField]
        AnimationClip menuOutAnim;

        UIRect uiRect;

        Action currentCallback;

        /// <summary>
        /// Stops the Animation from playing its default clip on its own, so clips start only from
        /// TransitionIn or TransitionOut.
        /// </summary>
        void Awake() {
            if (menuAnimator != null) {
                menuAnimator.playAutomatically = false;
            }
        }

        public virtual void TransitionIn(Action onComplete) {
            OnTransitionComplete();

            currentCallback = onComplete;

            // The object is activated before any clip or tween starts.
            if (!gameObject.activeSelf) {
                gameObject.SetActive(true);
            }

            if (!TryPlayAnimClip(menuInAnim)) {
                PlayDefaultTweenIn();
            }
        }

        public virtual void TransitionOut(Action onComplete) {
            OnTransitionComplete();

            currentCallback = onComplete;

            // An object that is already inactive needs no hide animation, so the callback fires at
            // once.
            if (gameObject != null && !gameObject.activeSelf) {
                OnTransitionComplete();
                return;
            }

            if (!TryPlayAnimClip(menuOutAnim)) {
                PlayDefaultTweenOut();
            }
        }

        /// <summary>
        /// Returns false when no clip is set or the Animation lacks a clip of that name, letting
        /// the caller fall back to a tween. Proxy events are cleared first so handlers from earlier
        /// transitions cannot fire.
        /// </summary>
        bool TryPlayAnimClip(AnimationClip animClip) {
            if (animClip == null || menuAnimator.GetClip(animClip.name) == null) {
                return false;
            }

            animatorProxy.ClearAllEvents();
            animatorProxy.AnimationComplete += (string animation) => { OnTransitionComplete(); };
            menuAnimator.Play(animClip.name);

            return true;
        }

        void OnTransitionComplete() {
            if (currentCallback != null) {
                // The callback is cleared before it is invoked, so a callback that starts a new
                // transition cannot run twice.
                Action cacheCallback = currentCallback;
                currentCallback = null;
                cacheCallback();
            }
        }

        void PlayDefaultTweenIn() {
            if (uiRect == null) {
                uiRect = GetComponent<UIRect>();
            }

            // Cancels running tweens, then grows from scale 0 at full alpha.
            LeanTween.cancel(gameObject);
            transform.localScale = Vector3.zero;
            uiRect.alpha = 1f;

            LeanTween.scale(gameObject, Vector3.one, DEFAULT_TWEEN_IN_TIME)
                    .setEase(LeanTweenType.easeOutBack)
                    .setOnComplete(OnTransitionComplete);
        }

        void PlayDefaultTweenOut() {
            if (gameObject == null) {
                OnTransitionComplete();
                return;
            }

            if (uiRect == null) {
                uiRect = GetComponent<UIRect>();
            }

            transform.localScale = Vector3.one;
            uiRect.alpha = 1f;

            LeanTween.scale(gameObject, Vector3.zero, DEFAULT_TWEEN_OUT_TIME)
                    .setEase(LeanTweenType.easeOutSine);

            // Only the fade tween completes the transition; both tweens share the same duration.
            LeanTween.value(gameObject, 1f, 0f, DEFAULT_TWEEN_OUT_TIME)
                    .setEase(LeanTweenType.easeOutExpo)
                    .setOnUpdate((float value) => uiRect.alpha = value)
                    .setOnComplete(OnTransitionComplete);
        }
    }
}
