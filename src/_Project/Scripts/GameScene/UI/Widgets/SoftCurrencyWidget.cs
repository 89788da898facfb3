/*
 * Shows the player's soft currency on a progress bar and plays feedback for it. SetValues sets a
 * baseline and drops any pending deltas. Callers queue CurrencyDeltaContexts with EnqueueDelta.
 * When each one fires Applied, its difference is added to the bar's DesiredValue so the bar moves
 * toward the new total, and a coin sound plays on gains. Independently, the currency-changed
 * subscription made in Init plays a spend animation when soft currency drops. Dispose removes that
 * subscription and the tooltip hookup.
 */
using System;
using System.Collections.Generic;
using Core;
using Talrora.DataModel;
using Talrora.Managers;
using Talrora.UI.Tooltips;
using Talrora.Utils;
using UnityEngine;
using TMPro;

namespace Talrora.GameStates.World
{
	/// <summary>
	/// Wrapper around a progress bar widget that's associated with user soft currency.
	/// </summary>
	public class SoftCurrencyWidget : MonoBehaviour, IDisposable
	{
		[SerializeField]
		[Header("UI Variables")]
		[Tooltip("Progress bar widget.")]
		private ProgressBarWidget progressBarWidget;

		[SerializeField]
		[Tooltip("Destination for doobers.")]
		private Transform dooberDestination;

		[Tooltip("Tooltip reciever.")]
		[SerializeField] private TooltipReceiver tooltipReceiver;

		[Tooltip("Displays the current max currency value.")]
		[SerializeField] private TextMeshPro maxLabel;

		[SerializeField]
		[Tooltip("Currency animation.")]
		private Animation currencyAnimation;

		[SerializeField]
		private string onHitAnimation = "HudXPDooberHit";

		[SerializeField]
		private string onSpendAnimation = "HUDCurrencySpend";

		/// <summary>
		/// Holds deltas waiting for Applied. SetValues empties it, so contexts applied after a
		/// reset no longer move the bar.
		/// </summary>
		private LinkedList<CurrencyDeltaContext> queuedDeltas = new LinkedList<CurrencyDeltaContext>();

		public Transform DooberDestination {
			get { return dooberDestination; }
		}

		// ==============================================================================================
		// INITIALIZATION
		// ==============================================================================================

		/** Initializes the widget. */
		public void Init() {
			if (tooltipReceiver != null) {
				tooltipReceiver.Init();
				// Plain assignment replaces any handler already set on the receiver.
				tooltipReceiver.ShowTooltipEvent = OnShowTooltip;
			}

			PlayerModel.Instance.CurrencyChangedEvent += PlayerCurrencyChanged;
		}

		// ==============================================================================================
		// CLEANUP
		// ==============================================================================================

		/** Cleans up events. */
		public void Dispose() {
			if (tooltipReceiver != null) {
				tooltipReceiver.Dispose();
				// Nulling the receiver makes a second Dispose skip it instead of disposing it
				// again.
				tooltipReceiver = null;
			}

			PlayerModel.Instance.CurrencyChangedEvent -= PlayerCurrencyChanged;
		}

		/** Sets values. */
		public void SetValues(uint currency, uint maxCurrency)
		{
			// Order matters. DesiredValue sets the bar's updating flag, and the CurrentValue
			// assignment after it clears that flag, so the bar jumps straight to the value instead
			// of interpolating.
			queuedDeltas.Clear();
			progressBarWidget.MaxValue = maxCurrency;
			progressBarWidget.DesiredValue = currency;
			progressBarWidget.CurrentValue = currency;
			maxLabel.text = LocalizationUtils.Get("max-n", new Dictionary<string, string>() {
				{ "{N}", maxCurrency.ToString() }
			});
		}

		public void EnqueueDelta(CurrencyDeltaContext context)
		{
			context.Applied += OnCurrencyDeltaContextApplied;
			queuedDeltas.AddLast(context);
		}

		private void OnCurrencyDeltaContextApplied(object sender, EventArgs e)
		{
			var context = (CurrencyDeltaContext)sender;
			context.Applied -= OnCurrencyDeltaContextApplied;
			// A context queued before SetValues cleared the list still reaches this handler. It
			// unsubscribes, fails this check and is ignored.
			if (queuedDeltas.Contains(context))
			{
				queuedDeltas.Remove(context);
				// Example: OldValue 120 to NewValue 150 adds 30 to DesiredValue and plays the coin
				// sound. Going from 150 to 120 subtracts 30 with no sound.
				progressBarWidget.DesiredValue += (long)context.NewValue - (long)context.OldValue;
				if(context.NewValue > context.OldValue){
					AudioManager.PlayAudio("sfx_receive_coin");
				}
			}
		}

		private void OnShowTooltip(GameObject tooltipTarget) {
			TooltipManager.ShowTooltip(
				TooltipManager.TooltipType.HEADER_BODY,
				TooltipManager.TooltipShowSide.BOTTOM,
				transform,
				new PropertyContainer(
					"header_loc_id", "soft-currency",
					"body_loc_id", "soft-currency-tooltip-body"
				)
			);
		}

		public void PlayHitReact() {
			currencyAnimation.Play(onHitAnimation);
		}

		private void PlayerCurrencyChanged(IDeltaContext deltaContext) {
			// Only a negative delta on the "soft" currency plays the spend animation; gains are
			// signalled through the queued-delta path.
			var context = (CurrencyDeltaContext)deltaContext;
			if(deltaContext.DeltaValue < 0
				&& context.CurrencyType == "soft"){
				PlayCurrencySpend();
			}
		}

		public void PlayCurrencySpend() {
			currencyAnimation.Play(onSpendAnimation);
		}
	}
}
