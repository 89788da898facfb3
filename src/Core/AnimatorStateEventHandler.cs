using System;
using UnityEngine;

namespace Core
{
    /// <summary>State behaviour that tells listeners (by the state's configured name) when the animator enters or leaves its state.</summary>
    public class AnimatorStateEventHandler : StateMachineBehaviour
    {
        [SerializeField]
        private string stateName;

        public event Action<string> StateEnterEvent;

        public event Action<string> StateExitEvent;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (StateEnterEvent != null)
            {
                StateEnterEvent(stateName);
            }
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (StateExitEvent != null)
            {
                StateExitEvent(stateName);
            }
        }
    }
}
