using System.Linq;
using Core.AssetManager;
using Talrora.Managers;
using Talrora.GameStates.World.Fishing;
using UnityEngine;

namespace Talrora.GameStates.World.Actions
{
	/// <summary>
	/// The fishing pond: runs the fishing controller (chunks, catches, tools) with its 3D view (FishingRoot, found
	/// under the pond or made from its asset) and its 2D view (FishingUI); the HUD is hidden meanwhile.
	/// </summary>
	public class FishingAction : ManageBuildingAction
	{
		public const string FISHING_ROOT_ASSET_ID = "FishingRoot";

		private FishingController controller;
		private FishingRoot fishingView3D;
		private FishingUI fishingView2D;
		private bool createdView3D;

		public FishingAction()
		{
			// Fishing input goes through its own UI (tools dragged over the pond view), not the world.
			handlesInput = false;
			handlesWorldZoom = false;
			handlesPlaceableSelection = false;
			handlesBuildingSelection = false;
			focusCameraOnBuilding = false;
		}

		protected override bool ShouldJiggle { get { return false; } }

		public FishingController Controller { get { return controller; } }
		public FishingRoot FishingView3D { get { return fishingView3D; } }
		public FishingUI FishingView2D { get { return fishingView2D; } }

		public override void OnEnter()
		{
			base.OnEnter();

			Owner.Container.HideHud(true, true, true);

			// the pond's assets (the catchables' prefabs, FishingUI, and FishingRoot when the pond has none), loaded as the game loads them
			foreach (string assetId in FishingController.GetAllAssets(TalroraDataManager.Config).Concat(new[] { FISHING_ROOT_ASSET_ID }))
			{
				AssetManager.Instance.LoadAssetSync(assetId);
			}
			controller = new FishingController();
			controller.Init(this);

			fishingView3D = building.GetComponentInChildren<FishingRoot>(true);
			if (fishingView3D == null)
			{
				GameObject rootObject = AssetManager.Instance.Instantiate<GameObject>(FISHING_ROOT_ASSET_ID);
				fishingView3D = rootObject != null ? rootObject.GetComponent<FishingRoot>() : null;
				createdView3D = fishingView3D != null;
			}
			if (fishingView3D == null)
			{
				Complete();
				return;
			}
			fishingView3D.gameObject.SetActive(true);
			fishingView3D.Init(controller);

			fishingView2D = Owner.Container.CreateGetFishingUI();
			fishingView2D.Init(this);
		}

		public override void OnExit()
		{
			base.OnExit();

			Owner.Container.HideFishingShopMenu(true);
			Owner.Container.DestroyFishingUI();
			fishingView2D = null;

			if (fishingView3D != null)
			{
				fishingView3D.Dispose();
				if (createdView3D)
				{
					Object.Destroy(fishingView3D.gameObject);
				}
				else
				{
					fishingView3D.gameObject.SetActive(false);
				}
				fishingView3D = null;
			}
			controller = null;

			Owner.Container.ShowHud(true, false);
		}

		/// <summary>Leaves the pond for the feeding building's menu.</summary>
		public void OpenFeedingMenu()
		{
			Core.PropertyContainer data = new Core.PropertyContainer();
			data.Add("building", Managers.BuildingManager.FeedingBuilding);
			data.Add("focusCameraOnBuilding", false);
			HandleChangeAction(new ManageFeedingBuildingAction(), data);
		}
	}
}
