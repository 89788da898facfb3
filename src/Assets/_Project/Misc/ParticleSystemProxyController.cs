/*
 * Routes named particle-system commands from an AnimatorFXProxy to two kinds of effect. Systems
 * already in the hierarchy are matched by GameObject name, and ParticleSystemProxy components are
 * matched by their stored ParticleSystemName. Init, called from Start when autoInitOnStart is set
 * or by other code, stores both arrays, adds an AnimatorFXProxy to this object if it lacks one,
 * and subscribes the listener methods. Dispose unloads every proxy and then unsubscribes. Play and
 * Stop act on whichever system the lookup finds, while the load and unload commands affect proxies
 * only.
 */
using UnityEngine;
using Core.AssetManager;
using Core;
using Talrora.Managers;
using gs;

namespace Talrora.Misc
{
	public class ParticleSystemProxyController : MonoBehaviour
	{
		private static readonly gs.log.Logger Logger = LoggerFactory.GetLogger<ParticleSystemProxyController>();

		[SerializeField] bool autoInitOnStart;

		// Detects AnimatorFXProxy events, and controls particle systems based on those
		AnimatorFXProxy animatorFXProxy;

		// ParticleSystem's interspersed in the scene and directly referenced in the AnimatorFXProxy events.
		ParticleSystem[] embeddedParticleSystems;

		// References to Placeable ParticleSystem Proxies, with which we can get access to particle system proxies controlled by AnimatorFXProxys
		ParticleSystemProxy[] particleSystemProxies;

		/// <summary>
		/// Both arrays must be non-null, because the lookups and Dispose iterate them without
		/// checks.
		/// </summary>
		public void Init(ParticleSystem[] embeddedParticleSystems, ParticleSystemProxy[] particleSystemProxies)
		{
			this.embeddedParticleSystems = embeddedParticleSystems;
			this.particleSystemProxies = particleSystemProxies;

			// AddMissingComponent reuses an AnimatorFXProxy already on this GameObject, so the
			// Animator's events reach the same instance the listeners are attached to.
			animatorFXProxy = NGUITools.AddMissingComponent<AnimatorFXProxy>(gameObject);
			SetupAnimatorFXProxy ();
		}

		/// <summary>
		/// Needs Init to have run first, since particleSystemProxies is null until then; proxies
		/// are unloaded before the listeners are removed.
		/// </summary>
		public void Dispose()
		{
			foreach (ParticleSystemProxy particleSystemProxy in particleSystemProxies)
			{
				particleSystemProxy.Dispose();
			}
			CleanupAnimatorFXProxy();
		}

		#region Animation Event Listeners

		public void PlayParticleSystem(string name)
		{
			// For a proxy that has not finished loading, the lookup returns its null
			// ParticleSystem and nothing plays; LoadAndPlayParticleSystem covers that case.
			ParticleSystem ps = GetParticleSystem(name);
			if (ps != null)
				ps.Play();
		}
		public void StopParticleSystem(string name)
		{
			ParticleSystem ps = GetParticleSystem(name);
			if (ps != null)
				ps.Stop();
		}

		#region Particle System Proxy Handling

		// Loads the particle system (but doesn't play it)
		public void LoadParticleSystem(string name)
		{
			// Only the first proxy with a matching name is loaded; later duplicates are skipped,
			// and the warning is logged only when none matches.
			foreach (ParticleSystemProxy particleSystemProxy in particleSystemProxies)
			{
				if (particleSystemProxy.ParticleSystemName == name)
				{
					particleSystemProxy.Load();
					return;
				}
			}

			Logger.Warn("No particle system proxy found on placeable '{0}', or particle system '{1} doesn't exist.'", gameObject.name, name);
		}
		// Loads the particle system and plays it at the end of the load cycle
		public void LoadAndPlayParticleSystem(string name)
		{
			foreach (ParticleSystemProxy particleSystemProxy in particleSystemProxies)
			{
				if (particleSystemProxy.ParticleSystemName == name)
				{
					particleSystemProxy.LoadAndPlay();
					return;
				}
			}

			Logger.Warn("No particle system proxy found on placeable '{0}', or particle system '{1} doesn't exist.'", gameObject.name, name);
		}
		// Stops the Particle system and unloads it via the asset manager
		public void StopAndUnloadParticleSystem(string name)
		{
			foreach (ParticleSystemProxy particleSystemProxy in particleSystemProxies)
			{
				if (particleSystemProxy.ParticleSystemName == name)
				{
					particleSystemProxy.StopAndUnload();
					return;
				}
			}

			Logger.Warn("No particle system proxy found on placeable '{0}', or particle system '{1} doesn't exist.'", gameObject.name, name);
		}

