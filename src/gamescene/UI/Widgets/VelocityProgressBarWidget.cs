using System;
using UnityEngine;

namespace Talrora.GameStates.World
{
	/// <summary>
	/// Lerps between values at a given rate of fill per second.
	/// </summary>
	public class VelocityProgressBarWidget : ProgressBarWidget {

		/// <summary>
		/// Fill rate is maxValue / fillSeconds per second: max 100 over 2 s moves 50 per second, 1
		/// per 0.02 s frame, and a step never overshoots the target.
		/// </summary>
		[Tooltip("Number of seconds required to entirely fill the bar.")]
		[SerializeField] private double fillSeconds;

		// ==============================================================================================
		// HOOKS
		// ==============================================================================================

		protected virtual void Update() {
			// If we aren't already at our desired value, lerp!
			if (Math.Abs(desiredValue - currentValue) > 0.0001f) {

				// Calc base
				var velocity = maxValue / fillSeconds;

				// Calc final
				var delta = Math.Min(Math.Abs(desiredValue - currentValue), velocity * Time.deltaTime);

				// Tween the value
				currentValue += Math.Sign(desiredValue - currentValue) * delta;

				// Refresh the progress bar
				Refresh();

			} else if (updating) {
				// Snaps exactly to the target and fires the finished event once the gap is within
				// 0.0001.
				SetCurrentToDesired();
			}
		}
	}
}
