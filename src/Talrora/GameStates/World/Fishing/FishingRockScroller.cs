/*
 * Scrolls a rock texture sideways in step with fishing movement. Init stores the speeds and
 * subscribes to move events, and Dispose unsubscribes. Each move event tweens the texture offset
 * forward in proportion to the distance moved.
 */
using System;
using Core;
using UnityEngine;

namespace Talrora.GameStates.World.Fishing
{
    public class FishingRockScroller : MonoBehaviour, IEventHandler
    {
        private const float BASE_SCROLL_MOD = 0.1f;

        [SerializeField] private Renderer rockRenderer;
        private float offset;

        private float moveSpeed;
        private float minMoveTime;

        [SerializeField] private float scrollSpeedMod = 1.0f;
        
        public void Init(float moveSpeed, float minMoveTime)
        {
            this.moveSpeed = moveSpeed;
            this.minMoveTime = minMoveTime;

            GlobalEventDispatcher.Subscribe("FISH_MOVE_EVENT", this, true);
        }

        public void Dispose()
        {
            GlobalEventDispatcher.Unsubscribe("FISH_MOVE_EVENT", this);
        }

        private void UpdateOffset(float newOffset)
        {
            offset = newOffset;
            rockRenderer.material.SetTextureOffset("_MainTex", new Vector2(offset, 0.0f));
        }

        public void HandleEvent(string eventType, object eventData)
        {
            if (eventType == "FISH_MOVE_EVENT")
            {
                var dist = (float)eventData;
                // For example, dist 10 with scrollSpeedMod 1 raises the offset by 1.0.
                var targetOffset = offset + dist * BASE_SCROLL_MOD * scrollSpeedMod;
                
                // Cancelling first stops an earlier tween from fighting this one; the new tween
                // starts from wherever the old one left the offset.
                LeanTween.cancel(gameObject);
                // The duration is dist / moveSpeed, but never less than minMoveTime. For example,
                // dist 10 at speed 5 takes 2 seconds.
                LeanTween.value(gameObject, offset, targetOffset, Mathf.Max(minMoveTime, dist / moveSpeed))
                  .setEase(LeanTweenType.easeInOutSine)
                  .setOnUpdate(UpdateOffset)
                  .setOnComplete(x =>
                  {
                      // Setting the target again at the end makes the final offset exactly
                      // targetOffset.
                      UpdateOffset(targetOffset);
                  });
            }
        }
    }
}
