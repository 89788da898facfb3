/*
 * Shows a narrative speech bubble and keeps the command open until the bubble reports that it has
 * been hidden. Body text is required, while footer and anchoring fall back to "tap-to-continue"
 * and "NE". A missing body or an invalid anchoring logs an error and completes without a bubble.
 * Completion comes only from the bubble's hidden event.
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
    /// A command to display a narrative bubble that will continue
    /// after the player dismisses the bubble.
    /// 
    /// data = {
    ///     "body-text-id":"objective.exterior.plotspots.introducibus.throwaway.title",
    ///     "footer-text-id":"tap-to-continue",
    ///     "anchoring":"NE"
    ///     }
    /// </summary>
    public class ShowNarrativeSpeechBubbleCommand : BaseCommand
    {
        #region Consts

        public const string BODY_TEXT_ID = "body-text-id";
        public const string FOOTER_TEXT_ID = "footer-text-id";
        public const string ANCHORING = "anchoring";

        #endregion

        #region Private members

        /// <summary>
        /// Held for the life of the command, since its hidden event is what completes it.
        /// </summary>
        private NarrativeSpeechBubble speechBubble;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public ShowNarrativeSpeechBubbleCommand()
        { }

        #endregion

        #region Overrides

        public override void Start()
        {
            // Get the text id
            string bodyText = gs.data.Data.Opt(data,BODY_TEXT_ID, (string)null);

            if (string.IsNullOrEmpty(bodyText))
            {
                logger.Error("Missing body text id");
                Complete();
                return;
            }

            string footerText = gs.data.Data.Opt(data,FOOTER_TEXT_ID, (string)null);

            if (string.IsNullOrEmpty(footerText))
            {
                footerText = "tap-to-continue";
            }

            string anchoring = gs.data.Data.Opt(data,ANCHORING, (string)null);

            if (string.IsNullOrEmpty(anchoring))
            {
                anchoring = "NE";
            }
            else if (System.Array.IndexOf(NarrativeSpeechBubble.ANCHOR_TYPES, anchoring) == -1)
            {
                // A non-empty anchoring must match an entry in NarrativeSpeechBubble.ANCHOR_TYPES.
                logger.Error("Invalid anchoring.");
                Complete();
                return;
            }
            
            speechBubble = NarrativeSpeechBubbleManager.Create(bodyText, footerText, anchoring, true);
            // Start returns without completing, so the command stays open until this handler runs.
            speechBubble.HiddenEvent += OnSpeechBubbleClosed;
        }

        #endregion

        #region Event handlers

        private void OnSpeechBubbleClosed(NarrativeSpeechBubble speechBubble)
        {
            Complete();
        }
        
        #endregion
    }
}
