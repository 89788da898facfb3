/*
 * Base for tooltips anchored to a target transform and placed on a chosen side of it inside the
 * overlay panel. Init stores the data and lets the subclass validate and cache it. It then finds
 * the widget and overlay panel, collapses the scale to zero, sets the nose state to the show side
 * and positions once. Show restores full scale at end of frame and raises TooltipShownEvent.
 * LateUpdate repositions every frame so the tooltip follows its target, and Hide raises
 * TooltipHiddenEvent and then disposes.
 */
namespace Talrora.UI.Tooltips
{
    using Core;
    using Talrora.GameStates;
    using Talrora.Managers;
    using Talrora.UI.State;
    using System;
    using UnityEngine;

    [RequireComponent(typeof(UIWidget))]
    public abstract class BaseTooltip : MonoBehaviour
    {
        [SerializeField]
        protected UIStateController noseUIStateController;
        protected Transform cachedTransform;
        protected Transform targetTransform;
        protected UIWidget widget;
        protected UIPanel overlayContainerPanel;
        protected TooltipManager.TooltipShowSide showSide;
        /// <summary>
        /// Keyed inputs; subclasses read their own keys in ValidateAndCacheData on top of
        /// targetTransform and showSide.
        /// </summary>
        protected PropertyContainer data;
        public Action TooltipShownEvent;
        public Action TooltipHiddenEvent;

        protected BaseTooltip()
        {
        }

        public virtual bool Init(PropertyContainer data)
        {
            this.data = data;
            this.cachedTransform = base.transform;
            // Validation runs before the widget and panel lookups, so subclass validation cannot
            // rely on them.
            if (!this.ValidateAndCacheData())
            {
                return false;
            }
            this.widget = base.GetComponent<UIWidget>();
            if (this.widget == null)
            {
                return false;
            }
            this.overlayContainerPanel = TalroraGameStateController.Instance.OverlayContainer.GetComponent<UIPanel>();
            // Zero scale keeps the tooltip invisible while it is filled and positioned;
            // ShowInternal restores it.
            base.transform.localScale = Vector3.zero;
            if (this.noseUIStateController != null)
            {
                // The nose controller's state names must match the show side enum names, such as
                // TOP or LEFT.
                this.noseUIStateController.ChangeState(this.showSide.ToString());
            }
            this.UpdatePosition();
            return true;
        }

        public virtual void Preshow()
        {
        }

        public virtual void Show()
        {
            // Deferred to end of frame, after that frame's LateUpdate has positioned the tooltip.
            DelayedCallController.WaitForEndOfFrame(new Action(this.ShowInternal));
        }

        private void ShowInternal()
        {
            base.transform.localScale = Vector3.one;
            this.OnShowComplete();
        }

        public void LateUpdate()
        {
            this.UpdatePosition();
        }

        public virtual void Hide()
        {
            this.OnHideComplete();
        }

        public virtual void Dispose()
        {
            this.TooltipShownEvent = null;
            this.TooltipHiddenEvent = null;
            // Cancels a show still waiting for end of frame, so a disposed tooltip does not return
            // to full scale.
            DelayedCallController.CancelCall(new Action(this.ShowInternal));
        }

        protected virtual bool ValidateAndCacheData()
        {
            if (this.data == null)
            {
                return false;
            }
            // A missing or null target rejects the tooltip, since UpdatePosition measures it every
            // frame.
            if (!this.data.TryGet<Transform>("targetTransform", out this.targetTransform) || (this.targetTransform == null))
            {
                return false;
            }
            PropertyContainer.Property property = this.data.GetProperty("showSide");
            if (property == null)
            {
                return false;
            }
            // The property value must unbox as int to convert to the show side.
            this.showSide = (TooltipManager.TooltipShowSide)((int)property.Value);
            return true;
        }

        public virtual void UpdatePosition()
        {
            // Works in world space: both bounds are absolute widget bounds, and the result is
            // written to position.
            Bounds bounds = NGUIMath.CalculateAbsoluteWidgetBounds(this.CachedTransform);
            Bounds targetBounds = NGUIMath.CalculateAbsoluteWidgetBounds(this.targetTransform);
            Vector3 center = targetBounds.center;
            // With a top pivot the position is the tooltip's top edge, so raising it by half the
            // height centres the tooltip's body on the target.
            if (this.Widget.pivot == UIWidget.Pivot.Top)
            {
                center.y += bounds.extents.y;
            }
            switch (this.showSide)
            {
                case TooltipManager.TooltipShowSide.TOP:
                    // Offsets by both half-sizes so the edges touch; a target half-height of 0.2
                    // and a tooltip half-height of 0.3 lift the centre by 0.5.
                    center.y += targetBounds.extents.y + bounds.extents.y;
                    break;

                case TooltipManager.TooltipShowSide.BOTTOM:
                    center.y -= targetBounds.extents.y + bounds.extents.y;
                    break;

                case TooltipManager.TooltipShowSide.LEFT:
                    center.x -= targetBounds.extents.x + bounds.extents.x;
                    break;

                case TooltipManager.TooltipShowSide.RIGHT:
                    center.x += targetBounds.extents.x + bounds.extents.x;
                    break;
            }
            // NGUI panel corners run bottom-left, top-left, top-right, bottom-right, so index 0
            // gives the bottom and left limits, 1 the top and 3 the right.
            Vector3[] worldCorners = this.overlayContainerPanel.worldCorners;
            // With a top pivot the position is the top edge and the bottom lies a full height
            // below it; otherwise the position is the centre.
            float topEdge = (this.widget.pivot == UIWidget.Pivot.Top) ? center.y : (center.y + bounds.extents.y);
            float bottomEdge = (this.widget.pivot == UIWidget.Pivot.Top) ? (center.y - (bounds.extents.y * 2f)) : (center.y - bounds.extents.y);
            float leftEdge = center.x - bounds.extents.x;
            float rightEdge = center.x + bounds.extents.x;
            // Clamps inside the panel, checking top before bottom and left before right. A tooltip
            // larger than the panel keeps only its top or left edge inside.
            if (topEdge > worldCorners[1].y)
            {
                center.y -= topEdge - worldCorners[1].y;
            }
            else if (bottomEdge < worldCorners[0].y)
            {
                center.y += worldCorners[0].y - bottomEdge;
            }
            if (leftEdge < worldCorners[0].x)
            {
                center.x += worldCorners[0].x - leftEdge;
            }
            else if (rightEdge > worldCorners[3].x)
            {
                center.x -= rightEdge - worldCorners[3].x;
            }
            this.cachedTransform.position = center;
        }

        private void OnShowComplete()
        {
            if (this.TooltipShownEvent != null)
            {
                this.TooltipShownEvent();
            }
        }

        private void OnHideComplete()
        {
            if (this.TooltipHiddenEvent != null)
            {
                this.TooltipHiddenEvent();
            }
            // Hide always ends with Dispose, after the hidden listeners run.
            this.Dispose();
        }

        public Transform CachedTransform
        {
            get
            {
                return this.cachedTransform;
            }
        }

        public UIWidget Widget
        {
            get
            {
                return this.widget;
            }
        }

        public Transform TargetTransform
        {
            get
            {
                return this.targetTransform;
            }
            set
            {
                this.targetTransform = value;
            }
        }
    }
}
