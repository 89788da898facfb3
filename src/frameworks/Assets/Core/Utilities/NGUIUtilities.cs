/*
 * Scroll view helpers for NGUI. CenterOnChild moves a scroll view's content so that a target
 * transform sits at the panel centre, either instantly or with a spring animation.
 * ScrollerContentsExceedBounds, which it uses as a guard, reports whether the content is larger
 * than the clip area along a scrollable axis.
 */
using UnityEngine;

namespace Core
{
    public static class NGUIUtilities
    {
        /// <summary>
        /// Centers the scrollview on its target child by scrolling into view the distance between the
        /// target child location and the panel center. This version uses uiScrollView.currentMomentum
        /// to move the content bounds into position.
        /// </summary>
        public static void CenterOnChild(UIScrollView scrollView, Transform target, bool constrainToPanel = false, bool immediate = false, float springStrength = 8f, SpringPanel.OnFinished finishedCallback = null, bool onlyCenterIfScrollable = true)
        {
            // By default nothing happens when the content already fits; a null scroll view also
            // returns here because the check reports false.
            if (onlyCenterIfScrollable && !ScrollerContentsExceedBounds(scrollView))
                return;

            if (scrollView != null && scrollView.panel != null)
            {
                Vector3[] corners = scrollView.panel.worldCorners;
                // The midpoint of world corners 0 and 2 is used as the panel centre.
                Vector3 screenCenter = (corners[2] + corners[0]) * 0.5f;

                Transform contentTransform = scrollView.panel.cachedTransform;

                // Both points are converted into the panel's local space so their difference is in
                // the same units as the content's localPosition.
                Vector3 controlPoint = contentTransform.InverseTransformPoint(target.position);
                Vector3 panelCenter = contentTransform.InverseTransformPoint(screenCenter);

                Vector3 differenceToTaget = controlPoint - panelCenter;

                // Axes the scroll view cannot move along are zeroed so centering never shifts
                // content on a locked axis; z is always dropped.
                if (!scrollView.canMoveHorizontally) differenceToTaget.x = 0f;
                if (!scrollView.canMoveVertically) differenceToTaget.y = 0f;
                differenceToTaget.z = 0f;

                if (constrainToPanel)
                {
                    UnityEngine.Bounds bounds = scrollView.bounds;
                    // The bounds are shifted by the planned move and the panel reports how far
                    // they would overshoot its clip area; subtracting that offset stops the
                    // content short of its edges.
                    bounds.center -= differenceToTaget;

                    Vector3 offset = scrollView.panel.CalculateConstrainOffset(bounds.min, bounds.max);
                    differenceToTaget -= offset;
                }

                if (immediate)
                {
                    SpringPanel springPanel = scrollView.panel.cachedGameObject.GetComponent<SpringPanel>();
                    // A running spring would keep pulling the content toward its old target, so it
                    // is disabled before the jump.
                    if (springPanel != null && springPanel.enabled)
                    {
                        springPanel.enabled = false;
                    }

                    Vector3 contentBeforeAdjusting = contentTransform.localPosition;

                    contentTransform.localPosition = contentBeforeAdjusting - differenceToTaget;

                    // The clip offset moves opposite to the content so the visible window stays in
                    // place on screen while the content scrolls under it.
                    Vector3 offset = contentTransform.localPosition - contentBeforeAdjusting;
                    Vector2 clipOffset = scrollView.panel.clipOffset;

                    clipOffset.x -= offset.x;
                    clipOffset.y -= offset.y;

                    scrollView.panel.clipOffset = clipOffset;
                }
                else
                {
                    // finishedCallback is assigned to the spring's onFinished, so passing null
                    // leaves it with no callback.
                    SpringPanel.Begin(scrollView.panel.cachedGameObject, contentTransform.localPosition - differenceToTaget, springStrength).onFinished = finishedCallback;
                }
            }
        }

        public static bool ScrollerContentsExceedBounds(UIScrollView uiScrollView)
        {
            if (uiScrollView == null) return false;

            UIPanel panel = uiScrollView.panel;
            if (uiScrollView.panel == null)
            {
                panel = uiScrollView.GetComponent<UIPanel>();
            }

            if (panel == null) return false;

            // The clip region is used as a centre in x,y and a full size in z,w; halving z and w
            // gives half-extents, and a zero size falls back to the screen width or height.
            Vector4 clipRegion = panel.finalClipRegion;
            UnityEngine.Bounds bounds = uiScrollView.bounds;
            float hw = clipRegion.z == 0f ? Screen.width : clipRegion.z * 0.5f;
            float hh = clipRegion.w == 0f ? Screen.height : clipRegion.w * 0.5f;

            // Example: centre x 0 and width 400 give edges at -200 and 200, so content whose
            // bounds start at -250 exceeds them and returns true. Only the scrollable axes are
            // checked.
            if (uiScrollView.canMoveHorizontally)
            {
                if (bounds.min.x < clipRegion.x - hw) return true;
                if (bounds.max.x > clipRegion.x + hw) return true;
            }

            if (uiScrollView.canMoveVertically)
            {
                if (bounds.min.y < clipRegion.y - hh) return true;
                if (bounds.max.y > clipRegion.y + hh) return true;
            }
            return false;
        }
    }
}
