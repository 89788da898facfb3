using System;
using UnityEngine;

namespace Talrora.GameStates.World
{
    /// <summary>
    /// This updates progress bars based on a fixed timestep. 
    ///
    /// Deltas should be tweened to their values in delta seconds regardless of the delta value - meaning
    /// large ones take as long as small ones. Our previous progress bar widget allowed any delta to be applied at a certain rate though.
    /// </summary>
    public class FixedTimeProgressBarWidget : ProgressBarWidget
    {
        /// <summary>
        /// The amount of time that a delta takes in seconds.
        /// </summary>
        [UnityEngine.Tooltip("Number of seconds required for any delta to apply.")]
        [UnityEngine.SerializeField]
        private float deltaSeconds;

        /// <summary>
        /// The time of the last delta change.
        /// </summary>
        private float lastChangeTime;

        /// <summary>
        /// The value of when the last change is started.
        /// </summary>
        private double lastChangeValue;

        protected virtual void Update()
        {
            // A zero or negative duration would make the elapsed fraction meaningless, so the
            // value snaps straight to the target.
            if (deltaSeconds <= 0)
            {
                SetCurrentToDesired();
                return;
            }

            // The tolerance stops leftover floating-point error from keeping the tween alive after
            // it has reached the target.
            if (Math.Abs(desiredValue - currentValue) > 0.0001f)
            {
                float timeElapsedFromLastChange = Time.time - lastChangeTime;

                // The tween always runs from the value at the last change toward the target, so
                // any delta takes deltaSeconds. E.g. from 20 to 80 with deltaSeconds 0.5, after
                // 0.25s the bar shows 20 + 60 * 0.5 = 50, and it reaches 80 at 0.5s.
                double changeInValuesAllowedAtThisPoint = (desiredValue - lastChangeValue) * Mathf.Clamp01(timeElapsedFromLastChange / deltaSeconds);

                //clamp current value to max value.
                currentValue = Math.Min(lastChangeValue + changeInValuesAllowedAtThisPoint, maxValue);

                Refresh();
            }
            else if (updating)
            {
                SetCurrentToDesired();
            }
        }

        public override long DesiredValue
        {
            get
            {
                return base.DesiredValue;
            }
            set
            {
                base.DesiredValue = value;
                // Restarting from the current displayed value makes a change mid-tween carry on
                // from where the bar is, not jump back.
                lastChangeTime = Time.time;
                lastChangeValue = currentValue;
            }
        }
    }
}
