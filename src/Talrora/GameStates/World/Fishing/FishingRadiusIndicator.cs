/*
 * Shows a fishing range circle by scaling and placing a sprite through write-only IRadiusIndicator
 * properties.
 */
using Talrora.GameStates.World;

using UnityEngine;

using Talrora.DataModel;

namespace Talrora.GameStates.World.Fishing
{
    public class FishingRadiusIndicator : MonoBehaviour, IRadiusIndicator
    {
        [SerializeField] private SpriteRenderer sprite;

        public bool Active { set { sprite.gameObject.SetActive(value); } }
        /// <summary>
        /// Resets the scale to measure the sprite's unscaled width, then scales it so its width
        /// equals the diameter. For example, radius 3 and width 2 give scale 3.
        /// </summary>
        public float Radius { set
          {
            sprite.transform.localScale = Vector3.one;
            Bounds bounds = sprite.bounds;
            float newRadius = value * 2.0f;
            sprite.transform.localScale = new Vector3(newRadius / bounds.size.x, newRadius / bounds.size.x, 1.0f);
          }
        }
        public Vector3 Position { set { sprite.transform.position = value + new Vector3(0.0f, 0.1f, 0.0f); } }
    }
}
