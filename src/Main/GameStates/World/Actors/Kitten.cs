/*
 * Runs a world actor whose model is loaded asynchronously. Init stores the kitten model, creates
 * its state machine, prepares the required AINavAgent and requests the character prefab named by
 * the model's CharacterDef. When the asset arrives, OnKittenLoaded instantiates the prefab under
 * this object, finds the tracking and eye nodes, hooks an AnimatorProxy, starts the spawn action
 * and raises KittenModelLoadedEvent. The animation helpers and GetBounds act on that instantiated
 * prefab. Dispose destroys the prefab and disposes the nav agent.
 */
namespace Talrora.GameStates.World
{
    using Core;
    using Core.AssetManager;
    using DataModel;
    using Talrora.AI;
    using UI;
    using UnityEngine;

    [RequireComponent(typeof(AINavAgent))]
    public class Kitten : MonoBehaviour
    {
        /// <summary>
        /// Invoked at the end of a successful load with the model's KittenId. It is a public
        /// delegate field rather than an event, so any holder can also replace or invoke it.
        /// </summary>
        public System.Action<string> KittenModelLoadedEvent;

        public const string TRACKING_NODE_NAME = "hip_jnt";
        public const string ATTACH_EYES_NODE_NAME = "attach_eyes";

        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<Kitten>();

        public Transform CachedTransform
        {
            get
            {
                if (cachedTransform == null)
                    cachedTransform = transform;
                return cachedTransform;
            }
        }

        private Transform cachedTransform;
        private AINavAgent aiNavAgent;
        private AssetLoadProxy kittenPrefabLoadProxy = null;
        private DataModel.KittenModel kittenModel = null;
        private GameObject kittenPrefabGO = null;
        private Transform trackingNode = null;
        private Misc.AnimatorFXProxy animatorFXProxy = null;
        private Animator animator = null;              // The animator on the top-level kittenPrefabGO
        private Animator eyesAnimator = null;
        private Actions.KittenStateMachine stateMachine;

        public Animator Animator
        {
            get
            {
                // Resolved lazily from the instantiated prefab's root object, so it stays null
                // until OnKittenLoaded has created the prefab.
                if (this.animator == null && this.kittenPrefabGO != null)
                {
                    this.animator = this.kittenPrefabGO.GetComponent<Animator>();
                }
                return this.animator;
            }
        }

        public Animator EyesAnimator
        {
            get { return this.eyesAnimator; }
        }

        public Actions.KittenStateMachine StateMachine
        {
            get { return this.stateMachine; }
        }

        public Talrora.DataModel.CharacterDef CharacterDef
        {
            get
            {
                // Looked up on every read from the stored model's KittenId; it is null until Init
                // has stored a model.
                return kittenModel == null ? null : Characters.CharacterManager.GetDef(this.kittenModel.KittenId);
            }
        }

        public bool IsLoading
        {
            // True from Init until the prefab is instantiated. If instantiation fails the proxy is
            // never cleared, so this stays true and later Init calls return early.
            get { return (null != kittenPrefabLoadProxy); }
        }

        public Talrora.DataModel.KittenModel KittenModel
        {
            get { return kittenModel; }
        }

        public Transform TrackingNode
        {
            get { return trackingNode; }
        }

        public AINavAgent AINavAgent
        {
            get { return aiNavAgent; }
        }

        public void Init(DataModel.KittenModel kittenModel)
        {
            // A second Init while a load is pending is ignored, so the first model and its pending
            // callback are kept.
            if (null != kittenPrefabLoadProxy)
            {
                logger.Warn("Load is already in progress for " + kittenModel.KittenId);
                return;
            }

            this.kittenModel = kittenModel;
            stateMachine = new Actions.KittenStateMachine(this);
            // Until the prefab loads, the tracking node is this object's own transform, so
            // TrackingNode is usable while loading.
            trackingNode = this.CachedTransform;
            aiNavAgent = GetComponent<AINavAgent>();
            aiNavAgent.Init();
            // CharacterDef is derived from kittenModel, so it can only be read after the model is
            // assigned above.
            string prefabAssetId = this.CharacterDef.PrefabId;
            kittenPrefabLoadProxy = AssetManager.Instance.LoadAssetAsync(prefabAssetId, OnKittenLoaded);
        }

