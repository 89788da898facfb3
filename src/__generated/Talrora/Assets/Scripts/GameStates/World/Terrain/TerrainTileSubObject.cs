/*
 * An animated sub-object placed on a terrain tile. Start gives the animator one random float, and
 * Destroy either removes the object at once or sets the destroy trigger and removes it when the
 * animator leaves the named destroy state.
 */
using System;
using Talrora.Events;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Talrora.GameStates.World.Terrain
{
    public class TerrainTileSubObject : MonoBehaviour
    {
        [SerializeField, Tooltip("Animator that is updated by terrain events")]
        private Animator animator;

        [Tooltip("Float parameter that will be set to a random value between 0.0 and 1.0 on start")]
        [SerializeField]
        private string randomParamName = "Random";

        [SerializeField, Tooltip("Trigger parameter that will be set when this object is destroyed")]
        private string destroyParamName = "Destroy";

        [SerializeField, Tooltip("State name for which this object will wait to exit before removing itself from the scene")]
        private string destroyStateName = "Destroy";

        public void Destroy(bool immediate = false)
        {
            if (immediate)
            {
                Destroy(gameObject);
            }
            else
            {
                // The exit listener is attached before the trigger is set. Destroy(gameObject)
                // binds to Unity's Object.Destroy, because this method only takes a bool.
                AnimationStateEvents.RespondExit(animator, destroyStateName, _ => Destroy(gameObject));
                animator.SetTrigger(destroyParamName);
            }
        }

        private void Start()
        {
            animator.SetFloat(randomParamName, Random.value);
        }
    }
}
