using System;
using Talrora.Managers;
using UnityEngine;

namespace Talrora.UI
{
	/// <summary>
	/// Base of the full menus: Init with the callback to call once closed, Show/Hide through the menu's
	/// MenuTransition (if any), a tap on the veil closes it when closeOnVeilClick is set, and the
	/// callbacksToCallOnHidden run when it has hidden.
	/// </summary>
	public class BaseMenu : MonoBehaviour, IDisposable
	{
		[SerializeField]
		protected bool closeOnVeilClick = true;
		[SerializeField]
		private MenuTransition menuTransition;

		public Action callbacksToCallOnHidden;

		protected Action onClosedCallback;
		protected Transform cachedTransform;
		private bool isShowing;
		private bool veilTouchPushed;

		public bool IsMenuShowing { get { return isShowing; } }

		/// <summary>Activates or deactivates all the children of the menu.</summary>
		public bool ChildrenActive
		{
			get { return transform.childCount > 0 && transform.GetChild(0).gameObject.activeSelf; }
			set
			{
				foreach (Transform child in transform)
				{
					child.gameObject.SetActive(value);
				}
			}
		}

		public virtual void Init(Action onClosedCallback)
		{
			cachedTransform = transform;
			this.onClosedCallback = onClosedCallback;
			if (menuTransition == null)
			{
				menuTransition = GetComponent<MenuTransition>();
			}
		}

		public virtual void Show()
		{
			gameObject.SetActive(true);
			isShowing = true;
			OnShowMenu();
			if (menuTransition != null)
			{
				menuTransition.TransitionIn(OnMenuShown);
			}
			else
			{
				OnMenuShown();
			}
		}

		/// <summary>Called as the menu starts showing: registers the veil tap.</summary>
		protected virtual void OnShowMenu()
		{
			SetVeilTouch(closeOnVeilClick);
		}

		/// <summary>Called when the menu has finished showing.</summary>
		public virtual void OnMenuShown()
		{
			isShowing = true;
		}

		public virtual void Hide(bool immediate = false)
		{
			SetVeilTouch(false);
			if (!isShowing && !gameObject.activeSelf)
			{
				return;
			}
			isShowing = false;
			if (immediate || menuTransition == null || !gameObject.activeInHierarchy)
			{
				OnHideComplete();
			}
			else
			{
				menuTransition.TransitionOut(OnHideComplete);
			}
		}

		protected virtual void OnHideComplete()
		{
			gameObject.SetActive(false);
			if (callbacksToCallOnHidden != null)
			{
				callbacksToCallOnHidden();
			}
			if (onClosedCallback != null)
			{
				onClosedCallback();
			}
		}

		public virtual void OnCloseButtonPressed()
		{
			Hide();
		}

		public void EnableCloseOnVeilClick(bool enable)
		{
			closeOnVeilClick = enable;
			SetVeilTouch(enable && isShowing);
		}

		protected virtual void OnVeilClicked()
		{
			if (closeOnVeilClick)
			{
				Hide();
			}
		}

		private void SetVeilTouch(bool enable)
		{
			if (enable == veilTouchPushed || PanelManager.VeilTouchHandler == null)
			{
				return;
			}
			if (enable)
			{
				PanelManager.VeilTouchHandler.PushVeilTouch(OnVeilClicked);
			}
			else
			{
				PanelManager.VeilTouchHandler.RemoveVeilTouch(OnVeilClicked);
			}
			veilTouchPushed = enable;
		}

		public virtual void Dispose()
		{
			SetVeilTouch(false);
			callbacksToCallOnHidden = null;
			onClosedCallback = null;
		}
	}
}
