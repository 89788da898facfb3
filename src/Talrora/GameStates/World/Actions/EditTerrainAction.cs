/*
 * Terrain editing mode. Entering opens the terrain drawer and subscribes to its item selection,
 * which sets the current terrain item and cell type. Each tap on a grid cell then either resets
 * the cell to the default type or paints it with the selected type after charging its costs.
 * Locked regions and cells holding non-decoration placeables are refused. The
 * "end_terrain_edit_event" state-machine event pops this state, and OnExit unsubscribes and closes
 * the drawer.
 */
using Core;
using gs;
using gs.api;
using Talrora.DataModel;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using Talrora.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Talrora.GameStates.World.Actions {
    public class EditTerrainAction : BaseAction {
        /// <summary>
        /// Grid id mapped to the cells changed during this action; AddUnique keeps each cell at
        /// most once per grid.
        /// </summary>
        private Dictionary<string, List<Cell>> modifiedCells = new Dictionary<string, List<Cell>>();
        private TerrainItemDef terrainItemDef;
        private CellTypePrefabDef cellTypePrefabDef;

        public override void OnEnter() {
            base.OnEnter();
            handlesWorldZoom = true;
            handlesWorldDrag = true;
            Owner.Container.HideButtons(false);
            Owner.Container.TerrainDrawer.ItemSelectedEvent += OnTerrainItemSelected;
            Owner.Container.TerrainDrawer.Open();
        }

        /// <summary>
        /// Returns false only when the ray hits something with no Grid or no cell under the point;
        /// every other case, including a miss, a refused tap or a shown popup, returns true and
        /// counts as handled.
        /// </summary>
        protected override bool TryHandleCellSelection(InputManager.InputEventInfo eventInfo, Ray rayFromCamera) {
            RaycastHit rayCastHit;
            // gridLayerMask limits the ray to grid layers, so buildings in front do not block it.
            if (Physics.Raycast(rayFromCamera, out rayCastHit, int.MaxValue,
                gridLayerMask)) {
                Transform hitTransform = rayCastHit.transform;
                if (hitTransform == null) {
                    return false;
                }

                Grid hitGrid = hitTransform.GetComponent<Grid>();
                if (hitGrid == null) {
                    return false;
                }

                // Get the selected cell
                Cell hitCell = (Cell)hitGrid.GetCellAtWorldPosition(rayCastHit.point);
                if (hitCell == null) {
                    return false;
                }

                // exit if selecting a cell that has not been unlocked
                string regionId = RegionManager.GetRegionFromCell(hitCell);
                if (!RegionManager.IsRegionUnlocked(regionId)) {
                    PropertyContainer properties = new PropertyContainer();
                    properties.Add("regionid", regionId);
                    // Instead of editing, a tap on a locked region starts UnlockRegionAction with
                    // that region's id.
                    HandleChangeAction(new UnlockRegionAction(), properties);
                    return true;
                }

                // don't allow editing cells occupied by anything but decorations
                if (hitCell.HasPlaceable()) {
                    Placeable placeable = PlaceableManager.GetPlaceable(hitCell.PlaceableId);
                    // Cells under any building other than a DecorationBuilding are left unchanged,
                    // but the tap still counts as handled.
                    if (placeable.Building as DecorationBuilding == null) {
                        return true;
                    }
                }

                // The grid's list is created before any branch that modifies a cell.
                if (!modifiedCells.ContainsKey(hitGrid.Id)) {
                    modifiedCells.Add(hitGrid.Id, new List<Cell>());
                }

                // if the cell equals the current selected cell type, set back to default
                if (cellTypePrefabDef == null ||
                    terrainItemDef == null ||
                    hitCell.CellTypePrefabId == cellTypePrefabDef.Id) {
                    // Resetting is free and refunds nothing. Example: with a selected type already
                    // on the cell, the tap clears the cell back to the empty id.
                    hitCell.UpdateCellTypePrefab(string.Empty);
                    ListUtils.AddUnique(modifiedCells[hitGrid.Id], hitCell);
                    return true;
                }

                // check for gem cost and coin cost, display popup if not met
                bool isChanged = !string.IsNullOrEmpty(cellTypePrefabDef.Id) &&
                                 cellTypePrefabDef.Id != hitCell.CellTypePrefabId;
                // After the branch above, ids differ, so isChanged is false only when the selected
                // id is empty; then nothing is charged and the cell gets the empty id.
                if (isChanged) {
                    int premiumCurrencyAmount = PlayerModel.Instance.CurrencyBalance(
                        "premium");
                    int softCurrencyAmount = PlayerModel.Instance.CurrencyBalance(
                        "soft");

                    // Example: a gem cost of 10 against a balance of 4 shows the popup with 6 as
                    // the amount missing, and the cell stays unchanged.
                    if (terrainItemDef.GemCost > premiumCurrencyAmount) {
                        string premiumCurrencyLabel = LocalizationUtils.Get("hard-currency");
                        string body = LocalizationUtils.Get(
                            "hard-currency-required-for-purchase",
                            new Dictionary<string, string>() {
                            {"{HARD_CURRENCY_AMOUNT}", (terrainItemDef.GemCost - premiumCurrencyAmount).ToString()},
                            {"{HARD_CURRENCY}", premiumCurrencyLabel }
                            });
                        PopupManager.Queue.Push("generic", null, null, new PropertyContainer(
                            "numButtons", 1,
                            "titleText", LocalizationUtils.Get("oh-no"),
                            "bodyText", body,
                            "button1Text", LocalizationUtils.Get("ok")));
                        return true;
                    }
                    
                    // Coins are checked only after gems pass, and neither currency is spent until
                    // both checks succeed.
                    if (terrainItemDef.CoinCost > softCurrencyAmount) {
                        string softCurrencyLabel = LocalizationUtils.Get("soft-currency");
                        string body = LocalizationUtils.Get(
                            "soft-currency-required-for-purchase",
                            new Dictionary<string, string>() {
                                { "{SOFT_CURRENCY_AMOUNT}", (terrainItemDef.CoinCost - softCurrencyAmount).ToString()},
                                { "{SOFT_CURRENCY}", softCurrencyLabel }
                            });
                        PopupManager.Queue.Push("generic", null, null, new PropertyContainer(
                            "numButtons", 1,
                            "titleText", LocalizationUtils.Get("oh-no"),
                            "bodyText", body,
                            "button1Text", LocalizationUtils.Get("ok")));
                        return true;
                    }
                    
                    // Zero costs skip the consume calls entirely; Apply commits each deduction.
                    if (terrainItemDef.GemCost > 0) {
                        PlayerModel.Instance.CurrencyConsume("premium",
                            terrainItemDef.GemCost).Apply();
                    }

                    if (terrainItemDef.CoinCost > 0) {
                        PlayerModel.Instance.CurrencyConsume("soft",
                        terrainItemDef.CoinCost).Apply();
                    }
                }

                ListUtils.AddUnique(modifiedCells[hitGrid.Id], hitCell);
                hitCell.UpdateCellTypePrefab(cellTypePrefabDef.Id);
            }
            return true;
        }

        public override void OnStateMachineEvent(string e, PropertyContainer propertyContainer) {
            base.OnStateMachineEvent(e, propertyContainer);

            switch (e) {
                case "end_terrain_edit_event":
                    // Popping returns to whichever action is below this one.
                    stateMachine.PopState();
                    break;
            }
        }

        public override void OnExit() {
            base.OnExit();
            Owner.Container.TerrainDrawer.ItemSelectedEvent -= OnTerrainItemSelected;
            Owner.Container.TerrainDrawer.Close();
        }

        private void OnTerrainItemSelected(TerrainDrawerItem terrainDrawerItem) {
            // A null item leaves the previous selection in place.
            if (terrainDrawerItem == null) {
                return;
            }
            terrainItemDef = terrainDrawerItem.TerrainItemDef;
            cellTypePrefabDef = terrainDrawerItem.CellTypePrefabDef;
        }
    }
}
