/*
 * A progress bar that tracks a current value, a desired value and a maximum, and mirrors them to a
 * bar and a ConstrainedValueWidget. Each setter stores its value and calls Refresh. The
 * CurrentValue setter clears the updating flag, and the DesiredValue setter sets it. Subclasses
 * move currentValue toward desiredValue and then call SetCurrentToDesired, which snaps the value
 * and fires InterpolationFinished.
 */
using System;
using UnityEngine;

using Talrora.Managers;

namespace Talrora.GameStates.World
{
	/// <summary>
	/// Basic progress bar widget.
	/// </summary>
	public class ProgressBarWidget : MonoBehaviour {

		/// <summary> Fires when the bar has finished interpolating. </summary>
		public event EventHandler InterpolationFinished = delegate {};

		[SerializeField]
		[Header("UI Variables")]
		[Tooltip("The progress bar itself.")]
		protected UIProgressBar progressBar;

		[SerializeField]
		[Tooltip("Widget that controls the text elements for this progress bar")]
		protected ConstrainedValueWidget valuesWidget;

		/// <summary>
		/// Stored as a double so per-frame steps can be fractional; readers get it truncated to
		/// long.
		/// </summary>
		protected double currentValue;
		protected long desiredValue;
		protected long maxValue;
		protected bool updating;

		public virtual long CurrentValue {
			get { return (long)currentValue; }
			set {
				currentValue = value;
				updating = false;

				Refresh();
			}
		}

		public virtual long DesiredValue {
			get { return desiredValue; }
			set {
				desiredValue = value;
				updating = true;

				Refresh();
			}
		}

		public virtual long MaxValue {
			get { return maxValue; }
			set {
				maxValue = value;

				Refresh();
			}
		}

		public virtual bool IgnoreMax {
			get { return valuesWidget.IgnoreMax; }
			set { valuesWidget.IgnoreMax = value; }
		}

		protected void DispatchInterpolationFinishedEvent() {
			InterpolationFinished(this, EventArgs.Empty);
		}

		/// <summary>
		/// The value is snapped and refreshed before the flag is cleared and listeners are told
		/// interpolation has finished.
		/// </summary>
		protected virtual void SetCurrentToDesired() {
			currentValue = desiredValue;
			Refresh();
			updating = false;

			DispatchInterpolationFinishedEvent();
		}

		protected virtual void Refresh() {
			if (progressBar != null) {
				// Example: current 30 and max 120 give 0.25. A max of 0 shows a full bar, and
				// results are clamped to the range 0 to 1.
				progressBar.value = maxValue == 0 ? 1f : Math.Min(1f, Math.Max(0f, (float)(currentValue / maxValue)));
			}

			valuesWidget.CurrentValue = (long)currentValue;
			valuesWidget.MaxValue = maxValue;
		}

	}
}
