/*
 * Keeps an arrow sprite pointing at a target and reports clicks on it; the target is either a UI
 * object or a world object projected into UI space. Init must run first: it caches the transform
 * that Update repositions every frame, reads the target, offset and facing from a property
 * dictionary, and optionally hooks clicks anywhere or on the target. PlayOutro plays a closing
 * clip when one exists, then removes the hooks and destroys the arrow.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using gs;
using gs.data;

using Core;
using Talrora.GameStates.World;
using Talrora.Managers;
using Talrora.Utils;

namespace Talrora.UI {
    // <summary>
    /// Handles logic for bouncing arrows.
    /// Call Init once instantiated.
    /// </summary>
    public class UIBouncingArrow : MonoBehaviour {
        
        public enum FacingDirections {
            N,
            NE,
            E,
            SE,
            S,
            SW,
            W,
            NW
        }

        public const string ASSET_ID = "UIBouncingArrow";
        private const string BOUNCE_OUTRO_ANIMATION = "UI_TutorialArrowDie";

        /// <summary>
        /// Each facing step turns the arrow by 45 degrees.
        /// </summary>
        public const int FACING_DIRECTION_ROTATION_FACTOR = 45;
        public const float DEFAULT_BOUNCE_PERIOD = 1f;

        public System.Action<GameObject> TargetClickedEvent;

        [Header("UI Variables")]
        [SerializeField] private UI2DSprite arrowSprite;
        [SerializeField] private Animation bounceAnimation;
        [SerializeField] private Talrora.Utils.AnimatorProxy animatorProxy;

        private Transform cachedTransform;
        private Transform target;
        private bool isTargetUIObject;
        private Vector3 offset;
        private FacingDirections facingDirection;

        private EventTriggerProxy eventTriggerProxy;
        private bool addedEventTriggerProxy;

        public Transform Target { 
            get {
                return target;
            }
        }

        public void Init(Dictionary<string, object> arrowProperties) {
            this.cachedTransform = base.transform;
            this.target = Data.Get<Transform> (arrowProperties, "targetTransform");
            this.isTargetUIObject = Data.Get<bool> (arrowProperties, "isTargetUIObject");
            this.offset = Data.Get<Vector3> (arrowProperties, "offset");
            this.facingDirection = Data.Get<FacingDirections> (arrowProperties, "facingDirection");
            // Optional, default false: the next click anywhere raises TargetClickedEvent once.
            bool monitorDestroyOnClick = Data.Opt<bool> (arrowProperties, "destroy-on-any-click", false /*default*/);
            if (monitorDestroyOnClick) {
                UICamera.onClick += OnClick;
            }

            // Optional, default true: an EventTriggerProxy on the target is reused or added, and
            // whether it was added decides in Dispose if it is destroyed or only unhooked.
            bool destroyOnTargetClick = Data.Opt<bool> (arrowProperties, "destroyOnTargetClick", true);
            if (destroyOnTargetClick) {
                EventTriggerProxy proxy = this.target.GetComponent<EventTriggerProxy> ();
                if (proxy == null) {
                    proxy = this.target.gameObject.AddComponent<EventTriggerProxy> ();
                    this.addedEventTriggerProxy = true;
                }
                proxy.ClickedEvent += OnTargetClicked;
                this.eventTriggerProxy = proxy;
            }


            
            UpdatePosition ();

            // The facing index times 45, applied as a negative z angle: E is index 2, which gives
            // 90 degrees and a rotation of -90.
            int degrees = (int)this.facingDirection * FACING_DIRECTION_ROTATION_FACTOR;
            this.cachedTransform.localRotation = Quaternion.Euler (0,0,-degrees);
        }

        public void Dispose() {
            UICamera.onClick -= OnClick;
            if (this.eventTriggerProxy != null) {
                if (this.addedEventTriggerProxy) {
                    // A proxy this arrow added is destroyed; one that was already there is kept
                    // and only unhooked.
                    Destroy (this.eventTriggerProxy);
                    this.eventTriggerProxy = null;
                } else {
                    this.eventTriggerProxy.ClickedEvent -= OnTargetClicked;
                }
            }
        }

        public void Update() {
            UpdatePosition();
        }

        private void UpdatePosition() {
            // With no target, or a destroyed one, the arrow stays where it is.
            if (target == null) {
                return;
            }            

            if (isTargetUIObject) {
                // For UI targets, the arrow takes the target's world position and then shifts by
                // the offset in its own local space.
                cachedTransform.position = target.position;
                cachedTransform.localPosition += offset;

            } else {
                // World targets are projected from the active world camera onto the UI camera, and
                // then the world z is set to 0.
                NGUIMath.OverlayPosition (cachedTransform, target.transform.position + offset,
                    CameraManager.ActiveCamera.Camera, TalroraUICamera.ActiveInstance);

                Vector3 currentPosition = cachedTransform.position;
                currentPosition.z = 0;
                cachedTransform.position = currentPosition;
            }  
        }

        private void OnTargetClicked(GameObject clickedObject) {
            if (TargetClickedEvent != null) {
                TargetClickedEvent (target.gameObject);
            }
        }

        private void OnClick(GameObject go) {
            // It unsubscribes itself, so it fires only for the first click.
            UICamera.onClick -= OnClick;
            if (TargetClickedEvent != null && target != null) {
                TargetClickedEvent (target.gameObject);
            }
        }

        public void PlayOutro()
        {
            // When the outro clip exists, the arrow waits for the animator proxy's
            // AnimationComplete with that clip name; otherwise teardown happens at once.
            if (bounceAnimation.GetClip(BOUNCE_OUTRO_ANIMATION) != null)
            {
                animatorProxy.AnimationComplete += delegate(string animationName)
                {
                    if (animationName == BOUNCE_OUTRO_ANIMATION)
                    {
                        OnOutroComplete();
                    }
                };
                bounceAnimation.Play(BOUNCE_OUTRO_ANIMATION);
            }
            else
            {
                OnOutroComplete();
            }
        }

        private void OnOutroComplete()
        {
            Dispose();
            Destroy(this.gameObject);
        }
    }
}
