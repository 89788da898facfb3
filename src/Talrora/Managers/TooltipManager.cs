/*
 * Keeps at most one tooltip on screen. Each show destroys the current tooltip and instantiates the
 * asset for the requested type. It then parents the tooltip to the game state's overlay container
 * and hands it its target and side. A tooltip that cannot be created, or that rejects its data, is
 * logged and destroyed, leaving none active.
 */
using System;
using System.Collections.Generic;
using Core;
using Core.AssetManager;
using Talrora.GameStates;
using Talrora.UI.Tooltips;
using UnityEngine;

namespace Talrora.Managers
{
	/// <summary>
	/// Shows one tooltip at a time over the overlay container, next to a target, and hides it.
	/// </summary>
	public static class TooltipManager
	{
		public enum TooltipType
		{
			HEADER_BODY,
			BODY,
			RECIPE,
			HARVESTABLE,
			BUILDING_SHOP_ITEM,
			ANIMAL_PRODUCTION_BUILDING
		}

		public enum TooltipShowSide
		{
			TOP,
			BOTTOM,
			LEFT,
			RIGHT
		}

		private static readonly gs.log.Logger logger = gs.LoggerFactory.GetLogger<BaseTooltip>();

		/// <summary>
		/// Every TooltipType value has an entry, so the public ShowTooltip lookup finds each type.
		/// </summary>
		private static readonly Dictionary<TooltipType, string> tooltipAssetIds = new Dictionary<TooltipType, string>
		{
			{ TooltipType.HEADER_BODY, HeaderBodyTooltip.ASSET_ID },
			{ TooltipType.BODY, BodyTooltip.ASSET_ID },
			{ TooltipType.RECIPE, RecipeTooltip.ASSET_ID },
			{ TooltipType.HARVESTABLE, HarvestableTooltip.ASSET_ID },
			{ TooltipType.BUILDING_SHOP_ITEM, BuildingShopItemTooltip.ASSET_ID },
			{ TooltipType.ANIMAL_PRODUCTION_BUILDING, AnimalProductionBuildingTooltip.ASSET_ID }
		};

		private static BaseTooltip activeTooltip;

		public static BaseTooltip ActiveTooltip { get { return activeTooltip; } }

		/// <summary>Starts the world's tooltips with none showing.</summary>
		public static void Init()
		{
			HideTooltip();
		}

		public static bool IsTooltipShowing()
		{
			return activeTooltip != null;
		}

		public static void ShowTooltip(TooltipType type, TooltipShowSide side, Transform target, PropertyContainer properties)
		{
			ShowTooltip(tooltipAssetIds[type], side, target, properties);
		}

		public static void ShowGemSpendConfirmTooltip(Transform target, TooltipShowSide side, Action confirmedCallback)
		{
			ShowTooltip(HardCurrencySpendConfirmationTooltip.ASSET_ID, side, target,
				new PropertyContainer(HardCurrencySpendConfirmationTooltip.CONFIRMED_CALLBACK_KEY, confirmedCallback));
		}

		public static void HideTooltip()
		{
			// activeTooltip is cleared before Hide runs, so anything Hide triggers already sees no
			// tooltip showing.
			BaseTooltip tooltip = activeTooltip;
			activeTooltip = null;
			if (tooltip == null)
			{
				return;
			}

			tooltip.Hide();
			UnityEngine.Object.Destroy(tooltip.gameObject);
		}

		private static void ShowTooltip(string assetId, TooltipShowSide side, Transform target, PropertyContainer properties)
		{
			HideTooltip();

			// A passed container is written to in place. The caller's properties gain
			// targetTransform and showSide, with the side stored as its int value.
			PropertyContainer data = properties ?? new PropertyContainer();
			data["targetTransform"] = target;
			data["showSide"] = (int)side;

			GameObject tooltipObject = AssetManager.Instance.Instantiate<GameObject>(assetId);
			BaseTooltip tooltip = tooltipObject != null ? tooltipObject.GetComponent<BaseTooltip>() : null;
			if (tooltip == null)
			{
				logger.Error("Could not create tooltip '{0}'", assetId);
				if (tooltipObject != null)
				{
					UnityEngine.Object.Destroy(tooltipObject);
				}
				return;
			}

			// Parented before Init, so Init runs with the tooltip already under the overlay
			// container.
			tooltipObject.transform.SetParent(TalroraGameStateController.Instance.OverlayContainer, false);
			if (!tooltip.Init(data))
			{
				logger.Error("Tooltip '{0}' refused its data", assetId);
				tooltipObject.SetActive(false); // no LateUpdate positioning of an uninitialised tooltip before it goes
				UnityEngine.Object.Destroy(tooltipObject);
				return;
			}

			// Recorded as active only after Init succeeds; Preshow then runs before Show.
			activeTooltip = tooltip;
			tooltip.Preshow();
			tooltip.Show();
		}
	}
}
