/*
 * Snapshots and restores a UILayout's enabled flag, arrangement, layout mode, border and padding.
 */
using System;
using UnityEngine;

namespace Talrora.UI.State
{
    [Serializable]
    public class UIStateDataUILayout : UIStateData
    {
        /// <summary>
        /// enabled lets a state switch the layout component off or on together with its settings.
        /// </summary>
        [SerializeField] private bool enabled;
        [SerializeField] private UILayout.Arrangement arrangement;
        /// <summary>
        /// layoutMode uses the UIWidget.Pivot type, as the component's own property does.
        /// </summary>
        [SerializeField] private UIWidget.Pivot layoutMode;
        [SerializeField] private Vector2 border;
        [SerializeField] private float padding;

        public override Type ComponentType
        {
            get
            {
                return typeof(UILayout);
            }
        }

        public override void StoreStateData(GameObject targetObject)
        {
            UILayout target     = targetObject.GetComponent<UILayout>();

            enabled             = target.enabled;
            arrangement         = target.arrangement;
            layoutMode          = target.layoutMode;
            border              = target.border;
            padding             = target.padding;
        }

        public override void ApplyStateData(GameObject targetObject)
        {
            // Looked up on each apply; the object must carry a UILayout, as the one stored from
            // did.
            UILayout target = targetObject.GetComponent<UILayout>();

            target.enabled      = enabled;
            target.arrangement  = arrangement;
            target.layoutMode   = layoutMode;
            target.border       = border;
            target.padding      = padding;
        }
    }
}
