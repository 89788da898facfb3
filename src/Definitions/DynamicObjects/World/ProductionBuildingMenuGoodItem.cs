using UnityEngine;
using System;
using System.Collections.Generic;
using Core.Pool;
using Talrora.UI;
using Talrora.UI.State;
using Talrora.Managers;

namespace Talrora.GameStates.World
{
    /// <summary>
    /// Production building menu good item.
    /// </summary>
    public class ProductionBuildingMenuGoodItem : MonoBehaviour
    {
        #region Members
        /// <summary>
        /// The maximum scale up when pressed down
        /// </summary>
        private const float MAX_SCALE_UP = 1.4f;
        /// <summary>
        /// The distance moved when the menu item is selected
        /// </summary>
        private const float SELECTED_DELTA_Y = 0.05f;
        /// <summary>
        /// The time to tween up the for SCALE and Y movement
        /// </summary>
        private const float TWEEN_UP_SECONDS = 0.2f;
        /// <summary>
        /// The time to tween down the for SCALE and Y movement
        /// </summary>
        private const float TWEEN_DOWN_SECONDS = 0.2f;

        /// <summary>
        /// Texture that is replaced with the good icon
        /// </summary>
        [Tooltip("Texture that is replaced with the good icon")]
        [Header("UI Variables")]
        [SerializeField]
        private UIAsyncTexture texture;

        /// <summary>
        /// Has the button's y position been cached?
        /// </summary>
        private bool yCached = false;

        /// <summary>
        /// Is the button selected?
        /// </summary>
        private bool selected = false;

        /// <summary>
        /// Is this good active?
        /// </summary>
        private bool goodActive = false;

        /// <summary>
        /// The starting Y position of the panel
        /// </summary>
        private float startingY = 0f;
        
        private NGUI.SGNUIDragDropItem dragDropItem;

        /// <summary>
        /// Special flag to dis-allow Click's from happening on this object before Init() is called
        /// </summary>
        private bool initialized = false;

        /// <summary>
        /// The state map used for changing states
        /// </summary>
        private static readonly Dictionary<State, string> STATE_MAP = new Dictionary<State, string>()
        {
            { State.Normal, "Active"},
            { State.Locked, "Locked"},
        };

        #endregion

        #region Events

        /// <summary>
        /// Triggered when this good item is clicked on.
        /// </summary>
        public event Action<ProductionBuildingMenuGoodItem> GoodItemClickedEvent;

        #endregion

        #region Properties

        /// <summary>
        /// 	Gets the texture.
        /// </summary>
        /// <value>The texture.</value>
        public UIAsyncTexture Texture
        {
            get
            {
                return this.texture;
            }
        }

        /// <summary>
        /// Sets the locked state of the menu item.
        /// </summary>
        /// <value><c>true</c> if locked; otherwise, <c>false</c>.</value>
        public State CurrentState
        {
            get
            {
                return currentState;
            }
            set
            {
                // STATE_MAP must have an entry for every State value, or the lookup throws
                // KeyNotFoundException. Locking also turns off dragging and the scale-up on touch.
                gameObject.GetComponent<UIStateController>().ChangeState(STATE_MAP[value]);
                DragDropItem.interactable = value == State.Normal;
                DragDropItem.scaleUpOnTouch = value == State.Normal;
                currentState = value;
            }
        }
        
        /// <summary>
        /// Defaults to Normal, so the getter reports Normal until the setter first runs, whatever
        /// the state controller is showing.
        /// </summary>
        private State currentState = State.Normal;
        
        public enum State
        {
            Normal,
            Locked,
        }

        #endregion

        #region Configuration

        /// <summary>
        /// Initialize this instance.
        /// </summary>
        public void Init(bool goodActive)
        {
            // Clicks, presses, drag starts and tweens all do nothing until this runs. With
            // goodActive false, clicks raise no event and presses do not tween.
            initialized = true;
            this.goodActive = goodActive;
        }

        #endregion

        #region UI Event Handlers

        /// <summary>
        /// Triggered when the good item is clicked on
        /// </summary>
        private void OnClick()
        {
            if (!initialized)
            {
                return;
            }
            // Only active goods raise the event. The null check covers the case with no
            // subscribers.
            if (goodActive && null != GoodItemClickedEvent)
            {
                GoodItemClickedEvent(this);
            }
        }

        /// <summary>
        /// Triggered on press and release of the good item.
        /// </summary>
        /// <param name="isDown">If set to <c>true</c> is down.</param>
        private void OnPress(bool isDown)
        {
            if (!initialized)
            {
                return;
            }
            if (isDown)
            {
                this.Pressed();
            }
            else
            {
                this.Released();
            }
        }

        /// <summary>
        /// Triggered when the good item is pressed.
        /// </summary>
        protected void Pressed()
        {
            if (!initialized)
            {
                return;
            }
            // Y is captured on the first press only, so every release tweens back to that first
            // resting Y. If startingY is 1.0, a press tweens to 1.05 at scale 1.4 and a release
            // tweens back to 1.0 at scale 1.
            if (!yCached)
            {
                startingY = this.transform.position.y;

                yCached = true;
            }

            // The selected flag stops a repeated press from tweening up again from an already
            // raised position.
            if (!selected && goodActive)
            {
                Tween(TWEEN_UP_SECONDS, startingY + SELECTED_DELTA_Y, MAX_SCALE_UP);
            }

            // Set even for inactive goods, so the matching release always clears it.
            selected = true;
        }

        /// <summary>
        /// Triggered when the good item is released
        /// </summary>
        protected void Released()
        {
            if (!initialized)
            {
                return;
            }

            if (selected && goodActive)
            {
                Tween(TWEEN_DOWN_SECONDS, this.startingY, 1.0f);
            }

            selected = false;
        }

        /// <summary>
        /// Tweens the menu item to the scale and position provided
        /// </summary>
        /// <param name="yPosition">Y position.</param>
        /// <param name="scale">Scale.</param>
        protected void Tween(float time, float yPosition, float scale)
        {
            if (!initialized)
            {
                return;
            }
            LeanTween.scale(gameObject, new Vector3(scale, scale, 1.0f), time);
            // Only Y moves; X and Z are read from the current position. The scale and move tweens
            // run in parallel for the same time.
            LeanTween.move(gameObject, new Vector3(this.transform.position.x, yPosition, this.transform.position.z), time);
        }

        /// <summary>
        /// Handler for Drag & Drop Start.
        /// </summary>
        private void OnDragStart()
        {
            if (!initialized)
            {
                return;
            }
            // A drag start counts as a release, so the item returns to rest scale and height
            // before it is dragged.
            Released();
        }

        #endregion
        public NGUI.SGNUIDragDropItem DragDropItem
        {
            get
            {
                // Uses Unity's null check, so the component is fetched again if the cached one has
                // been destroyed.
                if(dragDropItem == null) 
                {
                    dragDropItem = GetComponent<NGUI.SGNUIDragDropItem>();
                }
                return dragDropItem;
            }
        }
    }
}
