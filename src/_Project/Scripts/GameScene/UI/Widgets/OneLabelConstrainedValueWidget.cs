/*
 * Turns a current and a maximum value into one localized TextMeshPro label. Each of the three
 * overridden setters stores its value and then rebuilds the whole label through Refresh, so the
 * setters can be called in any order. Refresh either shows a dedicated "at max" text or fills the
 * numerator and denominator placeholders of a fraction key. The label field must be assigned
 * before any setter runs.
 */
using System;
using Talrora.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Talrora.GameStates.World
{
	/// <summary>
	/// Constrained value widget that constructs a label based on a single dynamic value (numerator)
	/// and a dynamic value (denominator) typically representing a max value.
	/// Uses TextMeshPro for its labels.
	/// </summary>
	public class OneLabelConstrainedValueWidget : ConstrainedValueWidget {

		[Header("UI Variables")]
		[Tooltip("The label that's updated.")]
		[SerializeField] private TMPro.TextMeshPro label;

		[Tooltip("Localization key to use when at max value; leave blank to ignore.")]
		[SerializeField] private string maxValueKey = null;

		private long currentValue;
		private long maxValue;
		/// <summary>
		/// When true, the widget shows the fraction text even when the value has reached the
		/// maximum.
		/// </summary>
		private bool ignoreMax;

		[Tooltip("Localization key to use.")]
		[SerializeField] private string locKey = "n-of-m";
		[Tooltip("String format for the numerator.")]
		[SerializeField] private string numeratorFormat = "{0:D}";
		[SerializeField, Tooltip("Replacement key for the numerator.")] private string numeratorLocReplacement = "{NUMERATOR}";
		[Tooltip("String format for the denominator.")]
		[SerializeField] private string denominatorFormat = "{0:D}";
		[Tooltip("Replacement key for the denominator.")]
		[SerializeField] private string denominatorLocReplacement = "{DENOMINATOR}";
		/// <summary>
		/// When true, the displayed denominator is maxValue + 1, and that bumped value is also what
		/// counts as "at max".
		/// </summary>
		[SerializeField, Tooltip("Whether or not the maximum value should be bumped up by 1")] private bool inclusiveMax = true;

		public override long CurrentValue {
			get { return currentValue; }
			set {
				currentValue = value;

				Refresh();
			}
		}

		public override long MaxValue {
			get { return maxValue; }
			set {
				maxValue = value;

				Refresh();
			}
		}

		public override bool IgnoreMax {
			get { return ignoreMax; }
			set {
				ignoreMax = value;

				Refresh();
			}
		}

		private void Refresh() {
			// Example: maxValue 9 with inclusiveMax on gives max 10. A currentValue of 10 then
			// shows the maxValueKey text if that key is set and ignoreMax is off. Otherwise the
			// label reads the locKey text with 10 and 10 substituted.
			var max = maxValue + (inclusiveMax ? 1 : 0);
			if (!ignoreMax && !string.IsNullOrEmpty(maxValueKey) && max == currentValue) {
				label.text = LocalizationUtils.Get(maxValueKey);
			} else {
				label.text = LocalizationUtils.Get(locKey, new Dictionary<string,string>() {
					{ numeratorLocReplacement, string.Format(numeratorFormat, currentValue) },
					{ denominatorLocReplacement, string.Format(denominatorFormat, max) }
				});
			}
		}
	}
}
