/*
 * Relays calls made by animation events to listeners. Each public method forwards its string
 * argument through a matching UnityEvent<string>, so a component such as
 * ParticleSystemProxyController subscribes to these events instead of the Animator calling it
 * directly. The events are NonSerialized and built in field initializers, so every instance starts
 * with no listeners and gets them only from code. PlayParticleSystemWorldInstance works
 * differently: it spawns a copy of the referenced object itself at a named child and then detaches
 * it into world space.
 */
using UnityEngine;
using Core;
using System;
using gs;
using Talrora.Managers;

namespace Talrora.Misc
{
	public class AnimatorFXProxy : MonoBehaviour
	{
		/// <summary>
		/// NonSerialized keeps Unity from saving listeners on these events, so AddListener calls at
		/// runtime are the only way they get filled.
		/// </summary>
		[NonSerialized] public AnimatorFXProxyEvent PlayParticleSystemEvent = new AnimatorFXProxyEvent();
		[NonSerialized] public AnimatorFXProxyEvent StopParticleSystemEvent = new AnimatorFXProxyEvent();
		[NonSerialized] public AnimatorFXProxyEvent LoadParticleSystemEvent = new AnimatorFXProxyEvent();
		[NonSerialized] public AnimatorFXProxyEvent LoadAndPlayParticleSystemEvent = new AnimatorFXProxyEvent();
		[NonSerialized] public AnimatorFXProxyEvent StopAndUnloadParticleSystemEvent = new AnimatorFXProxyEvent();
		[NonSerialized] public AnimatorFXProxyEvent StopAndUnloadAllParticleSystemsEvent = new AnimatorFXProxyEvent();
		[NonSerialized] public AnimatorFXProxyEvent PlayCharacterEyesAnimationEvent = new AnimatorFXProxyEvent();

		private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<AnimatorFXProxy>();

		/// <summary>
		/// A concrete subclass is needed because UnityEvent&lt;string&gt; is generic; the string
		/// carries the effect name from the animation event.
		/// </summary>
		public class AnimatorFXProxyEvent : UnityEngine.Events.UnityEvent<string> {}

		public void PlayParticleSystem(string name)
		{
			if (PlayParticleSystemEvent != null)
				PlayParticleSystemEvent.Invoke(name);
		}
		public void StopParticleSystem(string name)
		{
			if (StopParticleSystemEvent != null)
				StopParticleSystemEvent.Invoke(name);
		}
		public void LoadParticleSystem(string name)
		{
			if (LoadParticleSystemEvent != null)
				LoadParticleSystemEvent.Invoke(name);
		}
		public void LoadAndPlayParticleSystem(string name)
		{
			if (LoadAndPlayParticleSystemEvent != null)
				LoadAndPlayParticleSystemEvent.Invoke(name);
		}
		public void StopAndUnloadParticleSystem(string name)
		{
			if (StopAndUnloadParticleSystemEvent != null)
				StopAndUnloadParticleSystemEvent.Invoke(name);
		}
		public void StopAndUnloadAllParticleSystems()
		{
			// Passes null as the name, because this event addresses every loaded effect rather
			// than one.
			if (StopAndUnloadAllParticleSystemsEvent != null)
				StopAndUnloadAllParticleSystemsEvent.Invoke(null);
		}

		// Takes the GameObject referenced by the animation event and instantiates it as a new world instance
		public void PlayParticleSystemWorldInstance(AnimationEvent e)
		{
			GameObject particleSystemInstance = e.objectReferenceParameter as GameObject;

			if (particleSystemInstance == null)
			{
				logger.Error("Tried to play a particle system world instance with no PFX instance specified; be sure to set the 'object' field in the animation event.");
				return;
			}

			// Uses this object's own transform both when no string is given and when the name
			// lookup returns null, so a mistyped name spawns at the root instead of failing.
			Transform spawnTransform = string.IsNullOrEmpty(e.stringParameter) ? transform : TransformUtils.FindTransformWithName(transform, e.stringParameter, false) ?? transform;

			GameObject particleSystemInstanceClone = GameObject.Instantiate(particleSystemInstance);
			// Parenting with worldPositionStays false first gives the clone the spawn point's pose
			// combined with its prefab-local offsets; unparenting with true then keeps that world
			// pose, so the effect stays where it spawned while the character moves on.
			particleSystemInstanceClone.transform.SetParent(spawnTransform, false);
			particleSystemInstanceClone.transform.SetParent(null, true);
		}

		public void PlayCharacterEyesAnimation(string name)
		{
			if (PlayCharacterEyesAnimationEvent != null)
				PlayCharacterEyesAnimationEvent.Invoke(name);
		}
	}
}
