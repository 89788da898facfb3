/*
 * Shows a 3D character inside UI by rendering it into its own RenderTexture. Init creates a
 * 700x700 render texture and starts loading the prefab named by the CharacterDef.
 * OnCharacterLoaded instantiates the prefab, finds the tracking and UI camera nodes, derives a
 * camera height, builds a camera that sees only the UIDialogCharacter layer, and sets the "UI"
 * animator state. Animation calls go through the prefab's Animator, and each state change or
 * played clip repositions the camera with UpdateLookAtCamera. Dispose unloads the asset and
 * destroys the prefab, camera object and texture.
 */
namespace Talrora.GameStates.World
{
    using System;
    using Core;
    using Core.AssetManager;
    using UnityEngine;

    public class UICharacter : MonoBehaviour
    {
        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<UICharacter>();
        
        public const string UI_CAMERA_NODE_NAME = "ui_camera_jnt";

        private const string CHARACTER_STATE_NAME = "UI";

        [SerializeField]
        private GameObject platformGameObject;

        private AssetLoadProxy characterPrefabLoadProxy = null;
        private DataModel.CharacterDef characterDef = null;
        private GameObject characterPrefabGO = null;
        private Animator animator = null;              // The animator on the top-level characterPrefabGO
        private Transform trackingNode = null;

        // Node used to position the UI/character camera
        private Transform uiCameraNode = null;

        // Camera for rendering 3D character into the RenderTexture
        private Camera characterCamera = null;
        private GameObject characterCameraContainer = null;
        private Vector3 characterCameraPosition = Vector3.zero;
        private Vector3 characterCameraOffset = Vector3.zero;
        private float characterCameraHeightOffset = 0.0f;
        /// <summary>
        /// Used by the CharacterCameraOffset setter whenever a depth of 1 or less is assigned.
        /// </summary>
        public readonly Vector3 DEFAULT_UI_CAMERA_OFFSET = new Vector3(0.0f, 0.0f, 1.25f);

        // Render target that the 3D character will be rendered to
        private RenderTexture characterRenderTexture = null;

        // Action that can be called after the model has been loaded
        public Action CharacterModelLoadedEvent = null;

        // Info about the currently playing animation (if any)
        private AnimationUtils.AnimationInfo currentAnimation = null;

        public Transform TrackingNode
        {
            get { return this.trackingNode; }
        }

        public Transform UICameraNode
        {
            get { return this.uiCameraNode; }
        }

        public Vector3 CharacterCameraOffset
        {
            get { return characterCameraOffset; }
            set
            {
                characterCameraOffset = value;
                // The whole vector is replaced, not just z. Assigning (0.2, 0.1, 0.8) yields (0,
                // 0, 1.25). The field starts at zero and is only checked through this setter.
                if (characterCameraOffset.z <= 1.0f)
                {
                    characterCameraOffset = DEFAULT_UI_CAMERA_OFFSET;
                }
            }
        }

        public RenderTexture CharacterRenderTexture
        {
            get { return characterRenderTexture; }
        }

        public GameObject CharacterPrefabGO
        {
            get { return characterPrefabGO; }
        }

        public DataModel.CharacterDef CharacterDef
        {
            get { return characterDef; }
        }

        public void Start()
        {
            this.name = "UICharacter";
        }

        public void Init(DataModel.CharacterDef characterDef)
        {
            // The proxy is cleared only by Dispose, so after one Init a second call is ignored
            // until Dispose has run.
            if (characterPrefabLoadProxy != null)
            {
                logger.Warn("Load is already in progress for " + characterDef.Id);
                return;
            }

            // By default use the node containing the tracking node (primary character node) if the ui camera is not available
            this.trackingNode = this.transform;
            // Both nodes point at this object until the model loads, so the properties return a
            // usable transform while loading.
            this.uiCameraNode = this.transform;

            // Construct a high quality render texture for our tracking camera to render to
            characterRenderTexture = new RenderTexture(700, 700, 16, RenderTextureFormat.ARGB32);
            characterRenderTexture.antiAliasing = 8;
            characterRenderTexture.Create();

            this.characterDef = characterDef;
            characterPrefabLoadProxy = AssetManager.Instance.LoadAssetAsync(characterDef.PrefabId, this.OnCharacterLoaded);
        }

