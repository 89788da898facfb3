/*
 * Shows a numerator and a denominator in two separate NGUI labels. Each setter rewrites only its
 * own label. When that label's localization key is blank, the text is just the formatted number.
 * Otherwise the key is localized with the formatted number substituted for the replacement key.
 * The denominator can be shown one higher than the stored maximum.
 */
using System;
using UnityEngine;

namespace Talrora.GameStates.World
{
	/// <summary>
	/// Constrained value widget that constructs a label based on a dynamic value (numerator)
	/// and a dynamic value (denominator) typically representing a max value.
	/// </summary>
	public class TwoLabelConstrainedValueWidget : ConstrainedValueWidget {

		[Header("UI Variables")]
		[Tooltip("The label that's updated for the numerator.")]
		[SerializeField] private UILabel numeratorLabel;
		[Tooltip("The label that's updated for the denominator.")]
		[SerializeField] private UILabel denominatorLabel;

		private long currentValue;
		private long maxValue;

		/// <summary>
		/// A blank key skips localization and numeratorFormat alone produces the text.
		/// </summary>
		[Tooltip("Localization key to use for the numerator; leave blank for no localization.")]
		[SerializeField] private string numeratorLocKey = string.Empty;
		[Tooltip("Replacement key for the numerator.")]
		[SerializeField] private string numeratorLocReplacement = string.Empty;
		[Tooltip("String format for the numerator.")]
		[SerializeField] private string numeratorFormat = "{0:D}";
		[Tooltip("Localization key to use for the denominator; leave blank for no localization.")]
		[SerializeField] private string denominatorLocKey = string.Empty;
		[Tooltip("Replacement key for the denominator.")]
		[SerializeField] private string denominatorLocReplacement = string.Empty;
		[Tooltip("String format for the denominator.")]
		[SerializeField] private string denominatorFormat = "{0:D}";
		/// <summary>
		/// When true, the denominator label shows maxValue + 1, while the MaxValue getter still
		/// returns the stored value.
		/// </summary>
		[SerializeField, Tooltip("Whether or not the maximum value should be bumped up by 1")] private bool inclusiveMax = true;

		public override long CurrentValue {
			get { return currentValue; }
			set {
				currentValue = value;

				numeratorLabel.text = string.IsNullOrEmpty(numeratorLocKey) ?
					string.Format(numeratorFormat, value) :
					Utils.LocalizationUtils.Get(numeratorLocKey, new System.Collections.Generic.Dictionary<string, string>() {
						{ numeratorLocReplacement, string.Format(numeratorFormat, value) }
					});
			}
		}

		public override long MaxValue {
			get { return maxValue; }
			set {
				maxValue = value;

				// Example: MaxValue set to 9 with inclusiveMax on and no key stores 9 and displays
				// "10". With a key, the text "10" is placed under denominatorLocReplacement in the
				// localized string.
				denominatorLabel.text = string.IsNullOrEmpty(denominatorLocKey) ?
					string.Format(denominatorFormat, value + (inclusiveMax ? 1 : 0)) :
					Utils.LocalizationUtils.Get(denominatorLocKey, new System.Collections.Generic.Dictionary<string, string>() {{
						denominatorLocReplacement, string.Format(denominatorFormat, value + (inclusiveMax ? 1 : 0))
					}});
			}
		}
	}
}
