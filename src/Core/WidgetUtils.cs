using UnityEngine;

namespace Core
{
    /// <summary>Helpers for NGUI widgets.</summary>
    public static class WidgetUtils
    {
        /// <summary>The widget's four world corners scaled by <paramref name="scale"/> about the widget's centre.</summary>
        public static Vector3[] ScaledWorldCorners(UIWidget widget, float scale)
        {
            Vector3[] corners = widget.worldCorners;
            Vector3 center = (corners[0] + corners[2]) * 0.5f;
            Vector3[] scaled = new Vector3[corners.Length];

            for (int i = 0; i < corners.Length; i++)
            {
                scaled[i] = center + (corners[i] - center) * scale;
            }

            return scaled;
        }

        /// <summary>
        /// Sets the camera's viewport rect to the screen area the widget covers, as seen by the UI camera
        /// that draws the widget's layer, so the camera renders inside the widget.
        /// </summary>
        public static void SetCameraViewportToWidgetBounds(UIWidget widget, Camera camera)
        {
            if (widget == null || camera == null)
            {
                return;
            }

            Camera uiCamera = NGUITools.FindCameraForLayer(widget.gameObject.layer);
            if (uiCamera == null)
            {
                return;
            }

            Vector3[] corners = widget.worldCorners;
            Vector3 min = uiCamera.WorldToViewportPoint(corners[0]);
            Vector3 max = min;

            for (int i = 1; i < corners.Length; i++)
            {
                Vector3 point = uiCamera.WorldToViewportPoint(corners[i]);
                min = Vector3.Min(min, point);
                max = Vector3.Max(max, point);
            }

            camera.rect = new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
        }

        /// <summary>
        /// Makes the label's widget follow the size of its text: in width and height, or in height only
        /// (NGUI resizes a label to its printed text per its overflow method).
        /// </summary>
        public static void SizeLabelWidgetToText(ref UILabel label, bool resizeWidth, bool resizeHeight)
        {
            if (label == null)
            {
                return;
            }

            if (resizeWidth)
            {
                label.overflowMethod = UILabel.Overflow.ResizeFreely;
            }
            else if (resizeHeight)
            {
                label.overflowMethod = UILabel.Overflow.ResizeHeight;
            }
        }
    }
}