        public void Dispose()
        {
            if (this.characterPrefabLoadProxy != null)
            {
                // Assets are unloaded by the load's id, whether the load has finished or is still
                // pending.
                AssetManager.Instance.UnloadAssets(this.characterPrefabLoadProxy.LoadId);
                this.characterPrefabLoadProxy = null;
            }

            if (this.characterPrefabGO != null)
            {
                AnimatorProxy animatorProxy = this.characterPrefabGO.GetComponent<AnimatorProxy>();
                if (animatorProxy != null)
                {
                    // Unhooking before Destroy keeps the proxy from calling back into this object.
                    animatorProxy.AnimationCompleteCallback -= this.OnAnimationComplete;
                }

                GameObject.Destroy(this.characterPrefabGO);
                this.characterPrefabGO = null;
            }

            if (this.characterCameraContainer != null)
            {
                GameObject.Destroy(this.characterCameraContainer);
                this.characterCameraContainer = null;
                this.characterCamera = null;
            }

            if (this.characterRenderTexture != null)
            {
                this.characterRenderTexture.Release();
                // Release frees the GPU memory, and Destroy removes the texture object itself.
                GameObject.Destroy(this.characterRenderTexture);
                this.characterRenderTexture = null;
            }
        }

        private void OnCharacterLoaded(AssetLoadProxy assetLoadProxy)
        {
            this.characterPrefabGO = null;
            // A null result skips all setup below, leaving no camera, nodes or animator proxy.
            AssetManager.Instance.TryInstantiate(characterDef.PrefabId, out this.characterPrefabGO);
            if (this.characterPrefabGO == null)
            {
                logger.Error("Unable to instantiate character " + characterDef.Id);
                return;
            }

            this.animator = this.characterPrefabGO.GetComponent<Animator>();
            this.characterPrefabGO.transform.SetParent(this.transform, false);
            this.characterPrefabGO.transform.localPosition = Vector3.zero;
            this.characterPrefabGO.transform.localRotation = Quaternion.identity;
            this.characterPrefabGO.name = characterDef.Id;

            // The tracking node is the actual transform we will use to position the button
            trackingNode = this.FindTransform("hip_jnt");
            if (trackingNode == null)
            {
                trackingNode = this.transform;
            }

            // Find the ui_camera_jnt node
            uiCameraNode = this.FindTransform(UI_CAMERA_NODE_NAME);
            if (uiCameraNode == null)
            {
                // Without a dedicated node, the camera is aimed from the tracking node, and the
                // height must be estimated from the model.
                uiCameraNode = trackingNode;

                // UICharacter > ModelRoot > CharacterRoot > ...
                var characterRoot = this.transform.GetChild(0);

                var boxCollider = TrackingNode.transform.GetComponent<BoxCollider>();
                if (boxCollider != null)
                {
                    // Use box collider to compute camera height offset
                    characterCameraHeightOffset = boxCollider.size.y / 2.0f;
                }
                else
                {
                    // Use bounding box to compute camera height offset
                    MeshRenderer[] renderers = characterRoot.GetComponentsInChildren<MeshRenderer>();
                    // The box starts as an empty box at the origin and Encapsulate keeps the
                    // origin inside it. For meshes spanning y = 0..2, the center is 1. Only
                    // MeshRenderer components are counted.
                    Bounds bounds = new Bounds();
                    foreach (MeshRenderer r in renderers)
                        bounds.Encapsulate(r.bounds);
                    characterCameraHeightOffset = bounds.center.y;
                }
            }
            else
            {
                // The UI camera node doesn't really have to have any special values to it. 
                // It merely has to be a child of the UICharacter so we can compute the 
                // positioning of the character camera based on how it's placed.

                // Use the height offset defined by uiCameraNode
                characterCameraHeightOffset = uiCameraNode.localPosition.y;
            }

            // The camera is created after the height is known and before the state change, which
            // reads the camera in UpdateLookAtCamera.
            CreateCharacterCamera();

            var animatorProxy = this.characterPrefabGO.AddComponent<AnimatorProxy>();
            animatorProxy.AnimationCompleteCallback += this.OnAnimationComplete;

            // The default state is applied through the animator parameter "State_UI".
            this.SetCharacterState(CHARACTER_STATE_NAME);

            if (this.CharacterModelLoadedEvent != null)
            {
                this.CharacterModelLoadedEvent();
            }
        }

