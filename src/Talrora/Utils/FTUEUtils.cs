/*
 * Static helpers for FTUE UI. They instantiate the FTUEHandWidget prefab through AssetManager,
 * attach it under a parent and optionally fill it with an icon or a child widget. They also build
 * a sized UI2DSprite from a texture and convert points into a UI transform's local space.
 */
using Core;
using Core.AssetManager;
using Core.Logging;
using Talrora.GameStates.World;
using Talrora.Managers;
using UnityEngine;

namespace Talrora.Utils
{
    public static class FTUEUtils
    {
        public static FTUEHandWidget CreateFTUEHandWidget(Transform parentTransform, int baseDepth, float alpha)
        {
            FTUEHandWidget ftueHandWidget = AssetManager.Instance.Instantiate<GameObject>("FTUEHandWidget").GetComponent<FTUEHandWidget>();
            // worldPositionStays is false, so the widget keeps its prefab-local values under the
            // new parent before its position is zeroed onto the parent's origin.
            ftueHandWidget.transform.SetParent(parentTransform, false);
            ftueHandWidget.transform.localPosition = Vector3.zero;
            ftueHandWidget.BaseDepth = baseDepth;
            ftueHandWidget.Alpha = alpha;
            return ftueHandWidget;
        }

        /// <summary>
        /// Icon size is passed to SetIcon as -1 and applied to IconContainer afterwards; a negative
        /// iconWidth or iconHeight leaves that dimension unchanged, and a null or empty iconAssetId
        /// sets no icon.
        /// </summary>
        public static FTUEHandWidget CreateFTUEHandWidget(Transform parentTransform, int baseDepth, string iconAssetId, float alpha, int iconWidth = -1, int iconHeight = -1)
        {
            FTUEHandWidget ftueHandWidget = CreateFTUEHandWidget(parentTransform, baseDepth, alpha);

            if (!string.IsNullOrEmpty(iconAssetId))
            {
                ftueHandWidget.SetIcon(iconAssetId, -1, -1);
            }

            if (iconWidth >= 0)
            {
                ftueHandWidget.IconContainer.width = iconWidth;
            }

            if (iconHeight >= 0)
            {
                ftueHandWidget.IconContainer.height = iconHeight;
            }

            return ftueHandWidget;
        }

        public static FTUEHandWidget CreateFTUEHandWidget(Transform parentTransform, int baseDepth, UIWidget childUIWidget, float alpha, int widgetWidth = -1, int widgetHeight = -1)
        {
            FTUEHandWidget ftueHandWidget = CreateFTUEHandWidget(parentTransform, baseDepth, alpha);

            if (childUIWidget != null)
            {
                ftueHandWidget.InsertChildWidget(childUIWidget, widgetWidth, widgetHeight, -1);
            }

            return ftueHandWidget;
        }

        /// <summary>
        /// Creates an unparented GameObject named after the texture, with a sprite covering the
        /// whole texture, its pivot at the centre and the widget size equal to the texture's pixel
        /// size.
        /// </summary>
        public static UI2DSprite CreateUI2DSprite(Texture texture)
        {
            UI2DSprite newSprite = new GameObject(texture.name).AddComponent<UI2DSprite>();
            newSprite.sprite2D = Sprite.Create(texture as Texture2D, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            newSprite.width = texture.width;
            newSprite.height = texture.height;
            return newSprite;
        }

        /// <summary>
        /// A world-space point is mapped through the active world camera, and any other point is
        /// treated as UI-camera space. Z is zeroed so the result lies flat on the UI plane.
        /// </summary>
        public static Vector3 GetRelativeUIPoint(Transform relativeToTransform, Vector3 point, bool pointInWorldSpace)
        {
            Vector3 localPosition = NGUIMath.WorldToLocalPoint(point, pointInWorldSpace ? CameraManager.ActiveCamera.Camera : TalroraUICamera.ActiveInstance, TalroraUICamera.ActiveInstance, relativeToTransform);
            localPosition.z = 0;
            return localPosition;
        }
    }
}
