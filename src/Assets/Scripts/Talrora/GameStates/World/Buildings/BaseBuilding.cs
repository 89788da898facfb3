/*
 * Runs one building's life cycle in the world: it rebuilds its state on load, runs construction
 * and repair timers, swaps visuals such as scaffolding, the gift-wrapped present and repair
 * effects, picks weighted idle fidgets and syncs the animations of characters tied to the
 * building. Init must run before anything else; it registers with BuildingManager, settles a
 * missing state, resumes or completes timed work, then subscribes to model state changes. Timer
 * state lives only as the model's TimerId, read and written through the Timer property.
 * Construction runs ConstructBuilding, then OnBuildingConstructed, then FinishConstruction; repair
 * runs StartBuildingRepair, then OnBuildingRepaired, which swaps in a replacement placeable, then
 * FinishBuildingRepair.
 */
using Core;
using Core.FX;
using Talrora.Characters;
using Talrora.Command;
using Talrora.DataModel;
using Talrora.DataModel.Buildings;
using Talrora.GameStates.World.Jiggle;
using Talrora.Managers;
using Talrora.Misc;
using Talrora.Tracking;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Talrora.GameStates.World.Buildings
{
	/// <summary>
	/// Init reads this Placeable with GetComponent and uses it with no null check, so the attribute
	/// is what keeps that lookup valid.
	/// </summary>
	[RequireComponent(typeof(Placeable))]
	public class BaseBuilding : MonoBehaviour, IJiggleable
	{
		/// <summary>
		/// Asset ids passed to LoadAndPlayParticleSystem; the unwrap effect plays when construction
		/// finishes, when the present opens and when a repair returns to idle.
		/// </summary>
		public const string BUILDING_UNWRAP_PARTICLE_SYSTEM_ASSET_ID = "e2413ace7eddfa1428c9d6f24202eec9";
		public const string BUILDING_CONSTRUCTED_PARTICLE_SYSTEM_ASSET_ID = "fb13bb1e9c3f24788af0e2ef2c8793a9";

		/// <summary>
		/// DestroyMuckObject matches any child whose name contains this text, not only an exact
		/// name.
		/// </summary>
		public const string MUCK_TRANSFORM_NAME = "Muck";

		/// <summary>
		/// Animator state names; CanPlayAnimation hashes them with Animator.StringToHash, and
		/// SetupFidgetAnimations builds variants such as "idle-1" and "idle_active-2" from the two
		/// idle names.
		/// </summary>
		public const string ANIM_DEPLOY = "deploy";
		public const string ANIM_IDLE_ACTIVE = "idle_active";
        public const string ANIM_IDLE = "idle";
		public const string ANIM_IDLE_TO_ACTIVE = "idle_to_active";
		public const string ANIM_PICK_UP = "pick_up";
		public const string ANIM_UP = "up";
		public const string ANIM_ACTIVE_TO_COLLECT = "active_to_collect";
		public const string ANIM_COLLECT = "collect";
		public const string ANIM_COLLECT_TO_IDLE = "collect_to_idle";
		public const string ANIM_CELEBRATE = "celebrate";
		public const string ANIM_READY_TO_REPAIR = "ready_to_repair";

		protected static gs.log.Logger logger = gs.LoggerFactory.GetLogger<BaseBuilding>();

		private const string EXTRA_PREFABS_PATH = "Meshes/Mesh/ExtraPrefabs/";

		/// <summary>
		/// Set in Init and used in place of transform from then on.
		/// </summary>
		protected Transform cachedTransform			= null;
		protected BaseBuildingModel model			= null;
		protected Placeable placeable				= null;
		protected MeshRenderer placeableMeshRenderer	= null;
		protected string buildingType				= null;

		public Action<BaseBuilding> BuildingConstructedEvent				= null;
		public Action<BaseBuilding> BuildingRepairedEvent					= null;
		public Action<BaseBuilding> BuildingConstructionTimeCompleteEvent	= null;
		public Action<BaseBuilding> BuildingRepairTimeCompleteEvent			= null;

		/// <summary>
		/// Holds each renderer's enabled flag as it was before DisableRenderers switched it off, so
		/// ReturnRenderersToDefaultState can put back the real values; it is emptied after every
		/// restore.
		/// </summary>
		private Dictionary<Renderer, bool> defaultRendererStates	= new Dictionary<Renderer, bool>();
		/// <summary>
		/// Scaffolding shown while the construction timer runs; it is replaced by the present in
		/// ShowBuildingConstructedState.
		/// </summary>
		private BuildingConstructionState buildingConstructionState	= null;
		/// <summary>
		/// Present shown once construction time is up; it stays until FinishConstruction exits it
		/// and OnConstructedPresentAnimationComplete destroys it.
		/// </summary>
		private BuildingConstructedState buildingConstructedState	= null;
		private GameObject blobShadowGO						= null;

		protected bool isNewBuilding = false;

		protected Dictionary<BaseBuildingModel.BuildingStates, string> stateToCutsceneMap = new Dictionary<BaseBuildingModel.BuildingStates, string>();

		/// <summary>
		/// A set, so registering a character twice never subscribes its load event twice.
		/// </summary>
		private HashSet<Character> associatedCharacters	= new HashSet<Character>();
		// Distinct from `associatedCharacters` as associatedCharacters are all the character assigned to this
		// building, while this is simply how many must be be loaded before we're done constructing
		private int numAssociatedCharacters = 0;
		/// <summary>
		/// Counts load events from associated characters; OnCharacterModelLoaded compares it with
		/// numAssociatedCharacters to decide when to sync animations.
		/// </summary>
		private int numAssociatedCharacterModelsLoaded = 0;

		/// <summary>
		/// Filled once by SetupFidgetAnimations; both stay empty when the building has no
		/// FidgetAnimationWeights child.
		/// </summary>
		private WeightedRandomizer<string> idleFidgetRandomizer			= new WeightedRandomizer<string>();
		private WeightedRandomizer<string> idleActiveFidgetRandomizer	= new WeightedRandomizer<string>();

		// Bounds for the building (based on the bounds of all renderers attached as children
		private Bounds cachedBounds		= new Bounds();
		/// <summary>
		/// Optional; null when the building has no BoxCollider.
		/// </summary>
		private BoxCollider boxCollider	= null;
		/// <summary>
		/// Only set once at least one renderer was found, so a building with no renderers
		/// recomputes its bounds on every call.
		/// </summary>
		private bool boundsCached		= false;

		/// <summary>
		/// Taken from the pool by ShowBuildingSelectedRing and handed back by
		/// HideBuildingSelectedRing.
		/// </summary>
		protected BuildingSelectedRing buildingSelectedRing						= null;
		private FidgetAnimationWeights fidgetAnimationWeights					= null;

		/// <summary>
		/// The repairing proxy sits on its own GameObject under the extra prefabs container, while
		/// the repaired proxy is added as a component on this GameObject.
		/// </summary>
		private BuildingRepairVisualProxy buildingRepairingVisualProxy	= null;
		private BuildingRepairVisualProxy buildingRepairedVisualProxy	= null;

		/***********/
		/* Methods */
		// Note this *must* be called before GameEntity(and likely anything that gets loaded with a model) is initialized so that
		// the derived BaseBuilding classes are instantiated before the model is loaded. Otherwise this would get called *after*
		// initialization and thus the base building class would always get instantiated.
		public virtual void Init(BaseBuildingModel model, string buildingType, bool isNewBuilding)
		{
			this.model				= model;
			this.buildingType		= buildingType;
			this.isNewBuilding	= isNewBuilding;

			cachedTransform		= transform;
			// May be null when the prefab has no such child; EnableColliders checks for that,
			// while the prefab placement code relies on it being present.
			extraPrefabsContainer = cachedTransform.FindChild(EXTRA_PREFABS_PATH);
			boxCollider			= GetComponent<BoxCollider>();

			// Get the blob shadow
			var blobShadowTrans	= cachedTransform.FindChild("Meshes/Mesh/ExtraPrefabs/BlobShadow");
			if(blobShadowTrans != null)
			{
				blobShadowGO = blobShadowTrans.gameObject;
			}

			// Handle fidget animations if there are any
			SetupFidgetAnimations();

			// Registration comes before state restoration, so the manager already knows this
			// building when the timer and state calls below run.
			BuildingManager.AddBuilding(this);

			placeable = cachedTransform.GetComponent<Placeable>();
			placeableMeshRenderer = placeable.transform.GetComponentInChildren<MeshRenderer>();

			// Fix the building state if it's NONE. This is a little bit of icomplete and inelegant life cycle logic that needs to get
			// cleaned up. Part of the reason this is a little weird is because building's animator context initializes their states in
			// the opposite order as the character's initialize. Since Unity cascades downwards on animator initializing first, that
			// means that building states are out of date by the time the character's animation is being set up.
			if (!isNewBuilding && model.BuildingState == BaseBuildingModel.BuildingStates.None)
			{
				// With quests skipped, a building with no saved state simply starts idling and
				// ignores the placeable's initial state.
				if (PlayerModel.SkipQuests)
				{
					model.BuildingState = BaseBuildingModel.BuildingStates.Idling;
				}
				else
				{
					string initialState = placeable.PlaceableModel.InitialBuildingStateId;
					// Finds the position of the configured name among the enum names, or -1 when
					// it is empty or unknown; "Broken", for example, gives the index where Broken
					// is declared. Casting that index back gives the right value only when the
					// enum values run from zero in declaration order.
					int index = !string.IsNullOrEmpty(initialState) ? Array.IndexOf(Enum.GetNames(typeof(BaseBuildingModel.BuildingStates)), initialState) : -1;
					BaseBuildingModel.BuildingStates buildingState = (index >= 0) ? (BaseBuildingModel.BuildingStates)index : BaseBuildingModel.BuildingStates.None;
					// An unknown name, or one that resolves to None, falls back to Idling, so a
					// loaded building never keeps None here.
					model.BuildingState = (buildingState != BaseBuildingModel.BuildingStates.None) ? buildingState : BaseBuildingModel.BuildingStates.Idling;
				}
			}

			// Destroy muck if necessary
			if (model.BuildingState != BaseBuildingModel.BuildingStates.Dirty)
			{
				// Muck is only wanted while Dirty; OnBuildingStateChanged removes it again once
				// the building reaches Idling.
				DestroyMuckObject();
			}

			// Some buildings need to know how many characters are supposed associated so they can sync their animations. So,
			// find and cache that ahead of time.
			CacheNumAssociatedCharacters();

			// Some buildings are time gated, i.e. take X amount of time to deploy. Restore this state, if appropriate.
			WorldTimerManager.WorldTimer timer = Timer;
			// A live timer means construction was under way when the game was saved, so the
			// elapsed time is replayed; with no timer, construction is treated as done.
			if (model.BuildingState == BaseBuildingModel.BuildingStates.Constructing && timer != null)
			{
				FastForwardBuildingConstruction();
			}
			else if (model.BuildingState == BaseBuildingModel.BuildingStates.Constructing && timer == null)
			{
				ForceBuildingConstructed();
			}
			else if (model.BuildingState == BaseBuildingModel.BuildingStates.Constructed)
			{
				ForceBuildingConstructed();
			}
			else if (model.BuildingState == BaseBuildingModel.BuildingStates.Repairing && timer != null)
			{
				FastForwardBuildingRepairing();
			}
			else if (model.BuildingState == BaseBuildingModel.BuildingStates.Repairing && timer == null)
			{
				// Repairing with no timer completes the repair at once, which swaps this placeable
				// for its replacement.
				OnBuildingRepaired(null);
			}
			else if (model.BuildingState == BaseBuildingModel.BuildingStates.Repaired)
			{
				ShowBuildingRepairedState();
			}

			// Subscribe to model state changes
			Model.BuildingStateChanged += OnBuildingStateChanged;
			// Called once by hand so the animator gets the current state without waiting for the
			// next change.
			OnBuildingStateChanged(Model);
		}

		public virtual void Begin()
		{
		}

		public virtual void Dispose()
		{
			// The guard makes repeated calls harmless; OnBuildingRepaired calls Dispose before the
			// owning placeable is destroyed.
			if (disposed)
			{
				return;
			}
			placeableMeshRenderer = null;
			// Without this the model would keep calling into a building that has been replaced.
			Model.BuildingStateChanged -= OnBuildingStateChanged;
			UnregisterAssociatedCharacters();
			disposed = true;
		}

		public void DestroyMuckObject()
		{
			var muckObj = TransformUtils.FindTransformContainingName(cachedTransform, MUCK_TRANSFORM_NAME);
			// The finder can return the root itself when the building's own name contains the muck
			// text; the check keeps the whole building from being destroyed.
			if(muckObj != null && muckObj != cachedTransform)
			{
				GameObject.Destroy(muckObj.gameObject);
			}
		}

		private void DestroyBuildingRepairVisualProxy(BuildingRepairVisualProxy proxy)
		{
			// Disposes the proxy and removes the component from its GameObject at once, with no
			// fade-out.
			if (proxy != null)
			{
				proxy.Dispose();
				GameObject.Destroy(proxy);
				proxy = null;
			}
		}

		private void StopBuildingRepairVisual(BuildingRepairVisualProxy proxy)
		{
			// Leaves the proxy to end its effect and destroy itself, so the visual can fade out
			// instead of vanishing.
			if (proxy != null)
			{
				proxy.StopVisualAndAutoDestroy();
				proxy = null;
			}
		}

		public void Jiggle(RaycastHit? hit)
		{
			// A null hit is passed by ShowBuildingRepairToIdleEffect, which has no raycast to
			// give.
			placeable.Jiggle(hit);
		}

		/// <summary>
		/// Builds both weighted pools: entry 0 keeps the base name and later entries get a "-i"
		/// suffix. With idle weights [60, 30, 10] the pool holds "idle" 60, "idle-1" 30 and
		/// "idle-2" 10; an empty list gives just "idle" at 100.
		/// </summary>
		private void SetupFidgetAnimations()
		{
			fidgetAnimationWeights = GameObjectUtils.FindChildComponent<FidgetAnimationWeights>(cachedTransform, "Meshes/Mesh/ExtraPrefabs/FidgetAnimationWeights");
			if (fidgetAnimationWeights == null)
			{
				// Without the component the pools stay empty, and both Play*FidgetAnimation
				// methods return early on the same null check.
				return;
			}

			if (fidgetAnimationWeights.IdleFidgetAnimationWeights.Count > 0)
			{
				for (int i = 0; i < fidgetAnimationWeights.IdleFidgetAnimationWeights.Count; i++)
				{
					if (i == 0)
					{
						idleFidgetRandomizer.AddEntry(ANIM_IDLE, fidgetAnimationWeights.IdleFidgetAnimationWeights[i]);
					}
					else
					{
						idleFidgetRandomizer.AddEntry(string.Format("{0}-{1}", ANIM_IDLE, i), fidgetAnimationWeights.IdleFidgetAnimationWeights[i]);
					}
				}
			}
			else
			{
				idleFidgetRandomizer.AddEntry(ANIM_IDLE, 100f);
			}

			if (fidgetAnimationWeights.IdleActiveFidgetAnimationWeights.Count > 0)
			{
				for (int i = 0; i < fidgetAnimationWeights.IdleActiveFidgetAnimationWeights.Count; i++)
				{
					if (i == 0)
					{
						idleActiveFidgetRandomizer.AddEntry(ANIM_IDLE_ACTIVE, fidgetAnimationWeights.IdleActiveFidgetAnimationWeights[i]);
					}
					else
					{
						idleActiveFidgetRandomizer.AddEntry(string.Format("{0}-{1}", ANIM_IDLE_ACTIVE, i), fidgetAnimationWeights.IdleActiveFidgetAnimationWeights[i]);
					}
				}
			}
			else
			{
				idleActiveFidgetRandomizer.AddEntry(ANIM_IDLE_ACTIVE, 100f);
			}
		}

		public string GetRandomIdleFidgetAnimation()
		{
			return idleFidgetRandomizer.GetRandomEntry();
		}

		public string GetRandomIdleActiveFidgetAnimation()
		{
			return idleActiveFidgetRandomizer.GetRandomEntry();
		}

		public virtual void OnBuildingStateChanged(BaseBuildingModel model)
		{
			// The animator gets the enum name as a string, so its state parameter values have to
			// match the BuildingStates names exactly.
			placeable.SetAnimatorPlaceableState(model.BuildingState.ToString());

			if (model.BuildingState == BaseBuildingModel.BuildingStates.Idling)
			{
				DestroyMuckObject();
			}
		}

		public void RegisterAssociatedCharacter(Character character)
		{
			if (!associatedCharacters.Contains(character))
			{
				associatedCharacters.Add(character);
				// Each character is subscribed once here and unsubscribed in
				// UnregisterAssociatedCharacters when the building is disposed.
				character.CharacterModelLoadedEvent += OnCharacterModelLoaded;
			}
		}

		private void UnregisterAssociatedCharacters()
		{
			foreach (var character in associatedCharacters)
			{
				if (character != null)
				{
					character.CharacterModelLoadedEvent -= OnCharacterModelLoaded;
				}
			}
		}

		public bool HasAssociatedCharacter(Character character)
		{
			return associatedCharacters.Contains(character);
		}

		/// <summary>
		/// Counts the load toward the expected total, and when all have loaded, starts the shared
		/// sync unless the loaded character had to be hidden.
		/// </summary>
		protected void OnCharacterModelLoaded(string characterId)
		{
			bool syncAnimations = true;
			foreach (Character character in associatedCharacters)
			{
				// Characters are matched by definition id, and the break below means only the
				// first match is counted.
				if (characterId == character.CharacterDef.Id)
				{
					// In cases where a new character is being constructed (i.e. a new character appears as a result of some state)
					// we need to hide it and not sync the animations until it's done really appearing. For instance, say there is a
					// bridge being repaired. First it gets flooded, then it gets repaired, at which point a character appears
					// somewhere near the bridge. Since we want to sync up the appearance of character with the animation state of
					// the bridge we need to hide that character, but sync the bridge. Then we sync the character to the bridge based
					// on the bridge's animation states that we cached.
					if (IsConstructingOrConstructed() && character.CharacterModel.CharacterState != "StuckIdle")
					{
						character.gameObject.SetActive(false);
						syncAnimations = false;
					}

					// Counted even when hidden, so the total can still be reached; in that case
					// the hidden character is not synced by this call.
					numAssociatedCharacterModelsLoaded++;
					break;
				}
			}

			// Once all associated characters are loaded we need to sync their animations up
			if (syncAnimations && numAssociatedCharacterModelsLoaded >= numAssociatedCharacters)
			{
				MonoBehaviourProxy.Instance.StartCoroutine(SyncBuildingAndCharacterAnimations());
			}
		}

		private IEnumerator SyncBuildingAndCharacterAnimations()
		{
			// Before we can sync up our character's animation state, we need to get triggers fired before the start next frame
			SyncAnimatorProperties();
			placeable.TriggerCharacterLoadedParameter(true);
			yield return new WaitForEndOfFrame();

			// Force a reset on this frame so that we're in sync
			foreach (var anim in placeable.AllAnimators)
			{
				// Restarting every animator's current state on the same frame lines up the
				// building's and the characters' normalized times.
				AnimationUtils.RestartCurrentStates(anim);
			}

			// Done syncing char animations up, let's enable rendering again
			placeable.TriggerCharacterLoadedParameter(false);
		}

		protected virtual void SyncAnimatorProperties()
		{
			placeable.SetAnimatorPlaceableState(model.BuildingState.ToString());
		}

		protected bool CanPlayAnimation(string animationName)
		{
			// Every character animator must have the state on layer 0 for this to return true;
			// with no character animators it returns true.
			int animationNameHash = Animator.StringToHash(animationName);
			foreach (var animator in placeable.CharacterAnimators)
			{
				if (!animator.HasState(0, animationNameHash))
				{
					return false;
				}
			}
			return true;
		}

		protected void TryPlayAnimation(string animationName, string defaultAnimationName, bool playImmediate = true, bool forceStopLoopingAnimation = false, Action<string> animationEndCallback = null)
		{
			// Falls back to defaultAnimationName without checking whether the animators have that
			// one.
			string animationToPlay = CanPlayAnimation(animationName) ? animationName : defaultAnimationName;
			placeable.PlayAnimation(animationToPlay, playImmediate, forceStopLoopingAnimation, animationEndCallback);
		}

		public void PlayIdleFidgetAnimation()
		{
			if (fidgetAnimationWeights == null)
			{
				return;
			}

			string animationName = GetRandomIdleFidgetAnimation();
			// Drawing the base idle plays nothing, so the looping idle carries on; only variant
			// fidgets that every character animator supports are played.
			if (animationName != ANIM_IDLE && CanPlayAnimation(animationName))
			{
				placeable.PlayAnimation(animationName, true, false);
			}
		}

		public void PlayIdleActiveFidgetAnimation()
		{
			if (fidgetAnimationWeights == null)
			{
				return;
			}

			string animationName = GetRandomIdleActiveFidgetAnimation();
			if (animationName != ANIM_IDLE_ACTIVE && CanPlayAnimation(animationName))
			{
				placeable.PlayAnimation(animationName, true, false);
			}
		}

		protected void CacheNumAssociatedCharacters()
		{
			// Counts every character definition whose AssociatedBuildingId equals this building's
			// model id; OnCharacterModelLoaded waits for that many loads.
			foreach (CharacterDef characterDef in ItemManager.GetItemDefs<CharacterDef>())
			{
				if (characterDef.AssociatedBuildingId == Id)
				{
					numAssociatedCharacters++;
				}
			}
		}

		public virtual void Placed()
		{
			// This building was placed for the first time and will now spend build time being constructed
			if (model.BuildingState == BaseBuildingModel.BuildingStates.None)
			{
				ConstructBuilding(true);
			}
		}

		public virtual void PickedUp()
		{
			placeable.SetAnimatorPlaceableAction("PickUp");
		}

		/*******************************/
		/* Producer/Collector Methods. */
		public virtual bool HasItemsToCollect()
		{
			return false;
		}

		public virtual bool CanCollectItems()
		{
			return false;
		}

		public virtual bool TryCollectItems()
		{
			return false;
		}

		public virtual void Selected()
		{
			placeable.Selected();
		}

		public virtual void Deselected()
		{
		}

		public void ShowBuildingSelectedRing(BuildingSelectedRing.States state)
		{
			// The ring is sized by the larger of the placeable's two cell dimensions.
			buildingSelectedRing = BuildingSelectedRing.Get(placeable.CachedTransform.position, Math.Max(placeable.CellWidth, placeable.CellHeight));
			buildingSelectedRing.SetState(state);
		}

		public void SetBuildingSelectedRingState(BuildingSelectedRing.States state)
		{
			if (buildingSelectedRing != null)
			{
				buildingSelectedRing.SetState(state);
			}
		}

		public void HideBuildingSelectedRing()
		{
			BuildingSelectedRing.Return(buildingSelectedRing);
			buildingSelectedRing = null;
		}

		public virtual void ConstructBuilding(bool getIntervalFromDefinition, long completionInterval = 0)
		{
			BuildingDef buildingDef = BuildingManager.GetBuildingDef(model.BuildingDefId);

			// Passing true ignores completionInterval and uses the definition's build time;
			// resuming after a load passes false with the time still left.
			if (getIntervalFromDefinition)
			{
				completionInterval = buildingDef.BuildTimeRequirement;
			}

			// A zero or negative interval skips the timer and goes straight to the constructed
			// present.
			if (completionInterval > 0)
			{
				model.BuildingState = BaseBuildingModel.BuildingStates.Constructing;
				// When a timer already exists, as on a resumed load, it is restarted under the
				// same id with the constructed callback, and the Timer setter keeps it because the
				// id does not change.
				if (Timer == null)
				{
					CreateTimer(completionInterval, OnBuildingConstructed);
				}
				else
				{
					Timer = WorldTimerManager.StartTimer(Timer.Id, false, OnBuildingConstructed);
				}

				logger.Info("Constructing '{0}'.", buildingDef.DisplayNameId);
				BuildingManager.BuildingConstructionStarted(this);

				ShowBuildingConstructionState();
			}
			else
			{
				ForceBuildingConstructed();
			}
		}

		/// <summary>
		/// Runs when the timer fires, or directly with a null id. The present is shown before the
		/// state changes to Constructed and the timer is cleared, and then listeners and the global
		/// "BUILDING_READY_TO_UNWRAP" event are told with the model id.
		/// </summary>
		protected virtual void OnBuildingConstructed(string timerId)
		{
			ShowBuildingConstructedState();
			model.BuildingState = BaseBuildingModel.BuildingStates.Constructed;
			DestroyTimer();

			if (BuildingConstructionTimeCompleteEvent != null)
			{
				BuildingConstructionTimeCompleteEvent(this);
			}

			Core.GlobalEventDispatcher.DispatchEvent("BUILDING_READY_TO_UNWRAP", model.Id);
		}

		public void ForceBuildingConstructed()
		{
			OnBuildingConstructed(null);
		}

		/// <summary>
		/// Removes the construction state and switches this building into idling mode. Returns the BaseBuilding placeable instance being used.
		/// </summary>
		public virtual Placeable FinishConstruction(Action completeCallback)
		{
			// Returns null unless the building was in Constructed; only then does the protected
			// FinishConstruction award XP and move to Idling.
			Placeable placeable = null;
			if (model.BuildingState == BaseBuildingModel.BuildingStates.Constructed)
			{
				FinishConstruction();
				placeable = this.Placeable;
            }

            // The present's exit plays whenever one exists. completeCallback is added before the
            // cleanup handler, so it runs first when the exit completes.
            if (buildingConstructedState != null)
            {
                buildingConstructedState.ExitCompleteEvent += completeCallback;
                buildingConstructedState.ExitCompleteEvent += OnConstructedPresentAnimationComplete;
                buildingConstructedState.Exit();
            }

			return placeable;
		}

		/// <summary>
		/// Runs once when the present's exit ends: it unsubscribes itself, destroys the present,
		/// plays the unwrap effect, reveals the placeable and turns the building's renderers back
		/// on.
		/// </summary>
		private void OnConstructedPresentAnimationComplete()
		{
			if (buildingConstructedState != null)
			{
                buildingConstructedState.ExitCompleteEvent -= OnConstructedPresentAnimationComplete;
				buildingConstructedState.Dispose();
				GameObject.Destroy(buildingConstructedState.gameObject);
				buildingConstructedState = null;
			}

            LoadAndPlayParticleSystem(BUILDING_UNWRAP_PARTICLE_SYSTEM_ASSET_ID);
			placeable.Reveal();
            ReturnRenderersToDefaultState();
        }

		/// <summary>
		/// Mirrors ConstructBuilding for repairs and also takes its duration from the definition's
		/// BuildTimeRequirement; a zero interval completes the repair at once.
		/// </summary>
		public void StartBuildingRepair(bool getIntervalFromDefinition, long completionInterval = 0)
		{
			BuildingDef buildingDef = BuildingManager.GetBuildingDef(model.BuildingDefId);

			if (getIntervalFromDefinition)
			{
				completionInterval = buildingDef.BuildTimeRequirement;
			}

			if (completionInterval > 0)
			{
				model.BuildingState = BaseBuildingModel.BuildingStates.Repairing;
				if (Timer == null)
				{
					CreateTimer(completionInterval, OnBuildingRepaired);
				}
				else
				{
					Timer = WorldTimerManager.StartTimer(Timer.Id, false, OnBuildingRepaired);
				}

				logger.Info("Repairing '{0}'.", buildingDef.DisplayNameId);

				ShowBuildingRepairingState();
			}
			else
			{
				OnBuildingRepaired(null);
			}
		}

		/// <summary>
		/// Completes a repair by swapping this placeable for the one built from the definition's
		/// ReplacementBuildingId, using the first building id listed there. Either lookup failing
		/// logs an error and leaves this building untouched.
		/// </summary>
		public void OnBuildingRepaired(string timerId)
		{
			PlaceableDef repairedPlaceableDef = PlaceableManager.GetPlaceableDefFromBuildingId(model.BuildingDef.ReplacementBuildingId);
			if (repairedPlaceableDef == null)
			{
				logger.Error("No placeable def for replacement building {0}", model.BuildingDef.ReplacementBuildingId);
				return;
			}

			if (repairedPlaceableDef.BuildingIds.Count == 0)
			{
				logger.Error("No building id found in def for replacement building {0}", model.BuildingDef.ReplacementBuildingId);
				return;
			}

			// Important! Need to set the building state to something that won't show a deployment FX, we want to maintain smooth transition
			// from damaged building FX -> replacment + repaired building FX
			Dispose();
			Placeable replacementPlaceable = placeable.CreateReplacementPlaceable(repairedPlaceableDef, repairedPlaceableDef.BuildingIds[0]);
			if (replacementPlaceable == null || replacementPlaceable.Building == null)
			{
				logger.Error("Replacement placeable creation failed");
				return;
			}

			if (buildingRepairingVisualProxy != null)
			{
				// The repairing effect is moved onto the replacement before it is stopped, so it
				// can fade out after this placeable is destroyed below.
				buildingRepairingVisualProxy.transform.SetParent(replacementPlaceable.transform);
				StopBuildingRepairVisual(buildingRepairingVisualProxy);
			}

			DestroyTimer();

			// The replacement goes straight to Repaired and shows its ready-to-repair animation
			// and arrow; FinishBuildingRepair on it later moves it to Idling.
			replacementPlaceable.Building.Model.BuildingState = BaseBuildingModel.BuildingStates.Repaired;
			replacementPlaceable.Building.ShowBuildingRepairedState();

			// Listeners get this old building, which is destroyed on the next line.
			if (BuildingRepairTimeCompleteEvent != null)
			{
				BuildingRepairTimeCompleteEvent(this);
			}

			PlaceableManager.DestroyPlaceable(placeable.Id);
		}

		/// <summary>
		/// Called on the repaired replacement. It sets Idling, removes the repaired visual, records
		/// the repair under the overall, group and building-id tracking paths, and then runs quest
		/// checks.
		/// </summary>
		public void FinishBuildingRepair()
		{
			model.BuildingState = BaseBuildingModel.BuildingStates.Idling;

			ShowBuildingRepairToIdleEffect();

			// Track the building repaired
			BuildingDef buildingDef = BuildingManager.GetBuildingDef(model.BuildingDefId);
			ActionTracker.Track(ActionTracker.ConstructPath("buildings", "repaired"), 1);
			ActionTracker.Track(ActionTracker.ConstructPath("buildings", buildingDef.GroupId, "repaired"), 1);
			ActionTracker.Track(ActionTracker.ConstructPath("buildings", buildingDef.Id, "repaired"), 1);

			// Check for Quests
			TalroraQuestManager.RunChecks();
		}

		private void ShowBuildingRepairingState()
		{
			// The effect gets its own GameObject under the extra prefabs container, which lets
			// OnBuildingRepaired move it onto another placeable.
			GameObject visualProxyObj = new GameObject();
			visualProxyObj.transform.SetParent(extraPrefabsContainer, false);
			buildingRepairingVisualProxy = visualProxyObj.AddComponent<BuildingRepairVisualProxy>();
			buildingRepairingVisualProxy.Init(model.BuildingDef.RepairingEffectAssetId);
		}

		public void ShowBuildingRepairedState()
		{
			buildingRepairedVisualProxy	= gameObject.AddComponent<BuildingRepairVisualProxy>();
			buildingRepairedVisualProxy.Init(model.BuildingDef.RepairedEffectAssetId);
			placeable.PlayAnimation(ANIM_READY_TO_REPAIR);

			// Both arrow values are strings from virtual methods, so subclasses can move the
			// arrow; the default for each is "0,1,0".
			Dictionary<string, object> parameters = new Dictionary<string, object> {
				{ "bounce-distance", GetRepairedStateArrowBounceDistance() },
				{ "arrow-position-offset", GetRepairedStateArrowPositionOffset() }
			};
			ShowBouncingArrowCommand.CreateArrowFromCommandData(parameters, transform, false);
		}

		public void ShowBuildingRepairToIdleEffect()
		{
			// The field is cleared here because StopBuildingRepairVisual only clears its own
			// parameter.
			StopBuildingRepairVisual(buildingRepairedVisualProxy);
			buildingRepairedVisualProxy = null;
			placeable.PlayAnimation(ANIM_IDLE);
			Jiggle(null);
			LoadAndPlayParticleSystem(BUILDING_UNWRAP_PARTICLE_SYSTEM_ASSET_ID);
		}

		protected void LoadAndPlayParticleSystem(string assetId)
		{
			var assetManager = Core.AssetManager.AssetManager.Instance;
			var particleSystemGameObj = assetManager.Instantiate<GameObject>(assetId);
			if (particleSystemGameObj != null)
			{
				// The effect is placed beside the building under its parent, not under the
				// building, so hiding or destroying the building does not take the effect with it.
				particleSystemGameObj.transform.SetParent(cachedTransform.parent);
				particleSystemGameObj.transform.position = cachedTransform.position;
				// The asset must carry a ParticleSystem on its root; TimedAutoDestroy is optional
				// and, when present, removes the effect later.
				particleSystemGameObj.GetComponent<ParticleSystem>().Play();
				var timedAutoDestroy = particleSystemGameObj.GetComponent<TimedAutoDestroy>();
				if (timedAutoDestroy != null)
				{
					timedAutoDestroy.BeginTimer();
				}
			}
		}

		/// <summary>
		/// Moves a Constructed building to Idling, clears the timer, awards the XP from the
		/// definition with a doober at the building, updates player attributes, tells
		/// BuildingManager, tracks the build at three path levels, runs quest checks and raises
		/// BuildingConstructedEvent.
		/// </summary>
		protected virtual void FinishConstruction()
		{
			BuildingDef buildingDef = BuildingManager.GetBuildingDef(model.BuildingDefId);

			// Go into idle state
			model.BuildingState = BaseBuildingModel.BuildingStates.Idling;
			DestroyTimer();

			logger.Info("'{0}' constructed.", buildingDef.DisplayNameId);

			// Show XP
			DooberManager.Instance.AddXPDoober(PlayerModel.Instance.AddXp(buildingDef.ConstructionXpGranted), null, "xp-icon", cachedTransform.position, null);
			WorldManager.UpdatePlayerAttributes();

			BuildingManager.BuildingConstructed(this);

			// Track the building constructed
			ActionTracker.Track(ActionTracker.ConstructPath("buildings", "constructed"), 1);
			ActionTracker.Track(ActionTracker.ConstructPath("buildings", buildingDef.GroupId, "constructed"), 1);
			ActionTracker.Track(ActionTracker.ConstructPath("buildings", buildingDef.Id, "constructed"), 1);

			// Check for Quests
			TalroraQuestManager.RunChecks();

			LoadAndPlayParticleSystem(BUILDING_UNWRAP_PARTICLE_SYSTEM_ASSET_ID);

			// Broadcast event
			if (BuildingConstructedEvent != null)
			{
				BuildingConstructedEvent(this);
			}
		}

		private bool ShowBuildingConstructionState()
		{
			// Any scaffolding left over is destroyed first, so a resumed construction never shows
			// two.
			if (buildingConstructionState != null)
			{
				GameObject.Destroy(buildingConstructionState.gameObject);
				buildingConstructionState = null;
			}

			// Sized by the larger cell dimension, matching the selection ring.
			buildingConstructionState = BuildingConstructionState.Create(Mathf.Max(placeable.CellWidth, placeable.CellHeight));
			if (buildingConstructionState == null)
			{
				logger.Error("Couldn't load building construction state.");
				return false;
			}

			PlaceBuildingConstructionPrefab(buildingConstructionState.gameObject, true);

			return true;
		}

		private void ShowBuildingConstructedState()
		{
			// When scaffolding exists, the building is already hidden and the scaffolding is still
			// animating out; disabling renderers again would also hide that scaffolding, since it
			// is a child, so it is left alone.
			bool disableRenderers = true;
            if (buildingConstructionState != null)
            {
                buildingConstructionState.AnimateOutAndDestroy();
                buildingConstructionState = null;
				disableRenderers = false;
            }

			LoadAndPlayParticleSystem(BUILDING_CONSTRUCTED_PARTICLE_SYSTEM_ASSET_ID);

            buildingConstructedState = BuildingConstructedState.Create();
			if (buildingConstructedState == null)
			{
				logger.Error("Couldn't load building constructed state.");
				return;
			}

			// With no scaffolding, as for a building loaded in Constructed, the building's
			// renderers are hidden here so only the present shows.
			PlaceBuildingConstructionPrefab(buildingConstructedState.gameObject, disableRenderers);
            buildingConstructedState.Enter();
        }

		private void PlaceBuildingConstructionPrefab(GameObject buildingConstructionPrefab, bool disableRenderers)
		{
			if (disableRenderers)
			{
				// Renderers are disabled before the prefab is reparented, so the new prefab's own
				// renderers are not yet children and stay visible.
				DisableRenderers();
			}

			buildingConstructionPrefab.transform.SetParent(extraPrefabsContainer, false);
			buildingConstructionPrefab.transform.localPosition = Vector3.zero;
		}

		private void DisableRenderers()
		{
			// Restoring first clears the saved states, so the Dictionary.Add below never meets a
			// duplicate key and the saved values are the real defaults, not ones this method
			// turned off earlier.
			ReturnRenderersToDefaultState();

			// get all children
			if (blobShadowGO != null && blobShadowGO.activeSelf)
			{
				blobShadowGO.SetActive(false);
			}

			// Passing true includes renderers on inactive children, so their flags are saved and
			// restored too.
			foreach (Renderer rend in GetComponentsInChildren<Renderer>(true))
			{
				defaultRendererStates.Add(rend, rend.enabled);
				rend.enabled = false;
			}
		}

		private void ReturnRenderersToDefaultState()
		{
			if (blobShadowGO != null && !blobShadowGO.activeSelf)
			{
				blobShadowGO.SetActive(true);
			}

			foreach (Renderer rend in defaultRendererStates.Keys)
			{
				// Renderers destroyed in the meantime compare equal to null in Unity and are
				// skipped.
				if (rend != null)
				{
					rend.enabled = defaultRendererStates[rend];
				}
			}
			defaultRendererStates.Clear();
		}

		public virtual bool IsProducingGoods()
		{
			return false;
		}

		public virtual bool IsConstructing()
		{
			return model.BuildingState == BaseBuildingModel.BuildingStates.Constructing;
		}

		public bool IsConstructingOrConstructed()
		{
			return model.BuildingState == BaseBuildingModel.BuildingStates.Constructing || model.BuildingState == BaseBuildingModel.BuildingStates.Constructed;
		}

		/// <summary>
		/// Replays time spent away. With start 1000, now 1600 and a build time of 900, diff is 600
		/// and construction resumes with 300 left. When diff equals the build time exactly, 0 is
		/// left and ConstructBuilding finishes at once.
		/// </summary>
		private void FastForwardBuildingConstruction()
		{
			BuildingDef buildingDef = BuildingManager.GetBuildingDef(model.BuildingDefId);

			long buildTimeRequirement;
			long nowTimestamp	= ServerTimestampManager.NowTimestamp;
			long diff			= nowTimestamp - Timer.StartTimestamp;
			buildTimeRequirement = buildingDef.BuildTimeRequirement;

			// If the building construction is complete, build done. Else continue construction.
			if (diff > buildTimeRequirement)
			{
				ForceBuildingConstructed();
			}
			else
			{
				long timeRemaining = buildTimeRequirement - diff;
				ConstructBuilding(false, timeRemaining);
			}
		}

		/// <summary>
		/// Same replay as construction, but for repairs: time already elapsed goes through
		/// OnBuildingRepaired, and any time left restarts the repair timer.
		/// </summary>
		private void FastForwardBuildingRepairing()
		{
			BuildingDef buildingDef = BuildingManager.GetBuildingDef(model.BuildingDefId);

			long buildTimeRequirement;
			long nowTimestamp	= ServerTimestampManager.NowTimestamp;
			long diff			= nowTimestamp - Timer.StartTimestamp;
			buildTimeRequirement = buildingDef.BuildTimeRequirement;

			// If the building repair is complete, repair done. Else continue repairing.
			if (diff > buildTimeRequirement)
			{
				OnBuildingRepaired(null);
			}
			else
			{
				long timeRemaining = buildTimeRequirement - diff;
				StartBuildingRepair(false, timeRemaining);
			}
		}

		public void EnableColliders()
		{
			Collider baseCollider = GetComponent<Collider>();
			if (baseCollider != null)
			{
				baseCollider.enabled = true;
			}

			if (extraPrefabsContainer == null)
			{
				return;
			}

			// Only colliders under the extra prefabs container are turned back on, besides the one
			// on the root.
			foreach (Collider collider in extraPrefabsContainer.GetComponentsInChildren<Collider>())
			{
				collider.enabled = true;
			}
		}

		/// <summary>
		/// Returns the world-space union of all renderer bounds. Renderers on inactive GameObjects
		/// are left out because the call has no includeInactive flag. With no renderers it returns
		/// an empty Bounds and leaves the cached flag as it was.
		/// </summary>
		public Bounds GetBounds(bool updateCache)
		{
			// If already cached just return that
			if (!updateCache && boundsCached)
			{
				return cachedBounds;
			}

			// Otherwise try to cache it
			Renderer[] renderers = GetComponentsInChildren<Renderer>();
			if (renderers.Length > 0)
			{
				cachedBounds = renderers[0].bounds;
				for (int i = 1; i < renderers.Length; ++i)
				{
					Renderer render = renderers[i];
					cachedBounds.Encapsulate(render.bounds);
				}
				boundsCached = true;
			}
			else
			{
				cachedBounds = new Bounds();
			}

			return cachedBounds;
		}

		protected virtual void CreateTimer(long interval, Action<string> callback)
		{
			Timer = WorldTimerManager.CreateTimer(interval, callback);
		}

		protected virtual void DestroyTimer()
		{
			Timer = null;
		}

		protected virtual string GetRepairedStateArrowPositionOffset()
		{
			return "0,1,0";
		}

		protected virtual string GetRepairedStateArrowBounceDistance()
		{
			return "0,1,0";
		}

		public Transform CachedTransform
		{
			get { return cachedTransform; }
		}

		public string Id
		{
			get { return model.Id; }
		}

		public string BuildingType
		{
			get { return buildingType; }
		}

		public BaseBuildingModel Model
		{
			get { return model; }
		}

		public Placeable Placeable
		{
			get { return placeable; }
		}

		/// <summary>
		/// Nothing is held locally; every read looks up the model's TimerId in WorldTimerManager.
		/// </summary>
		public WorldTimerManager.WorldTimer Timer
		{
			get { return WorldTimerManager.GetTimer(Model.TimerId); }
			set
			{
				// Setting a different timer, or null, destroys the old world timer; setting one
				// with the same id, as StartTimer returns when resuming, keeps it. Null is stored
				// as an empty id.
				if (!string.IsNullOrEmpty(Model.TimerId))
				{
					if (value == null || value.Id != Model.TimerId)
					{
						WorldTimerManager.DestroyTimer(Model.TimerId);
					}
				}

				Model.TimerId = (value != null) ? value.Id : string.Empty;
			}
		}

		public virtual bool Movable
		{
			get
			{
				RegionDef regionDef;
				// The out region from IsInLockedRegion is not used; only the locked flag matters,
				// and Broken and FloodedBroken buildings can never move.
				return model.BuildingDef.Movable && !placeable.IsInLockedRegion(out regionDef)
					&& model.BuildingState != BaseBuildingModel.BuildingStates.Broken
					&& model.BuildingState != BaseBuildingModel.BuildingStates.FloodedBroken;
			}
		}

		public BoxCollider BoxCollider
		{
			get { return boxCollider; }
		}

		/// <summary>
		/// The "Meshes/Mesh/ExtraPrefabs/" child found in Init; scaffolding, the present and the
		/// repairing effect are parented under it.
		/// </summary>
		private Transform extraPrefabsContainer = null;
		private bool disposed;

		public bool IsQuestLocked
		{
			get
			{
				// The two definition arrays are read in pairs. With quests ["q"] and states [2], a
				// current quest state of 1 locks the building. When the lengths differ, nothing is
				// checked and the building counts as unlocked.
				if (Model.BuildingDef.RequiredUnlockedQuests.Length == Model.BuildingDef.RequiredQuestStates.Length)
				{
					for (int i = 0; i < Model.BuildingDef.RequiredUnlockedQuests.Length; ++i)
					{
						string requiredQuest = Model.BuildingDef.RequiredUnlockedQuests[i];
						int requiredQuestState = Model.BuildingDef.RequiredQuestStates[i];
						if (TalroraQuestManager.GetQuestState(requiredQuest) < requiredQuestState)
						{
							return true;
						}
					}
				}
				return false;
			}
		}

		public bool Available
		{
			get
			{
				RegionDef regionDef;
				// Available only outside a locked region, while Idling or Working, with no quest
				// lock, and when every required character id resolves to a loaded character.
				return !placeable.IsInLockedRegion(out regionDef)
					&&	(model.BuildingState == BaseBuildingModel.BuildingStates.Idling
						|| model.BuildingState == BaseBuildingModel.BuildingStates.Working)
					&& !IsQuestLocked
					&& !Model.BuildingDef.RequiredCharacters.Any(id => CharacterManager.GetCharacter(id) == null);
			}
		}
	}
}
