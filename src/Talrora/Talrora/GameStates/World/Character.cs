/*
 * Turns a character model into a loaded, animated object in the world. Init stores the model, ties
 * the character to its associated building (at once or when that building is placed) and starts an
 * asynchronous prefab load. OnCharacterLoaded then parents the prefab here, wires its FX proxy,
 * finds the tracking and eye nodes, applies the model's state to the animator and moves to the
 * model's marker. Later model state and marker changes drive animator parameters and reparenting.
 * PlayAnimation keeps a queue that OnAnimationComplete drains, falling back to a "_loop" variant.
 * Dispose undoes the subscriptions and unloads the asset.
 */
using Core;
using Core.AssetManager;
using gs;
using Talrora.GameStates.World.Buildings;
using Talrora.GameStates.World.Jiggle;
using Talrora.Misc;
using Talrora.Characters;
using Talrora.Managers;
using Talrora.DataModel;
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace Talrora.GameStates.World
{		
	/// <summary>
	/// HandleEvent serves IEventHandler for the building-placed event, and Jiggle serves
	/// IJiggleable.
	/// </summary>
	public class Character : MonoBehaviour, IEventHandler, IJiggleable
	{
		/// <summary>
		/// Matched by substring in FindTransform, so any node whose name contains this text
		/// qualifies.
		/// </summary>
		public const string TRACKING_NODE_NAME = "hip_jnt";
		public const string ATTACH_EYES_NODE_NAME = "attach_eyes";
		public const string POOF_PARTICLE_SYSTEM_ASSET_ID = "CharacterPoofParticleSystem";

		/// <summary>
		/// Animator parameters are grouped by these prefixes: every parameter starting with the
		/// prefix is passed to AnimationUtils as the group, and prefix plus name as the one to
		/// match.
		/// </summary>
		public const string ANIMATOR_STATE_PARAMETER_PREFIX = "State_";
		public const string ANIMATOR_ACTION_PARAMETER_PREFIX = "Action_";
		public const string ANIMATOR_INIT_TRIGGER = "Initialized";

		public const string CHARACTER_ACTION_JIGGLE = "Jiggle";

		public const string CHARACTER_STATE_IDLE = "Idle";
		public const string CHARACTER_STATE_STUCK_IDLE = "StuckIdle";

		private static gs.log.Logger logger = LoggerFactory.GetLogger<Character>();

		/// <summary>
		/// Non-null only between Init and a successful load; Init's re-entry guard and IsLoading
		/// both read it.
		/// </summary>
		private AssetLoadProxy characterPrefabLoadProxy;
		private CharacterModel characterModel;
		private GameObject characterPrefabGO;
		private AnimatorFXProxy animatorFXProxy;
		private Transform trackingNode;
		private Transform attachEyesTransform;
		
		public Action<string> CharacterModelLoadedEvent;
		private Animator animator;
		private Animator eyesAnimator;

		private ParticleSystem[] embeddedParticleSystems;
		private ParticleSystemProxy[] particleSystemProxies;

		/// <summary>
		/// Set only for tracked playback (queued or with a callback); while it is non-null,
		/// PlayAnimation queues new requests instead of playing them.
		/// </summary>
		private AnimationUtils.AnimationInfo currentAnimation;
		private Queue<AnimationUtils.AnimationInfo> queuedAnimations = new Queue<AnimationUtils.AnimationInfo>();

		private BoxCollider boxCollider;

		public Action<string> AnimationCompleteEvent;

		public void Start()
		{
			name = "Character";
		}

		/// <summary>
		/// CharacterDef is derived from characterModel, so the model must be assigned before the
		/// null check on the def.
		/// </summary>
		public void Init(CharacterModel characterModel)
		{
			if (characterPrefabLoadProxy != null)
			{
				logger.Warn("Load is already in progress for " + characterModel.CharacterId);
				return;
			}
			this.characterModel = characterModel;
			if (CharacterDef == null)
			{
				throw new NullReferenceException(string.Format("Character def is null for {0}.", characterModel.CharacterId));
			}
			// If the building already exists, the character registers with it now; otherwise
			// HandleEvent waits for that building's placement event.
			BaseBuilding building = BuildingManager.GetBuilding(CharacterDef.AssociatedBuildingId);
			if (building != null)
			{
				building.RegisterAssociatedCharacter(this);
			}
			else
			{
				GlobalEventDispatcher.Subscribe("BUILDING_PLACED_IN_WORLD", this, true);
			}
			// Until the prefab loads, the tracking node is this object's own transform.
			trackingNode = transform;
			characterPrefabLoadProxy = AssetManager.Instance.LoadAssetAsync(CharacterDef.PrefabId, OnCharacterLoaded, OnCharacterLoadFailed, false);
			characterModel.CharacterStateChanged += OnCharacterModelStateChanged;
			characterModel.MarkerIdChanged += OnCharacterMarkerIdChanged;
		}

		/// <summary>
		/// Clearing the load callbacks before unloading keeps a load that is still pending from
		/// instantiating into a disposed character.
		/// </summary>
		public void Dispose()
		{
			GlobalEventDispatcher.Unsubscribe("BUILDING_PLACED_IN_WORLD", this);

			if (characterModel != null)
			{
				characterModel.CharacterStateChanged -= OnCharacterModelStateChanged;
				characterModel.MarkerIdChanged -= OnCharacterMarkerIdChanged;
				characterModel = null;
			}

			if (characterPrefabLoadProxy != null)
			{
				characterPrefabLoadProxy.SuccessCallback = null;
				characterPrefabLoadProxy.FailureCallback = null;

				AssetManager.Instance.UnloadAssets(characterPrefabLoadProxy.LoadId);
				characterPrefabLoadProxy = null;
			}

			if (characterPrefabGO != null)
			{
				AnimatorProxy animatorProxy = characterPrefabGO.GetComponent<AnimatorProxy>();
				if (animatorProxy != null)
				{
					animatorProxy.AnimationCompleteCallback -= OnAnimationComplete;
				}
			}

			CleanupAnimatorFXProxy();

			if (particleSystemProxies != null)
			{
				foreach (ParticleSystemProxy particleSystemProxy in particleSystemProxies)
				{
					particleSystemProxy.Dispose();
				}
			}
		}

		/// <summary>
		/// Update(0) evaluates the animator without advancing time, so the trigger is set on an
		/// animator that is ready and is applied within the same frame by the second update.
		/// </summary>
		public void TriggerAnimatorInit()
		{
			if (Animator != null)
			{
				Animator.Update(0);
				if (AnimationUtils.HasTriggerParameter(Animator, ANIMATOR_INIT_TRIGGER))
				{
					Animator.SetTrigger(ANIMATOR_INIT_TRIGGER);
					Animator.Update(0);
				}
			}
		}

		public void OnMarkerEnabled()
		{
			TriggerAnimatorInit();
		}

	    /// <summary>
	    /// Order matters here: the Animator property fetches its component lazily from
	    /// characterPrefabGO, so the state parameter and the init trigger can only be applied after
	    /// instantiation.
	    /// </summary>
	    private void OnCharacterLoaded(AssetLoadProxy assetLoadProxy)
	    {
		    characterPrefabGO = null;
		    AssetManager.Instance.TryInstantiate(CharacterDef.PrefabId, out characterPrefabGO);
		    if (characterPrefabGO == null)
		    {
			    logger.Error("Unable to instantiate character " + characterModel.CharacterId);
			    return;
		    }

		    embeddedParticleSystems = characterPrefabGO.GetComponentsInChildren<ParticleSystem>();
		    particleSystemProxies = characterPrefabGO.GetComponentsInChildren<ParticleSystemProxy>();

		    // worldPositionStays is false, so the prefab takes this object's transform as its
		    // frame.
		    characterPrefabGO.transform.SetParent(transform, false);
		    characterPrefabGO.transform.localPosition = Vector3.zero;
		    characterPrefabGO.name = CharacterDef.Id;

		    // Clearing the proxy marks the load as finished, so IsLoading turns false.
		    characterPrefabLoadProxy = null;

		    animatorFXProxy = characterPrefabGO.GetComponent<AnimatorFXProxy>();
		    if (animatorFXProxy == null)
		    {
			    animatorFXProxy = characterPrefabGO.AddComponent<AnimatorFXProxy>();
		    }
		    SetupAnimatorFXProxy();

		    // FindTransform starts at this object's transform, so the instantiated prefab's
		    // children are searched too.
		    trackingNode = FindTransform(TRACKING_NODE_NAME);
		    if (trackingNode == null)
		    {
			    trackingNode = transform;
		    }
		    else
		    {
			    // The hip joint gets a proxy pointing back at this character's game object, so
			    // hits on colliders under the joint can be mapped to the character.
			    ColliderObjectProxy colliderObjectProxy = trackingNode.gameObject.AddMissingComponent<ColliderObjectProxy>();
			    colliderObjectProxy.ColliderObject = gameObject;
		    }

		    boxCollider = characterPrefabGO.GetComponentInChildren<BoxCollider>();

		    attachEyesTransform = FindTransform(ATTACH_EYES_NODE_NAME);
		    if (attachEyesTransform != null)
		    {
			    eyesAnimator = attachEyesTransform.GetComponentInChildren<Animator>(true);
		    }

		    // The completion callback drives the animation queue in OnAnimationComplete; Dispose
		    // removes it again.
		    AnimatorProxy animatorProxy = characterPrefabGO.AddComponent<AnimatorProxy>();
		    animatorProxy.AnimationCompleteCallback += OnAnimationComplete;

		    SetAnimatorStateParameter(characterModel.CharacterState);

		    TriggerAnimatorInit();

		    MoveToMarker();

		    if (CharacterModelLoadedEvent != null)
		    {
			    CharacterModelLoadedEvent.Invoke(characterModel.CharacterId);
		    }
	    }

	    private void OnCharacterLoadFailed(AssetLoadError error)
	    {
		    logger.Error(string.Format("Failed to load character '{0}' with error '{1}'.", CharacterDef.Id, error.Message));
	    }

	    /// <summary>
	    /// Reads the animator field rather than the property, so it does nothing until the Animator
	    /// property has fetched the component once, which OnCharacterLoaded does through
	    /// SetAnimatorStateParameter.
	    /// </summary>
	    public void Jiggle(RaycastHit? hit)
	    {
		    if (animator != null)
			{
				if (AnimationUtils.HasFloatParameter(animator, "JiggleAmount"))
				{
					animator.SetFloat("JiggleAmount", WorldCamera.ActiveInstance.JiggleAmount);
				}
			    SetAnimatorCharacterAction(CHARACTER_ACTION_JIGGLE);
		    }
	    }

		public void SetAnimatorCharacterAction(string actionName)
		{
			SetAnimatorParameters(ANIMATOR_ACTION_PARAMETER_PREFIX, actionName);
		}

		/// <summary>
		/// Example: paramType "Action_" and paramName "Jiggle" target "Action_Jiggle" within all
		/// parameters starting with "Action_". With a null name nothing matches. Using |= sets both
		/// trigger and bool parameters, and a warning is logged only when a non-null name matched
		/// neither kind.
		/// </summary>
		private void SetAnimatorParameters(string paramType, string paramName)
		{
			if (animator != null)
			{
				string matchingParameterName = paramName != null ? paramType + paramName : null;
				bool parameterFound = AnimationUtils.SetTriggerParameters(animator, p => p.name.StartsWith(paramType), p => p.name == matchingParameterName);
				parameterFound |= AnimationUtils.SetBoolParameters(animator, p => p.name.StartsWith(paramType), p => p.name == matchingParameterName);
				if (!parameterFound && paramName != null)
				{
					logger.Info("No parameter with name {0} found on animator for character {1}", matchingParameterName, characterModel.CharacterId);
				}
			}
		}

		/// <summary>
		/// Depth-first search using a stack. It includes the root itself, matches by substring and
		/// returns the first hit in pop order. Children are pushed in order, so later siblings are
		/// searched before earlier ones.
		/// </summary>
		private Transform FindTransform(string name)
	    {
		    Stack<Transform> searchStack = new Stack<Transform>();
		    searchStack.Push(transform);
		    while (searchStack.Count > 0)
		    {
			    Transform current = searchStack.Pop();
			    if (current.name.Contains(name))
			    {
				    return current;
			    }

			    foreach (Transform child in current)
			    {
				    searchStack.Push(child);
			    }
		    }

		    return null;
	    }

	    /// <summary>
	    /// Skipped while the object is inactive in the hierarchy; OnEnable applies the current
	    /// state again on reactivation.
	    /// </summary>
	    private void OnCharacterModelStateChanged(object sender, EventArgs e)
		{
			if (gameObject.activeInHierarchy)
			{
				SetAnimatorStateParameter(characterModel.CharacterState);
			}
		}

		private void OnCharacterMarkerIdChanged(object sender, EventArgs e)
		{
			MoveToMarker();
		}

		/// <summary>
		/// Same scheme as SetAnimatorParameters with the "State_" prefix: for example, "Idle"
		/// targets "State_Idle". It logs at warning level and also warns when no animator exists
		/// yet.
		/// </summary>
		private void SetAnimatorStateParameter(string stateName)
		{
			if (Animator != null)
			{
				string matchingParameterName = stateName != null ? ANIMATOR_STATE_PARAMETER_PREFIX + stateName : null;
				bool parameterFound = AnimationUtils.SetTriggerParameters(Animator, p => p.name.StartsWith(ANIMATOR_STATE_PARAMETER_PREFIX), p => p.name == matchingParameterName);
				parameterFound |= AnimationUtils.SetBoolParameters(Animator, p => p.name.StartsWith(ANIMATOR_STATE_PARAMETER_PREFIX), p => p.name == matchingParameterName);
				if (!parameterFound && stateName != null)
				{
					logger.Warn("No parameter with name {0} found on animator for character {1}", matchingParameterName, characterModel.CharacterId);
				}
			}
			else
			{
				logger.Warn("No animator found for character {0}", characterModel.CharacterId);
			}
		}

		/// <summary>
		/// Routes the animator FX events to this character's methods; CleanupAnimatorFXProxy
		/// removes the same listeners.
		/// </summary>
		private void SetupAnimatorFXProxy()
		{
			if (animatorFXProxy == null)
			{
				return;
			}

			animatorFXProxy.PlayCharacterEyesAnimationEvent.AddListener(PlayEyesAnimation);
			animatorFXProxy.PlayParticleSystemEvent.AddListener(PlayParticleSystem);
			animatorFXProxy.StopParticleSystemEvent.AddListener(StopParticleSystem);
			animatorFXProxy.LoadParticleSystemEvent.AddListener(LoadParticleSystem);
			animatorFXProxy.LoadAndPlayParticleSystemEvent.AddListener(LoadAndPlayParticleSystem);
			animatorFXProxy.StopAndUnloadParticleSystemEvent.AddListener(StopAndUnloadParticleSystem);
			animatorFXProxy.StopAndUnloadAllParticleSystemsEvent.AddListener(StopAndUnloadAllParticleSystems);
		}

		private void CleanupAnimatorFXProxy()
		{
			if (animatorFXProxy == null)
			{
				return;
			}

			animatorFXProxy.PlayCharacterEyesAnimationEvent.RemoveListener(PlayEyesAnimation);
			animatorFXProxy.PlayParticleSystemEvent.RemoveListener(PlayParticleSystem);
			animatorFXProxy.StopParticleSystemEvent.RemoveListener(StopParticleSystem);
			animatorFXProxy.LoadParticleSystemEvent.RemoveListener(LoadParticleSystem);
			animatorFXProxy.LoadAndPlayParticleSystemEvent.RemoveListener(LoadAndPlayParticleSystem);
			animatorFXProxy.StopAndUnloadParticleSystemEvent.RemoveListener(StopAndUnloadParticleSystem);
			animatorFXProxy.StopAndUnloadAllParticleSystemsEvent.RemoveListener(StopAndUnloadAllParticleSystems);
		}

		/// <summary>
		/// Checks layer 0 only, while PlayAnimationInternal searches every layer.
		/// </summary>
		public bool HasAnimation(string animationName)
		{
			if (Animator != null)
			{
				return Animator.HasState(0, Animator.StringToHash(animationName)); 
			}
			return false;
		}

		/// <summary>
		/// With playImmediate and a non-empty queue, pending work is dropped first. An immediate
		/// request without a callback plays untracked, leaving currentAnimation null, so the next
		/// request also plays at once. If the queue is empty but a tracked animation is current,
		/// even an immediate request is queued.
		/// </summary>
		public void PlayAnimation(string animationName, bool playImmediate = true, Action<string> animationEndCallback = null)
		{
			if (Animator == null)
			{
				return;
			}

			if(playImmediate && queuedAnimations.Count > 0)
			{
				queuedAnimations.Clear();
				currentAnimation = null;
			}

			AnimationUtils.AnimationInfo animationInfo = new AnimationUtils.AnimationInfo(animationName, animationEndCallback);

			if(currentAnimation != null)
			{
				queuedAnimations.Enqueue(animationInfo);
				return;
			}


			if(queuedAnimations.Count == 0)
			{
				PlayAnimationInternal(animationName);

				if(!playImmediate || animationEndCallback != null)
				{
					currentAnimation = animationInfo;
				}
			}
		}

		/// <summary>
		/// Plays the state from normalized time 0 on every layer that contains it; unknown names
		/// play nowhere.
		/// </summary>
		private void PlayAnimationInternal(string animationName)
		{
			if(animator == null)
			{
				return;
			}

			int hash = Animator.StringToHash(animationName);

			for(int i=0; i<animator.layerCount; i++)
			{
				if(animator.HasState(i, hash))
				{
					animator.Play(animationName, i, 0);
				}
			}
		}

		/// <summary>
		/// Order: external listeners, then the current entry's callback, then the next queued
		/// animation, played on layer 0 only. With nothing queued, a name without "_loop" falls
		/// through to its loop variant: "Wave" completing plays "Wave_loop" if layer 0 has that
		/// state.
		/// </summary>
		public void OnAnimationComplete(string animationName)
		{
			if (AnimationCompleteEvent != null)
			{
				AnimationCompleteEvent(animationName);
			}

			if(currentAnimation != null)
			{
				if(currentAnimation.AnimationEndCallback != null)
				{
					currentAnimation.AnimationEndCallback(currentAnimation.AnimationName);
				}

				currentAnimation = null;
			}

			AnimationUtils.AnimationInfo animationInfo = null;
			if(queuedAnimations.Count > 0)
			{
				animationInfo = queuedAnimations.Dequeue();

				Animator.Play(animationInfo.AnimationName, 0, 0);
				currentAnimation = animationInfo;
				return;
			}

			if(animationName.Contains("_loop"))
			{
				return;
			}

			animationInfo = null;

			string loopAnimationName = animationName + "_loop";
			if(HasAnimation(loopAnimationName))
			{
				PlayAnimation(loopAnimationName, true);
			}
		}

		/// <summary>
		/// Takes over the animator: clears the queue and tracking, then plays the blend tree. A
		/// nonzero smoothingDuration tweens the parameter from its current value to t on this game
		/// object; near-zero durations set the parameter directly.
		/// </summary>
		public void Interpolate1DBlendTree(string blendTreeId, float t, float smoothingDuration = 0.0f, string blendParamId = "blend", LeanTweenType easingType = LeanTweenType.easeOutQuad)
		{
			if(Animator == null)
			{
				return;
			}

			queuedAnimations.Clear();
			currentAnimation = null;

			Animator.Play(blendTreeId);

			if(!Mathf.Approximately(smoothingDuration, 0.0f))
			{
				LeanTween.value(gameObject, Animator.GetFloat(blendParamId), t, smoothingDuration).setOnUpdate((float v) =>
				{
					Animator.SetFloat(blendParamId, v);
				}).setEase(easingType);
			}
			else
			{
				Animator.SetFloat(blendParamId, t);
			}
		}

		/// <summary>
		/// Same as the 1D variant, with two independent tweens, one per axis parameter, sharing
		/// duration and easing.
		/// </summary>
		public void Interpolate2DBlendTree(string blendTreeId, float tx, float ty, float smoothingDuration = 0.0f, string blendParamIdX = "blendX", string blendParamIdY = "blendY", LeanTweenType easingType = LeanTweenType.easeOutQuad)
		{
			if(Animator == null)
			{
				return;
			}

			queuedAnimations.Clear();
			currentAnimation = null;

			Animator.Play(blendTreeId);

			if(!Mathf.Approximately(smoothingDuration, 0.0f))
			{
				LeanTween.value(gameObject, Animator.GetFloat(blendParamIdX), tx, smoothingDuration).setOnUpdate((float v) =>
				{
					Animator.SetFloat(blendParamIdX, v);
				}).setEase(easingType);

				LeanTween.value(gameObject, Animator.GetFloat(blendParamIdY), ty, smoothingDuration).setOnUpdate((float v) =>
				{
					Animator.SetFloat(blendParamIdY, v);
				}).setEase(easingType);
			}
			else
			{
				Animator.SetFloat(blendParamIdX, tx);
				Animator.SetFloat(blendParamIdY, ty);
			}
		}

		/// <summary>
		/// An empty or null MarkerId leaves the character where it is; otherwise the id is parsed
		/// against the current world.
		/// </summary>
		public void MoveToMarker()
		{
			if (!string.IsNullOrEmpty(characterModel.MarkerId))
			{
				IMarker marker = MarkerParser.Parse(WorldManager.CurrentWorld, characterModel.MarkerId);
				MoveToMarker(marker);
			}
		}

		/// <summary>
		/// Reparents to the marker with a zeroed local position and rotation, so the character sits
		/// exactly at the marker's origin.
		/// </summary>
		public void MoveToMarker(IMarker marker)
		{
			if (marker == null)
			{
				logger.Error(string.Format("Unable to locate marker {0}", characterModel.MarkerId));
				return;
			}
			transform.SetParent(marker.Transform, false);
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
		}

		/// <summary>
		/// Reapplies the model's state, since OnCharacterModelStateChanged ignores changes while
		/// the object is inactive.
		/// </summary>
		void OnEnable()
		{
			if (characterModel != null)
			{
				SetAnimatorStateParameter(characterModel.CharacterState);
			}
		}

		/// <summary>
		/// Acts on the first proxy whose ParticleSystemName matches; the same lookup serves
		/// LoadAndPlay and StopAndUnload below.
		/// </summary>
		public void LoadParticleSystem(string name)
		{
			foreach(ParticleSystemProxy particleSystemProxy in particleSystemProxies)
			{
				if(particleSystemProxy.ParticleSystemName == name)
				{
					particleSystemProxy.Load();
					return;
				}
			}

			logger.Warn("No particle system proxy found on character '{0}', or particle system '{1} doesn't exist.'", name, characterPrefabGO.name);
		}

		public void LoadAndPlayParticleSystem(string name)
		{
			foreach(ParticleSystemProxy particleSystemProxy in particleSystemProxies)
			{
				if(particleSystemProxy.ParticleSystemName == name)
				{
					particleSystemProxy.LoadAndPlay();
					return;
				}
			}

			logger.Warn("No particle system proxy found on character '{0}', or particle system '{1} doesn't exist.'", name, characterPrefabGO.name);
		}

		public void StopAndUnloadParticleSystem(string name)
		{
			foreach(ParticleSystemProxy particleSystemProxy in particleSystemProxies)
			{
				if(particleSystemProxy.ParticleSystemName == name)
				{
					particleSystemProxy.StopAndUnload();
					return;
				}
			}

			logger.Warn("No particle system proxy found on character '{0}', or particle system '{1} doesn't exist.'", name, characterPrefabGO.name);
		}

		/// <summary>
		/// Stops and unloads every particle system proxy found on the prefab.
		/// </summary>
		public void StopAndUnloadAllParticleSystems(string name)
		{
			foreach(ParticleSystemProxy particleSystemProxy in particleSystemProxies)
			{
				particleSystemProxy.StopAndUnload();
			}
		}

		/// <summary>
		/// Stopping before playing restarts a system that is already running instead of leaving it
		/// mid-cycle.
		/// </summary>
		public void PlayParticleSystem(string name)
		{
			ParticleSystem ps = GetParticleSystem(name);
			if(ps != null)
			{
				ps.Stop();
				ps.Play();
			}
		}

		public void StopParticleSystem(string name)
		{
			ParticleSystem ps = GetParticleSystem(name);
			if(ps != null)
			{
				ps.Stop();
			}
		}

		/// <summary>
		/// Embedded systems are matched first by game object name, then proxies by
		/// ParticleSystemName; null means neither matched.
		/// </summary>
		private ParticleSystem GetParticleSystem(string name)
		{
			foreach(ParticleSystem embeddedParticleSystem in embeddedParticleSystems)
			{
				if(embeddedParticleSystem.name == name)
				{
					return embeddedParticleSystem;
				}
			}

			foreach(ParticleSystemProxy particleSystemProxy in particleSystemProxies)
			{
				if(particleSystemProxy.ParticleSystemName == name)
				{
					return particleSystemProxy.ParticleSystem;
				}
			}

			return null;
		}

        /// <summary>
        /// For a building id "b1", a matching placement unsubscribes from further placements, plays
        /// the poof at the tracking node, scales the character to zero and sets MarkerId to
        /// "b1:origin". Characters in the StuckIdle state ignore the event and stay subscribed.
        /// </summary>
        public void HandleEvent(string eventType, object eventData)
		{
			switch(eventType)
			{
				case "BUILDING_PLACED_IN_WORLD":
				    string buildingId = eventData as string;
				    if (CharacterDef.AssociatedBuildingId == buildingId && characterModel.CharacterState != CHARACTER_STATE_STUCK_IDLE)
				    {
					    GlobalEventDispatcher.Unsubscribe("BUILDING_PLACED_IN_WORLD", this);
					    ParticleSystem poofParticleSystem = AssetManager.Instance.Instantiate<GameObject>(POOF_PARTICLE_SYSTEM_ASSET_ID).GetComponent<ParticleSystem>();
					    poofParticleSystem.transform.position = TrackingNode.transform.position;
					    poofParticleSystem.Play();
					    transform.localScale = Vector3.zero;
					    CharacterModel.MarkerId = string.Format("{0}:origin", CharacterDef.AssociatedBuildingId);
				    }
					break;
			}
		}

		#region Eye Animations

		/// <summary>
		/// Unknown states are ignored, as is a missing eyes animator.
		/// </summary>
		public void PlayEyesAnimation(string stateName)
		{
			if (eyesAnimator != null && AnimationUtils.HasState(eyesAnimator, stateName))
			{
				eyesAnimator.Play(stateName);
			}
		}

		#endregion

	    /// <summary>
	    /// Fetched lazily from the prefab root and cached once found; null before the prefab loads.
	    /// </summary>
	    public Animator Animator
	    {
		    get
		    {
				if (animator == null && characterPrefabGO != null)
				{
					animator = characterPrefabGO.GetComponent<Animator>();
				}
			    return animator;
		    }
	    }

	    public bool IsLoading { get { return characterPrefabLoadProxy != null; } }

		/// <summary>
		/// Looked up through CharacterManager on every access; null when no model is set.
		/// </summary>
		public CharacterDef CharacterDef
		{
			get { return characterModel == null ? null : CharacterManager.GetDef(characterModel.CharacterId); }
		}

		public CharacterModel CharacterModel
		{
			get { return characterModel; }
		}

		public Transform TrackingNode
		{
			get { return trackingNode; }
		}

		public BoxCollider BoxCollider
		{
			get { return boxCollider; }
		}

		public Transform EyesTransform { get { return attachEyesTransform; } }
    }
}