        private Transform FindTransform(string name)
        {
            // This is a depth-first search with an explicit stack, and this object itself is
            // tested first. Children are pushed in order, so the last child's branch is searched
            // first and the first match found is returned.
            var stack = new System.Collections.Generic.Stack<Transform>();
            stack.Push(this.transform);

            while (stack.Count > 0)
            {
                var currentTransform = stack.Pop();
                if (currentTransform.name.Contains(name))
                {
                    return currentTransform;
                }

                foreach (Transform child in currentTransform)
                {
                    stack.Push(child);
                }
            }

            return null;
        }

        public bool HasAnimation(string animationName)
        {
            if (this.animator != null)
            {
                return this.animator.HasState(0, Animator.StringToHash(animationName));
            }

            return false;
        }

        public void SetCharacterState(string stateName)
        {
            if (this.animator != null)
            {
                // A null stateName produces a null name that no parameter equals, so no parameter
                // is picked as the match.
                string matchingParameterName = stateName == null ? null : "State_" + stateName;
                // The first test limits the update to parameters beginning with State_, and the
                // second picks the one whose name matches stateName.
                bool setBoolSucceeded = AnimationUtils.SetBoolParameters(this.animator, p => p.name.StartsWith("State_"), p => p.name == matchingParameterName);
                if (!setBoolSucceeded && stateName != null)
                {
                    logger.Warn("No parameter with name {0} found on animator for character {1}", matchingParameterName, characterDef.Id);
                }
                else
                {
                    // Update animation to immediately reflect state change
                    animator.Update(0.0f);
                    this.UpdateLookAtCamera();
                }
            }
            else
            {
                logger.Warn("No animator found for UI character {0}", characterDef.Id);
            }
        }

        public void PlayAnimation(string animationName, Action<string> animationEndCallback = null)
        {
            if (this.animator == null)
            {
                logger.Warn("No animator found for UI character {0}", characterDef.Id);
                return;
            }

            if (this.HasAnimation(animationName))
            {
                // Replacing the current animation drops any earlier end callback without calling
                // it.
                currentAnimation = new AnimationUtils.AnimationInfo(animationName, animationEndCallback);
                // The clip always restarts from the beginning on layer 0, even if it is already
                // playing.
                this.animator.Play(animationName, 0, 0.0f);
                this.animator.Update(0.0f); // Force to update the state right away. If we wait until the next update loop then we will see a flash of the previous animation's ending frame.
            }

            // This runs even when the animation is unknown and nothing was played.
            this.UpdateLookAtCamera();
        }

        public void OnAnimationComplete(string animationName)
        {
            // The argument is ignored, and the stored name is reported instead. The callback fires
            // at most once, because the record is cleared afterwards.
            if (currentAnimation != null)
            {
                if (currentAnimation.AnimationEndCallback != null)
                {
                    currentAnimation.AnimationEndCallback(currentAnimation.AnimationName);
                }
                currentAnimation = null;
            }
        }

