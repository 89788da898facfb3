using gs.data;
using System.Linq;
using Talrora.DataModel;
using Talrora.DataModel.Buildings;
using Talrora.GameStates;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Actions;
using Talrora.GameStates.World.Buildings;
using Talrora.GameStates.World.Fishing;
using Talrora.Managers;
using Talrora.Tests.Player;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.Buildings
{
	/// <summary>
	/// The shipped world (player/'s boot, state0/config0): a tap on each kind of building opens its action and menu,
	/// and a choice made on the menu reaches the building.
	/// </summary>
	public class BuildingMenuTests : EngineTest
	{
		readonly WorldState world;

		public BuildingMenuTests()
		{
			// The shipped config and state, unlike the test data the other building tests use.
			world = Talrora.Tests.Player.ShippedWorld.Enter();
			Assert.IsType<IdleAction>(world.ActionStateMachine.CurrentState);
		}

		/// <summary>The player's tap on the building's placeable, as the host feeds it: no UI under it, it falls through to the world.</summary>
		T Tap<T>(string placeableId) where T : BaseAction
		{
			BaseBuilding building = PlaceableManager.GetPlaceable(placeableId).Building;
			UICamera.Tap(null, WorldCamera.ActiveInstance.Camera.WorldToScreenPoint(building.transform.position));
			Host.Advance(1f);
			AssertNoExceptions();
			return Assert.IsType<T>(world.ActionStateMachine.CurrentState);
		}

		/// <summary>A tap on a button of a menu, found by its path under the menu.</summary>
		static void TapButton(Component menu, string path)
		{
			// Transform.Find gives null for a path that is not there, so a renamed button fails
			// here with a NullReferenceException rather than an assert.
			UICamera.Tap(menu.transform.Find(path).gameObject);
			Host.Advance(1f);
			AssertNoExceptions();
		}

		/// <summary>Drags a UI item onto another UI object, finger positions seen from the UI camera.</summary>
		internal static void DragOnto(GameObject item, Transform target)
		{
			// Both ends are UI objects, so both are mapped through the UI camera. DragOver maps
			// its targets through the world camera instead.
			Camera ui = TalroraUICamera.ActiveInstance;
			UICamera.Drag(item, ui.WorldToScreenPoint(item.transform.position), ui.WorldToScreenPoint(target.position));
			Host.Advance(1f);
			AssertNoExceptions();
		}

		static void Wait(int seconds)
		{
			ServerTimestampManager.TimeOffsetSeconds += seconds;
			Host.Advance(1f);
		}

		[Fact]
		public void BreadDroppedOnTheBakerysQueueIsMadeFromTwoWheat()
		{
			Tap<ManageProductionBuildingAction>("p_bakery");
			ProductionBuildingMenu menu = WorldUI.Instance.GetComponentInChildren<ProductionBuildingMenu>();
			ProductionBuilding bakery = (ProductionBuilding)PlaceableManager.GetPlaceable("p_bakery").Building;
			// the queue's free slots, then the next slot locked at its cost (config0's default slots)
			ProductionBuildingMenuSlot third = menu.transform.Find("Queue/Anchors/A3/3").GetComponentInChildren<ProductionBuildingMenuSlot>();
			Assert.True(third.Locked);
			// The unlock costs 5 gems; the purchase below is checked against the same 5.
			Assert.Equal("5 hard-currency-icon", third.transform.Find("Locked/UnlockButton/UnlockCost").GetComponent<TMPro.TextMeshPro>().text);
			Assert.Equal(new[] { third }, menu.GetComponentsInChildren<ProductionBuildingMenuSlot>().Where(s => s.transform.Find("Locked/UnlockButton").gameObject.activeSelf)); // only the locked slot offers its unlock
			int gems = PlayerModel.Instance.CurrencyBalance("premium");
			TapButton(third, "Locked/UnlockButton");
			TapButton(TooltipManager.ActiveTooltip, "ConfirmButton");
			Assert.True(!third.transform.Find("Locked/UnlockButton").gameObject.activeSelf && bakery.Model.QueueSize == 3 && PlayerModel.Instance.CurrencyBalance("premium") == gems - 5, "the third slot bought for 5 gems");

			DragOnto(menu.GetGoodItem("bread").gameObject, menu.transform.Find("Queue/Drop"));
			Assert.Equal(new[] { "bread" }, bakery.Model.QueuedGoodIds);
			// Two wheat per bread: 3 left means the player began with 5.
			Assert.Equal(3, InventoryManager.InventoryItemCount("wheat"));
			// Slot "1" is the bread's, the only slot counting down.
			Assert.Equal(new[] { "1" }, menu.GetComponentsInChildren<ProductionBuildingMenuSlot>().Where(s => s.transform.Find("InProduction/RushCost").gameObject.activeSelf).Select(s => s.transform.parent.name)); // only the bread's slot offers its rush

			DragOnto(menu.GetGoodItem("bread").gameObject, menu.transform.Find("Queue/Drop"));
			// the player leaves for 45 s and comes back twice: the second bread, begun when the first was done, is still due at 60 s
			ServerTimestampManager.TimeOffsetSeconds += 45;
			Host.ApplicationFocus(true);
			Host.ApplicationFocus(true);
			Wait(16);
			AssertNoExceptions();
			Assert.Equal(2, InventoryManager.InventoryItemCount("bread"));
			Assert.Empty(bakery.Model.QueuedGoodIds);
		}

		[Fact]
		public void TheAxeDroppedOnTheRocksMenuClearsTheRock()
		{
			Tap<ManageDebrisBuildingAction>("p_rock");
			DebrisBuildingMenu menu = WorldUI.Instance.GetComponentInChildren<DebrisBuildingMenu>();

			DragOnto(menu.transform.Find("Container/Items/Clearer").gameObject, menu.transform.Find("Container/Drop"));
			Assert.Null(PlaceableManager.GetPlaceable("p_rock"));
			// The axe is used up by the clearing.
			Assert.Equal(0, InventoryManager.InventoryItemCount("axe"));
			Assert.IsType<IdleAction>(world.ActionStateMachine.CurrentState);
		}

		[Fact]
		public void TheGemsShopListsTheBundlesFromTheHudAndFromARefusalAndAPurchaseIsAnsweredUnpaid()
		{
			WorldUI ui = WorldUI.Instance;
			ShippedWorld.SetInConsole("General", "Gems", 0); // the player has spent the gems
			ShippedWorld.SetInConsole("Debris Clearers", "Axe", 0); // and used the axe

			TapButton(ui, "Foreground/AddHCRegion/AddHCButton");
			Talrora.UI.IAPShopMenu shop = ui.GetComponentInChildren<Talrora.UI.IAPShopMenu>();
			Assert.False(shop.transform.Find("All").gameObject.activeInHierarchy); // it opens on its popular tab (gems_small)
			TapButton(shop, "AllTab");
			Assert.Equal(new[] { "gems_small", "gems_large" }, shop.transform.Find("All/Grid").GetComponentsInChildren<Talrora.UI.IAPShopEntry>().Select(e => e.Def.Id));
			UICamera.Tap(shop.transform.Find("All/Grid").GetComponentInChildren<Talrora.UI.IAPShopEntry>().gameObject);
			Host.Advance(1f);
			Transform failed = ui.GetComponentInChildren<Talrora.UI.IAPConfirmationMenu>().transform.Find("Failed"); // the store answered unpaid
			Assert.True(failed.gameObject.activeInHierarchy);
			Assert.Equal(new[] { "Purchase failed", "The store could not complete your purchase. You were not charged." }, failed.GetComponentsInChildren<TMPro.TextMeshPro>().Select(label => label.text));
			TapButton(ui.GetComponentInChildren<Talrora.UI.IAPConfirmationMenu>(), "OkButton");
			Assert.Null(ui.GetComponentInChildren<Talrora.UI.IAPShopMenu>());
			// The unpaid purchase left the gems at the 0 set above.
			Assert.Equal(0, PlayerModel.Instance.CurrencyBalance("premium"));

			// the rock without an axe: the missing tool is offered for gems, which the player lacks: the shop opens
			Tap<ManageDebrisBuildingAction>("p_rock");
			DebrisBuildingMenu menu = ui.GetComponentInChildren<DebrisBuildingMenu>();
			DragOnto(menu.transform.Find("Container/Items/Clearer").gameObject, menu.transform.Find("Container/Drop"));
			TapButton(Object.FindObjectOfType<Talrora.UI.Popup.SpendToContinuePopup>(), "SpendButton");
			Assert.NotNull(ui.GetComponentInChildren<Talrora.UI.IAPShopMenu>());
			// The rock stays, because the gems for the axe were never bought.
			Assert.NotNull(PlaceableManager.GetPlaceable("p_rock"));
		}

		[Fact]
		public void ACropPlantedWithTooFewCoinsIsRushedFromItsTooltipOnceTheGemsSuffice()
		{
			// 1 coin against wheat's 2 and 1 gem: the missing coin takes the only gem, leaving 0.
			ShippedWorld.SetInConsole("General", "Coins", 1);
			ShippedWorld.SetInConsole("General", "Gems", 1);
			FarmPlot plot = ((FarmBuilding)PlaceableManager.GetPlaceable("p_farm1").Building).FarmPlots[0];
			Tap<PlantHarvestableFarmPlotAction>("p_farm1");
			Assert.False(WorldUI.Instance.GetComponentInChildren<FarmBuildingMenu>().HarvestTool.gameObject.activeSelf, "planting offers no sickle");
			BuildingActionTests.DragOver(WorldUI.Instance.GetComponentInChildren<FarmBuildingMenu>().GetMenuGoodItem("wheat").gameObject, plot.transform.position);
			// wheat costs 2 coins to plant: the missing coin is bought for a gem
			TapButton(Object.FindObjectOfType<Talrora.UI.Popup.SpendToContinuePopup>(), "SpendButton");
			Assert.Equal(FarmPlotModel.PlotStates.Growing, plot.Model.PlotState);
			Assert.Equal(0, PlayerModel.Instance.CurrencyBalance("premium"));

			UICamera.Tap(null, WorldCamera.ActiveInstance.Camera.WorldToScreenPoint(plot.transform.position));
			Host.Advance(1f);
			Assert.IsType<RushHarvestFarmPlotAction>(world.ActionStateMachine.CurrentState);
			FarmBuildingRushHarvestMenu rush = WorldUI.Instance.GetComponentInChildren<FarmBuildingRushHarvestMenu>();
			// The gem went on the planting, so this rush cannot be paid.
			TapButton(rush, "RushButton"); // the rush's gem is missing: the gems shop opens and the crop grows on
			TapButton(WorldUI.Instance.GetComponentInChildren<Talrora.UI.IAPShopMenu>(), "CloseButton");
			Assert.Equal(FarmPlotModel.PlotStates.Growing, plot.Model.PlotState);
			// One gem is enough for the rush, which leaves 0 again.
			ShippedWorld.SetInConsole("General", "Gems", 1);
			TapButton(rush, "RushButton");
			Assert.Equal(FarmPlotModel.PlotStates.ReadyToHarvest, plot.Model.PlotState);
			Assert.Equal(0, PlayerModel.Instance.CurrencyBalance("premium"));
			Assert.IsType<IdleAction>(world.ActionStateMachine.CurrentState);

			// the barn is full: the harvest is refused with the storage-full note, and the crop waits
			ShippedWorld.SetInConsole("Goods", "Wheat", InventoryManager.InventoryItemCount("wheat") + PlayerModel.Instance.GoodsStorageCapacity - InventoryManager.GetStorageInventoryCount("goods"));
			Tap<HarvestFarmPlotAction>("p_farm1");
			Assert.True(WorldUI.Instance.GetComponentInChildren<FarmBuildingMenu>().HarvestTool.gameObject.activeSelf && !WorldUI.Instance.GetComponentInChildren<FarmBuildingMenu>().transform.Find("Items").gameObject.activeSelf, "harvesting offers the sickle, no seeds");
			BuildingActionTests.DragOver(WorldUI.Instance.GetComponentInChildren<FarmBuildingMenu>().HarvestTool.gameObject, plot.transform.position);
			AssertNoExceptions();
			Assert.Equal(FarmPlotModel.PlotStates.ReadyToHarvest, plot.Model.PlotState);
			Assert.NotNull(WorldUI.Instance.transform.Find("Foreground/InvalidActionManager").GetComponentInChildren<InvalidActionCta>());
		}

		[Fact]
		public void FruitsRefusedByAFullBarnShowTheStorageFullNoteAndItsUpgradeOffer()
		{
			ShippedWorld.SetInConsole("Goods", "Wheat", 50); // the barn (50) is full
			HarvestableTreeBuilding tree = (HarvestableTreeBuilding)PlaceableManager.GetPlaceable("p_tree").Building;
			Tap<ManageHarvestableTreeAction>("p_tree");
			HarvestableTreeBuildingMenu menu = WorldUI.Instance.GetComponentInChildren<HarvestableTreeBuildingMenu>();

			BuildingActionTests.DragOver(menu.GetComponentsInChildren<HarvestableTreeBuildingCollector>().Single(c => c.gameObject.activeSelf).gameObject, tree.Collectibles[0].transform.position);
			Host.Advance(1f);
			AssertNoExceptions();
			Assert.Equal(0, InventoryManager.InventoryItemCount("apple"));
			Transform notes = WorldUI.Instance.transform.Find("Foreground/InvalidActionManager");
			Assert.NotNull(notes.GetComponentInChildren<InvalidActionFloatingPopup>());
			TapButton(notes.GetComponentInChildren<InvalidActionCta>(), "Button");
			Assert.IsType<IncreaseStorageAction>(world.ActionStateMachine.CurrentState);
		}

		static void DropCorn(AnimalProductionBuildingMenu menu)
		{
			GameObject corn = menu.GetComponentInChildren<AnimalProductionBuildingMenuIngredientItem>().gameObject;
			// The corn goes onto the first slot in "Ready". First throws if no slot is ready, so
			// every call needs a free slot.
			DragOnto(corn, menu.GetComponentsInChildren<AnimalProductionBuildingMenuSlot>().First(s => s.CurrentState == "Ready").transform);
		}

		[Fact]
		public void CornDroppedOnTheCoopsReadySlotsQueuesAnEggEachUntilTheCornRunsOut()
		{
			Tap<ManageAnimalProductionBuildingAction>("p_coop");
			AnimalProductionBuildingMenu menu = WorldUI.Instance.GetComponentInChildren<AnimalProductionBuildingMenu>();
			ProductionBuilding coop = (ProductionBuilding)PlaceableManager.GetPlaceable("p_coop").Building;
			Assert.Equal(new[] { "Locked" }, menu.GetComponentsInChildren<AnimalProductionBuildingMenuSlot>().Where(s => s.transform.Find("UnlockButton").gameObject.activeSelf).Select(s => s.CurrentState)); // only the locked slot offers its unlock
			// Two corn queue two eggs.
			DropCorn(menu);
			DropCorn(menu);
			Assert.Equal(new[] { "InProduction" }, menu.GetComponentsInChildren<AnimalProductionBuildingMenuSlot>().Where(s => s.transform.Find("Time").gameObject.activeSelf).Select(s => s.CurrentState)); // only the laying slot offers its rush
			Assert.Equal(new[] { "egg", "egg" }, coop.Model.QueuedGoodIds);
			Wait(30); // the first egg is laid: the ready slot takes the last corn
			// This third corn is the last one: the player started with 3.
			DropCorn(menu);
			Assert.Equal(new[] { "egg", "egg" }, coop.Model.QueuedGoodIds);
			Assert.Equal(0, InventoryManager.InventoryItemCount("corn"));

			Wait(30); // another egg is laid: a slot is ready again, but the corn has run out
			DropCorn(menu);
			// Of the three eggs queued, two are laid after 60 s, which leaves one in the queue.
			// This fourth drop finds no corn.
			Assert.Equal(new[] { "egg" }, coop.Model.QueuedGoodIds);
			Assert.NotNull(Object.FindObjectOfType<Talrora.UI.Popup.SpendToContinuePopup>()); // the missing corn offered for gems
		}

		[Fact]
		public void AStoredFarmLeavesTheWorldAndTheShopCountsItStored()
		{
			Vector2 at = WorldCamera.ActiveInstance.Camera.WorldToScreenPoint(PlaceableManager.GetPlaceable("p_farm2").transform.position);
			// The press is held 1.5 s to count as long. The small move and return keep the finger
			// on the farm so the release enters edit mode.
			UICamera.Press(null, at); // a long press, then the finger moves a little on the farm and lets go
			Host.Advance(1.5f);
			UICamera.Move(at + new Vector2(0, 25));
			UICamera.Move(at);
			UICamera.Release();
			Host.Frame();
			Assert.IsType<EditPlaceableAction>(world.ActionStateMachine.CurrentState);

			TapButton(WorldUI.Instance.EditPlaceableMenu, "Buttons/Store");
			Assert.Null(PlaceableManager.GetPlaceable("p_farm2"));
			// Cell 2 held the farm; a freed cell holds "" as its id.
			Assert.Equal("", GridManager.GetGrid("g1").GetCellAtIndex(2).PlaceableId);
			Assert.False(TalroraDataManager.State.Has("world.sectors.s1.grids.g1.placeables.p_farm2"));
			// The stored farm goes into the inventory, counted with the other farms there.
			Assert.Equal(3, InventoryManager.InventoryItemCount("farm"));
			Assert.Equal(1, new ShopItemVO(ShopManager.GetShopItemDef("shop_farm")).TotalStoredNotPlaced);
		}

		[Fact]
		public void ATruckCrateLoadedInTheTimedOrdersMenuTakesTheGoodsAndPaysXpAndCoins()
		{
			Tap<ManageTimedOrdersBuildingAction>("p_depot");
			TimedOrdersWorldMenu menu = WorldUI.Instance.GetComponentInChildren<TimedOrdersWorldMenu>();
			int xp = (int)PlayerModel.Instance.Xp;
			int coins = PlayerModel.Instance.CurrencyBalance("soft");

			TapButton(menu, "StartButton");
			Assert.Equal(TimedOrdersModel.TimedOrderStates.ACTIVE, TimedOrdersManager.Instance.TimedOrdersModel.TimedOrderState);
			// the action selects the first crate of the first order set (its goods are wheat or corn, which the player has)
			Host.Advance(2f); // the crates come out one after the other, then the first is selected
			NewOrderSystemLoadingPanel panel = WorldUI.Instance.GetComponentInChildren<NewOrderSystemLoadingPanel>();
			TimedOrdersCargoModel cargo = BuildingManager.TimedOrdersBuilding.GetFirstFillableCrate().TimedOrderCargoModel;
			// The count is taken before loading, so the drop below is exactly the crate's
			// RequiredGoodCount.
			long goods = InventoryManager.InventoryItemCount(cargo.RequiredGoodId);

			TapButton(panel, "LoadButton");
			Assert.True(cargo.Filled);
			Assert.Equal(goods - cargo.RequiredGoodCount, InventoryManager.InventoryItemCount(cargo.RequiredGoodId));
			Assert.Equal(xp + cargo.XpReward, (int)PlayerModel.Instance.Xp);
			Assert.Equal(coins + cargo.CoinReward, PlayerModel.Instance.CurrencyBalance("soft"));

			// the order runs out unfilled: the open menu turns to the truck's cooldown, rushed for gems once the spend is confirmed
			Wait(8 * 3600);
			Assert.False(menu.transform.Find("StartButton").gameObject.activeInHierarchy); // no start in the cooldown, only its rush
			Assert.Equal("Start now 9 hard-currency-icon", menu.transform.Find("Cooldown/RushButton/Label").GetComponent<TMPro.TextMeshPro>().text);
			int gems = PlayerModel.Instance.CurrencyBalance("premium");
			TapButton(menu, "Cooldown/RushButton");
			TapButton(TooltipManager.ActiveTooltip, "ConfirmButton");
			// The 9 gems the label showed.
			Assert.Equal(gems - 9, PlayerModel.Instance.CurrencyBalance("premium"));
			Assert.Equal(TimedOrdersModel.TimedOrderStates.ACTIVE, TimedOrdersManager.Instance.TimedOrdersModel.TimedOrderState); // the next order
			Assert.NotNull(EconomyManager.GetRushCurveMultiplierDef(EconomyManager.RushCategory.TimedOrderCooldown)); // the truck rush's own multiplier
		}

		[Fact]
		public void ATrainCarLoadedAtTheStationTakesTheGoodsAndPaysAndTheReturningTrainsCarGivesItsReward()
		{
			WorldTrain train = WorldTrainsManager.Instance.WorldTrains["train_1"];
			TrainModel.TrainCarModel car = train.TrainCars[0].TrainCarModel;
			foreach (TrainModel.TrainCarModel order in train.TrainModel.TrainCarModels)
			{
				// Every car's goods are given, so the loop below can fill the whole train.
				InventoryManager.AddDebugConsoleInventoryItem(order.RequiredGoodId, order.RequiredGoodCount); // the player has what is asked
			}
			long goods = InventoryManager.InventoryItemCount(car.RequiredGoodId);
			int xp = (int)PlayerModel.Instance.Xp;
			int coins = PlayerModel.Instance.CurrencyBalance("soft");

			TapTrainCar<ManageTrainStationBuildingAction>(train.TrainCars[0]);
			TapButton(WorldUI.Instance.GetComponentInChildren<NewOrderSystemLoadingPanel>(), "LoadButton");
			Assert.True(car.Filled);
			Assert.Equal(goods - car.RequiredGoodCount, InventoryManager.InventoryItemCount(car.RequiredGoodId));
			Assert.Equal(xp + car.XpReward, (int)PlayerModel.Instance.Xp);
			Assert.Equal(coins + car.CoinReward, PlayerModel.Instance.CurrencyBalance("soft"));

			// This starts at car 1 because car 0 was loaded above. Filling the last car moves the
			// train to REWARD.
			for (int i = 1; i < train.TrainModel.TrainSize; i++)
			{
				TapTrainCar<ManageTrainStationBuildingAction>(train.TrainCars[i]);
				TapButton(WorldUI.Instance.GetComponentInChildren<NewOrderSystemLoadingPanel>(), "LoadButton");
			}
			Assert.Equal(TrainModel.TrainStates.REWARD, train.TrainModel.TrainState);
			Host.Advance(2 * train.TrainTweenTime + 4f); // the crates close, the filled train leaves and comes back with the rewards
			Assert.True(train.StoppedAtTrainStation);
			long rewards = InventoryManager.InventoryItemCount(car.RewardId);
			// A tap on a returned car collects its reward and leaves the player Idle; no panel
			// opens.
			TapTrainCar<IdleAction>(train.TrainCars[0]);
			Assert.True(car.RewardCollected);
			Assert.Equal(rewards + 1, InventoryManager.InventoryItemCount(car.RewardId));
		}

		[Fact]
		public void ATrainCarsTrashedOrderCoolsDownAndItsRefreshIsRushedForGems()
		{
			WorldTrainCar trainCar = WorldTrainsManager.Instance.WorldTrains["train_1"].TrainCars[0];
			TapTrainCar<ManageTrainStationBuildingAction>(trainCar);
			NewOrderSystemLoadingPanel panel = WorldUI.Instance.GetComponentInChildren<NewOrderSystemLoadingPanel>();
			Assert.False(panel.transform.Find("RefreshButton").gameObject.activeInHierarchy); // a live order's load view offers no refresh
			TapButton(panel, "TrashButton");
			TapButton(Object.FindObjectOfType<Talrora.UI.Popup.GenericPopup>(), "Button1"); // yes: the order goes, a new one comes after the cooldown
			Assert.False(panel.transform.Find("LoadButton").gameObject.activeInHierarchy); // the trashed car's cooldown view offers no load
			Assert.False(string.IsNullOrEmpty(trainCar.TrainCarModel.CooldownTimerId));
			Assert.Equal("Get now 5 hard-currency-icon", panel.transform.Find("RefreshButton/Label").GetComponent<TMPro.TextMeshPro>().text);
			int gems = PlayerModel.Instance.CurrencyBalance("premium");
			TapButton(panel, "RefreshButton");
			TapButton(TooltipManager.ActiveTooltip, "ConfirmButton");
			// The 5 gems the label showed.
			Assert.Equal(gems - 5, PlayerModel.Instance.CurrencyBalance("premium"));
			Assert.True(string.IsNullOrEmpty(trainCar.TrainCarModel.CooldownTimerId)); // the new order, at once
			Assert.NotNull(EconomyManager.GetRushCurveMultiplierDef(EconomyManager.RushCategory.TrainCooldown)); // the train rush's own multiplier
		}

		/// <summary>
		/// Train cars are not placeables, so they are tapped at their collider's centre.
		/// </summary>
		T TapTrainCar<T>(WorldTrainCar trainCar) where T : BaseAction
		{
			UICamera.Tap(null, WorldCamera.ActiveInstance.Camera.WorldToScreenPoint(trainCar.BoxCollider.bounds.center));
			Host.Advance(1f);
			AssertNoExceptions();
			return Assert.IsType<T>(world.ActionStateMachine.CurrentState);
		}

		[Fact]
		public void AFarmBoughtFromTheShopWithTooFewCoinsIsBuiltAtOnceForGemsFromItsTimerWidgetThenUnwrappedForXp()
		{
			WorldUI ui = WorldUI.Instance;
			// The farm costs 10 coins; 5 leaves half missing.
			ShippedWorld.SetInConsole("General", "Coins", 5); // half the farm's 10 coins
			UICamera.Tap(ui.transform.Find("Foreground/ShopRegion/ShopButton").gameObject);
			Host.Frame();
			// a finger held on the bakery, locked at level 1, shows why; let go, the note goes
			GameObject bakery = ui.PlaceableShop.GetShopItemById("shop_bakery").gameObject;
			UICamera.Press(bakery, UICamera.currentCamera.WorldToScreenPoint(bakery.transform.position));
			Assert.Equal("Reach level 2 to build the bakery.", TooltipManager.ActiveTooltip.transform.Find("Label").GetComponent<TMPro.TextMeshPro>().text);
			UICamera.Release();
			Host.Frame();
			Assert.False(TooltipManager.IsTooltipShowing());
			Assert.NotNull(ui.PlaceableShop.GetComponentInChildren<PlaceableShopTab>().transform.Find("Icon").GetComponent<UI2DSprite>().sprite2D); // the buildings tab's icon
			GameObject item = ui.PlaceableShop.GetShopItemById("shop_farm").gameObject;
			Vector2 start = UICamera.currentCamera.WorldToScreenPoint(item.transform.position);
			UICamera.Press(item, start);
			UICamera.Move(start + new Vector2(0, 50));
			UICamera.Move(WorldCamera.ActiveInstance.Camera.WorldToScreenPoint(new Vector3(0, 0, 7))); // a free spot beside the farms
			UICamera.Release();
			Host.Advance(1f);
			// the missing coins are offered for half the farm's 2 gems
			Talrora.UI.Popup.SpendToContinuePopup popup = Object.FindObjectOfType<Talrora.UI.Popup.SpendToContinuePopup>();
			// The missing half of the farm's 2-gem price is 1 gem.
			Assert.Equal("Start now 1 hard-currency-icon", popup.transform.Find("SpendButton/Label").GetComponent<TMPro.TextMeshPro>().text);
			TapButton(popup, "SpendButton");
			Assert.Equal(0, PlayerModel.Instance.CurrencyBalance("soft"));
			// 20 gems less the 1 spent.
			Assert.Equal(19, PlayerModel.Instance.CurrencyBalance("premium"));
			// A placed shop item gets the placeable id "farm".
			BaseBuilding farm = PlaceableManager.GetPlaceable("farm").Building;
			Assert.Equal(BaseBuildingModel.BuildingStates.Constructing, farm.Model.BuildingState);

			Tap<ManageConstructingBuildingAction>("farm");
			int gems = PlayerModel.Instance.CurrencyBalance("premium");
			// The cost is read from the seconds remaining just before the tap, the same figure the
			// widget charges.
			int cost = EconomyManager.GetRushCost(EconomyManager.RushCategory.BuildingConstruction, farm.Timer.SecondsRemaining);
			Assert.True(cost > 0);
			TapButton(ui.GetComponentInChildren<InstantCompleteTimerWidget>(), "InstantCompleteButton");
			Assert.Equal(BaseBuildingModel.BuildingStates.Constructed, farm.Model.BuildingState);
			Assert.Equal(gems - cost, PlayerModel.Instance.CurrencyBalance("premium"));
			Assert.IsType<IdleAction>(world.ActionStateMachine.CurrentState);

			int xp = (int)PlayerModel.Instance.Xp;
			Tap<IdleAction>("farm"); // RevealConstructedOrUpgradedBuildingAction unwraps it: the present opens
			Assert.Equal(BaseBuildingModel.BuildingStates.Idling, farm.Model.BuildingState);
			Assert.Equal(xp + 5, (int)PlayerModel.Instance.Xp); // the farm's constructionxpgranted
			Assert.Contains(TalroraGameStateController.Instance.OverlayContainer.GetComponentsInChildren<Talrora.UI.UIAsyncTexture>(), icon => icon.TextureAssetId == "xp-icon" && icon.mainTexture != null); // the XP flew with its icon
		}

		[Fact]
		public void TheBarnsMenuUpgradeRaisesItsTierAndTheGoodsCapacityForCoinsAndIsRefusedForTooFewCoinsAndGems()
		{
			// 40 coins against the tier's 100, and no gems.
			ShippedWorld.SetInConsole("General", "Coins", 40);
			ShippedWorld.SetInConsole("General", "Gems", 0);
			Tap<ManageStorageBuildingAction>("p_barn");
			StorageBuildingMenu menu = WorldUI.Instance.GetComponentInChildren<StorageBuildingMenu>();
			Assert.True(menu.transform.Find("UpgradeButton").gameObject.activeSelf);
			TapButton(menu, "Buttons/IncreaseStorageButton");
			Assert.IsType<IncreaseStorageAction>(world.ActionStateMachine.CurrentState);
			Talrora.UI.Popup.IncreaseStorageMenu upgrade = WorldUI.Instance.GetComponentInChildren<Talrora.UI.Popup.IncreaseStorageMenu>();
			TapButton(upgrade, "PurchaseButton");

			// the 60 missing coins cost 6 of the tier's 10 gems, which the player lacks: the gems shop opens
			Talrora.UI.Popup.SpendToContinuePopup popup = Object.FindObjectOfType<Talrora.UI.Popup.SpendToContinuePopup>();
			Assert.Equal("Start now 6 hard-currency-icon", popup.transform.Find("SpendButton/Label").GetComponent<TMPro.TextMeshPro>().text);
			TapButton(popup, "SpendButton");
			TapButton(WorldUI.Instance.GetComponentInChildren<Talrora.UI.IAPShopMenu>(), "CloseButton");
			Assert.Equal(1, ((StorageBuilding)PlaceableManager.GetPlaceable("p_barn").Building).Model.Tier);

			// 500 coins cover the tier's 100, leaving the 400 asserted below.
			ShippedWorld.SetInConsole("General", "Coins", 500);
			TapButton(upgrade, "PurchaseButton");
			StorageBuilding barn = (StorageBuilding)PlaceableManager.GetPlaceable("p_barn").Building;
			Assert.Equal(2, barn.Model.Tier);
			// Goods capacity goes from 50 to 75 at tier 2.
			Assert.Equal(75, PlayerModel.Instance.GoodsStorageCapacity);
			Assert.Equal(400, PlayerModel.Instance.CurrencyBalance("soft"));
			Assert.IsType<IdleAction>(world.ActionStateMachine.CurrentState);
			Tap<ManageStorageBuildingAction>("p_barn"); // tier 2 is config0's last: the menu offers no Increase
			menu = WorldUI.Instance.GetComponentInChildren<StorageBuildingMenu>();
			Assert.False(menu.transform.Find("Buttons/IncreaseStorageButton").gameObject.activeInHierarchy);
			TapButton(menu, "FauxVeil");
		}

		[Fact]
		public void TheRodDraggedOverAFishAtThePondCatchesItAndTheFishingShopSellsAnotherForGems()
		{
			FishingAction fishing = Tap<FishingAction>("p_pond");
			CatchableView fish = fishing.FishingView3D.GetAllCatchableViews(true).First(); // one in the fishing camera's view
			GameObject rod = fishing.FishingView2D.GetComponentsInChildren<FishingToolElement>().Single(t => t.gameObject.activeSelf).gameObject;
			Camera ui = TalroraUICamera.ActiveInstance;
			UICamera.Drag(rod, ui.WorldToScreenPoint(rod.transform.position), fishing.FishingView3D.FishingCamera.WorldToScreenPoint(fish.transform.position));
			Host.Advance(2f);
			AssertNoExceptions();
			Assert.Contains(fish.Guid, fishing.Controller.Model.Chunks[fish.ChunkIndex].CaughtCatchables);
			// The catch is a trout or a salmon; only the sum is fixed.
			Assert.Equal(1, InventoryManager.InventoryItemCount("trout") + InventoryManager.InventoryItemCount("salmon"));
			// The rod is used up by the catch.
			Assert.Equal(0, InventoryManager.InventoryItemCount("rod"));

			// no rod left: a tap on it opens the fishing shop, whose close button closes it; opened again, it sells one for its gems
			int gems = PlayerModel.Instance.CurrencyBalance("premium");
			UICamera.Tap(rod);
			Host.Advance(1f);
			TapButton(WorldUI.Instance.GetComponentInChildren<FishingShopMenu>(), "CloseButton");
			// A destroyed Unity object compares equal to null only through Unity's ==, so
			// Assert.Null would not see it gone.
			Assert.True(WorldUI.Instance.GetComponentInChildren<FishingShopMenu>() == null, "the fishing shop is still open");
			UICamera.Tap(rod);
			Host.Advance(1f);
			TapButton(WorldUI.Instance.GetComponentInChildren<FishingShopMenu>(), "BuyButton");
			Assert.Equal(1, InventoryManager.InventoryItemCount("rod"));
			// The rod costs 1 gem.
			Assert.Equal(gems - 1, PlayerModel.Instance.CurrencyBalance("premium"));

			// with no rod and no gems left, the buy opens the gems shop instead
			ShippedWorld.SetInConsole("Fish", "Fishing rod", 0);
			ShippedWorld.SetInConsole("General", "Gems", 0);
			UICamera.Tap(rod);
			Host.Advance(1f);
			TapButton(WorldUI.Instance.GetComponentInChildren<FishingShopMenu>(), "BuyButton");
			Assert.NotNull(WorldUI.Instance.GetComponentInChildren<Talrora.UI.IAPShopMenu>());
			Assert.Equal(0, InventoryManager.InventoryItemCount("rod"));

			// the gems shop closed, the player leaves the pond (back button): the fishing shop goes with it
			TapButton(WorldUI.Instance.GetComponentInChildren<Talrora.UI.IAPShopMenu>(), "CloseButton");
			// The key is held for one frame, then released, as one press.
			Input.SetKey(KeyCode.Escape, true);
			Host.Frame();
			Input.SetKey(KeyCode.Escape, false);
			Host.Advance(1f);
			Assert.IsType<IdleAction>(world.ActionStateMachine.CurrentState);
			Assert.True(WorldUI.Instance.GetComponentInChildren<FishingShopMenu>() == null, "the fishing shop stays after leaving the pond");
		}

		[Fact]
		public void TheStatuesMuckIsSweptOffThenTheOldWellsRepairIsRushedForGemsAndTheRepairedWellTappedBackToIdle()
		{
			Tap<ManageBuildingCleaningAction>("p_statue");
			BaseBuilding statue = PlaceableManager.GetPlaceable("p_statue").Building;
			GameObject cleaner = WorldUI.Instance.GetComponentInChildren<BuildingSwipeMenu>().DragDropItem.gameObject;
			Vector2 start = TalroraUICamera.ActiveInstance.WorldToScreenPoint(cleaner.transform.position);
			UICamera.Press(cleaner, start);
			UICamera.Move(start + new Vector2(50, 0));
			foreach (Vector3 chunk in statue.GetComponentsInChildren<BuildingMuckChunk>().Select(c => c.transform.position).ToArray())
			{
				UICamera.Move(WorldCamera.ActiveInstance.Camera.WorldToScreenPoint(chunk)); // the cleaner swept over each chunk of muck
				Host.Frame();
			}
			UICamera.Release();
			Host.Advance(1f);
			AssertNoExceptions();
			Assert.Equal(BaseBuildingModel.BuildingStates.Idling, statue.Model.BuildingState);
			Assert.True(statue.transform.Find("Muck") == null, "the muck is still there");
			Assert.IsType<IdleAction>(world.ActionStateMachine.CurrentState);

			Tap<IdleAction>("p_fountain"); // broken: a bark says so, and nothing opens
			Assert.NotNull(WorldUI.Instance.transform.Find("Foreground/InvalidActionManager").GetComponentInChildren<InvalidActionFloatingPopup>());

			// q1's chain began the old well's repair at the start: its timer widget rushes it for gems, once too few (the gems shop opens)
			BaseBuilding oldWell = PlaceableManager.GetPlaceable("p_oldwell").Building;
			Assert.Equal(BaseBuildingModel.BuildingStates.Repairing, oldWell.Model.BuildingState);
			ShippedWorld.SetInConsole("General", "Gems", 5);
			Tap<ManageRepairingBuildingAction>("p_oldwell");
			TapButton(WorldUI.Instance.GetComponentInChildren<InstantCompleteTimerWidget>(), "InstantCompleteButton");
			TapButton(WorldUI.Instance.GetComponentInChildren<Talrora.UI.IAPShopMenu>(), "CloseButton");
			Assert.Equal(BaseBuildingModel.BuildingStates.Repairing, oldWell.Model.BuildingState);
			// 3000 s of server time lowers the seconds left, and the rush cost with them.
			Wait(3000); // the rush is cheaper as the repair goes on
			Tap<ManageRepairingBuildingAction>("p_oldwell");
			int gems = PlayerModel.Instance.CurrencyBalance("premium");
			// The cost is read before the tap, from the same seconds remaining the widget uses.
			int cost = EconomyManager.GetRushCost(EconomyManager.RushCategory.BuildingRepairing, oldWell.Timer.SecondsRemaining);
			TapButton(WorldUI.Instance.GetComponentInChildren<InstantCompleteTimerWidget>(), "InstantCompleteButton");
			Assert.Equal(gems - cost, PlayerModel.Instance.CurrencyBalance("premium"));
			Assert.Null(PlaceableManager.GetPlaceable("p_oldwell"));
			// Single throws if more than one well is found, so exactly one replacement is built.
			BaseBuilding well = Object.FindObjectsOfType<BaseBuilding>().Single(b => b.Model.BuildingDefId == "well"); // the old well's replacement
			Assert.Equal(BaseBuildingModel.BuildingStates.Repaired, well.Model.BuildingState);
			Assert.Same(well.transform, Object.FindObjectOfType<Talrora.UI.UIBouncingArrow>().Target); // an arrow bounces over it until it is tapped

			UICamera.Tap(null, WorldCamera.ActiveInstance.Camera.WorldToScreenPoint(well.transform.position));
			Host.Advance(1f);
			AssertNoExceptions();
			Assert.Equal(BaseBuildingModel.BuildingStates.Idling, well.Model.BuildingState);
			Assert.Null(Object.FindObjectOfType<Talrora.UI.UIBouncingArrow>());
			Assert.IsType<IdleAction>(world.ActionStateMachine.CurrentState);
		}

		[Fact]
		public void EachOtherKindsTapOpensItsMenuAndTheTownHallsMenuRenamesTheCity()
		{
			Tap<ManageAnimalProductionBuildingAction>("p_coop");
			Assert.True(WorldUI.Instance.GetComponentInChildren<AnimalProductionBuildingMenu>() != null);
			Tap<ManageStorageBuildingAction>("p_silo");
			Assert.True(WorldUI.Instance.GetComponentInChildren<StorageBuildingMenu>() != null);
			Tap<ManageFeedingBuildingAction>("p_bowl");
			Assert.True(WorldUI.Instance.GetComponentInChildren<FeedingMenu>() != null);

			Tap<ModalUiAction>("p_townhall"); // ManageTownHallBuildingAction, under the modal action its menu opens
			var cityNameMenu = WorldUI.Instance.GetComponentInChildren<Talrora.GameStates.World.UI.Settings.ChangeCityNameUI>();
			var nameInput = cityNameMenu.transform.Find("NameInput").GetComponent<TMPro.TMP_InputFieldNGUI>();
			string city = CityPropertiesManager.CityName;
			// Both names are refused with the same popup and leave the city name as it was.
			foreach (string refused in new[] { "\b\n", "Ab\n" }) // the name erased, then under config0's 3 characters
			{
				ShippedWorld.Type(nameInput, refused);
				TapButton(cityNameMenu, "OkButton");
				var popup = TalroraGameStateController.Instance.OverlayContainer.GetComponentInChildren<Talrora.UI.Popup.GenericPopup>();
				Assert.Equal("That city name is too short.", popup.transform.Find("Body").GetComponent<TMPro.TextMeshPro>().text);
				Assert.False(popup.transform.Find("Button2").gameObject.activeInHierarchy); // a one-button popup
				TapButton(popup, "Button1");
				Assert.Equal(city, CityPropertiesManager.CityName);
			}
			ShippedWorld.Type(nameInput, "Meadowbrook\n");
			TapButton(cityNameMenu, "OkButton");
			Assert.Equal("Meadowbrook", CityPropertiesManager.CityName);
			Assert.IsType<IdleAction>(world.ActionStateMachine.CurrentState);
		}
	}
}
