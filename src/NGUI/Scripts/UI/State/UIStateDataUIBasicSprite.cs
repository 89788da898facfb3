/*
 * Adds sliced, filled, flipped and gradient sprite settings on top of the widget snapshot. Store
 * and apply both run the widget base first and then copy the sprite fields, and apply ends with an
 * anchor reset. Subclasses replace ComponentType, so their type, not this one, decides whether a
 * snapshot is kept.
 */
using System;
using UnityEngine;

namespace Talrora.UI.State
{
    [Serializable]
    public class UIStateDataUIBasicSprite : UIStateDataUIWidget
    {
        [SerializeField] private UIBasicSprite.Flip flip;
        /// <summary>
        /// One AdvancedType for each side and one for the center, read and written one to one with
        /// the component's matching properties.
        /// </summary>
        [SerializeField] private UIBasicSprite.AdvancedType leftType;
        [SerializeField] private UIBasicSprite.AdvancedType rightType;
        [SerializeField] private UIBasicSprite.AdvancedType topType;
        [SerializeField] private UIBasicSprite.AdvancedType bottomType;
        [SerializeField] private UIBasicSprite.AdvancedType centerType;
        [SerializeField] private UIBasicSprite.FillDirection fillDirection;
        /// <summary>
        /// fillAmount and invert are kept together with fillDirection, so a partly filled sprite
        /// returns with the same amount and direction.
        /// </summary>
        [SerializeField] private float fillAmount;
        [SerializeField] private bool invert;
        [SerializeField] private bool applyGradient;
        [SerializeField] private Color gradientTop;
        [SerializeField] private Color gradientBottom;


        public override Type ComponentType
        {
            get
            {
                return typeof(UIBasicSprite);
            }
        }

        public override void StoreStateData(GameObject targetObject)
        {
            base.StoreStateData(targetObject);

            UIBasicSprite target    = targetObject.GetComponent<UIBasicSprite>();
            flip                    = target.flip;
            leftType                = target.leftType;
            rightType               = target.rightType;
            topType                 = target.topType;
            bottomType              = target.bottomType;
            centerType              = target.centerType;
            fillDirection           = target.fillDirection;
            fillAmount              = target.fillAmount;
            invert                  = target.invert;
            applyGradient           = target.applyGradient;
            gradientTop             = target.gradientTop;
            gradientBottom          = target.gradientBottom;
        }

        public override void ApplyStateData(GameObject targetObject)
        {
            // Widget size, anchors, alpha, depth and color are restored before the sprite fields.
            base.ApplyStateData(targetObject);

            UIBasicSprite target    = targetObject.GetComponent<UIBasicSprite>();
            target.flip             = flip;
            target.leftType         = leftType;
            target.rightType        = rightType;
            target.topType          = topType;
            target.bottomType       = bottomType;
            target.centerType       = centerType;
            target.fillDirection    = fillDirection;
            target.fillAmount       = fillAmount;
            target.invert           = invert;
            target.applyGradient    = applyGradient;
            target.gradientTop      = gradientTop;
            target.gradientBottom   = gradientBottom;

            // Runs after every field is set, so anchors are recomputed with the restored pivot,
            // size and sprite settings.
            target.ResetAndUpdateAnchors();
        }
    }
}
