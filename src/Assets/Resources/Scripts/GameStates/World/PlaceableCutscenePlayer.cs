/*
 * Plays the assigned CinemaDirector cutscene and raises CutsceneCompleteEvent when it finishes, or
 * raises it at once if no cutscene is set, so callers wait on one event either way.
 */
using UnityEngine;

namespace Talrora.GameStates.World
{
    public class PlaceableCutscenePlayer : MonoBehaviour
    {
        [SerializeField] private CinemaDirector.Cutscene cutscene = null;

        public System.Action CutsceneCompleteEvent;

        public void Play()
        {
            if(cutscene == null)
            {
                if(CutsceneCompleteEvent != null)
                {
                    CutsceneCompleteEvent();
                }
                return;
            }
            // The finish handler is attached just before playing, so completeCallback forwards the
            // cutscene's end to CutsceneCompleteEvent.
            cutscene.CutsceneFinished += completeCallback;
            cutscene.Play();
        }

        private void completeCallback(object sender, CinemaDirector.CutsceneEventArgs e)
        {
            if(CutsceneCompleteEvent != null)
            {
                CutsceneCompleteEvent();
            }
        }
    } 
}
