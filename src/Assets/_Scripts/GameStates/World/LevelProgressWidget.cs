using Talrora.DataModel;
using System.Collections.Generic;
using UnityEngine;
using Talrora.Utils;
using Talrora.UI.Tooltips;
using Core;
using Talrora.Managers;

namespace Talrora.GameStates.World
{
	/// <summary>
	/// HUD widget for account level and XP progress. XP deltas are tweened and then mapped onto the
	/// XP curve.
	/// </summary>
	public class LevelProgressWidget : MonoBehaviour
	{
        /// <summary>
        /// The progress bar widget.
        /// </summary>
        [SerializeField]
        private ProgressBarWidget progressBarWidget;

        /// <summary>
        /// The level label.
        /// </summary>
        [SerializeField]
        private TMPro.TextMeshPro levelLabel;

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
        /// The hit react animation.
        /// </summary>
        [UnityEngine.Tooltip("Hit react anim.")]
        [UnityEngine.SerializeField]
        private Animation xpAnimation;

        /// <summary>
        /// The current xp value. This is updated from tweens.
        /// </summary>
        private long currentXp;

        /// <summary>
        /// The target xp value.
        /// </summary>
        private long targetXp;

        /// <summary>
        /// The fixed timestep for delta updates in xp.
        /// </summary>
        [SerializeField]
        private float fixedTimestepSeconds = 0.5f;

        /// <summary>
        /// The animation for XP hit.
        /// </summary>
        [SerializeField]
        private string onHitAnimation = "HudXPDooberHit";

        /// <summary>
        /// The antic value deltas we've applied.
        /// </summary>
        private HashSet<XpDeltaContext> deltas = new HashSet<XpDeltaContext>();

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
                // Assigned with =, replacing any handler already on the receiver.
                tooltipReceiver.ShowTooltipEvent = OnShowTooltip;
            }
        }

        public void Dispose()
        {
            if (tooltipReceiver != null)
            {
                tooltipReceiver.Dispose();
                tooltipReceiver = null;
            }
        }

	    /// <summary>
	    /// Sets the given level progress with the given user xp
	    /// </summary>
	    private void SetProgress(int level, long xp, long maxXp)
		{
			levelLabel.text = string.Format("{0:D}", level);

            // The maximum is set first, so the values are measured against the new level's range.
            progressBarWidget.MaxValue = maxXp;
		    // Desired and current both take the value; the animation comes from the LeanTween that
		    // calls SetXp.
		    progressBarWidget.DesiredValue = xp;
		    progressBarWidget.CurrentValue = xp;
		}

        /// <summary>
        /// Enques an XP delta.
        /// </summary>
        /// <param name="context">Context.</param>
        public void EnqueueDelta(XpDeltaContext context)
        {
            // Enqueuing the same context twice still applies it once: the set holds it once, and
            // the second handler call finds it already removed.
            context.Applied += OnXpDeltaContextApplied;
            deltas.Add(context);
        }

        /// <summary>
        /// Applys the XpDeltaContext when done moving the doob.
        /// </summary>
        private void OnXpDeltaContextApplied(object sender, System.EventArgs e)
        {
            XpDeltaContext context = (XpDeltaContext)sender;
            context.Applied -= OnXpDeltaContextApplied;

            if (deltas.Contains(context))
            {
                deltas.Remove(context);
                // Deltas accumulate on the target, so several can land during one tween.
                targetXp += context.DeltaValue;

                // The running tween is cancelled and restarted from the partly tweened currentXp.
                // E.g. tweening 40 to 100 when +50 arrives gives a new tween from 40 to 150 over
                // fixedTimestepSeconds.
                LeanTween.cancel(gameObject);
                LeanTween.value(gameObject, currentXp, targetXp, fixedTimestepSeconds).setOnUpdate(SetXp);

                // The sound plays only for XP gains.
                if (context.NewXp > context.OldXp)
                {
                    AudioManager.PlayAudio("sfx_receive_xp", 0f);
                }
            }
        }

        /// <summary>
        /// Sets the xp value of the level progress widget, this also updates the level progress widget.
        /// </summary>
        public void SetXp(float xp)
        {
            // LeanTween passes floats; the value is truncated toward zero.
            currentXp = (long) xp;
            XPCurveDef.XPCurveEntry curveEntry = PlayerModel.Instance.AccountXpCurve.GetLevelEntry(currentXp);

            // Progress is relative to the start of the current level. E.g. xp 1250 in a level
            // spanning 1000–2000 shows 250 of 1000.
            long currentXP = currentXp - curveEntry.MinXp;
            // At the maximum level with XP exactly at the cap, progress is pushed one past the
            // range: 1001 of 1000 for that span.
            if (curveEntry.Level == PlayerModel.Instance.MaxLevel && currentXp == curveEntry.MaxXp)
            {
                currentXP++;
            }

            SetProgress(curveEntry.Level, currentXP, curveEntry.MaxXp - curveEntry.MinXp);
        }

        /// <summary>
        /// Sets the target xp for animation. Interpolated by LeanTween.
        /// </summary>
        public void SetTargetXp(long xp)
        {
            // No tween starts here; the next applied delta tweens toward this target plus its own
            // change.
            targetXp = xp;
        }

        private void OnShowTooltip(GameObject tooltipTarget)
        {
            TooltipManager.ShowTooltip(TooltipManager.TooltipType.HEADER_BODY, TooltipManager.TooltipShowSide.RIGHT, transform, new PropertyContainer(
                "header_loc_id", "account-level-tooltip-header",
                "body_loc_id", "account-level-tooltip-body"
            ));
        }

        /// <summary>
        /// Plays the hit reaction on the XP.
        /// </summary>
        public void PlayHitReact()
        {
            xpAnimation.Play(onHitAnimation);
        }
    }
}
