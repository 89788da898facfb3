/*
 * Base for popup toasters that run a fixed cycle. Init stores the data and hides the object, and
 * Show reveals it through a MenuTransition when transitions are on, or instantly otherwise. A
 * delayed call keeps it idle for secondsInIdle, after which it hides and raises OnToasterComplete
 * with itself. A press during the idle period skips the wait, and Cancel stops the pending call
 * and hides at once. Dispose clears the data container and drops the completion listener.
 */
namespace Talrora.UI.Toaster
{
    using Core;
    using Core.Pool;
    using System;
    using UnityEngine;

    [RequireComponent(typeof(UIWidget))]
    public abstract class BaseToaster : MonoBehaviour, IDisposable, IPoolable
    {
        [SerializeField]
        private bool useTransitions = true;
        [SerializeField]
        private float secondsInIdle = 3f;
        [Header("Base Toaster")]
        [SerializeField]
        private MenuTransition menuTransition;
        private Transform cachedTransform;
        private PropertyContainer data;
        private bool inIdleState;
        protected bool initializedWorldBounds;
        protected Bounds worldBounds;
        public Action<BaseToaster> OnToasterComplete;

        public void Awake()
        {
            // Adds a transition component when none is assigned but transitions are enabled, so
            // Show and the idle-complete step can call it without a null check.
            if ((this.menuTransition == null) && this.useTransitions)
            {
                this.menuTransition = NGUITools.AddMissingComponent<MenuTransition>(base.gameObject);
            }
        }

        public virtual void Init(PropertyContainer data)
        {
            this.data = data;
            this.cachedTransform = base.transform;
            // Starts hidden; only Show makes it appear.
            base.gameObject.SetActive(false);
        }

        public virtual void Dispose()
        {
            if (this.data != null)
            {
                this.data.Clear();
                this.data = null;
            }
            this.cachedTransform = null;
            this.OnToasterComplete = null;
        }

        public virtual void Show()
        {
            // Deactivates first so the transition, or the direct activation below, always starts
            // from a hidden state.
            base.gameObject.SetActive(false);
            if (this.useTransitions)
            {
                this.menuTransition.TransitionIn(new Action(this.OnToasterShown));
            }
            else
            {
                base.gameObject.SetActive(true);
                this.OnToasterShown();
            }
        }

        public virtual void Cancel()
        {
            // Stops the pending idle call so it cannot start a second hide after this one.
            DelayedCallController.CancelCall(new Action(this.OnToasterIdleComplete));
            base.gameObject.SetActive(false);
            this.OnToasterHidden();
        }

        /// <summary>
        /// Measures the widget bounds once and caches them, so later calls keep the first result
        /// even if the toaster moves. cachedTransform is set in Init, so Init must come first.
        /// </summary>
        public virtual void CalculateWorldBounds()
        {
            if (!this.initializedWorldBounds)
            {
                this.worldBounds = NGUIMath.CalculateAbsoluteWidgetBounds(this.cachedTransform);
                this.initializedWorldBounds = true;
            }
        }

        protected virtual void OnToasterShown()
        {
            this.inIdleState = true;
            // Schedules the automatic hide after secondsInIdle seconds, 3 by default.
            DelayedCallController.DelayCall(this.secondsInIdle, new Action(this.OnToasterIdleComplete), false);
        }

        protected virtual void OnToasterIdleComplete()
        {
            // Cleared before hiding, so a press during the outro does not start another hide.
            this.inIdleState = false;
            if (this.useTransitions)
            {
                this.menuTransition.TransitionOut(new Action(this.OnToasterHidden));
            }
            else
            {
                base.gameObject.SetActive(false);
                this.OnToasterHidden();
            }
        }

        protected virtual void OnToasterHidden()
        {
            if (this.OnToasterComplete != null)
            {
                this.OnToasterComplete(this);
            }
        }

        /// <summary>
        /// Only a press while idle cancels the timer and hides at once. Because the press-down call
        /// clears inIdleState, the matching release does nothing here.
        /// </summary>
        protected virtual void OnPress(bool isPressed)
        {
            if (this.inIdleState)
            {
                DelayedCallController.CancelCall(new Action(this.OnToasterIdleComplete));
                this.OnToasterIdleComplete();
            }
        }

        public Transform CachedTransform
        {
            get
            {
                return this.cachedTransform;
            }
        }

        public PropertyContainer Data
        {
            get
            {
                return this.data;
            }
        }

        public Bounds WorldBounds
        {
            get
            {
                return this.worldBounds;
            }
        }

        public abstract string ToasterType { get; }

        public void OnGet()
        {
        }

        public void OnFree()
        {
        }
    }
}
