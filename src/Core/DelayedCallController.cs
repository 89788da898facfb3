/*
 * Runs each Action from a coroutine on MonoBehaviourProxy and records it as a pending call in a
 * shared list. CancelCall flags every record whose delegate equals the given one and removes it,
 * and each coroutine checks that flag before invoking. One-shot calls leave the list just before
 * they run, and repeating ones stay until cancelled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
    /// <summary>
    /// Calls an Action later on the frame loop: after a delay (optionally repeating), on the next frame,
    /// at the end of the frame or at the end of the Nth frame. A pending call is cancelled with CancelCall
    /// given an equal delegate (same target and method).
    /// </summary>
    public static class DelayedCallController
    {
        private class PendingCall
        {
            public Action Callback;
            public bool Cancelled;
        }

        private static readonly List<PendingCall> pendingCalls = new List<PendingCall>();

        public static void DelayCall(float delay, Action callback, bool repeat = false)
        {
            Start(callback, DelayRoutine(Add(callback), delay, repeat));
        }

        public static void CancelCall(Action callback)
        {
            // The loop walks backwards so that RemoveAt doesn't skip an entry, and every equal
            // delegate is cancelled, so a method scheduled twice loses both calls.
            for (int i = pendingCalls.Count - 1; i >= 0; i--)
            {
                if (pendingCalls[i].Callback == callback)
                {
                    pendingCalls[i].Cancelled = true;
                    pendingCalls.RemoveAt(i);
                }
            }
        }

        public static void WaitForNextFrame(Action callback)
        {
            Start(callback, FramesRoutine(Add(callback), 1, false));
        }

        public static void WaitForEndOfFrame(Action callback)
        {
            Start(callback, FramesRoutine(Add(callback), 1, true));
        }

        public static void WaitForEndOfNFrames(int frames, Action callback)
        {
            // Counts below 1 are raised to 1, so 0 or -3 frames wait for one end of frame.
            Start(callback, FramesRoutine(Add(callback), Math.Max(1, frames), true));
        }

        private static PendingCall Add(Action callback)
        {
            if (callback == null)
            {
                // A null callback throws here, before any coroutine is started.
                throw new ArgumentNullException("callback");
            }

            PendingCall call = new PendingCall { Callback = callback };
            pendingCalls.Add(call);
            return call;
        }

        private static void Start(Action callback, IEnumerator routine)
        {
            MonoBehaviourProxy.Instance.StartCoroutine(routine);
        }

        private static IEnumerator DelayRoutine(PendingCall call, float delay, bool repeat)
        {
            do
            {
                yield return new WaitForSeconds(delay);

                // Cancellation is seen only after the wait, so a cancelled call's coroutine runs
                // until its delay ends and then exits without calling.
                if (call.Cancelled)
                {
                    yield break;
                }

                if (!repeat)
                {
                    pendingCalls.Remove(call);
                }

                // A repeating callback may cancel itself here, and the loop condition then ends
                // the coroutine before another wait.
                call.Callback();
            }
            while (repeat && !call.Cancelled);
        }

        private static IEnumerator FramesRoutine(PendingCall call, int frames, bool endOfFrame)
        {
            for (int i = 0; i < frames; i++)
            {
                if (endOfFrame)
                {
                    yield return new WaitForEndOfFrame();
                }
                else
                {
                    yield return null;
                }
            }

            // The flag is checked once, after the last frame, so cancelling at any point before
            // then prevents the call.
            if (!call.Cancelled)
            {
                pendingCalls.Remove(call);
                call.Callback();
            }
        }
    }
}
