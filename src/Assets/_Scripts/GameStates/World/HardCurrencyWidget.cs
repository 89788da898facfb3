/*
 * Shows the premium currency amount through a fixed-time tweening text widget. SetValue snaps the
 * number and drops pending deltas. EnqueueDelta registers a CurrencyDeltaContext whose change
 * reaches the display only when that context raises Applied. Init hooks the tooltip and the
 * player's currency-change event, Dispose unhooks both, and premium spends play the spend
 * animation.
 */
using System;
using Talrora.DataModel;
using Talrora.Managers;
using Talrora.UI.Tooltips;
using System.Collections.Generic;
using UnityEngine;
using Talrora.Utils;
using Core;

namespace Talrora.GameStates.World
{
	public class HardCurrencyWidget : MonoBehaviour, IDisposable
    {
        /// <summary>
        /// Fixed time tweening widget.
        /// </summary>
        [UnityEngine.Header("UI Variables")]
        [UnityEngine.Tooltip("Fixed time tweening widget.")]
        [UnityEngine.SerializeField]
        private FixedTimeTweeningTextWidget fixedTimeTweeningTextWidget;

        /// <summary>
        /// The target of doobers.
        /// </summary>
        [UnityEngine.Tooltip("Destination for doobers.")]
        [UnityEngine.SerializeField]
        private Transform dooberDestination;

        /// <summary>
        /// The tooltip reciever.
        /// </summary>
        [UnityEngine.Tooltip("Tooltip reciever.")]
        [UnityEngine.SerializeField]
        private TooltipReceiver tooltipReceiver;

        /// <summary>
        /// The currency animation.
        /// </summary>
        [UnityEngine.Tooltip("Currency animation.")]
        [UnityEngine.SerializeField]
        private Animation currencyAnimation;

        #region Animation strings
        /// <summary>
        /// The hit react animation.
        /// </summary>
        [SerializeField]
        private string onHitAnimation = "HudXPDooberHit";

        /// <summary>
        /// Purchase currency animation.
        /// </summary>
        [SerializeField]
        private string onSpendAnimation = "HUDCurrencySpend";

        #endregion

        /// <summary>
        /// Contexts waiting for Applied. Membership decides whether an Applied event still moves
        /// the display, so contexts cleared by SetValue no longer count.
        /// </summary>
        private LinkedList<CurrencyDeltaContext> queuedDeltas = new LinkedList<CurrencyDeltaContext>();

	    public Transform DooberDestination
        {
            get
            {
                return dooberDestination;
            }
        }

        public void Init()
        {
            if (tooltipReceiver != null)
            {
                tooltipReceiver.Init();
                // Assigned with = rather than +=, so it replaces any handler already set on the
                // receiver.
                tooltipReceiver.ShowTooltipEvent = OnShowTooltip;
            }

            PlayerModel.Instance.CurrencyChangedEvent += PlayerCurrencyChanged;
        }

		public void Dispose()
		{
            if (tooltipReceiver != null)
            {
                tooltipReceiver.Dispose();
                tooltipReceiver = null;
            }

            PlayerModel.Instance.CurrencyChangedEvent -= PlayerCurrencyChanged;
		}

		public void SetValue(uint currency)
        {
            // Cleared contexts keep their Applied handler; when they fire, the handler only
            // unsubscribes because the context is gone from the list.
            queuedDeltas.Clear();
            // The uint is widened to long, and the text widget jumps straight to it with no tween.
            fixedTimeTweeningTextWidget.CurrentValue = currency;
        }

        public void EnqueueDelta(CurrencyDeltaContext context)
        {
            // The handler is attached before queuing, and detaches itself on the first Applied it
            // gets.
            context.Applied += OnCurrencyDeltaContextApplied;
            queuedDeltas.AddLast(context);
        }

        private void OnCurrencyDeltaContextApplied(object sender, System.EventArgs e)
        {
            CurrencyDeltaContext context = (CurrencyDeltaContext)sender;
            context.Applied -= OnCurrencyDeltaContextApplied;

            if (queuedDeltas.Contains(context))
            {
                queuedDeltas.Remove(context);
                // The difference is added, not NewValue, so stacked deltas add up. A desired value
                // of 100 plus a context going from 50 to 80 gives 130, and each addition restarts
                // the timed tween from the displayed value.
                fixedTimeTweeningTextWidget.DesiredValue += (long) context.NewValue - (long) context.OldValue;

                // The collect sound plays only for gains; losses and zero changes are silent.
                if(context.NewValue > context.OldValue)
                {
                    AudioManager.PlayAudio("sfx_collect_gems", 0f);
                }
            }
        }

        private void OnShowTooltip(GameObject tooltipTarget)
        {
            // The tooltip is anchored to this widget's transform rather than the hovered target,
            // and always opens below it.
            TooltipManager.ShowTooltip(TooltipManager.TooltipType.HEADER_BODY, TooltipManager.TooltipShowSide.BOTTOM, transform, new PropertyContainer(
                "header_loc_id", "hard-currency",
                "body_loc_id", "premium-currency-tooltip-body"
            ));
        }

        /// <summary>
        /// Plays the hit react.
        /// </summary>
        public void PlayHitReact()
        {
            currencyAnimation.Play(onHitAnimation);
        }

        /// <summary>
        /// Player currency changed.
        /// </summary>
        /// <param name="deltaContext">Delta context.</param>
        private void PlayerCurrencyChanged(IDeltaContext deltaContext)
        {
            // Every event is cast to CurrencyDeltaContext; only a negative change of the "premium"
            // type plays the spend animation.
            CurrencyDeltaContext context = (CurrencyDeltaContext)deltaContext;
            if (deltaContext.DeltaValue < 0 && context.CurrencyType == "premium")
            {
                PlayCurrencySpend();
            }
        }

        /// <summary>
        /// Plays the currency spend animation.
        /// </summary>
        public void PlayCurrencySpend()
        {
            currencyAnimation.Play(onSpendAnimation);
        }
    }
}
