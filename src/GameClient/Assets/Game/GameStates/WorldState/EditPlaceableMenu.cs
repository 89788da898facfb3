/*
 * Places a row of edit buttons and a row of progress pips over a placeable object in the world
 * while it is being moved or selected. Init stores four callbacks, which the button click handlers
 * invoke, and collects the pip sprites. It then hides everything. The shared placeableTransform
 * decides whether LateUpdate follows an object: EnableEditing and a non-zero
 * UpdateSelectProgressBar set it, while DisableEditing and zero progress clear it.
 * canStorePlaceable only takes effect the next time EnableEditing or SetEditingState shows the
 * storage button.
 */
using System;
using UnityEngine;
using Core;
using gs;
using gs.log;
using Talrora;
using Talrora.DataModel;
using Talrora.GameStates;
using Talrora.Managers;
using Talrora.UI;
using Talrora.Utils;

namespace Talrora.GameStates.World
{
	public class EditPlaceableMenu : MonoBehaviour
	{
		public const string ASSET_ID = "editplaceablemenu";
		
		private const string PIP_PREFIX = "Dot{0}";
		
		/// <summary>
		/// Filled by Init, where entry i is the child named Dot{i+1}, so the array order follows
		/// the names rather than the sibling order.
		/// </summary>
		private UI2DSprite[] selectProgressPips;
		
		private gs.log.Logger logger = LoggerFactory.GetLogger<EditPlaceableMenu>();
		
		[SerializeField]
		[HeaderAttribute("UI Variables")]
		[TooltipAttribute("Grid containing the buttons")]
		private UIGrid grid;
		
		[SerializeField]
		private UIButton confirmButton;
		
		[SerializeField]
		private UIButton cancelButton;
		
		[SerializeField]
		private UIButton storageButton;
		
		[SerializeField]
		private UIButton rotateButton;	
		
		[SerializeField]
		private Transform pipContainer;
			
		/// <summary>
		/// When this is non-null, LateUpdate moves the menu over this transform every frame.
		/// </summary>
		private Transform placeableTransform;
		
		/// <summary>
		/// Added to the target's world position before it is mapped to the UI, so the menu can sit
		/// away from the object's pivot.
		/// </summary>
		[SerializeField]
		private Vector3 positionOffset = Vector3.zero;
		
		private Action onRotatePlaceable;
		
		private Action onStorePlaceable;
		
		private Action onCancelPlaceableEdit;
		
		private Action onConfirmPlaceableEdit;
		
		/// <summary>
		/// Read only when buttons are shown, so changing it does not toggle a visible storage
		/// button by itself.
		/// </summary>
		private bool canStorePlaceable = true;
		
		/// <summary>
		/// Must run before UpdateSelectProgressBar, which reads the pip array created here.
		/// </summary>
		public void Init(Action onRotatePlaceable, Action onStorePlaceable, Action onCancelPlaceableEdit,
			Action onConfirmPlaceableEdit)
		{
			this.onRotatePlaceable = onRotatePlaceable;
			this.onStorePlaceable = onStorePlaceable;
			this.onCancelPlaceableEdit = onCancelPlaceableEdit;
			this.onConfirmPlaceableEdit = onConfirmPlaceableEdit;		
			
			selectProgressPips = new UI2DSprite[pipContainer.childCount];
			if (selectProgressPips.Length == 0)
			{
				logger.Error("No pips found.");	
			}

			for (int i = 0; i < pipContainer.childCount; ++i)
			{
				// Child names start at 1: with three children the lookups are Dot1, Dot2 and Dot3.
				selectProgressPips[i] = pipContainer.FindChildComponent<UI2DSprite>(string.Format(
					PIP_PREFIX, (i + 1).ToString()));
			}
			DisableEditing();
			// Zero progress hides every pip and clears the followed transform, so the menu starts
			// inert.
			UpdateSelectProgressBar(null, 0.0f);
		}
		
