/*
 * Fills and positions a tooltip menu that describes a kitten's level and bonus. Init runs the base
 * initialization with the close callback and looks up the kitten's character definition. It then
 * sets the title, subtitle and body, places the menu over the kitten and shows it. If the
 * definition is missing, it logs an error, invokes the close callback and returns without showing
 * the menu.
 */
using Talrora.DataModel;
using Talrora.Managers;
using Talrora.UI;
using Talrora.Utils;
using System;
using TMPro;
using UnityEngine;

namespace Talrora.GameStates.World
{
	public class KittenDescriptionMenu : BaseMenu
	{
		public const string ASSET_ID = "KittenDescriptionToolTip";
		public const string KITTEN_DESCRIPTION_LOC_POSTFIX = "-desc";

		[SerializeField]
		private TextMeshPro titleLabel;

		[SerializeField]
		private TextMeshPro subtitleLabel;

		[SerializeField]
		private TextMeshPro bodyLabel;

		Kitten kitten;

		Transform cachedTransform;

		private static gs.log.Logger logger = 
			gs.LoggerFactory.GetLogger<DefaultLogger> ();

		/// <summary>
		/// The transform is cached the first time it is read.
		/// </summary>
		public Transform CachedTransform
		{
			get
			{
				if (cachedTransform == null)
				{
					cachedTransform = transform;
				}
				
				return cachedTransform;
			}
		}

		public void Init(Kitten kitten, Action onClosedCallback)
		{
			base.Init(onClosedCallback);

			this.kitten = kitten;

			CharacterDef characterDef = ItemManager.GetItemDef<CharacterDef>(kitten.KittenModel.KittenId);

			// With no definition there is nothing to describe, so the caller's close callback runs
			// as if the menu had been closed, and Show is never called.
			if (characterDef == null)
			{
				logger.Error("Kitten with id {0} has no kitten def.", kitten.KittenModel.KittenId);
				if (onClosedCallback != null)
				{
					onClosedCallback();
				}
				return;
			}

			// Overwrite all the fields.
			this.titleLabel.text = LocalizationUtils.Get(
				"kitten-level",
				new System.Collections.Generic.Dictionary<string, string>()
				{
					{ "{LEVEL}", kitten.KittenModel.CurrentLevel.ToString() }
				});

			this.subtitleLabel.text = LocalizationUtils.Get("kitten-menu-subtitle", null);
			
			// The sign is dropped, so a bonus of -15 is displayed as 15.
			float bonus = Math.Abs(KittenBonusManager.GetCurrentBonusPercentage(characterDef.BonusDefId));
			// The description key is the bonus def id followed by -desc.
			string descriptionKey = string.Format("{0}{1}", characterDef.BonusDefId, KITTEN_DESCRIPTION_LOC_POSTFIX); 
			this.bodyLabel.text = LocalizationUtils.Get(descriptionKey, new System.Collections.Generic.Dictionary<string, string>()
				{
					{ "{PERCENTAGE}", bonus.ToString() }
				});

			UpdatePosition();

			Show();
		}

		/// <summary>
		/// Updates the rendering position of this widget.
		/// </summary>
		private void UpdatePosition()
		{
			Bounds bounds = kitten.GetBounds();
			
			UIWidget uiWidget = this.GetComponent<UIWidget>();

			// Only the y component of this screen projection is used below.
			Vector3 growthTimerScreenPoint = WorldCamera.ActiveInstance.Camera.WorldToScreenPoint(kitten.TrackingNode.position);

			// Offset the tooltip vertically by half its height.
			Vector3 uiOffset = new Vector3(0f,
				growthTimerScreenPoint.y,
				0f) + new Vector3(0f, uiWidget.height / 2, 0f);

			// Converts the tracked screen height, raised by half the widget height, into a
			// UI-world position.
			Vector3 worldTopRight = TalroraUICamera.ActiveInstance.ScreenToWorldPoint(uiOffset);

			// Overlays the menu at the kitten's bounds center, then adds the converted y to that
			// position and zeroes z to keep the menu on the UI plane.
			NGUIMath.OverlayPosition(CachedTransform, bounds.center, WorldCamera.ActiveInstance.Camera, TalroraUICamera.ActiveInstance);
			Vector3 newPosition = CachedTransform.position;
			newPosition.y += worldTopRight.y;
			newPosition.z = 0;
			CachedTransform.position = newPosition;
		}
	}
}
