using UnityEngine;
using Core;
using Talrora.DataModel;
using Talrora.Managers;
using Talrora.UI.State;
using Talrora.UI;
using Talrora.Utils;

namespace Talrora.GameStates.World
{
/// <summary>
/// Icon, quantity label and selection state for one storage item. Clicks are reported through
/// Selected.
/// </summary>
public class StorageBuildingItemUI : MonoBehaviour, System.IDisposable {

	// ==================================================
	// Declarations
	// ==================================================

	/// <summary>
	/// The name of the selected state used to change the state of the state controller.
	/// </summary>
	public static readonly string STORAGE_ITEM_SELECTED_STATE = "Selected";

	/// <summary>
	/// The name of the unselected state used to change the state of the state controller.
	/// </summary>
	public static readonly string STORAGE_ITEM_UNSELECTED_STATE = "Unselected";

	/// <summary>
	/// The Selected event that is dispatched when the user clicks the ui and selects a different item.
	/// </summary>
	public event System.Action<StorageBuildingItemUI> Selected;

	// ==================================================
	// Properties
	// ==================================================

	/// <summary>
	/// Gets or sets the item of this UI.
	/// </summary>
	/// <value>The item.</value>
	public ItemDef Item
	{
		get { return itemDef; }
		set
		{
			// Null is rejected, so callers must check first. Init must run before this, since
			// asyncTexture is found there.
			if (value == null)
			{
				throw new System.InvalidOperationException("Cannot display a null item");
			}
			itemDef = value;
			asyncTexture.SetTextureAssetId(value.IconAssetId);
		}
	}

	/// <summary>
	/// Gets or sets the quantity.
	/// </summary>
	/// <value>The quantity.</value>
	public long Quantity
	{
		get { return quantity; }
		set
		{
			quantity = value;
			label.text = LocalizationUtils.Get("generic-quantity-prefix", new System.Collections.Generic.Dictionary<string, string>{{ "{VALUE}", value.ToString() }});
		}
	}

	/// <summary>
	/// Gets or sets whether or not this item ui should be shown as selected or not.
	/// </summary>
	/// <value><c>true</c> if is selected; otherwise, <c>false</c>.</value>
	public bool IsSelected
	{
		get { return isSelected; }
		set
		{
			isSelected = value;
			// The flag is stored even when no state controller is assigned.
			if (stateController != null)
			{
				if (isSelected)
				{
					stateController.ChangeState (STORAGE_ITEM_SELECTED_STATE);
				}
				else
				{
					stateController.ChangeState (STORAGE_ITEM_UNSELECTED_STATE);
				}
			}
		}
	}

	// ==================================================
	// Fields
	// ==================================================

	#region UI Variables

	[Header("UI Variables")]
	[SerializeField]
	[Tooltip("The icon that will be updated based on the item type.")]
	private UITexture icon;

	[SerializeField]
	[Tooltip("The label that will be filled in with the quantity of the item displayed.")]
	private TMPro.TextMeshPro label;

	[SerializeField]
	[Tooltip("The state controller for selected vs unselected.")]
	private UIStateController stateController;

	#endregion UI Variables

	#region Variables

	// main/top level items
	private ItemDef itemDef;
	private long quantity;
	private bool isSelected;

	// components
	private UIAsyncTexture asyncTexture;
	#endregion Variables

	// ==================================================
	// Loading
	// ==================================================

	#region Loading

	public void Init ()
	{
		// Every item starts unselected.
		IsSelected = false;
		// The icon is looked up on the child named "ItemIcon".
		asyncTexture = GameObjectUtils.FindChildComponent<UIAsyncTexture> (transform, "ItemIcon");
	}

	public void Dispose ()
	{

	}

	#endregion Loading

	#region Delegated Methods

	public void HandleClick ()
	{
		// Only raises Selected; listeners decide whether to set IsSelected.
		if (Selected != null)
		{
			Selected (this);
		}
	}
	#endregion Delegated Methods
}
}