		public void Dispose()
		{
		}
		
		/// <summary>
		/// Runs in LateUpdate so the object's position after this frame's movement is used.
		/// </summary>
		private void LateUpdate()
		{
			if (placeableTransform != null)
			{
				// Passes both the world camera and the UI camera so the world point can be mapped
				// onto the UI layer.
				transform.OverlayPosition(placeableTransform.position + positionOffset, WorldCamera.ActiveInstance.Camera,
				TalroraUICamera.ActiveInstance, true);
			}
		}
		
		public void EnableEditing(Transform placeableTransform)
		{
			this.placeableTransform = placeableTransform;
			confirmButton.gameObject.SetActive(true);
			cancelButton.gameObject.SetActive(true);
			storageButton.gameObject.SetActive(canStorePlaceable);
			rotateButton.gameObject.SetActive(true);
		}
		
		public void DisableEditing()
		{
			placeableTransform = null;
			confirmButton.gameObject.SetActive(false);
			cancelButton.gameObject.SetActive(false);
			storageButton.gameObject.SetActive(false);
			rotateButton.gameObject.SetActive(false);
		}
		
		public void DisableCancelButton()
		{
			cancelButton.gameObject.SetActive(false);
		}
		
		/// <summary>
		/// Exactly one of confirm and cancel is visible: a valid spot shows confirm, an invalid one
		/// shows cancel. The rotate button is left as it is, and the grid is repositioned to close
		/// gaps left by hidden buttons.
		/// </summary>
		public void SetEditingState(bool validPosition)
		{
			confirmButton.gameObject.SetActive(validPosition);
			cancelButton.gameObject.SetActive(!validPosition);
			storageButton.gameObject.SetActive(canStorePlaceable);
			grid.Reposition();
		}
		
		public bool CanStorePlaceable
		{
			get
			{
				return canStorePlaceable;
			}
			set
			{
				canStorePlaceable = value;
			}
		}
		
		/// <summary>
		/// Unlike the CanStorePlaceable setter, this also repositions the grid, but it still does
		/// not show or hide the storage button itself.
		/// </summary>
		public void EnablePlaceableStorage(bool enable)
		{
			canStorePlaceable = enable;
			grid.Reposition();
		}
		
		/// <summary>
		/// The number of lit pips is round(value × pipCount). With four pips and a value of 0.7,
		/// 2.8 rounds to 3, so the first three pips are enabled.
		/// </summary>
		public void UpdateSelectProgressBar(Transform placeableTransform, float value)
		{
			int pipCount = selectProgressPips.Length;
			if (pipCount == 0)
			{
				return;
			}

			value = Mathf.Clamp01(value);

			// A value near zero means there is no selection in progress, so the menu stops
			// following anything.
			if (Mathf.Approximately(value, 0.0f))
			{
				this.placeableTransform = null;
			}
			else
			{
				this.placeableTransform = placeableTransform;
			}

			int enabledPipCount = Mathf.RoundToInt(value * pipCount);
			for (int i = 0; i < pipCount; ++i)
			{
				selectProgressPips[i].enabled = i < enabledPipCount;
			}
		}
		
		public void OnRotatePlaceableClicked()
		{
			if(onRotatePlaceable != null)
			{
				onRotatePlaceable();
			}
			
			// The rotate sound plays even when no callback was given.
			AudioManager.PlayAudio("sfx_building_rotate");	
		}
		
		public void OnStorePlaceableClicked()
		{		
			if(onStorePlaceable != null)
			{
				onStorePlaceable();
			}		
		}
		
		public void OnCancelPlaceableEditClicked()
		{
			if(onCancelPlaceableEdit != null)
			{
				onCancelPlaceableEdit();
			}
		}
		
		public void OnConfirmPlaceableEditClicked()
		{
			if(onConfirmPlaceableEdit != null)
			{
				onConfirmPlaceableEdit();
			}
		}
	}
}
