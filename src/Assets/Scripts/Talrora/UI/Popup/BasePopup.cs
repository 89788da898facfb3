namespace Talrora.UI.Popup
{
	using System;
	using System.Collections.Generic;
	using Core;
	using UnityEngine;

	/**
	 * @class Talrora.UI.BasePopup
	 * 
	 * @desc 
	 * This is the Popup class. It handles the management of a given popup within the Talrora
	 * framework. This includes adding itsself to the panel manager if it is either a fully
	 * or partially transparent popup and any callback related items as well.
	 * 
	 */
	public abstract class BasePopup : MonoBehaviour
	{
		private const int DEFAULT_DEPTH = 10024;

		[SerializeField]
		private MenuTransition menuTransition;

		// The cached transform of this Popup's root gameObject
		protected Transform cachedTransform;

		// The definition for this popup
		protected PopupDef popupDef;

		// The callback to call when the CTA button is clicked
		protected Action<BasePopup> ctaCallback;

		// The callback to call when the cancel button is clicked
		protected Action<BasePopup> cancelCallback;

		// The callbact to call when the popup has completed hidden
		protected Action<BasePopup> callbackToCallOnHidden;

		// The container of properties for this popup
		protected PropertyContainer properties;

		//Set by JSON config, this popup will automatically hide foreground UI, exception below
		protected bool showForegroundUI = true;

		//Set by JSON config, this popup does hide veil and is modal, exception below
		protected bool isModal;

		//Set by JSON config, default is true, unless modal
		protected bool closeOnVeilClick = true;

		private List<Action<BasePopup>> showCompleteListeners = new List<Action<BasePopup>>();
		private List<Action<BasePopup>> hideCompleteListeners = new List<Action<BasePopup>>();


		/// <summary>
		/// Precondition: properties must not be null, because GetProperty is called on it directly.
		/// Its flag values must be boxed bools or the casts throw. The flags are read before the
		/// veil and panel registration, which depend on them.
		/// </summary>
		public virtual void Init(PopupDef popupDef, Action<BasePopup> ctaCallback, Action<BasePopup> cancelCallback, PropertyContainer properties)
		{
			this.cachedTransform = this.transform;
			this.popupDef = popupDef;
			this.ctaCallback = ctaCallback;
			this.cancelCallback = cancelCallback;
			this.properties = properties;

			// MenuTransition is added when none is assigned, so Show and Hide always have one.
			if (this.menuTransition == null)
			{
				this.menuTransition = this.gameObject.AddMissingComponent<MenuTransition>();
			}

			// The popup stays inactive until it is shown.
			this.gameObject.SetActive(false);


			//Handle 'hideForegroundUI' here
			PropertyContainer.Property hideForegroundUI = properties.GetProperty("hideForegroundUI");
			if (hideForegroundUI != null && (bool)hideForegroundUI.Value)
			{
				// The base ShowForegroundUI always returns true. This field only matters in
				// subclasses whose override returns it.
				showForegroundUI = false;
			}

			//Handle bool to hide veil here, use this with semi-transparent popups that can have foreground input
			PropertyContainer.Property isModal = properties.GetProperty("isModal");
			if (isModal != null)
			{
				this.isModal = (bool)isModal.Value;
			}

			PropertyContainer.Property closeOnVeilClick = properties.GetProperty("closeOnVeilClick");
			if (closeOnVeilClick != null)
			{
				this.closeOnVeilClick = (bool)closeOnVeilClick.Value;
			}

			// CloseOnVeilClick depends on the isModal and closeOnVeilClick values parsed just
			// above, so it must run after them. Dispose re-evaluates the same property to remove
			// the handler. Those fields should stay unchanged between Init and Dispose so the push
			// and remove stay balanced.
			if (this.CloseOnVeilClick)
			{
				Managers.PanelManager.VeilTouchHandler.PushVeilTouch(this.OnVeilClicked);
			}

			if (this.RegisterWithPanelManager)
			{
				Managers.PanelManager.AddPanel(this.GetComponent<UIPanel>(), this.ShowVeil, this.ShowForegroundUI, this.PanelName, this.ForceToTop);
			}
		}

		public virtual void Dispose()
		{
			if (this.showCompleteListeners != null)
			{
				this.showCompleteListeners.Clear();
			}

			// The listener lists are nulled after this point. Adding a listener or raising
			// show/hide completion after Dispose would throw NullReferenceException.
			this.showCompleteListeners = null;

			if (this.hideCompleteListeners != null)
			{
				this.hideCompleteListeners.Clear();
			}

			this.hideCompleteListeners = null;

			if (this.CloseOnVeilClick)
			{
				Managers.PanelManager.VeilTouchHandler.RemoveVeilTouch(this.OnVeilClicked);
			}

			if (this.RegisterWithPanelManager)
			{
				Managers.PanelManager.RemovePanel(this.GetComponent<UIPanel>());
			}

			// Destroy takes effect at the end of the frame. Detaching takes the popup out of its
			// parent's hierarchy right away.
			this.transform.parent = null;

			Destroy(this.gameObject);
		}

		//handles transition In of popup
		public virtual void Show()
		{
			this.SetAnchor();
			this.menuTransition.TransitionIn(this.OnShowComplete);
		}

		//handles transition out for popup, passes to OnHideComplete
		public virtual void Hide()
		{
			// Showing is cleared at the start of the transition out, so back-button handlers
			// ignore the popup while it animates away.
			this.Showing = false;
			this.menuTransition.TransitionOut(this.OnHideComplete);
		}

		protected virtual void OnVeilClicked()
		{
			// A veil click reports as cancel, unless a button has already chosen the callback to
			// run on hide.
			if (this.callbackToCallOnHidden == null)
			{
				this.callbackToCallOnHidden = this.cancelCallback;
			}

			this.Hide();
		}

		protected virtual void OnShowComplete()
		{
			this.Showing = true;
			this.NotifyShowComplete();
		}

		// Once popup animation has completed, we deactivate the popup and execute any callbacks
		protected virtual void OnHideComplete()
		{
			// The popup is deactivated first. Then the chosen callback runs, and only after that
			// the hide listeners.
			this.gameObject.SetActive(false);

			if (this.callbackToCallOnHidden != null)
			{
				this.callbackToCallOnHidden(this);
			}

			this.NotifyHideComplete();
		}

		protected virtual void SetAnchor()
		{
		}

		public void AddShowCompleteListener(Action<BasePopup> showCompleteListener)
		{
			this.showCompleteListeners.Add(showCompleteListener);
		}

		public void RemoveShowCompleteListener(Action<BasePopup> showCompleteListener)
		{
			if (showCompleteListener != null)
			{
				this.showCompleteListeners.Remove(showCompleteListener);
			}
		}

		public void AddHideCompleteListener(Action<BasePopup> hideCompleteListener)
		{
			this.hideCompleteListeners.Add(hideCompleteListener);
		}

		public void RemoveHideCompleteListener(Action<BasePopup> hideCompleteListener)
		{
			if (this.hideCompleteListeners != null)
			{
				this.hideCompleteListeners.Remove(hideCompleteListener);
			}
		}

		public virtual void HandleBackButton()
		{
		}

		private void NotifyShowComplete()
		{
			// Count is read on every pass, so listeners added during notification are also called.
			// Null entries are skipped.
			for (int i = 0; i < this.showCompleteListeners.Count; i++)
			{
				if (this.showCompleteListeners[i] != null)
				{
					this.showCompleteListeners[i](this);
				}
			}
		}

		private void NotifyHideComplete()
		{
			for (int i = 0; i < this.hideCompleteListeners.Count; i++)
			{
				if (this.hideCompleteListeners[i] != null)
				{
					this.hideCompleteListeners[i](this);
				}
			}
		}

		#region PROPERTIES

		/// <summary>
		/// True only from the end of the transition in until Hide starts.
		/// </summary>
		public bool Showing
		{
			get;
			private set;
		}

		protected virtual bool ShowForegroundUI
		{
			get
			{
				return true;
			}
		}

		protected virtual bool ShowVeil
		{
			get
			{
				return false;
			}
		}

		protected virtual bool IsModal
		{
			get
			{
				return this.isModal;
			}
		}

		protected virtual bool CloseOnVeilClick
		{
			get
			{
				// Modal popups and popups not registered with PanelManager never close on a veil
				// click, whatever the config says.
				return !this.IsModal && this.RegisterWithPanelManager && this.closeOnVeilClick;
			}
		}

		protected virtual string PanelName
		{
			get
			{
				return string.Empty;
			}
		}

		protected virtual bool ForceToTop
		{
			get
			{
				return false;
			}
		}

		protected virtual bool RegisterWithPanelManager
		{
			get
			{
				return true;
			}
		}

		#endregion
	}
}