		// Stops and unloads all particle system proxies
		public void StopAndUnloadAllParticleSystems(string name)
		{
			// The string parameter exists only to match the UnityEvent<string> listener signature;
			// AnimatorFXProxy invokes it with null and the loop does not read it.
			foreach (ParticleSystemProxy particleSystemProxy in particleSystemProxies)
			{
				particleSystemProxy.StopAndUnload();
			}
		}

		#endregion

		#endregion

		#region ParticleSystemProxy vs Embedded ParticleSystem

		/// <summary>
		/// Names must match exactly. Example: with an embedded system named Sparks and a proxy
		/// named Sparks, Play and Stop reach the embedded one and never the proxy.
		/// </summary>
		ParticleSystem GetParticleSystem(string name)
		{
			// this has priority, to handle cases where we're overriding an embedded particle system
			foreach (ParticleSystem ps in embeddedParticleSystems)
			{
				if (ps.name == name)
				{
					return ps;
				}
			}

			foreach (ParticleSystemProxy particleSystemProxy in particleSystemProxies)
			{
				if (particleSystemProxy.ParticleSystemName == name)
				{
					return particleSystemProxy.ParticleSystem;
				}
			}

			return null;
		}
		#endregion
		#region AnimatorFXProxy

		void SetupAnimatorFXProxy()
		{
			if (animatorFXProxy == null){
				return;
			}

			// Method groups make delegates that compare equal by target and method, which lets
			// CleanupAnimatorFXProxy detach these same listeners with RemoveListener.
			animatorFXProxy.PlayParticleSystemEvent.AddListener(PlayParticleSystem);
			animatorFXProxy.StopParticleSystemEvent.AddListener(StopParticleSystem);
			
			animatorFXProxy.LoadParticleSystemEvent.AddListener(LoadParticleSystem);
			animatorFXProxy.LoadAndPlayParticleSystemEvent.AddListener(LoadAndPlayParticleSystem);
			
			animatorFXProxy.StopAndUnloadParticleSystemEvent.AddListener(StopAndUnloadParticleSystem);
			animatorFXProxy.StopAndUnloadAllParticleSystemsEvent.AddListener(StopAndUnloadAllParticleSystems);
		}
		
		void CleanupAnimatorFXProxy()
		{
			if (animatorFXProxy == null){
				return;
			}
			
			animatorFXProxy.PlayParticleSystemEvent.RemoveListener(PlayParticleSystem);
			animatorFXProxy.StopParticleSystemEvent.RemoveListener(StopParticleSystem);
			
			animatorFXProxy.LoadParticleSystemEvent.RemoveListener(LoadParticleSystem);
			animatorFXProxy.LoadAndPlayParticleSystemEvent.RemoveListener(LoadAndPlayParticleSystem);
			
			animatorFXProxy.StopAndUnloadParticleSystemEvent.RemoveListener(StopAndUnloadParticleSystem);
			animatorFXProxy.StopAndUnloadAllParticleSystemsEvent.RemoveListener(StopAndUnloadAllParticleSystems);
		}

		void Start()
		{
			// GetComponentsInChildren includes this object itself; systems that proxies load later
			// are not in the embedded array, but the proxy lookup still reaches them.
			if (autoInitOnStart)
				this.Init(GetComponentsInChildren<ParticleSystem>(), GetComponentsInChildren<ParticleSystemProxy>());
		}

		#endregion
	}
}
