/*
 * Centres an item in an NGUI scroll view's panel. It measures the item's offset from the panel
 * centre and moves the view by the opposite amount, only along the axes the view can scroll.
 */
using UnityEngine;

namespace Talrora.Utils
{
    public static class UIScrollViewUtils
    {
        /// <summary>Scrolls the NGUI scroll view so that <paramref name="item"/> sits at the centre of its panel.</summary>
        public static void CenterScrollViewOnItem(UIScrollView scrollView, Transform item)
        {
            if (scrollView == null || item == null)
            {
                return;
            }

            UIPanel panel = scrollView.panel;
            Vector3[] corners = panel.worldCorners;
            Vector3 panelCenter = (corners[0] + corners[2]) * 0.5f;
            Transform panelTransform = panel.transform;

            // Example: an item at local (120, 40) with the centre at (0, 0) gives an offset of
            // (120, 40), so the view moves by (-120, -40), or by (-120, 0) if it cannot scroll
            // vertically.
            Vector3 offset = panelTransform.InverseTransformPoint(item.position) - panelTransform.InverseTransformPoint(panelCenter);

            if (!scrollView.canMoveHorizontally)
            {
                offset.x = 0f;
            }

            if (!scrollView.canMoveVertically)
            {
                offset.y = 0f;
            }

            offset.z = 0f;
            scrollView.MoveRelative(-offset);
        }
    }
}
