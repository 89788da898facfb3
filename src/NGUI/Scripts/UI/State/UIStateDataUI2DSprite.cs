/*
 * Extends the basic-sprite snapshot with a UI2DSprite's sprite, material and shader, matched only
 * when a UI2DSprite component is present.
 */
using System;
using UnityEngine;

namespace Talrora.UI.State
{
    [Serializable]
    public class UIStateDataUI2DSprite : UIStateDataUIBasicSprite
    {
        [SerializeField] private Sprite mSprite;
        [SerializeField] private Material mMat;
        [SerializeField] private Shader mShader;

        public override Type ComponentType
        {
            get
            {
                return typeof(UI2DSprite);
            }
        }

        public override void StoreStateData(GameObject targetObject)
        {
            // The base call captures the widget and basic sprite settings before the 2D-sprite
            // ones.
            base.StoreStateData(targetObject);

            UI2DSprite target = targetObject.GetComponent<UI2DSprite>();

            mSprite     = target.sprite2D;
            mMat        = target.material;
            mShader     = target.shader;
        }

        public override void ApplyStateData(GameObject targetObject)
        {
            // The base apply, including its anchor reset, runs before the sprite, material and
            // shader are assigned.
            base.ApplyStateData(targetObject);

            UI2DSprite target   = targetObject.GetComponent<UI2DSprite>();

            target.sprite2D     = mSprite;
            target.material     = mMat;
            target.shader       = mShader;
        }
    }
}
