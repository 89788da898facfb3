/*
 * Displays a lockbox for a given LockboxDef. Init resolves the theme and quality defs through
 * LockboxManager, hides the camera and both renderers, and starts asynchronous loads of the theme
 * icon and the quality material. Each renderer is switched on only when the load callback for its
 * current proxy arrives. PlayAnimation stores one pending AnimationInfo and jumps the animator to
 * that state; the animator proxy's AnimationComplete event, subscribed in Init, fires the stored
 * callback once and then clears it. Dispose pairs with Init: it unsubscribes, unloads both asset
 * loads and clears the proxy's events.
 */
using UnityEngine;
using Talrora.DataModel;
using Talrora.Managers;
using Core.AssetManager;
using static Core.AnimationUtils;
using Talrora.Utils;

namespace Talrora.GameStates.World 
{
    public class Lockbox : MonoBehaviour
    {
        public const string ASSET_ID = "Lockbox";

        public const string ANIMATION_ID_IDLE = "idle";
        public const string ANIMATION_ID_ENTER = "enter";
        public const string ANIMATION_ID_SPAWNING_COMPLETE = "spawningComplete";
        public const string ANIMATION_ID_EXIT = "exit";

        public static readonly string[] ANIMATION_IDS_SPAWN_ITEM = new string[] {"spawnitem_1", "spawnitem_2", "spawnitem_3", "spawnitem_4"};

        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<Lockbox>();

        [SerializeField]
        private Animator lockboxAnimator;
        [SerializeField]
        private Utils.AnimatorProxy lockboxAnimatorProxy;
        [SerializeField]
        private Camera lockboxCamera;
        [SerializeField]
        private SpriteRenderer themeIconSpriteRenderer;
        [SerializeField]
        private Renderer lockboxRenderer;

        private Transform cachedTransform;
        private LockboxDef lockboxDef;
        private LockboxThemeDef lockboxThemeDef;
        private LockboxQualityDef lockboxQualityDef;
        /// <summary>
        /// Name and end callback of the last animation started through PlayAnimation, or null when
        /// none is pending. Only one callback is held at a time, so starting another animation
        /// replaces the previous callback without calling it.
        /// </summary>
        private AnimationInfo currentAnimation;

        /// <summary>
        /// Handle of the latest icon load. OnThemeIconLoaded compares its argument with this field,
        /// so results from loads that have since been replaced are ignored.
        /// </summary>
        private AssetLoadProxy themeIconAssetLoadProxy;
        private Sprite themeIconSprite;

        private AssetLoadProxy qualityMaterialAssetLoadProxy;
        private Material qualityMaterial;

        public void Init(LockboxDef lockboxDef)
        {
            // CachedTransform returns null until Init has run.
            cachedTransform = transform;

            this.lockboxDef = lockboxDef;
            lockboxThemeDef = LockboxManager.GetLockboxThemeDef(lockboxDef.ThemeId);
            lockboxQualityDef = LockboxManager.GetLockboxQualityDef(lockboxDef.QualityId);

            // The camera is optional; every other serialized reference used here is dereferenced
            // without a check.
            if(lockboxCamera != null)
            {
                lockboxCamera.gameObject.SetActive(false);
            }

            // Dispose removes this handler again, so each Init needs a matching Dispose.
            lockboxAnimatorProxy.AnimationComplete += OnAnimationComplete;

            // Both renderers stay hidden until their asset arrives. If a def is missing, no load
            // starts and its renderer stays off.
            themeIconSpriteRenderer.enabled = false;
            lockboxRenderer.enabled = false;

            if(lockboxThemeDef != null)
            {
                SetIcon(lockboxThemeDef.SpriteAssetId, ref themeIconAssetLoadProxy, OnThemeIconLoaded);
            }
            else
            {
                logger.Error("Could not load a LockboxThemeDef for lockbox with id '{0}'!", lockboxDef.Id);
            }

            if (lockboxQualityDef != null)
            {
                SetMaterial(lockboxQualityDef.MaterialAssetId, ref qualityMaterialAssetLoadProxy, OnQualityMaterialLoaded);
            }
            else
            {
                logger.Error("Could not load a LockboxQualityDef for lockbox with id '{0}'!", lockboxDef.Id);
            }
        }

        public void Dispose()
        {
            lockboxAnimatorProxy.AnimationComplete -= OnAnimationComplete;

            UnloadAssetLoadProxy(themeIconAssetLoadProxy);
            themeIconSprite = null;

            UnloadAssetLoadProxy(qualityMaterialAssetLoadProxy);
            qualityMaterial = null;

            // ClearAllEvents is called after the handler has been removed, so other subscribers to
            // the proxy are dropped as well.
            lockboxAnimatorProxy.ClearAllEvents();
        }

        public bool HasAnimation(string animationName)
        {
            if(lockboxAnimator != null)
            {
                // Only layer 0 is checked, by the hashed state name, which is the same layer
                // PlayAnimation plays on.
                return lockboxAnimator.HasState(0, Animator.StringToHash(animationName));
            }

            return false;
        }

