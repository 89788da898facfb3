/*
 * Extends the basic-sprite snapshot with a UITexture's main texture, stored and restored as a
 * reference after the base fields.
 */
using System;
using UnityEngine;

namespace Talrora.UI.State
{
    [Serializable]
    public class UIStateDataUITexture : UIStateDataUIBasicSprite
    {
        [SerializeField] private Texture mainTexture;

        public override Type ComponentType
        {
            get
            {
                return typeof(UITexture);
            }
        }

        public override void StoreStateData(GameObject targetObject)
        {
            base.StoreStateData(targetObject);

            UITexture target    = targetObject.GetComponent<UITexture>();
            mainTexture         = target.mainTexture;
        }

        public override void ApplyStateData(GameObject targetObject)
        {
            base.ApplyStateData(targetObject);

            UITexture target    = targetObject.GetComponent<UITexture>();
            // The base apply, with its anchor reset, has already run when the texture is assigned.
            target.mainTexture  = mainTexture;
        }
    }
}
