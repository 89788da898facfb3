/*
 * Plays a named legacy Animation clip and calls back when it finishes, listening to
 * AnimatorProxy's AnimationComplete event. Each Play clears earlier listeners first, so only the
 * latest request's callback can fire. If the clip is missing, Play logs an error and runs the
 * callback immediately.
 */
using System;
using Talrora.Utils;
using UnityEngine;

namespace Talrora.UI {
  [RequireComponent(typeof(Animation))]
  [RequireComponent(typeof(AnimatorProxy))]
  public class AnimationCoordinator : MonoBehaviour {
    private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<AnimationCoordinator>();

    #region Instance Variables
    Animation animator;
    AnimatorProxy proxy;
    #endregion

    #region Public Methods
    /// <summary>
    /// Components are cached on first use. The object is activated so the clip can play.
    /// </summary>
    public void Play(string animationName, Action onComplete) {
      if (this.animator == null) {
        this.animator = this.GetComponent<Animation>();
      }
      if (proxy == null) {
        proxy = this.GetComponent<AnimatorProxy>();
      }
      if (!this.gameObject.activeSelf) {
        this.gameObject.SetActive(true);
      }

      // Prevent previous animations termination events from firing
      this.proxy.ClearAllEvents();

      if (this.animator.GetClip(animationName) == null) {
        AnimationCoordinator.logger.Error("AnimationCoordinator on {0} is missing animation: {1}", this.transform.name, animationName);
        if (onComplete != null) {
          onComplete();
        }
      } else {
        // The handler reacts only to this clip's name. It clears the proxy's events before calling
        // back, so it fires once and a Play started from onComplete keeps its own listener.
        this.proxy.AnimationComplete +=
            delegate(string animation) {
              if (animation == animationName && onComplete != null) {
                this.proxy.ClearAllEvents();
                onComplete();
              }
            };

        this.animator.Play(animationName);
      }
    }
    #endregion
  }
}
