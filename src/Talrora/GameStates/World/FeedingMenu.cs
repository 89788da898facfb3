using System;
using System.Collections.Generic;
using Talrora.DataModel;
using Talrora.DataModel.Feeding;
using Talrora.DataModel.Fishing;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using Talrora.UI;
using UnityEngine;

namespace Talrora.GameStates.World
{
	/// <summary>
	/// The feeding menu: fish (the building's required fish, then wildcard fish) are fed to raise a building's bonus;
	/// once the fish fed reach the level's requirement the building gains its next bonus level.
	/// </summary>
	public class FeedingMenu : BaseMenu
	{
		public const string ASSET_ID = "FeedingMenu";

		[SerializeField]
		private TMPro.TextMeshPro progressLabel;

		private string selectedBuildingId;

		public string SelectedBuildingId { get { return selectedBuildingId; } }

		public void Init(Action onClosedCallback, string centerOnBuildingId)
		{
			Init(onClosedCallback);
			selectedBuildingId = centerOnBuildingId;
			if (string.IsNullOrEmpty(selectedBuildingId))
			{
				List<BaseBuilding> buildings = BuildingBonusManager.GetActiveBuildingsWithBonuses();
				selectedBuildingId = buildings.Count > 0 ? buildings[0].Id : null;
			}
			UpdateView();
		}

		public void SelectBuilding(string buildingId)
		{
			selectedBuildingId = buildingId;
			UpdateView();
		}

		/// <summary>Feeds what fish the player has towards the selected building's next bonus level.</summary>
		public void OnFeedButtonClicked()
		{
			BuildingBonusReqVO reqVO = string.IsNullOrEmpty(selectedBuildingId) ? null : BuildingBonusManager.FindNextBuildingBonusReqVO(selectedBuildingId);
			if (reqVO == null)
			{
				return;
			}

			BuildingBonusModel bonusModel = BuildingBonusManager.FeedingModel.AddOrGetBuildingBonusModel(reqVO.BuildingId, reqVO.ItemAmount);
			List<FishItemDef> fishDefs = new List<FishItemDef> { ItemManager.GetItemDef<FishItemDef>(reqVO.ItemId) };
			fishDefs.AddRange(FishingManager.GetWildcardFishItemDefs());

			// a fish counts as its feeding value (wildcards may be worth more than one)
			foreach (FishItemDef fishDef in fishDefs)
			{
				int value = Math.Max(1, fishDef.FeedingValue);
				long owned = InventoryManager.InventoryItemCount(fishDef.Id);
				int fed = (int)Math.Min((bonusModel.NeededDelta + value - 1) / value, owned);
				if (fed <= 0)
				{
					continue;
				}
				InventoryManager.RemoveFeedingInventoryItem(fishDef.Id, fed, reqVO.BuildingId);
				bonusModel.FishFed = Math.Min(bonusModel.FishNeeded, bonusModel.FishFed + fed * value);
			}

			if (bonusModel.NeededDelta <= 0)
			{
				BaseBuilding building = BuildingManager.GetBuilding(reqVO.BuildingId);
				BuildingBonusManager.FeedingModel.TryRemoveBuildingBonusModel(reqVO.BuildingId);
				BuildingBonusManager.SetBuildingBonusLevel(building, building.Model.BuildingBonusLevel + 1);
			}
			else
			{
				// keep the partial progress in the feeding state
				IDictionary<string, BuildingBonusModel> bonuses = BuildingBonusManager.FeedingModel.BuildingBonuses;
				bonuses[reqVO.BuildingId] = bonusModel;
				BuildingBonusManager.FeedingModel.BuildingBonuses = bonuses;
			}
			UpdateView();
		}

		private void UpdateView()
		{
			if (progressLabel == null)
			{
				return;
			}
			BuildingBonusReqVO reqVO = string.IsNullOrEmpty(selectedBuildingId) ? null : BuildingBonusManager.FindNextBuildingBonusReqVO(selectedBuildingId);
			if (reqVO == null)
			{
				progressLabel.text = Utils.LocalizationUtils.Get("max-level");
				return;
			}
			BuildingBonusModel bonusModel = BuildingBonusManager.FeedingModel.AddOrGetBuildingBonusModel(reqVO.BuildingId, reqVO.ItemAmount);
			progressLabel.text = string.Format("{0}/{1}", bonusModel.FishFed, bonusModel.FishNeeded);
		}
	}
}
