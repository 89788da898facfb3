/*
 * Drives one tool button in the fishing UI. Init stores the def, shows its icon, subscribes to the
 * enable and disable events and draws the label. Dispose removes those two subscriptions, so each
 * Init needs a matching Dispose. A drag starts only when tools are enabled, the tool is unlocked
 * and at least one is held. The dragging flag then gates OnDrag and OnDragEnd, and the button
 * returns to its saved local position on release.
 */
using Core;
using Talrora.DataModel;
using Talrora.DataModel.Fishing;
using Talrora.Managers;
using Talrora.UI;
using Talrora.Utils;
using UnityEngine;

namespace Talrora.GameStates.World.Fishing
{
	/// <summary>
	/// A fishing tool in the fishing UI: shows its count (or its unlock level); dragging it out selects the tool
	/// (FISH_TOOL_SELECTED_EVENT with its def), moving it aims it (FISH_TOOL_MOVE_EVENT with the screen point) and
	/// releasing it uses it (FISH_TOOL_DESELECTED_EVENT). With none left, a tap opens the fishing shop.
	/// </summary>
	public class FishingToolElement : MonoBehaviour, IEventHandler
	{
		[SerializeField]
		private TMPro.TextMeshPro countLabel;
		[SerializeField]
		private UIAsyncTexture toolTexture;

		private FishingToolDef fishingToolDef;
		private Vector3 startPosition;
		private bool dragging;
		private bool toolsEnabled = true;

		public FishingToolDef FishingToolDef { get { return fishingToolDef; } }

		/// <summary>
		/// Count and Unlocked both dereference fishingToolDef, so they need Init to have run. Count
		/// reads the inventory on every call.
		/// </summary>
		public long Count { get { return InventoryManager.InventoryItemCount(ItemDef.ItemType.FishingTool, fishingToolDef.Id); } }

		public bool Unlocked { get { return PlayerModel.Instance.Level >= fishingToolDef.LevelReq; } }

		public void Init(FishingToolDef fishingToolDef)
		{
			this.fishingToolDef = fishingToolDef;
			if (toolTexture != null)
			{
				toolTexture.SetTextureAssetId(fishingToolDef.IconAssetId);
			}
			GlobalEventDispatcher.Subscribe("FISH_TOOL_ENABLE_EVENT", this, true);
			GlobalEventDispatcher.Subscribe("FISH_TOOL_DISABLE_EVENT", this, true);
			UpdateView();
		}

		public void Dispose()
		{
			GlobalEventDispatcher.Unsubscribe("FISH_TOOL_DISABLE_EVENT", this);
			GlobalEventDispatcher.Unsubscribe("FISH_TOOL_ENABLE_EVENT", this);
		}

		public void UpdateView()
		{
			if (countLabel != null && fishingToolDef != null)
			{
				// Locked tools show the localized unlock text with {LEVEL} replaced by LevelReq,
				// for example 12. Unlocked tools show the held count, even when it is 0.
				countLabel.text = Unlocked ? Count.ToString() :
					LocalizationUtils.Get("unlocks-at-level", new System.Collections.Generic.Dictionary<string, string> { { "{LEVEL}", fishingToolDef.LevelReq.ToString() } });
			}
		}

		public void SetCollidersEnabled(bool enable)
		{
			// Passing true includes colliders on inactive children.
			foreach (Collider collider in GetComponentsInChildren<Collider>(true))
			{
				collider.enabled = enable;
			}
		}

		public void HandleEvent(string eventType, object eventData)
		{
			// Only two events are subscribed, so anything other than the enable event is the
			// disable event, and the last one received wins.
			toolsEnabled = eventType == "FISH_TOOL_ENABLE_EVENT";
		}

		private bool CanUse { get { return toolsEnabled && Unlocked && Count > 0; } }

		void OnClick()
		{
			// A locked tool ignores taps. UpdateView is handed to the shop as its hidden callback,
			// so the count redraws once the shop closes.
			if (Unlocked && Count <= 0)
			{
				WorldUI.Instance.ShowFishingShopMenu(fishingToolDef.Id, UpdateView);
			}
		}

		void OnDragStart()
		{
			if (!CanUse)
			{
				return;
			}
			dragging = true;
			// The starting local position is saved so that OnDragEnd can put the button back.
			startPosition = transform.localPosition;
			GlobalEventDispatcher.DispatchEvent("FISH_TOOL_SELECTED_EVENT", fishingToolDef);
		}

		void OnDrag(Vector2 delta)
		{
			if (!dragging)
			{
				return;
			}
			Camera uiCamera = UICamera.currentCamera;
			if (uiCamera != null)
			{
				Vector2 position = UICamera.lastEventPosition;
				// The current pointer point and the point one delta earlier are both converted to
				// world space; their difference is the world move for this frame. For example, a
				// 10-pixel delta moves the button by whatever world distance 10 pixels spans for
				// that camera. Zeroing z keeps the button in its plane.
				Vector3 worldDelta = uiCamera.ScreenToWorldPoint(position) - uiCamera.ScreenToWorldPoint(position - delta);
				worldDelta.z = 0;
				transform.position += worldDelta;
			}
			// The screen position is dispatched even when no UI camera exists; the cast gives it a
			// z of 0.
			GlobalEventDispatcher.DispatchEvent("FISH_TOOL_MOVE_EVENT", (Vector3)UICamera.lastEventPosition);
		}

		void OnDragEnd()
		{
			if (!dragging)
			{
				return;
			}
			dragging = false;
			transform.localPosition = startPosition;
			GlobalEventDispatcher.DispatchEvent("FISH_TOOL_DESELECTED_EVENT", fishingToolDef);
		}
	}
}
