using System;

using TMPro;

using UnityEngine;

namespace Talrora.UI.State
{
    /// <summary>
    /// Captures TextContainer layout: pivot, anchor position, rect and margins.
    /// </summary>
    [Serializable]
    public class UIStateDataTextContainer : UIStateData
    {
        [SerializeField] private Vector2 pivot;                // Determines the pivot point position of the Text Container.
        [SerializeField] private TextContainerAnchors anchorPosition; // Determines the anchor position of the Text Container.
        [SerializeField] private Rect rect;                    // The Rectangle defining the area that the text should be contained within.
        [SerializeField] private Vector4 margins;                // The left, bottom, right, and top margins of the text container

        public override Type ComponentType
        {
            get
            {
                return typeof(TextContainer);
            }
        }

        public override void StoreStateData(GameObject targetObject)
        {
            TextContainer target = targetObject.GetComponent<TextContainer>();

            pivot           = target.pivot;
            anchorPosition  = target.anchorPosition;
            rect            = target.rect;
            margins         = target.margins;
        }

        /// <summary>
        /// Assumes the object still has a TextContainer. GetComponent returns null otherwise and
        /// the first assignment throws.
        /// </summary>
        public override void ApplyStateData(GameObject targetObject)
        {
            TextContainer target    = targetObject.GetComponent<TextContainer>();

            target.pivot            = pivot;
            target.anchorPosition   = anchorPosition;
            target.rect             = rect;
            target.margins          = margins;
        }
    }
}
