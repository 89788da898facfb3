/*
 * Holds an inspector-set delay. StopVisuals destroys every child GameObject carrying an Animator,
 * inactive ones included, and sets child particle systems to stop without looping.
 */
using UnityEngine;

namespace Talrora.GameStates.World.Buildings
{
    public class BuildingRepairVisual : MonoBehaviour {

        /// <summary>
        /// BuildingRepairVisualProxy waits this many seconds after StopVisuals before tearing the
        /// visual down.
        /// </summary>
        [SerializeField]
        private float autoDestructTime;

        public float AutoDestructTime { get { return autoDestructTime; } }

        public void StopVisuals()
        {
            Animator[] visualAnimators = gameObject.GetComponentsInChildren<Animator>(true);

            foreach (Animator visualAnimator in visualAnimators)
            {
                Destroy(visualAnimator.gameObject);
            }

            ParticleSystem[] visualParticles = gameObject.GetComponentsInChildren<ParticleSystem>(true);

            foreach (ParticleSystem visualParticle in visualParticles)
            {
                visualParticle.loop = false;
                visualParticle.Stop(true);
            }
        }
        
    }
}
