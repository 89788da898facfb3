/*
 * Keeps a list of state names and a list of elements. Switching to a state by name finds that
 * name's position in the names array and passes the position to every non-null element, so each
 * element's per-state data must be ordered like the names. The position is remembered as the
 * current state, which stays -1 until the first successful switch.
 */
using Core;
using UnityEngine;

namespace Talrora.UI.State
{
    public class UIStateController : MonoBehaviour
    {
        [SerializeField] private string[] states = new string[0];
        [SerializeField] private UIStateElement[] elements = new UIStateElement[0];

        /// <summary>
        /// -1 means no state has been chosen yet; within this class only ChangeState replaces it,
        /// and only with an index that was found.
        /// </summary>
        private int currentState = -1;

        public int CurrentState
        {
            get
            {
                return currentState;
            }
        }
        public string CurrentStateName
        {
            get
            {
                // Before the first successful switch this returns null instead of indexing the
                // array.
                if (CurrentState != -1)
                {
                    return states[CurrentState];
                }

                return null;
            }
        }

        public string[] States
        {
            get
            {
                return states;
            }
        }

        public UIStateElement[] Elements
        {
            get
            {
                return elements;
            }
        }

        public void ChangeState(string stateId)
        {
            int index = ObjectUtils.IndexOf(states, stateId);

            // An unknown name logs an error and leaves both the current state and every element
            // untouched.
            if (index == -1)
            {
                Debug.LogError("No State Named: " + stateId);
                return;
            }

            currentState = index;

            foreach (UIStateElement element in elements)
            {
                if (element == null)
                {
                    Debug.LogWarning(transform.name + " has a null state element");
                    continue;
                }

                element.ShowState(CurrentState);
            }
        }

        public bool HasState(string state)
        {
            return ObjectUtils.IndexOf(states, state) != -1;
        }
    }
}
