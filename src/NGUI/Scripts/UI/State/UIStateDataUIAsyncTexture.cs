/*
 * Reuses the texture snapshot unchanged; it differs only in being matched against UIAsyncTexture.
 */
using System;
using UnityEngine;

namespace Talrora.UI.State
{
    [Serializable]
    public class UIStateDataUIAsyncTexture : UIStateDataUITexture
    {
        public override Type ComponentType
        {
            get
            {
                return typeof(UIAsyncTexture);
            }
        }
    }
}
