using System.Collections.Generic;
using Core.AssetManager;
using UnityEngine;

namespace Talrora.UI
{
    /// <summary>
    /// The "loading" indicator shown over a UIAsyncTexture while its texture loads. Widgets are pooled:
    /// GetAndSetParent takes one (made from the asset ASSET_ID when the manifest has it) and puts it on the
    /// texture, Free hides it and gives it back.
    /// </summary>
    public class LoadingWidget : MonoBehaviour
    {
        public const string ASSET_ID = "LoadingWidget";

        private static readonly Stack<LoadingWidget> pool = new Stack<LoadingWidget>();

        public static LoadingWidget GetAndSetParent(UIAsyncTexture texture)
        {
            LoadingWidget widget = null;

            while (widget == null && pool.Count > 0)
            {
                widget = pool.Pop();
            }

            if (widget == null)
            {
                GameObject widgetObject;
                if (!AssetManager.Instance.HasAsset(ASSET_ID) || !AssetManager.Instance.TryInstantiate(ASSET_ID, out widgetObject))
                {
                    widgetObject = new GameObject(ASSET_ID);
                }

                widget = widgetObject.GetComponent<LoadingWidget>();
                if (widget == null)
                {
                    widget = widgetObject.AddComponent<LoadingWidget>();
                }
            }

            Transform widgetTransform = widget.transform;
            widgetTransform.SetParent(texture.transform, false);
            widgetTransform.localPosition = Vector3.zero;
            widget.gameObject.layer = texture.gameObject.layer;
            widget.gameObject.SetActive(true);

            return widget;
        }

        public static void Free(LoadingWidget widget)
        {
            if (widget == null)
            {
                return;
            }

            widget.gameObject.SetActive(false);
            widget.transform.SetParent(null, false);
            pool.Push(widget);
        }
    }
}