        public void PlayAnimation(string animationName, System.Action<string> animationEndCallback = null)
        {
            if(lockboxAnimator == null)
            {
                logger.Warn("No animator found for Lockbox");
                return;
            }

            // When the state is missing, nothing happens: the callback is never called and any
            // earlier pending animation is left in place.
            if (HasAnimation(animationName))
            {
                currentAnimation = new AnimationInfo(animationName, animationEndCallback);

                // Play restarts the state at normalized time 0. Update(0) evaluates the animator
                // at once, so the new pose shows in this frame.
                lockboxAnimator.Play(animationName, 0, 0f);
                lockboxAnimator.Update(0);
            }
        }

        /// <summary>
        /// The incoming name is not compared with the stored one. Any completion event fires the
        /// current callback once with the stored name, then clears it, so later events do nothing
        /// until the next PlayAnimation.
        /// </summary>
        public void OnAnimationComplete(string animationName)
        {
            if (currentAnimation != null)
            {
                if (currentAnimation.AnimationEndCallback != null)
                {
                    currentAnimation.AnimationEndCallback(currentAnimation.AnimationName);
                }

                currentAnimation = null;
            }
        }

        private void SetMaterial(string materialAssetId, ref AssetLoadProxy assetLoadProxy, System.Action<AssetLoadProxy> materialLoadedCallback)
        {
            // The field passed by ref is overwritten with the new proxy. This makes
            // OnQualityMaterialLoaded discard any callback from the earlier load.
            UnloadAssetLoadProxy(assetLoadProxy);

            assetLoadProxy = AssetManager.Instance.LoadAssetAsync(materialAssetId, materialLoadedCallback);
        }

        private void OnQualityMaterialLoaded(AssetLoadProxy assetLoadProxy)
        {
            // Drops results of a load that is no longer the current one.
            if (qualityMaterialAssetLoadProxy != assetLoadProxy)
            {
                return;
            }

            if (lockboxRenderer == null)
            {
                return;
            }

            // Only the first asset key is read. Assigning sharedMaterial uses the loaded material
            // directly instead of creating a per-renderer copy.
            qualityMaterial = AssetManager.Instance.Get<Material>(assetLoadProxy.AssetKeys[0]);
            lockboxRenderer.sharedMaterial = qualityMaterial;
            lockboxRenderer.enabled = true;
        }

        private void SetIcon(string iconAssetId, ref AssetLoadProxy assetLoadProxy, System.Action<AssetLoadProxy> iconLoadedCallback)
        {
            UnloadAssetLoadProxy(assetLoadProxy);

            assetLoadProxy = AssetManager.Instance.LoadAssetAsync(iconAssetId, iconLoadedCallback);
        }

        /// <summary>
        /// Returns null when there is no proxy or when the texture is not found under the first
        /// asset key.
        /// </summary>
        private Sprite GetSpriteFromAssetLoadProxy(AssetLoadProxy assetLoadProxy)
        {
            if(assetLoadProxy == null)
            {
                return null;
            }

            Texture thumbnail = AssetManager.Instance.Get<Texture>(assetLoadProxy.AssetKeys[0]);
            if(thumbnail == null)
            {
                return null;
            }

            // The rect covers the whole texture and the pivot is the centre. For example, a
            // 256×128 texture gives Rect(0, 0, 256, 128) with the pivot at (128, 64) in pixels.
            return Sprite.Create(thumbnail as Texture2D, 
                new Rect(0, 0, thumbnail.width, thumbnail.height),
                new Vector2(0.5f, 0.5f));
        }

        private void OnThemeIconLoaded(AssetLoadProxy assetLoadProxy)
        {
            if(themeIconAssetLoadProxy != assetLoadProxy)
            {
                return;
            }

            if(themeIconSpriteRenderer == null)
            {
                return;
            }

            themeIconSprite = GetSpriteFromAssetLoadProxy(assetLoadProxy);
            themeIconSpriteRenderer.sprite = themeIconSprite;
            themeIconSpriteRenderer.enabled = true;
        }

        /// <summary>
        /// Assigning null here changes only the parameter; the caller's field keeps its reference.
        /// For that reason SetIcon and SetMaterial overwrite their field right after calling this.
        /// </summary>
        private void UnloadAssetLoadProxy(AssetLoadProxy assetLoadProxy)
        {
            if(assetLoadProxy != null)
            {
                AssetManager.Instance.UnloadAssets(assetLoadProxy.LoadId);
                assetLoadProxy = null;
            }
        }

        public Transform CachedTransform
        {
            get
            {
                return cachedTransform;
            }
        }

        public Camera Camera
        {
            get
            {
                return lockboxCamera;
            }
        }

        public LockboxDef LockboxDef
        {
            get
            {
                return lockboxDef;
            }
        }

        public LockboxThemeDef LockboxThemeDef
        {
            get
            {
                return lockboxThemeDef;
            }
        }

        public Utils.AnimatorProxy AnimatorProxy
        {
            get
            {
                return lockboxAnimatorProxy;
            }
        }
    }
}
