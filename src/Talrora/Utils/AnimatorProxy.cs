/*
 * Relays string notifications to three C# events. Each On method raises its matching event only
 * when it has subscribers and passes the name or id through unchanged; ClearAllEvents drops every
 * subscriber at once. UIBouncingArrow listens to AnimationComplete to learn when its outro clip
 * ends.
 */
using UnityEngine;

namespace Talrora.Utils
{
    public class AnimatorProxy : MonoBehaviour
    {
        public void OnAnimationStarted(string animation)
        {
            if (AnimationStarted != null)
            {
                AnimationStarted(animation);
            }
        }

        public void OnAnimationComplete(string animation)
        {
            if (AnimationComplete != null)
            {
                AnimationComplete(animation);
            }
        }

        public void OnGenericAnimationEvent(string eventId)
        {
            if (GenericAnimationEvent != null)
            {
                GenericAnimationEvent(eventId);
            }
        }

        /// <summary>
        /// Assigning null is allowed here because the events are declared in this class.
        /// </summary>
        public void ClearAllEvents()
        {
            AnimationStarted = null;
            AnimationComplete = null;
            GenericAnimationEvent = null;
        }

        public event AnimationStartedHandler AnimationStarted;
        public event AnimationCompleteHandler AnimationComplete;
        public event AnimationEventHandler GenericAnimationEvent;

        public delegate void AnimationStartedHandler(string animation);
        public delegate void AnimationCompleteHandler(string animation);
        public delegate void AnimationEventHandler(string animation);
    }
}
