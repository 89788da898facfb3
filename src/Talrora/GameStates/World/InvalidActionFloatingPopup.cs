/*
 * Shows floating text at a screen position, keeps it there while a cutscene plays, and raises
 * AnimationComplete when the cutscene ends. Init stores the parameters, sets the text and starts
 * KeepAnchored. That coroutine projects the anchor to a screen point and waits one frame for the
 * text bounds. It then computes a shift that keeps the text on screen, starts the cutscene and
 * repositions the text every frame. When the cutscene finishes, its handler unsubscribes, stops
 * the coroutine and raises the event.
 */
using System;
using System.Collections;
using CinemaDirector;
using TMPro;
using UnityEngine;

namespace Talrora.GameStates.World
{
    public class InvalidActionFloatingPopup : MonoBehaviour
    {
        private const string ANIMATION_CUTSCENE_ID = "main";

        [Header("UI Variables")]
        [SerializeField]
        [Tooltip("Text that will be updated with the invalid action message")]
        private TextMeshPro text;

        [Tooltip("Cutscene played immediately")]
        [SerializeField]
        private Cutscene animationCutscene;

        private InvalidActionParams invalidActionParams;

        public event EventHandler AnimationComplete = (a, b) => { };

        public void Init(InvalidActionParams invalidActionParams)
        {
            this.invalidActionParams = invalidActionParams;

            text.text = invalidActionParams.FloatingText;

            StartCoroutine(KeepAnchored());
        }

        private IEnumerator KeepAnchored()
        {
            Camera worldCamera = WorldCamera.ActiveInstance.Camera;
            Camera uiCamera = TalroraUICamera.ActiveInstance;

            Vector3 screenPoint;
            Vector3 uiPoint;

            // WorldAnchor takes precedence over UIPosition. One of them must be set, because with
            // neither set, reading UIPosition.Value throws InvalidOperationException.
            if (invalidActionParams.WorldAnchor.HasValue)
            {
                screenPoint = worldCamera.WorldToScreenPoint(invalidActionParams.WorldAnchor.Value);
                uiPoint = uiCamera.ScreenToWorldPoint(screenPoint);
                uiPoint.z = 0;
                transform.position = uiPoint;
            }
            else
            {
                // The Vector2 UI position becomes a UI-camera world point with z 0 and is
                // projected to screen space.
                uiPoint = invalidActionParams.UIPosition.Value;
                screenPoint = uiCamera.WorldToScreenPoint(uiPoint);
            }
            yield return 0; // The text might have changed in the first frame, so wait one frame before copying the bounds.

            Bounds textBounds = text.bounds;
            // The shift clamps the text inside the screen. With a screen width of 1080, an x of
            // 1050 and an x extent of 60, the first term is Min(0, 990) = 0 and the second is
            // Max(0, 30) = 30, so x becomes 1020 and delta.x is -30.
            Vector3 delta = new Vector3(
                screenPoint.x - Math.Min(0, screenPoint.x - textBounds.extents.x) - Math.Max(0, screenPoint.x + textBounds.extents.x - Screen.width),
                screenPoint.y - Math.Min(0, screenPoint.y - textBounds.extents.y) - Math.Max(0, screenPoint.y + textBounds.extents.y - Screen.height),
                0) - screenPoint;

            // If this pop-up is not world-anchored, adjust the screen point once upfront.
            if (!invalidActionParams.WorldAnchor.HasValue)
            {
                // A fixed UI position never moves, so the shift is applied once.
                screenPoint += delta;
            }

            // The handler is subscribed before Play so the finish event cannot be missed.
            animationCutscene.CutsceneFinished += OnAnimationCutsceneComplete;
            animationCutscene.Play();

            // This loop ends only when the cutscene handler calls StopAllCoroutines.
            while (true)
            {
                uiPoint = uiCamera.ScreenToWorldPoint(screenPoint);
                uiPoint.z = 0;
                transform.position = uiPoint;

                yield return 0;

                // After each frame the world anchor is projected again to follow the camera. The
                // shift computed on the first frame is reused and not recomputed.
                if (invalidActionParams.WorldAnchor.HasValue)
                {
                    // If anchored in the world, adjust the screen point every frame
                    // to match any change in camera position.
                    screenPoint = worldCamera.WorldToScreenPoint(invalidActionParams.WorldAnchor.Value) + delta;
                }
            }
        }

        private void OnAnimationCutsceneComplete(object sender, CutsceneEventArgs e)
        {
            // Unsubscribing first means a repeat of the finish event cannot raise
            // AnimationComplete again.
            animationCutscene.CutsceneFinished -= OnAnimationCutsceneComplete;
            StopAllCoroutines();
            AnimationComplete(this, EventArgs.Empty);
        }
    }
}
