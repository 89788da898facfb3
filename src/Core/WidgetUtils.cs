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
