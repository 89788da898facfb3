using System;
using UnityEngine;
using TMPro;
using Talrora.Utils;

namespace Talrora.GameStates.World
{
    /// <summary>
    /// This updates tween values based on a fixed timestep.
    ///
    /// Deltas should be tweened to their values in delta seconds regardless of the delta value - meaning
    /// large ones take as long as small ones. Our previous text widget allowed any delta to be applied at a certain rate though.
    /// </summary>
    public class FixedTimeTweeningTextWidget : MonoBehaviour
    {
        /// <summary>
        /// The label that's updated.
        /// </summary>
        [UnityEngine.Header("UI Variables")]
        [UnityEngine.Tooltip("The label that's updated.")]
        [UnityEngine.SerializeField]
        private TextMeshPro label;

        /// <summary>
        /// The amount of time that a delta takes in seconds.
        /// </summary>
        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("Number of seconds required for any delta to apply.")]
        private float deltaSeconds;

        /// <summary>
        /// The localization key to use.
        /// </summary>
        [UnityEngine.Tooltip("Localization key to use.")]
        [UnityEngine.SerializeField]
        private string locKey = "generic-quantity-prefix";

        /// <summary>
        /// The text format.
        /// </summary>
        [UnityEngine.Tooltip("String format.")]
        [UnityEngine.SerializeField]
        private string format = "{0:D}";

        /// <summary>
        /// The replacement.
        /// </summary>
        [UnityEngine.SerializeField]
        [UnityEngine.Tooltip("Replacement key for the value.")]
        private string replacement = "{VALUE}";

        /// <summary>
        /// The current value of the widget.
        /// </summary>
        protected double currentValue;

        /// <summary>
        /// The target value of the widget.
        /// </summary>
        protected long desiredValue;

        /// <summary>
        /// Is this widget changing the current value to make it match the desired value?
        /// </summary>
        protected bool updating;

        /// <summary>
        /// The time of the last delta change.
        /// </summary>
        private float lastChangeTime;

        /// <summary>
        /// The value of whene the last change is started.
        /// </summary>
        private double lastChangeValue;

        /// <summary>
        /// Gets or sets the current value.
        /// </summary>
        /// <value>The current value.</value>
        public virtual long CurrentValue
        {
            // Truncates toward zero, so 41.9 reads as 41 while tweening.
            get
            {
                return (long) currentValue;
            }

            // Setting the current value snaps both values and ends any tween in progress.
            set
            {
                desiredValue = value;
                currentValue = value;
                updating = false;

                Refresh();
            }
        }

        /// <summary>
        /// Gets or sets the desired value.
        /// </summary>
        /// <value>The desired value.</value>
        public virtual long DesiredValue
        {
            get
            {
                return desiredValue;
            }

            // Setting the target starts a new tween of deltaSeconds from whatever is displayed
            // now, even if a previous tween was unfinished.
            set
            {
                desiredValue = value;

                // mark
                updating = true;

                lastChangeTime = Time.time;
                lastChangeValue = currentValue;

                Refresh();
            }
        }

        protected virtual void Update()
        {
            // A duration of zero or less would make the elapsed fraction meaningless, so the value
            // snaps to the target every frame.
            if (deltaSeconds <= 0)
            {
                SetCurrentToDesired();
                return;
            }

            // The tolerance keeps floating-point remainder from holding the tween open once it has
            // effectively arrived.
            if (Math.Abs(desiredValue - currentValue) > 0.0001f)
            {
                float timeElapsedFromLastChange = Time.time - lastChangeTime;

                // Clamp01 caps the fraction at 1, so the value never overshoots the target. E.g.
                // from 100 to 40 over 2s, after 0.5s the change is -60 * 0.25 = -15 and 85 is
                // shown.
                double changeInValuesAllowedAtThisPoint = (desiredValue - lastChangeValue) * Mathf.Clamp01(timeElapsedFromLastChange / deltaSeconds);

                currentValue = lastChangeValue + changeInValuesAllowedAtThisPoint;

                Refresh();
            }
            else if (updating)
            {
                // Once within tolerance, the value is set exactly to the target and the updating
                // flag is cleared.
                SetCurrentToDesired();
            }
        }

        /// <summary>
        /// Set the current value to the desired value.
        /// </summary>
        protected virtual void SetCurrentToDesired()
        {
            currentValue = desiredValue;
            Refresh();
            updating = false;
        }

        /// <summary>
        /// Refreshes the UI.
        /// </summary>
        protected virtual void Refresh()
        {
            // The formatted value replaces the placeholder key inside the localized string. The
            // value is cast to long because the "D" format specifier is only valid for integral
            // types.
            label.text = LocalizationUtils.Get(locKey, new System.Collections.Generic.Dictionary<string, string>
            {
                {
                    replacement, string.Format(format, (long) currentValue)
                }
            });
        }

        /// <summary>
        /// Gets or sets the number of seconds any delta takes to apply.
        /// </summary>
        public float DeltaSeconds
        {
            get { return deltaSeconds; }
            // Changing the duration restarts the running tween from the present value, using the
            // new duration.
            set
            {
                deltaSeconds = value;

                // mark
                updating = true;

                lastChangeTime = Time.time;
                lastChangeValue = currentValue;

                Refresh();
            }
        }
    }
}
