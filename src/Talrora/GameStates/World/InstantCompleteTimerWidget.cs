/*
 * Drives a world-anchored timer widget that shows a countdown, a progress bar and a rush cost, and
 * forwards a button press to a caller-supplied callback. EnableMenu stores the owner, offset,
 * timer and callback, refreshes the display once and then activates the object. While the widget
 * is active, LateUpdate repeats the timer refresh and the repositioning every frame. DisableMenu
 * deactivates the widget and clears owner, timer and callback, so any later refresh or click does
 * nothing. Init only hides the widget until EnableMenu is called.
 */
using UnityEngine;
using Talrora.DataModel;
using Talrora.Managers;
using Talrora.Utils;
using System;
using TMPro;

namespace Talrora.GameStates.World
{
    public class InstantCompleteTimerWidget : MonoBehaviour
    {
        public const string ASSET_ID = "InstantCompleteTimerWidget";

        /// <summary>
        /// Assigned in EnableMenu before the first UpdatePosition call, which reads it whenever an
        /// owner is set.
        /// </summary>
        private Transform cachedTransform;
        
        private Transform owner;
        private Vector3 offset;
        private WorldTimerManager.WorldTimer timer;
        private Action instantCompleteCallback;

        [Header("UI Variables")]

        [Tooltip("Label describing what the completion timer is for")]
        [SerializeField]
        private TextMeshPro itemLabel;

        [Tooltip("Label for the timer")]
        [SerializeField]
        private TextMeshPro timerLabel;

        [Tooltip("Timer progress bar")]
        [SerializeField]
        private UIProgressBar timerProgressBar;

        [Tooltip("Label for rushing the task.")]
        [SerializeField]
        private TextMeshPro rushCostLabel;

        /// <summary>
        /// Denominator of the progress fraction; zero is treated as already complete.
        /// </summary>
        private int totalTimeToCompletion;
        private string costIconAssetId;
        
        string rushCategory;

        public string ItemLabel
        {
            get
            {
                return itemLabel.text;
            }
            set
            {
                itemLabel.text = value;
            }
        }

        public void Init()
        {
            gameObject.SetActive(false);
        }

        public void Dispose()
        {

        }

        /// <summary>
        /// All fields and cachedTransform must be set before UpdateTimer and UpdatePosition run,
        /// because both read them on this first pass.
        /// </summary>
        public void EnableMenu(Transform owner, Vector3 offset, int totalTimeToCompletion, WorldTimerManager.WorldTimer timer, string itemLabelText, string costIconAssetId, string rushCategory, Action instantCompleteCallback)
        {
            this.owner = owner;
            this.offset = offset;
            this.totalTimeToCompletion = totalTimeToCompletion;
            this.timer = timer;
            this.costIconAssetId = costIconAssetId; 
            this.rushCategory = rushCategory;
            this.instantCompleteCallback = instantCompleteCallback;
            
            cachedTransform = transform;
            itemLabel.text = itemLabelText;
            // Cleared first because UpdateTimer writes this label only when a timer is present;
            // with a null timer it would otherwise keep text from an earlier use.
            rushCostLabel.text = string.Empty;
            UpdateTimer();
            UpdatePosition();

            gameObject.SetActive(true);
        }

        /// <summary>
        /// Closes the menu.
        /// </summary>
        public void DisableMenu()
        {
            // With owner and timer null, the per-frame refresh and repositioning return without
            // doing any work.
            gameObject.SetActive(false);
            owner = null;
            timer = null;
            instantCompleteCallback = null;
        }

        /// <summary>
        /// LateUpdate runs after every Update in the frame, so the widget follows the owner's
        /// position for this frame.
        /// </summary>
        private void LateUpdate()
        {
            UpdateTimer();
            UpdatePosition();
        }

        private void UpdateTimer()
        {
            // Without a timer none of the labels change. Progress is the elapsed fraction: a total
            // of 600 with 150 seconds remaining gives 1 - 150/600 = 0.75, and a total of 0 shows a
            // full bar instead of dividing by zero.
            if (timer != null)
            {
                // Update timer label.
                System.DateTime endTime = ServerTimestampManager.Now.AddSeconds(timer.SecondsRemaining);
                // The countdown label gets the remaining time as a TimeSpan, formed as the end
                // time minus the current server time.
                TimeSpan timeRemaining = endTime - ServerTimestampManager.Now;
                timerLabel.text = LocalizationUtils.Get(
                    "(countdown_timer_dynamic_2fig)", timeRemaining, null);

                // Update timer progress bar.
                this.timerProgressBar.value = totalTimeToCompletion == 0 ? 1.0f : 1.0f - (float)timer.SecondsRemaining / (float)totalTimeToCompletion;
                
                // Update rush cost label.
                int rushCost = EconomyManager.GetRushCost(rushCategory, timer.SecondsRemaining);
                // A cost of zero shows the free text; any other cost fills the value_icon template
                // with the cost icon asset id and the amount.
                if (rushCost == 0)
                {
                    rushCostLabel.text = LocalizationUtils.Get("cost-free", null);
                }
                else
                {
                    // Update the text with the cost icon and value
                    rushCostLabel.text = LocalizationUtils.Get("value_icon",
                        new System.Collections.Generic.Dictionary<string, string>
                        {
                            { "{ICON}", costIconAssetId },
                            { "{VALUE}", rushCost.ToString() }
                        });
                }
            }
        }

        /// <summary>
        /// Updates the rendering position of this widget.
        /// </summary>
        private void UpdatePosition()
        {
            // If no owner, don't update the position.
            if (owner == null)
            {
                return;
            }

            // Projects the owner's world position plus offset through the world camera onto the UI
            // camera. Z is then zeroed so the widget sits on the UI plane.
            NGUIMath.OverlayPosition(cachedTransform, owner.transform.position + offset, WorldCamera.ActiveInstance.Camera, TalroraUICamera.ActiveInstance);
            Vector3 newPosition = cachedTransform.position;
            newPosition.z = 0;
            cachedTransform.position = newPosition;
        }

        /// <summary>
        /// After DisableMenu the callback is null, so a click does nothing.
        /// </summary>
        public void OnInstantCompleteButtonClicked()
        {
            if (instantCompleteCallback != null)
            {
                instantCompleteCallback();
            }
        }
    }
}
