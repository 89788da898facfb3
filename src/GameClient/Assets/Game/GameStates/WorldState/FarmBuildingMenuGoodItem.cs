/*
 * One goods slot in the farm building menu. It records the good's id and switches its state
 * controller between Active and Locked, and it exposes its drag item and texture to the menu.
 * Awake caches the drag item and state controller that Init and Lock depend on.
 */
using UnityEngine;
using Core;
using Talrora.NGUI;
using Talrora.UI.State;
using Talrora.UI.Tooltips;
using Talrora.UI;

namespace Talrora.GameStates.World
{
	[RequireComponent(typeof(UIAsyncTexture))]
	public class FarmBuildingMenuGoodItem : MonoBehaviour
	{
		public const string UI_STATE_ACTIVE = "Active";
		public const string UI_STATE_LOCKED = "Locked";

		private SGNUIDragDropItem dragDropItem;
		
		[SerializeField]
		private string goodId;

		private UIStateController uiStateController;
		
		private UIAsyncTexture asyncTexture;
		
		public SGNUIDragDropItem DragDropItem
		{
			get
			{
				return dragDropItem;
			}
		}

		public string GoodId
		{
			get
			{
				return goodId;
			}
		}

		/// <summary>
		/// Fetched on first use, so the menu can set the texture before Awake has cached anything;
		/// RequireComponent makes sure the texture component exists.
		/// </summary>
		public UIAsyncTexture AsyncTexture
		{
			get
			{
				if (asyncTexture == null)
				{
					asyncTexture = GetComponent<UIAsyncTexture>();
				}
				
				return asyncTexture;
			}
		}

		public void Awake ()
		{
			dragDropItem = GetComponent<SGNUIDragDropItem> ();
			uiStateController = GetComponent<UIStateController> ();
		}

		public void Init(string goodId, string uiState)
		{
			this.goodId = goodId;
			uiStateController.ChangeState(uiState);
		}

		public void Lock ()
		{
			// Inactive slots are left unchanged.
			if (!gameObject.activeSelf)
				return;

			// Turning off the collider stops further touches and drags on this slot while it shows
			// the locked state.
			GetComponent<Collider> ().enabled = false;
			uiStateController.ChangeState (UI_STATE_LOCKED);
		}
	}
}
