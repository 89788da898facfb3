/*
 * Snapshots and restores a SpriteRenderer's enabled flag, sprite, tint color, flips and sorting.
 * It is matched only when a component of exactly the SpriteRenderer type is present.
 */
using System;
using UnityEngine;

namespace Talrora.UI.State
{
    [Serializable]
    public class UIStateDataSpriteRenderer : UIStateData
    {
        [SerializeField] private bool mEnabled;
        /// <summary>
        /// The sprite is kept as a reference, so restoring brings back the same sprite object, not
        /// a copy.
        /// </summary>
        [SerializeField] private Sprite mSprite;
        [SerializeField] private Color mColor;
        [SerializeField] private bool mFlipX;
        [SerializeField] private bool mFlipY;
        [SerializeField] private string mSortingLayerName;
        /// <summary>
        /// Holds the renderer's sortingOrder, the order within the layer named by
        /// mSortingLayerName.
        /// </summary>
        [SerializeField] private int mSortingLayerOrder;

        public override Type ComponentType
        {
            get
            {
                return typeof(SpriteRenderer);
            }
        }

        public override void StoreStateData(GameObject targetObject)
        {
            SpriteRenderer target = targetObject.GetComponent<SpriteRenderer>();

            mEnabled            = target.enabled;
            mSprite             = target.sprite;
            mColor              = target.color;
            mFlipX              = target.flipX;
            mFlipY              = target.flipY;
            mSortingLayerName   = target.sortingLayerName;
            mSortingLayerOrder  = target.sortingOrder;
        }

        public override void ApplyStateData(GameObject targetObject)
        {
            SpriteRenderer target       = targetObject.GetComponent<SpriteRenderer>();

            // enabled is restored along with the visuals, so a state stored while the renderer was
            // off turns it off again.
            target.enabled              = mEnabled;
            target.sprite               = mSprite;       
            target.color                = mColor;
            target.flipX                = mFlipX;
            target.flipY                = mFlipY;
            // The sorting layer is restored by name and resolved against the project's sorting
            // layers when assigned.
            target.sortingLayerName     = mSortingLayerName;
            target.sortingOrder         = mSortingLayerOrder;
        }
    }
}
