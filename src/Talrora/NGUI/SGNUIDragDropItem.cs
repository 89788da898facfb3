using System;
using UnityEngine;

namespace Talrora.NGUI
{
	/// <summary>
	/// A UI item the player drags (a good onto a slot, a tool over the farm, a clearer onto debris). Driven by the
	/// UICamera messages (OnPress, OnDragStart, OnDrag, OnDragEnd): on drag start it raises DragDropStartedEvent with
	/// the dragged object (a clone when cloneOnDrag), moves it with the finger raising that object's
	/// DragDropMovedEvent, and on release raises its DragDropReleasedEvent with the UI object under the finger.
	/// </summary>
	public class SGNUIDragDropItem : MonoBehaviour
	{
		private const float TOUCH_SCALE = 1.2f;
		private const float TOUCH_SCALE_TIME = 0.1f;

		public bool interactable = true;
		public bool scaleUpOnTouch = true;
		public bool cloneOnDrag = false;

		public event Action<GameObject> DragDropStartedEvent;
		public event Action<Vector2> DragDropMovedEvent;
		public event Action<GameObject> DragDropReleasedEvent;

		private GameObject originalGameObject;
		private SGNUIDragDropItem activeItem;
		private Vector3 originalScale = Vector3.one;
		private bool pressed;
		private Transform parentBeforeDrag;

		/// <summary>The item the drag started from (itself unless this is a clone).</summary>
		public GameObject OriginalGameObject
		{
			get { return originalGameObject != null ? originalGameObject : gameObject; }
		}

		public bool IsDragging { get { return activeItem != null; } }

		void OnPress(bool isDown)
		{
			if (isDown)
			{
				if (!interactable || !enabled)
				{
					return;
				}
				pressed = true;
				originalScale = transform.localScale;
				if (scaleUpOnTouch)
				{
					LeanTween.scale(gameObject, originalScale * TOUCH_SCALE, TOUCH_SCALE_TIME);
				}
			}
			else
			{
				ResetTouchState();
			}
		}

		void OnDragStart()
		{
			if (!interactable || !enabled || activeItem != null)
			{
				return;
			}

			GameObject dragged = gameObject;
			if (cloneOnDrag)
			{
				dragged = Instantiate(gameObject, transform.parent, false);
				dragged.transform.position = transform.position;
			}
			activeItem = dragged.GetComponent<SGNUIDragDropItem>();
			activeItem.originalGameObject = gameObject;
			// as NGUI's drag-drop root: the dragged object goes over the UI root while dragged, so a menu that hides
			// itself meanwhile (the farm's) does not hide it; a menu may put it elsewhere on the started event
			UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
			parentBeforeDrag = dragged.transform.parent;
			if (root != null)
			{
				dragged.transform.SetParent(root.transform, true);
			}
			SetCollidersEnabled(dragged, false);
			if (UICamera.currentTouch != null)
			{
				// the rest of the drag comes here, also when the press was forwarded from a parent (PlaceableShopItem)
				UICamera.currentTouch.dragged = dragged;
			}

			if (DragDropStartedEvent != null)
			{
				DragDropStartedEvent(dragged);
			}
		}

		/// <summary>The item whose drag this is: the original when this is its clone (the drag's messages come to the clone).</summary>
		private SGNUIDragDropItem Owner
		{
			get { return originalGameObject != null && originalGameObject != gameObject ? originalGameObject.GetComponent<SGNUIDragDropItem>() : this; }
		}

		void OnDrag(Vector2 delta)
		{
			SGNUIDragDropItem activeItem = Owner.activeItem;
			if (activeItem == null)
			{
				return;
			}

			Camera uiCamera = UICamera.currentCamera;
			if (uiCamera != null)
			{
				Vector2 position = UICamera.lastEventPosition;
				Vector3 worldDelta = uiCamera.ScreenToWorldPoint(position) - uiCamera.ScreenToWorldPoint(position - delta);
				worldDelta.z = 0;
				activeItem.transform.position += worldDelta;
			}

			if (activeItem.DragDropMovedEvent != null)
			{
				activeItem.DragDropMovedEvent(delta);
			}
		}

		void OnDragEnd()
		{
			SGNUIDragDropItem activeItem = Owner.activeItem;
			if (activeItem == null)
			{
				return;
			}

			SGNUIDragDropItem released = activeItem;
			GameObject surface = FindSurface();
			SetCollidersEnabled(released.gameObject, true);
			if (released.DragDropReleasedEvent != null)
			{
				released.DragDropReleasedEvent(surface);
			}
			StopDragging(released.gameObject);
		}

		/// <summary>Ends the drag of the given dragged object without a release; a clone is destroyed.</summary>
		public void StopDragging(GameObject draggedObject)
		{
			SGNUIDragDropItem original = this;
			if (originalGameObject != null && originalGameObject != gameObject)
			{
				original = originalGameObject.GetComponent<SGNUIDragDropItem>();
			}
			if (original != null)
			{
				original.activeItem = null;
				original.ResetTouchState();
			}
			if (draggedObject != null)
			{
				SetCollidersEnabled(draggedObject, true);
				if (original != null && draggedObject != original.gameObject)
				{
					Destroy(draggedObject);
				}
				else if (original != null && original.parentBeforeDrag != null && draggedObject.transform.parent != null
					&& draggedObject.transform.parent.GetComponent<UIRoot>() != null)
				{
					// still over the UI root (no menu put it elsewhere): back where it was
					draggedObject.transform.SetParent(original.parentBeforeDrag, true);
				}
			}
		}

		/// <summary>Puts the item back to its untouched scale.</summary>
		public void ResetTouchState()
		{
			if (!pressed)
			{
				return;
			}
			pressed = false;
			LeanTween.cancel(gameObject);
			transform.localScale = originalScale;
		}

		/// <summary>The UI object (with a collider) under the finger, seen from the UI camera on its event layers.</summary>
		private static GameObject FindSurface()
		{
			Camera uiCamera = UICamera.currentCamera;
			RaycastHit hit;
			int mask = UICamera.current != null ? (int)UICamera.current.eventReceiverMask : Physics.DefaultRaycastLayers;
			if (uiCamera != null && Physics.Raycast(uiCamera.ScreenPointToRay(UICamera.lastEventPosition), out hit, Mathf.Infinity, mask))
			{
				return hit.collider.gameObject;
			}
			return null;
		}

		private static void SetCollidersEnabled(GameObject target, bool enable)
		{
			foreach (Collider collider in target.GetComponentsInChildren<Collider>(true))
			{
				collider.enabled = enable;
			}
		}
	}
}