        public void Interpolate1DBlendTree(string blendTreeId, float t, float smoothingDuration = 0.0f, string blendParamId = "blend", LeanTweenType easingType = LeanTweenType.easeOutQuad)
        {
            if (this.animator == null)
                return;

            // Clearing the record means a pending PlayAnimation end callback will not fire once a
            // blend tree takes over.
            currentAnimation = null;
            animator.Play(blendTreeId);

            if (!Mathf.Approximately(smoothingDuration, 0.0f))
            {
                // The tween runs from the parameter's current value to the target over
                // smoothingDuration and is tied to this game object. A duration near zero sets the
                // value at once instead.
                LeanTween.value(gameObject, animator.GetFloat(blendParamId), t, smoothingDuration)
                    .setOnUpdate((v) => animator.SetFloat(blendParamId, v))
                    .setEase(easingType);
            }
            else
            {
                animator.SetFloat(blendParamId, t);
            }
        }

        public void Interpolate2DBlendTree(string blendTreeId, float tx, float ty, float smoothingDuration = 0.0f, string blendParamIdX = "blendX", string blendParamIdY = "blendY", LeanTweenType easingType = LeanTweenType.easeOutQuad)
        {
            if (this.animator == null)
                return;

            currentAnimation = null;
            animator.Play(blendTreeId);

            if (!Mathf.Approximately(smoothingDuration, 0.0f))
            {
                // X and Y get separate tweens with the same duration and easing, so they arrive
                // together.
                LeanTween.value(gameObject, animator.GetFloat(blendParamIdX), tx, smoothingDuration)
                    .setOnUpdate((v) => animator.SetFloat(blendParamIdX, v))
                    .setEase(easingType);
                LeanTween.value(gameObject, animator.GetFloat(blendParamIdY), ty, smoothingDuration)
                    .setOnUpdate((v) => animator.SetFloat(blendParamIdY, v))
                    .setEase(easingType);
            }
            else
            {
                animator.SetFloat(blendParamIdX, tx);
                animator.SetFloat(blendParamIdY, ty);
            }
        }

        private void CreateCharacterCamera()
        {
            var layerIndex = LayerMask.NameToLayer("UIDialogCharacter");

            // Create the game object containing the camera
            characterCameraContainer = new GameObject();
            characterCameraContainer.name = "TrackingCamera";
            characterCamera = characterCameraContainer.AddComponent<Camera>();
            // The culling mask holds a single layer bit, so the camera draws only objects on the
            // UIDialogCharacter layer.
            characterCamera.cullingMask = 1 << layerIndex;
            characterCamera.clearFlags = CameraClearFlags.SolidColor;
            characterCamera.targetTexture = this.characterRenderTexture;

            // Place it in the hierarchy so it moves with the character
            characterCameraContainer.transform.SetParent(this.trackingNode.parent, false);

            // Set parent's layers and all children too
            GameObjectUtils.SetLayerRecursive(this.characterPrefabGO, layerIndex);

            // Force a render now because if the character animation immediately changes afterwards, the UITexture will render the old animation state at low res.
            this.characterCamera.Render();
        }

        private void UpdateLookAtCamera()
        {
            if (this.characterCamera == null)
                return;

            // Position camera only relative to y height in local space
            Vector3 localUICameraForward = uiCameraNode.worldToLocalMatrix.MultiplyVector(uiCameraNode.forward);
            characterCameraPosition = CharacterCameraOffset.z * localUICameraForward;
            characterCameraPosition.x = characterCameraOffset.x;
            // Only the depth comes from that axis; x and the height are then set directly. With
            // offset (0, 0, 1.25), height 0.9 and an unscaled node, the camera sits at (0, 0.9,
            // 1.25).
            characterCameraPosition.y = characterCameraHeightOffset + characterCameraOffset.y;
            this.characterCameraContainer.transform.localPosition = characterCameraPosition;
            // A 180-degree turn about y makes the camera look back along negative z toward the
            // character.
            this.characterCamera.transform.localRotation = Quaternion.Euler(new Vector3(0, 180.0f, 0));
        }

        public void TogglePlatform(bool visible)
        {
            // The platform object is optional, and calls are ignored when it is not assigned.
            if (this.platformGameObject != null)
            {
                this.platformGameObject.SetActive(visible);
            }
        }
    }
}
