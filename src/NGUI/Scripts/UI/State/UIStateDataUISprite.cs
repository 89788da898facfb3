/*
 * Extends the basic-sprite snapshot with a UISprite's atlas, sprite name and sprite type.
 */
using System;
using UnityEngine;

namespace Talrora.UI.State
{
    [Serializable]
    public class UIStateDataUISprite : UIStateDataUIBasicSprite
    {
        // Atlas
        [SerializeField] private UIAtlas atlas;
        /// <summary>
        /// The sprite is kept only by its name, paired with the atlas reference it belongs to.
        /// </summary>
        [SerializeField] private string spriteName;
        [SerializeField] private UIBasicSprite.Type type;

        public override Type ComponentType
        {
            get
            {
                return typeof(UISprite);
            }
        }

        public override void StoreStateData(GameObject targetObject)
        {
            base.StoreStateData(targetObject);

            UISprite target = targetObject.GetComponent<UISprite>();
            atlas           = target.atlas;
            spriteName      = target.spriteName;
            type            = target.type;
        }

        public override void ApplyStateData(GameObject targetObject)
        {
            base.ApplyStateData(targetObject);

            UISprite target     = targetObject.GetComponent<UISprite>();
            // The atlas is assigned before the name, so the name is set against the restored atlas
            // rather than the previous one.
            target.atlas        = atlas;
            target.spriteName   = spriteName;
            target.type         = type;

            // The base apply already reset anchors; this second reset follows the atlas, name and
            // type changes.
            target.ResetAndUpdateAnchors();
        }
    }
}
