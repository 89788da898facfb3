using System;
using Talrora.Managers;
using TMPro;
using UnityEngine;

namespace Talrora.GameStates.World
{
    /// <summary>
    /// Spawns a floating popup for every invalid action and keeps at most one CTA, reused while the
    /// action type stays the same.
    /// </summary>
    [RequireComponent(typeof(UIWidget))]
    public class InvalidActionManager : MonoBehaviour
    {
        [Header("UI Variables")]
        [SerializeField]
        [Tooltip("Prefab used for floating text")]
        private InvalidActionFloatingPopup floatingPopupPrefab;

        [Tooltip("Prefab used for CTA popups")]
        [SerializeField]
        private InvalidActionCta ctaPrefab;

        [Tooltip("Parent object that owns spawned instances")]
        [SerializeField]
        private GameObject instancesParent;

        /// <summary>
        /// The currently active CTA popup.
        /// </summary>
        private InvalidActionCta currentCta;

        private InvalidActionType currentTypeForCta;

        /// <summary>
        /// The floating popup is always shown; a CTA only when CtaParams has a value.
        /// </summary>
        public void ShowInvalidAction(InvalidActionParams invalidActionParams)
        {
            ShowFloatingPopup(invalidActionParams);
            if (invalidActionParams.CtaParams.HasValue)
            {
                ShowCta(invalidActionParams.Type, invalidActionParams.CtaParams.Value);
            }
        }

        private void ShowFloatingPopup(InvalidActionParams invalidActionParams)
        {
            // Each call makes a new instance. Its panel is registered here and is removed and
            // destroyed by the AnimationComplete handler, so callers never clean up.
            GameObject floatingPopupInstance = NGUITools.AddChild(instancesParent, floatingPopupPrefab.gameObject);
            var floatingPopup = floatingPopupInstance.GetComponent<InvalidActionFloatingPopup>();
            var floatingPopupPanel = floatingPopupInstance.GetComponent<UIPanel>();
            PanelManager.AddPanel(floatingPopupPanel, false, true, string.Empty, false);
            floatingPopup.AnimationComplete += (sender, e) =>
            {
                PanelManager.RemovePanel(floatingPopupPanel);
                Destroy(floatingPopupInstance);
            };
            // Init runs after the handler is attached, since Init starts the animation that raises
            // AnimationComplete.
            floatingPopup.Init(invalidActionParams);
        }

        private void ShowCta(InvalidActionType type, InvalidActionCtaParams ctaParams)
        {
            // Attempt to re-use the current CTA.
            if (currentCta != null)
            {
                if (currentTypeForCta == type)
                {
                    // The current CTA is of the right type, so re-use it. Make sure it stays on top of the visual stack and restart the hold timer.
                    UIPanel currentCtaPanel = currentCta.GetComponent<UIPanel>();
                    // Removing and re-adding moves the panel to the top of the PanelManager stack.
                    PanelManager.RemovePanel(currentCtaPanel);
                    PanelManager.AddPanel(currentCtaPanel, false, true, string.Empty, false);
                    currentCta.RenewHoldTime();
                    return;
                }

                // The current CTA is of a different type, so hide it and spawn a new one.
                currentCta.Hide();
            }

            GameObject ctaInstance = NGUITools.AddChild(instancesParent, ctaPrefab.gameObject);
            var invalidActionCta = ctaInstance.GetComponent<InvalidActionCta>();
            var ctaPanel = ctaInstance.GetComponent<UIPanel>();
            PanelManager.AddPanel(ctaPanel, false, true, string.Empty, false);
            invalidActionCta.Hidden += (sender, e) =>
            {
                // The panel is unregistered before Dispose and Destroy so PanelManager holds no
                // destroyed panel.
                PanelManager.RemovePanel(ctaPanel);
                invalidActionCta.Dispose();
                Destroy(ctaInstance);
            };
            currentCta = invalidActionCta;
            // The type is stored with the instance so the next call can decide between reuse and
            // replacement.
            currentTypeForCta = type;
            invalidActionCta.Init(ctaParams);
        }
    }

    /// <summary>
    /// Describes one invalid action. At least one anchor must be set, and WorldAnchor wins when
    /// both are.
    /// </summary>
    public struct InvalidActionParams
    {
        public InvalidActionType Type { get; set; }

        /// <summary>
        /// The position in the game UI where the floating portion of the invalid action should be anchored.
        /// In the event that the screen goes through a viewitch camera transition, the floating portion
        /// will animate with the UI to keep the same relative position.
        ///
        /// This can be either a UIPosition or a WorldAnchor, but not both. WorldAnchor takes precedence in the
        /// event both are set.
        /// </summary>
        public Vector2? UIPosition { get; set; }

        /// <summary>
        /// The position in the world where the floating portion of the invalid action should be anchored.
        /// The floating portion will be constantly aligned to the projection of this position on the UI,
        /// which means the position can seem to change if the world camera were to move.
        ///
        /// This can be either a UIPosition or a WorldAnchor, but not both. WorldAnchor takes precedence in the
        /// event both are set.
        /// </summary>
        public Vector3? WorldAnchor { get; set; }

        public string FloatingText { get; set; }

        public InvalidActionCtaParams? CtaParams { get; set; }
    }
}
