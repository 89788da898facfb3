using System.Collections;
using UnityEngine;

namespace Core.FX
{
    /// <summary>
    /// Sets a timer to self-destruct the parent GameObject.
    /// </summary>
    public class TimedAutoDestroy : MonoBehaviour
    {
        [SerializeField]
        float delaySeconds;

        [SerializeField]
        bool beginOnEnable = true;

        /// <summary>
        /// Begins the destroy timer.
        /// </summary>
        public void BeginTimer()
        {
            // Restarting replaces any running timer instead of adding a second one.
            StopAllCoroutines();
            StartCoroutine(AutoDestroy(delaySeconds));
        }

        /// <summary>
        /// Deactivating the GameObject stops the coroutine, so re-enabling it starts the full delay
        /// again.
        /// </summary>
        void OnEnable()
        {
            if (beginOnEnable)
            {
                BeginTimer();
            }
        }

        /// <summary>
        /// Destroy the GameObject after a specific amount of time.
        /// </summary>
        IEnumerator AutoDestroy(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            // Destroys the GameObject this component is on, including its children.
            Destroy(gameObject);
        }
    }
}
