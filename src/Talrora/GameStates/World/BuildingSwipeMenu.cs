/*
 * Runs the drag-to-clean menu. Init hooks the tool's drag start and hides the menu, and EnableMenu
 * collects the building's muck chunks along with a cleared flag for each. Each drag move raycasts
 * from the touch point to mark and hide the chunks it hits. When every flag is set, the cleared
 * callback runs once and an event is sent; releasing the tool unhooks the drag handlers and puts
 * the tool back in its container.
 */
using System;
using Core;
using Talrora.GameStates.World.Buildings;
using Talrora.NGUI;
using UnityEngine;

namespace Talrora.GameStates.World
{
	/// <summary>
	/// The cleaning menu over a dirty building: the player drags the cleaning tool across the building's muck
	/// chunks; each chunk the finger passes over is cleared, and when none is left the muck-cleared callback runs.
	/// </summary>
	public class BuildingSwipeMenu : BaseBuildingMenu
	{
		public const string ASSET_ID = "BuildingSwipeMenu";

		[SerializeField]
		private SGNUIDragDropItem dragDropItem;
		[SerializeField]
		private GameObject itemContainer;

		private Action buildingMuckClearedCallback;
		/// <summary>
		/// These are parallel arrays: clearedChunks[i] tells whether muckChunks[i] has been wiped.
		/// Both are rebuilt together on each EnableMenu.
		/// </summary>
		private BuildingMuckChunk[] muckChunks = new BuildingMuckChunk[0];
		private bool[] clearedChunks = new bool[0];
		private SGNUIDragDropItem currentDragItem;

		public SGNUIDragDropItem DragDropItem { get { return dragDropItem; } }
		public GameObject ItemContainer { get { return itemContainer; } }

		public override void Init()
		{
			base.Init();
			dragDropItem.DragDropStartedEvent += OnDragDropStarted;
			DisableMenu(true);
		}

		public override void Dispose()
		{
			base.Dispose();
			if (dragDropItem != null)
			{
				dragDropItem.DragDropStartedEvent -= OnDragDropStarted;
			}
			ReleaseDragItem();
		}

		public void EnableMenu(BaseBuilding building, Transform placeableTransform, Action buildingMuckClearedCallback)
		{
			base.EnableMenu(building, placeableTransform);
			this.buildingMuckClearedCallback = buildingMuckClearedCallback;

			muckChunks = building.GetComponentsInChildren<BuildingMuckChunk>();
			// The fresh flags all start false. A building with no muck chunks gets empty arrays,
			// and TrueForAll on an empty array is true, so the first drag move reports that
			// building as cleared.
			clearedChunks = new bool[muckChunks.Length];
			foreach (BuildingMuckChunk chunk in muckChunks)
			{
				chunk.Init(building);
			}

			GlobalEventDispatcher.DispatchEvent("BUILDING_CLEANING_MENU_TRANISITIONED_IN", building.Id);
		}

		public override void DisableMenu(bool immediate = false)
		{
			base.DisableMenu(immediate);
			// Dropping the callback and the drag handlers here means a drag still in progress
			// cannot clear chunks or fire the callback after the menu closes.
			buildingMuckClearedCallback = null;
			ReleaseDragItem();
		}

		private void OnDragDropStarted(GameObject target)
		{
			currentDragItem = target.GetComponent<SGNUIDragDropItem>();
			currentDragItem.DragDropMovedEvent += OnDragDropMoved;
			currentDragItem.DragDropReleasedEvent += OnDragDropReleased;
			GlobalEventDispatcher.DispatchEvent("BUILDING_CLEANING_TOOL_SELECTED", building != null ? building.Id : null);
		}

		private void OnDragDropMoved(Vector2 delta)
		{
			if (building == null || WorldCamera.ActiveInstance == null)
			{
				return;
			}

			// A chunk is cleared when the ray through the last touch position hits any enabled
			// collider under it. For example, with three chunks and the ray on the second, the
			// flags go from all false to false, true, false.
			Ray ray = WorldCamera.ActiveInstance.Camera.ScreenPointToRay(UICamera.lastEventPosition);
			for (int i = 0; i < muckChunks.Length; i++)
			{
				if (clearedChunks[i] || muckChunks[i] == null)
				{
					continue;
				}
				foreach (Collider collider in muckChunks[i].GetComponentsInChildren<Collider>())
				{
					RaycastHit hit;
					if (collider.enabled && collider.Raycast(ray, out hit, Mathf.Infinity))
					{
						clearedChunks[i] = true;
						muckChunks[i].Hide(true);
						break;
					}
				}
			}

			if (Array.TrueForAll(clearedChunks, cleared => cleared))
			{
				OnMuckCleared();
			}
		}

		private void OnDragDropReleased(GameObject surface)
		{
			ReleaseDragItem();
			if (itemContainer != null && dragDropItem != null)
			{
				dragDropItem.transform.SetParent(itemContainer.transform, false);
				dragDropItem.transform.localPosition = Vector3.zero;
			}
			GlobalEventDispatcher.DispatchEvent("BUILDING_CLEANING_TOOL_RELEASED", building != null ? building.Id : null);
		}

		private void OnMuckCleared()
		{
			string buildingId = building.Id;
			Action callback = buildingMuckClearedCallback;
			// The callback is cleared before it runs, so later moves, which still see every flag
			// set, cannot call it twice. The id is read first so the event names this building.
			buildingMuckClearedCallback = null;
			if (callback != null)
			{
				callback();
			}
			GlobalEventDispatcher.DispatchEvent("BUILDING_MUCK_CLEARED_EVENT", buildingId);
		}

		private void ReleaseDragItem()
		{
			if (currentDragItem != null)
			{
				currentDragItem.DragDropMovedEvent -= OnDragDropMoved;
				currentDragItem.DragDropReleasedEvent -= OnDragDropReleased;
				currentDragItem = null;
			}
		}
	}
}
