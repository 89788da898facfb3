/*
 * Turns press input on a UI object into tooltip requests. Depending on UseLongPressDelay, either a
 * long press or a plain press-down raises ShowTooltipEvent with this object. A release, a drag out
 * or disabling the object hides whatever tooltip TooltipManager is showing.
 */
using UnityEngine;
using System;
using Talrora.Managers;

namespace Talrora.UI.Tooltips
{
    public class TooltipReceiver : MonoBehaviour
    {
        public Action<GameObject> ShowTooltipEvent;
        public bool UseLongPressDelay;
        public bool HideOnDragOut = true;
        public bool TweenOut = true;

        public void Init()
        {

        }

        public void Dispose()
        {
            // Once the subscriber is dropped, later presses show nothing.
            ShowTooltipEvent = null;
        }

        // Long press event
        public void OnLongPress()
        {
            if (ShowTooltipEvent != null && UseLongPressDelay)
            {
                ShowTooltipEvent(this.gameObject);
            }
        }

        // Drag out event - hide the tooltip we are showing
        public void OnDragOut()
        {
            // If HideOnDragOut is false, dragging off leaves the tooltip up until the press is
            // released.
            if (TooltipManager.IsTooltipShowing () && HideOnDragOut)
            {
                TooltipManager.HideTooltip ();
            }
        }

        // Non-long press event
        public void OnPress(bool isDown)
        {
            // A release hides any showing tooltip in both modes.
            if (isDown && !UseLongPressDelay)
            {
                if (ShowTooltipEvent != null)
                {
                    ShowTooltipEvent(this.gameObject);
                }
            }
            else if (!isDown && TooltipManager.IsTooltipShowing())
            {
                TooltipManager.HideTooltip();
            }
        }

        void OnDisable()
        {
            if (TooltipManager.IsTooltipShowing ())
            {
                TooltipManager.HideTooltip ();
            }
        }
    }
}
