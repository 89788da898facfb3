using Core;
using gs;
using gs.util;
using Talrora.Managers;
using UnityEngine;
using Talrora.UI;
using Talrora.GameStates.World.Buildings;

//------------------------------------------------------------------------------
// Data.FlowChart.Command.FtueArrowAndDialogBaseCommand
//	Shows a bouncing arrow and narrative dialog without any interaction. This class is not a BaseTutorialCommand
//	so a command with this inherited class can co-exist with one inherited from BaseTutorialCommand.
//
/*	DATA

	show-arrow (bool):								Shows the bouncing arrow. Default false
	arrow-facing-direction (string): 				The arrow's  facing direction. Default 'W'
  	arrow-position-offset (vector3): 				Apply this offset to the arrow position. Default (0,0,0)
	arrow-bounce-distance (vector2):  				The range the arrow bounces between. Default is (0,0)
  	anchor (string):                                The anchoring for speech bubble
 	arrow: 											what arrow to display, N, S, or C
 	anchor:											what speech bubble to display, NW, NE, SE, or SW
 	text:											the text to be shown in the speech bubble


*/
//------------------------------------------------------------------------------
namespace Talrora.Command
{
    /// <summary>
    /// Shared arrow and dialog helpers. Start is empty, so subclasses must call CreateBouncingArrow
    /// and CreateNarrativeDialog themselves. Complete tears both down.
    /// </summary>
    public class FtueArrowAndDialogBaseCommand : BaseCommand
    {
        public const string SHOW_BOUNCING_ARROW = "show-arrow";
        // Bouncing Arrow Data Props
        public const string ARROW_FACING_DIRECTION_KEY = "arrow-facing-direction";
        public const string ARROW_POSITION_OFFSET_KEY = "arrow-position-offset";
        public const string ARROW_BOUNCE_DISTANCE = "arrow-bounce-distance";
        public const string ARROW_BOUNCE_PERIOD = "arrow-bounce-period";

        private UIBouncingArrow bouncingArrow;
        private NarrativeSpeechBubble speechBubble;
        private bool showBouncingArrow;

        //------------------------------------------------------------------------------
        // Public Functions
        //------------------------------------------------------------------------------
        public override void Start()
        {
            //This Command Only serves as a way to show an arrow and/or speech 
            //bubble, and shouldn't be used on its own cause its really simple.
        }

        public override void Complete()
        {
            base.Complete();
            DestroyNarrativeDialog();
            DestroyBouncingArrow();
        }

        protected void CreateNarrativeDialog()
        {
            string narrativeBubbleKey = gs.data.Data.Opt(Data, DIALOG_ID_KEY, (string)null);

            // A missing dialog id is not an error. It just means no speech bubble is shown.
            if (string.IsNullOrEmpty(narrativeBubbleKey))
            {
                return;
            }

            //anchor is an optional field. Without data's regards speech bubble will attach to the top right (NE)
            string anchoring = gs.data.Data.Opt(Data, DIALOG_ANCHORING_KEY, (string)null);
            if (string.IsNullOrEmpty(anchoring))
            {
                anchoring = "NE";
            }
            else if (System.Array.IndexOf(NarrativeSpeechBubble.ANCHOR_TYPES, anchoring) == -1)
            {
                // An anchoring that is not in ANCHOR_TYPES shows no bubble at all. It does not
                // fall back to NE.
                BaseCommand.logger.Error("Invalid dialog anchoring.");
                return;
            }

            //Create speech bubble. null action will be skipped
            speechBubble = NarrativeSpeechBubbleManager.Create(narrativeBubbleKey, string.Empty, anchoring, false);
        }

        protected void DestroyNarrativeDialog()
        {
            if (speechBubble != null)
            {
                NarrativeSpeechBubbleManager.DestroySpeechBubble(speechBubble, removeFromList: true);
            }
        }

        protected void CreateBouncingArrow(Transform target, bool isTargetUIObject)
        {

            // The arrow is opt-in. If show-arrow is absent, no arrow is created.
            showBouncingArrow = gs.data.Data.Opt(data, SHOW_BOUNCING_ARROW, false);
            if (!showBouncingArrow)
            {
                return;
            }

            // This is written into this command's own data before that data is handed to
            // CreateArrowFromCommandData. Removal is left to DestroyBouncingArrow in Complete.
            gs.data.Data.Set(data, "destroyOnTargetClick", false);
            bouncingArrow = ShowBouncingArrowCommand.CreateArrowFromCommandData(data, target, isTargetUIObject);
        }

        protected void DestroyBouncingArrow()
        {
            if (bouncingArrow != null)
            {
                // The arrow is removed through its target's game object. The field is then cleared
                // so a second call does nothing.
                UIBouncingArrowManager.OnDestroyArrow(bouncingArrow.Target.gameObject);
                bouncingArrow = null;
            }
        }
    }

}
