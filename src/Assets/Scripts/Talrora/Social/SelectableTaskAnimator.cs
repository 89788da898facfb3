/*
 * Plays named animation clips for a selectable task and reports when the requested one completes.
 * Play clears the animator proxy's events before adding its own completion handler.
 * GetTaskSelectAnim maps a slot index to one of three select clips.
 */
using Talrora.Utils;
using System;
using UnityEngine;

namespace Talrora.Social
{
    public class SelectableTaskAnimator : MonoBehaviour
    {
        public const string ALL_OUT_ANIM = "UI_GuildComp_Task_AllOut";
        public const string SELECT_0 = "UI_GuildComp_Task_Select01";
        public const string SELECT_1 = "UI_GuildComp_Task_Select02";
        public const string SELECT_2 = "UI_GuildComp_Task_Select03";
        public const string ALL_NEW = "UI_GuildComp_Task_AllNew";

        [SerializeField]
        private Animation selectableTaskAnimation;

        [SerializeField]
        private AnimatorProxy selectableAnimatorProxy;

        /// <summary>
        /// Indices 0 and 1 pick the first two select clips; any other value, negative ones
        /// included, picks the third.
        /// </summary>
        public string GetTaskSelectAnim(int index)
        {
            switch(index)
            {
                case 0: return SELECT_0;
                case 1: return SELECT_1;
                default: return SELECT_2;
            }
        }

        public void Play(string animName, Action onComplete)
        {
            selectableAnimatorProxy.ClearAllEvents();
            // If the clip is missing, nothing plays and onComplete is never called, although the
            // proxy's events have already been cleared.
            if(selectableTaskAnimation.GetClip(animName) != null)
            {
                selectableAnimatorProxy.AnimationComplete += (string animation) =>
                {
                    // Completions of other clips are ignored, and onComplete may be null.
                    if(animation == animName && onComplete != null)
                    {
                        onComplete();
                    }
                };
                selectableTaskAnimation.Play(animName);
            }
        }
    }
}
