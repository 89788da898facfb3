/*
 * Loads a texture by asset id through the asset manager and shows it on a UITexture widget. An
 * already cached texture is applied at once. Otherwise the TextureAssetId setter releases any
 * earlier load, shows a loading widget and starts an async load; when it completes, the texture is
 * set, the alpha fades in and IconLoadComplete is raised. A texture assigned from outside through
 * mainTexture marks the widget as manually changed, so setting the same asset id again reloads it.
 * OnDestroy cancels the fade, unloads a pending load and frees the loading widget.
 */
using System;

using Core;
using gs;
using Core.AssetManager;

namespace Talrora.UI
{
    /// <summary>
    /// Texture that loads its texture data at runtime via the asset manager.
    /// </summary>
    public class UIAsyncTexture : UITexture
    {
        public static readonly float TWEEN_ALPHA_SPEED = 0.2f;

        /// <summary>
        /// Starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event EventHandler<TextureLoadCompleteEventArgs> IconLoadComplete = delegate {};

        private string textureAssetId;
        /// <summary>
        /// -1 means no load is outstanding; otherwise it holds the id of the latest load, which
        /// stale completions are compared against.
        /// </summary>
        private int iconLoadId = -1;
        private bool wasAlreadyLoaded;
        private float maxTweenAlpha = 1f;

        private bool mainTextureModifiedManually;

        private LoadingWidget loadingWidget;

        public void SetTextureAssetId(string textureAssetId)
        {
            if (string.IsNullOrEmpty(textureAssetId))
            {
                this.TextureAssetId = null;
            }
            else
            {
                UnityEngine.Texture preloadedTexture;
                // A cached texture is applied directly, skipping the loading widget and the fade.
                bool alreadyLoaded = AssetManager.Instance.TryGet<UnityEngine.Texture>(textureAssetId, out preloadedTexture);
                if (alreadyLoaded)
                {
                    this.textureAssetId = textureAssetId;
                    SetMainTexture_Internal(preloadedTexture);
                }
                else
                {
                    this.TextureAssetId = textureAssetId;
                }
            }
        }

        public float MaxTweenAlpha
        {
            get
            {
                return this.maxTweenAlpha;
            }

            set
            {
                // Clamped into 0 to 1, so 1.5 becomes 1 and -0.2 becomes 0; it is the end value of
                // the fade-in.
                this.maxTweenAlpha = UnityEngine.Mathf.Clamp01(value);
            }
        }

        public string TextureAssetId
        {
            get
            {
                return this.textureAssetId;
            }

            set
            {
                // The same id normally does nothing, but after a manual mainTexture assignment the
                // same id reloads, so the asset replaces the manual texture.
                if ((value != this.textureAssetId) || this.mainTextureModifiedManually)
                {
                    this.textureAssetId = value;
                    if (this.iconLoadId != -1)
                    {
						AssetManager.Instance.UnloadAssets(this.iconLoadId);
						this.iconLoadId = -1;
                    }

                    SetMainTexture_Internal(null);

                    if (!string.IsNullOrEmpty(value))
                    {
                        if (AssetManager.Instance.ManifestHasKey(value))
                        {
                            TryAddLoadingWidget();

                            UnityEngine.Texture unused;
                            // Records whether the asset was already cached before this load, so
                            // IconLoadComplete listeners can tell the two cases apart.
                            this.wasAlreadyLoaded = AssetManager.Instance.TryGet<UnityEngine.Texture>(value, out unused);

                            var assetLoadProxy = AssetManager.Instance.LoadAssetAsync(value, this.OnTextureLoadComplete);
                            this.iconLoadId = assetLoadProxy.LoadId;
                        }
                        else
                        {
                            // Ids not in the manifest are logged and cleared, leaving the texture
                            // empty.
                            logger.Warn("AssetId: {0} is not defined", this.textureAssetId);
                            this.textureAssetId = null;
                        }
                    }
                }
            }
        }

        private void TryAddLoadingWidget()
        {
            if (this.loadingWidget != null)
            {
                return;
            }

            this.loadingWidget = LoadingWidget.GetAndSetParent(this);
        }

        private void TryRemoveLoadingWidget()
        {
            if (this.loadingWidget != null)
            {
                LoadingWidget.Free(this.loadingWidget);
                this.loadingWidget = null;
            }
        }

        public override UnityEngine.Texture mainTexture
        {
            get
            {
                return base.mainTexture;
            }

            set
            {
                TryRemoveLoadingWidget();
                // Outside assignments come through here and set the flag; internal ones go through
                // SetMainTexture_Internal, which clears it.
                this.mainTextureModifiedManually = true;
                base.mainTexture = value;
            }
        }

        private void OnTextureLoadComplete(AssetLoadProxy loadProxy)
        {
            // Ignores completions from loads that were replaced or unloaded after they started.
            if (loadProxy.LoadId != this.iconLoadId)
            {
                return;
            }

            // Unity's overloaded equality makes this true once the component is destroyed, and in
            // that case the load is released instead of applied.
            if (this == null)
            {
                AssetManager.Instance.UnloadAssets(this.iconLoadId);
                this.iconLoadId = -1;
                return;
            }

            this.SetMainTexture_Internal(AssetManager.Instance.Get<UnityEngine.Texture>(this.textureAssetId));
            LeanTween.value(this.gameObject, 0f, this.maxTweenAlpha, TWEEN_ALPHA_SPEED).setOnUpdate(this.UpdateAlpha);
            this.IconLoadComplete(this, new TextureLoadCompleteEventArgs(this.wasAlreadyLoaded));

            TryRemoveLoadingWidget();
        }

        private void UpdateAlpha(float value)
        {
            this.alpha = value;
        }

        private void CancelTween()
        {
            LeanTween.cancel(this.gameObject);
        }

        protected override void Awake()
        {
            base.Awake();
            if (this.mainTexture != null)
            {
                // A texture assigned in the editor adopts its name as the asset id, so later
                // assigning that same id through TextureAssetId does nothing.
                this.textureAssetId = this.mainTexture.name;
            }
        }

        private void OnDestroy()
        {
            this.CancelTween();
            if (this.iconLoadId != -1)
            {
				AssetManager.Instance.UnloadAssets(this.iconLoadId);
				this.iconLoadId = -1;
            }

            TryRemoveLoadingWidget();
        }

        private void SetMainTexture_Internal(UnityEngine.Texture texture)
        {
            mainTextureModifiedManually = false;
            base.mainTexture = texture;
        }

        private static readonly gs.log.Logger logger = LoggerFactory.GetLogger<UIAsyncTexture>();
    }
}
