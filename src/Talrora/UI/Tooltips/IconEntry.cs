/*
 * One icon cell in a tooltip grid. Init finds the child UITexture named Icon. LoadIcon disposes
 * any previous async loader before starting one that targets that texture, and Dispose releases
 * the loader and clears the texture.
 */
namespace Talrora.UI.Tooltips
{
    using Core;
    using UnityEngine;

    public class IconEntry : MonoBehaviour
    {
        private UITexture iconUITexture;
        private Transform cachedTransform;
        private AsyncIcon asyncIcon;

        public void Init()
        {
            this.cachedTransform = base.transform;
            this.iconUITexture = GameObjectUtils.FindChildComponent<UITexture>(this.cachedTransform, "Icon");
        }

        /// <summary>
        /// Init must run first; otherwise the loader gets a null texture.
        /// </summary>
        public void LoadIcon(string iconAssetId)
        {
            this.Dispose();
            this.asyncIcon = new AsyncIcon();
            this.asyncIcon.Icon = this.iconUITexture;
            this.asyncIcon.IconAssetId = iconAssetId;
        }

        public void Dispose()
        {
            if (this.asyncIcon != null)
            {
                this.asyncIcon.Dispose();
            }
            this.asyncIcon = null;
            if (this.iconUITexture != null)
            {
                this.iconUITexture.mainTexture = null;
            }
        }
    }
}
