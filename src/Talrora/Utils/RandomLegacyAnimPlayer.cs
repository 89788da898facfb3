/*
 * Replays a legacy Animation's default clip at random intervals. OnEnable schedules
 * PlayNextAnimation after a delay drawn from [minTime, maxTime] through DelayedCallController.
 * Each call plays the clip unless it is already playing, then schedules itself again.
 */
using Core;
using Core.Logging;
using UnityEngine;

namespace Talrora.Utils
{
    public class RandomLegacyAnimPlayer : MonoBehaviour
    {
        [SerializeField]
        private Animation farmCropAnimator;

        [SerializeField]
        private float minTime;
        [SerializeField]
        private float maxTime;

        private void OnEnable()
        {
            // With no Animation assigned, the component disables itself and schedules nothing.
            if (farmCropAnimator == null)
            {
                enabled = false;
                return;
            }

            DelayedCallController.DelayCall(UnityEngine.Random.Range(minTime, maxTime), PlayNextAnimation, false);
        }

        private void PlayNextAnimation()
        {
            if (farmCropAnimator != null)
            {
                if (!farmCropAnimator.isPlaying)
                {
                    farmCropAnimator.Play();
                }

                DelayedCallController.DelayCall(UnityEngine.Random.Range(minTime, maxTime), PlayNextAnimation, false);
            }
        }
    }
}