        public void Dispose()
        {
            GameObject.Destroy(kittenPrefabGO);
            kittenPrefabGO = null;
            aiNavAgent.Dispose();
        }

        private void OnKittenLoaded(AssetLoadProxy assetLoadProxy)
        {
            kittenPrefabGO = null;
            // The prefab is instantiated by its id rather than through the proxy. A null result
            // leaves the load proxy set and skips all setup below.
            AssetManager.Instance.TryInstantiate(CharacterDef.PrefabId, out kittenPrefabGO);
            if (null == kittenPrefabGO)
            {
                logger.Error("Unable to instantiate kitten " + kittenModel.KittenId);
                return;
            }

            // Passing false keeps the local transform, and zeroing the position puts the model at
            // this actor's origin.
            kittenPrefabGO.transform.SetParent(this.CachedTransform, false);
            kittenPrefabGO.transform.localPosition = Vector3.zero;
            kittenPrefabGO.name = CharacterDef.Id;
            kittenPrefabLoadProxy = null;

            // Setup up the animator FX proxy if needed
            animatorFXProxy = kittenPrefabGO.GetComponent<Misc.AnimatorFXProxy>();
            if (animatorFXProxy == null)
            {
                animatorFXProxy = kittenPrefabGO.AddComponent<Misc.AnimatorFXProxy>();
            }

            SetupAnimatorFXProxy();

            // The tracking node is the actual transform we will use to position the button
            trackingNode = TransformUtils.FindTransformContainingName(this.CachedTransform, TRACKING_NODE_NAME, true);
            if (trackingNode == null)
            {
                trackingNode = this.transform;
            }

            // Setup the eye animator if the attach_eyes node exists
            var attachEyesTransform = TransformUtils.FindTransformContainingName(this.CachedTransform, ATTACH_EYES_NODE_NAME, true);
            if (attachEyesTransform != null)
            {
                // Inactive children are included. eyesAnimator stays null when the node is absent
                // or has no Animator beneath it.
                eyesAnimator = attachEyesTransform.GetComponentInChildren<Animator>(true);
            }

            var animatorProxy = kittenPrefabGO.AddComponent<AnimatorProxy>();
            animatorProxy.AnimationCompleteCallback += this.OnAnimationComplete;

            // The spawn action starts only after the model, nodes and proxy are set up, and
            // listeners are told of the load last.
            stateMachine.ChangeState(new Actions.KittenSpawnAction(), null, true);
            if (this.KittenModelLoadedEvent != null)
            {
                this.KittenModelLoadedEvent(kittenModel.KittenId);
            }
        }

        // Sets up the animator FX proxy based on the animations available
        private void SetupAnimatorFXProxy()
        {
            if (animatorFXProxy == null)
            {
                return;
            }

            // No animator FX right now
        }

        public void PlayAnimation(string animationName)
        {
            // HasAnimation reads the Animator property, which fills the animator field used on the
            // next line. Returning here keeps Play from running on a null animator or an unknown
            // state.
            if (!this.HasAnimation(animationName))
            {
                return;
            }
            
            this.animator.Play(animationName);
        }

        public void OnAnimationComplete(string animationName)
        {
        }

        public bool HasAnimation(string animationName)
        {
            if (this.Animator != null)
            {
                // Only layer 0 is checked, by the hash of the state name.
                return this.Animator.HasState(0, Animator.StringToHash(animationName));
            }
            
            return false;
        }

        public Bounds GetBounds()
        {
            var bounds = new Bounds();
            var renderers = transform.GetComponentsInChildren<Renderer>();
            if (renderers.Length > 0)
            {
                // Starting from the first renderer's bounds avoids the default zero-size box at
                // the origin, which Encapsulate would stretch to include the origin. With no
                // renderers the empty box is returned.
                bounds = renderers[0].bounds;
                for (int i = 1; i < renderers.Length; i++)
                {
                    var renderer = renderers[i];
                    bounds.Encapsulate(renderer.bounds);
                }
            }

            return bounds;
        }
    }
}
