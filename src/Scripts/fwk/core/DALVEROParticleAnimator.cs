using UnityEngine;

namespace Core
{
    /// <summary>
    /// Handles playing and stopping ParticleSystem objects via animation keyframe.
    /// The ParticleSystem objects are assigned to the particleSystems list.
    /// </summary>
	public class DALVEROParticleAnimator : MonoBehaviour 
    {
		/// <summary>
		/// Animation events find methods by name, so renaming PlayParticeSystem or
		/// StopParticeSystem breaks existing keyframes.
		/// </summary>
		public ParticleSystem[]	particleSystems;

        /// <summary>
        /// Plays the particle system with specified name.
        /// </summary>
        public void PlayParticeSystem(string name) {
			ParticleSystem particleSystem = GetParticleSystem(name);
			// An unknown name is silently ignored.
			if(particleSystem != null) {
				particleSystem.Play();
			}
		}
	
        /// <summary>
        /// Stops the particle system with specified name.
        /// </summary>
		public void StopParticeSystem(string name) {
			ParticleSystem particleSystem = GetParticleSystem(name);
			if(particleSystem != null) {
				particleSystem.Stop();
			}
		}
	
        /// <summary>
        /// Gets the particle system within the particleSystems list.
        /// </summary>
        /// <param name="name">Name of the particle system</param>
		private ParticleSystem GetParticleSystem(string name) {
			if(particleSystems == null || particleSystems.Length == 0) {
				return null;
			}
			
			for(int i = 0; i < particleSystems.Length; i++) {
				// Matches the exact, case-sensitive GameObject name. Null slots are skipped and
				// the first match wins.
				if(particleSystems[i] != null && particleSystems[i].name == name) {
					return particleSystems[i];
				}
			}
			return null;
		}
	}
}
