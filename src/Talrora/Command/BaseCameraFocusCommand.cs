/*
 * Gives the camera focus commands their helpers. CompleteAfterFocus completes the command after
 * duration through DelayedCallController. GetCharacter and GetMarkerObject resolve the target from
 * the command data, logging and returning null when it can't be found. Subclasses call
 * FocusOnTarget and then CompleteAfterFocus, and complete at once themselves when no target was
 * found.
 */
using System;
using Core;
using Talrora.Characters;
using Talrora.GameStates.World;
using Talrora.Managers;
using UnityEngine;

namespace Talrora.Command
{
    /// <summary>
    /// Base of the camera commands that aim the camera at a target and complete once the camera got there
    /// (after duration, at once when there is none).
    /// </summary>
    public abstract class BaseCameraFocusCommand : BaseCameraModifierCommand
    {
        public const string MARKER_ID_KEY = "marker-id";

        protected void CompleteAfterFocus()
        {
            // A zero or negative duration completes at once instead of scheduling a delayed call.
            if (duration > 0f)
            {
                DelayedCallController.DelayCall(duration, new Action(Complete));
            }
            else
            {
                Complete();
            }
        }

        protected Character GetCharacter()
        {
            string characterId = gs.data.Data.Opt(data, CHARACTER_ID_KEY, (string)null);
            Character character = CharacterManager.GetCharacter(characterId);
            if (character == null)
            {
                logger.Error("Unable to locate character {0}", characterId);
            }
            return character;
        }

        protected GameObject GetMarkerObject()
        {
            string markerId = gs.data.Data.Opt(data, MARKER_ID_KEY, (string)null);
            // An empty marker id skips the parse and is reported as a missing marker.
            IMarker marker = string.IsNullOrEmpty(markerId) ? null : MarkerParser.Parse(WorldManager.CurrentWorld, markerId);
            if (marker == null || marker.Transform == null)
            {
                logger.Error("Unable to locate marker {0}", markerId);
                return null;
            }
            return marker.Transform.gameObject;
        }
    }
}
