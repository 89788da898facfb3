/*
 * Snapshots an NGUI widget's alpha, pivot, size, depth and color, plus each side's anchor target
 * with its relative and absolute offsets. Apply restores the anchor targets and pivot first. For
 * each axis it then either sets the stored size directly when the axis has no anchors, or applies
 * that axis's offsets and refreshes the anchors, setting the stored size again only when just one
 * side is anchored. Alpha, depth and color come last.
 */
using System;
using UnityEngine;

namespace Talrora.UI.State
{
    [Serializable]
    public class UIStateDataUIWidget : UIStateData
    {
        // Widget
        [SerializeField] private float alpha;
        [SerializeField] private UIWidget.Pivot pivot;
        [SerializeField] private int width;
        [SerializeField] private int height;
        [SerializeField] private int depth;
        [SerializeField] private Color color;

        // Anchors
        [SerializeField] private Transform leftAnchor;
        /// <summary>
        /// Anchor targets are Transform references, and null means that side was unanchored; each
        /// side also keeps its relative factor and absolute offset.
        /// </summary>
        [SerializeField] private float leftRelative;
        [SerializeField] private int leftAbsolute;

        [SerializeField] private Transform rightAnchor;
        [SerializeField] private float rightRelative;
        [SerializeField] private int rightAbsolute;

        [SerializeField] private Transform bottomAnchor;
        [SerializeField] private float bottomRelative;
        [SerializeField] private int bottomAbsolute;

        [SerializeField] private Transform topAnchor;
        [SerializeField] private float topRelative;
        [SerializeField] private int topAbsolute;

        public override Type ComponentType
        {
            get
            {
                return typeof(UIWidget);
            }
        }

        public override void StoreStateData(GameObject targetObject)
        {
            UIWidget target = targetObject.GetComponent<UIWidget>();
            alpha           = target.alpha;
            pivot           = target.pivot;
            width           = target.width;
            height          = target.height;
            depth           = target.depth;
            color           = target.color;

            leftAnchor      = target.leftAnchor.target;
            rightAnchor     = target.rightAnchor.target;
            bottomAnchor    = target.bottomAnchor.target;
            topAnchor       = target.topAnchor.target;

            leftRelative    = target.leftAnchor.relative;
            leftAbsolute    = target.leftAnchor.absolute;

            rightRelative   = target.rightAnchor.relative;
            rightAbsolute   = target.rightAnchor.absolute;

            bottomRelative  = target.bottomAnchor.relative;
            bottomAbsolute  = target.bottomAnchor.absolute;

            topRelative     = target.topAnchor.relative;
            topAbsolute     = target.topAnchor.absolute;
        }

        public override void ApplyStateData(GameObject targetObject)
        {
            UIWidget target             = targetObject.GetComponent<UIWidget>();

            // setup the anchor targets first so we can safely set the other anchor parameters after
            target.leftAnchor.target    = leftAnchor;
            target.rightAnchor.target   = rightAnchor;
            target.bottomAnchor.target  = bottomAnchor;
            target.topAnchor.target     = topAnchor;

            // Pivot is restored before the widths, heights and anchor refreshes below.
            target.pivot                = pivot;

            // An axis counts as anchored when either of its two sides has a target, judged from
            // the targets just assigned.
            bool hasAnyXAnchors         = target.leftAnchor.target != null || target.rightAnchor.target != null;
            bool hasAnyYAnchors         = target.bottomAnchor.target != null || target.topAnchor.target != null;

            // Example: with no left or right target, a stored width of 200 is set directly and the
            // horizontal offsets are left as they are.
            if (!hasAnyXAnchors)
            {
                target.width              = width;
            }
            else
            {
                // Both sides' offsets are written even if one side has no target; UpdateAnchors
                // then recomputes the rectangle from them.
                ApplyXAnchors(target);
                target.UpdateAnchors();

                // With only the left side anchored, the anchor places one edge and the stored
                // width restores the other. With both sides anchored, the anchors alone give the
                // size.
                if (target.leftAnchor.target == null || target.rightAnchor.target == null)
                {
                    target.width            = width;
                }
            }

            if (!hasAnyYAnchors)
            {
                target.height             = height;
            }
            else
            {
                // Same rules as the horizontal axis, using bottom and top.
                ApplyYAnchors(target);
                target.UpdateAnchors();
                if (target.bottomAnchor.target == null || target.topAnchor.target == null)
                {
                    target.height           = height;
                }
            }

            // set remaining values
            target.alpha    = alpha;
            target.depth    = depth;
            target.color    = color;
        }

        /// <summary>
        /// Writes offsets only, never targets; ApplyStateData sets the targets before calling this.
        /// </summary>
        private void ApplyXAnchors(UIWidget widget)
        {
            widget.leftAnchor.relative      = leftRelative;
            widget.leftAnchor.absolute      = leftAbsolute;

            widget.rightAnchor.relative     = rightRelative;
            widget.rightAnchor.absolute     = rightAbsolute;
        }

        private void ApplyYAnchors(UIWidget widget)
        {
            widget.bottomAnchor.relative    = bottomRelative;
            widget.bottomAnchor.absolute    = bottomAbsolute;

            widget.topAnchor.relative       = topRelative;
            widget.topAnchor.absolute       = topAbsolute;
        }
    }
}
