/*
 * Extension methods that query and drive an Animator: checking whether a named parameter of a
 * given type or a named state exists, setting or clearing trigger and bool parameters chosen by
 * two predicates, and replaying each layer's current state from its start. The parameter checks
 * scan animator.parameters and compare names exactly, while HasState hashes the name once and
 * tries every layer.
 */
using System;
using UnityEngine;

namespace Core
{
    /// <summary>Helpers over an Animator's parameters and states.</summary>
    public static class AnimationUtils
    {
        /// <summary>An animation queued or playing, with the callback to call with its name when it ends.</summary>
        public class AnimationInfo
        {
            public AnimationInfo(string animationName, Action<string> animationEndCallback)
            {
                AnimationName = animationName;
                AnimationEndCallback = animationEndCallback;
            }

            public string AnimationName { get; private set; }

            public Action<string> AnimationEndCallback { get; private set; }
        }

        /// <summary>
        /// This also works when called on a null Animator, because HasParameter returns false for
        /// null.
        /// </summary>
        public static bool HasTriggerParameter(this Animator animator, string name)
        {
            return HasParameter(animator, name, AnimatorControllerParameterType.Trigger);
        }

        public static bool HasFloatParameter(this Animator animator, string name)
        {
            return HasParameter(animator, name, AnimatorControllerParameterType.Float);
        }

        public static bool HasState(this Animator animator, string stateName)
        {
            int hash = Animator.StringToHash(stateName);

            // Stops at the first layer that holds the hash, and an animator with no layers yields
            // false.
            for (int layer = 0; layer < animator.layerCount; layer++)
            {
                if (animator.HasState(layer, hash))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// For every trigger parameter passing <paramref name="filter"/>: sets it when <paramref name="match"/> holds,
        /// resets it otherwise. True when a parameter matched.
        /// </summary>
        public static bool SetTriggerParameters(this Animator animator, Func<AnimatorControllerParameter, bool> filter, Func<AnimatorControllerParameter, bool> match)
        {
            bool found = false;

            foreach (AnimatorControllerParameter parameter in animator.parameters)
            {
                // Parameters that are not triggers, and those the filter rejects, are neither set
                // nor reset.
                if (parameter.type != AnimatorControllerParameterType.Trigger || !filter(parameter))
                {
                    continue;
                }

                if (match(parameter))
                {
                    animator.SetTrigger(parameter.name);
                    found = true;
                }
                else
                {
                    // Resetting the triggers that don't match clears any left pending by an
                    // earlier call, so only matching ones stay armed. For example, with triggers A
                    // and B and match true only for B, A is reset, B is set and the method returns
                    // true.
                    animator.ResetTrigger(parameter.name);
                }
            }

            return found;
        }

        /// <summary>Sets every bool parameter passing <paramref name="filter"/> to whether it matches. True when a parameter matched.</summary>
        public static bool SetBoolParameters(this Animator animator, Func<AnimatorControllerParameter, bool> filter, Func<AnimatorControllerParameter, bool> match)
        {
            bool found = false;

            foreach (AnimatorControllerParameter parameter in animator.parameters)
            {
                if (parameter.type != AnimatorControllerParameterType.Bool || !filter(parameter))
                {
                    continue;
                }

                bool matched = match(parameter);
                animator.SetBool(parameter.name, matched);
                // OR-ing keeps found true once any parameter has matched, while every filtered
                // bool is still written, including those set to false.
                found |= matched;
            }

            return found;
        }

        /// <summary>Restarts the current state of every layer from its beginning.</summary>
        public static void RestartCurrentStates(Animator animator)
        {
            if (animator == null)
            {
                return;
            }

            for (int layer = 0; layer < animator.layerCount; layer++)
            {
                // Playing the layer's current full-path hash at normalized time 0 restarts that
                // same state from its beginning.
                animator.Play(animator.GetCurrentAnimatorStateInfo(layer).fullPathHash, layer, 0f);
            }
        }

        private static bool HasParameter(Animator animator, string name, AnimatorControllerParameterType type)
        {
            if (animator == null)
            {
                return false;
            }

            foreach (AnimatorControllerParameter parameter in animator.parameters)
            {
                // The type is checked as well as the name, so a bool parameter with a trigger's
                // name does not count as that trigger.
                if (parameter.type == type && parameter.name == name)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
