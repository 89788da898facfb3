/*
 * Combines the bouncing arrow from the base command with a narrative speech bubble, and keeps the
 * command running until the bubble is gone. Start checks the bubble text and anchoring first, then
 * lets the base find the target and create the arrow without completing. When an arrow exists, a
 * click on its target hides the bubble. The hidden event then disposes and destroys the bubble
 * before the command completes.
 */
using gs;
using gs.data;

using UnityEngine;

using Core;
using Talrora.Managers;
using Talrora.UI;

namespace Talrora.Command
{
    /// <summary>
    /// A command to show a bouncing arrow and a narrative speech bubble simultaneously.
    /// 
    /// data = {
    ///     "cat-id":"cat_harlequin",
    ///     "building-id":"..."
    ///     "arrow-asset-id":"bouncing_arrow_green",
    ///     "body-text-id":"objective.exterior.plotspots.introducibus.throwaway.title",
    ///     "footer-text-id":"tap-to-continue",
    ///     "anchoring":"NE"
    ///     }
    /// </summary>
    public class ShowBouncingArrowAndNarrativeSpeechBubbleCommand : ShowBouncingArrowCommand
    {
        #region Private members

        /// <summary>
        /// Kept so the arrow click handler can hide the bubble and the hidden handler can tear it
        /// down.
        /// </summary>
        private NarrativeSpeechBubble speechBubble;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public ShowBouncingArrowAndNarrativeSpeechBubbleCommand()
        { }

        #endregion

        #region Overrides

        public override void Start()
        {
            string bodyText = gs.data.Data.Opt(data,"body-text-id", (string)null);

            if (string.IsNullOrEmpty(bodyText))
            {
                logger.Error("Missing body text id");
                Complete();
                return;
            }

            string footerText = gs.data.Data.Opt(data,"footer-text-id", (string)null);

            if (string.IsNullOrEmpty(footerText))
            {
                footerText = "tap-to-continue";
            }

            string anchoring = gs.data.Data.Opt(data,"anchoring", (string)null);

            if (string.IsNullOrEmpty(anchoring))
            {
                anchoring = "NE";
            }
            else if (System.Array.IndexOf(NarrativeSpeechBubble.ANCHOR_TYPES, anchoring) == -1)
            {
                // A non-empty anchoring must be one of NarrativeSpeechBubble.ANCHOR_TYPES; an
                // unknown value ends the command before any arrow or bubble is made.
                logger.Error("Invalid anchoring.");
                Complete();
                return;
            }

            // Must be cleared before base.Start, which otherwise completes the command right after
            // creating the arrow.
            completeImmediately = false;

            base.Start();
            // The base completes early when the target can't be found; returning here avoids
            // creating a bubble for a finished command.
            if (completed) return;

            bool destroyBubbleOnTargetClick = true;
            
            // With an arrow, this command owns the bubble's teardown through the click
            // subscription, so true is passed as the bubble's fourth argument only when no arrow
            // was created.
            if (arrow != null)
            {
                arrow.TargetClickedEvent += OnArrowDestroyed;
                destroyBubbleOnTargetClick = false;
            }
            
            speechBubble = NarrativeSpeechBubbleManager.Create(bodyText, footerText, anchoring, destroyBubbleOnTargetClick);
        }

        #endregion

        #region Event handlers

        private void OnArrowDestroyed(GameObject target)
        {
            if (arrow != null)
            {
                arrow.TargetClickedEvent -= OnArrowDestroyed;
            }

            // Subscribing before Hide means the hidden event is caught even if Hide raises it
            // straight away.
            speechBubble.HiddenEvent += OnSpeechBubbleHidden;
            speechBubble.Hide();
        }

        private void OnSpeechBubbleHidden(NarrativeSpeechBubble speechBubble)
        {
            speechBubble.HiddenEvent -= OnSpeechBubbleHidden;
            // The bubble is disposed and its GameObject destroyed first; only then does the
            // command complete.
            speechBubble.Dispose();

            GameObject.Destroy(speechBubble.gameObject);
            Complete();
        }
        
        #endregion
    }
}
