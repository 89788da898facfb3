/*
 * Forwards animation events and completion calls from Unity to C# listeners. ProxyEvent raises the
 * AnimationEvent event. WaitForEvent adds a one-shot listener that waits for the first event a
 * predicate accepts. OnAnimationComplete hands the animation name to an optional callback.
 */
using System;
using UnityEngine;

namespace Talrora.GameStates.World
{
    public class AnimatorProxy : MonoBehaviour
    {
        public class AnimationEventArgs : EventArgs 
        {
            public AnimationEventArgs(AnimationEvent e)
            {
                Args = e;
            }

            public AnimationEvent Args { get; private set; }
        }

        /// <summary>
        /// Starts with an empty handler, so ProxyEvent can raise it without a null check.
        /// </summary>
        public event EventHandler<AnimationEventArgs> AnimationEvent = (e, args) => { };

        [NonSerialized]
        public Action<string> AnimationCompleteCallback;

        public void OnAnimationComplete(string animation)
        {
            if (AnimationCompleteCallback != null)
            {
                AnimationCompleteCallback(animation);
            }
        }

        public void WaitForEvent(Func<AnimationEvent, bool> matcher, Action<AnimationEvent> callback)
        {
            // Declared before it is assigned so the lambda can refer to itself when unsubscribing.
            EventHandler<AnimationEventArgs> wrapper = null;
            
            wrapper = (e, args) => 
            {
                // If we match, unsubscribe from all further events and call the final callback                
                if (matcher(args.Args))
                {
                    // Unsubscribing before the callback runs means the callback fires only once,
                    // even if it raises further events.
                    AnimationEvent -= wrapper;
                    callback(args.Args);                    
                }
            };

            AnimationEvent += wrapper;            
        }

        public void ProxyEvent(AnimationEvent e)
        {
            AnimationEvent(this, new AnimationEventArgs(e));
        }
    }
}
