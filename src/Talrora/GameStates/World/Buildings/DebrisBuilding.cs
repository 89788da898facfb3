using Talrora.DataModel;
using Talrora.DataModel.Buildings;
using Talrora.Managers;
using System.Linq;
using UnityEngine;

namespace Talrora.GameStates.World.Buildings
{
    /// <summary>
    /// Represents a Debris Building.
    /// </summary>
    public class DebrisBuilding : BaseBuilding
    {
        /// <summary>
        /// Key in the placeable's instance data that holds the loot id used to pick the debris
        /// icon.
        /// </summary>
        public const string DEBRIS_CLEAR_LOOT_KEY = "debrisclearloot";

        [SerializeField]
        public DoobrisController doobrisController;

        /// <summary>
        /// Determines whether the debris building has been destroyed.
        /// </summary>
        private bool isDestroyed;

        /// <summary>
        /// Initialize the debris building.
        /// </summary>
        /// <param name="model">The debris building model.</param>
        /// <param name="buildingType">The building type</param>
        /// <param name="isNewBuilding">Whether the debris is new or already placed.</param>
        public override void Init(BaseBuildingModel model, string buildingType, bool isNewBuilding)
        {
            base.Init(model, buildingType, isNewBuilding);

            // Without a clearer requirement the clearable state shows from the start. With one, it
            // appears only while the debris is selected.
            if (!HasDebrisClearer)
            {
                placeable.SetAnimatorViewState("ViewState_Clearable", true);
            }

            UpdateDoobrisIcon();
        }

        /// <summary>
        /// Dispose the debris building.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            // The controller is disposed after the base building.
            if(doobrisController != null)
            {
                doobrisController.Dispose();
            }
        }

        /// <summary>
        /// Called when the building gets selected.
        /// </summary>
        public override void Selected()
        {
            base.Selected();

            ShowBuildingSelectedRing(BuildingSelectedRing.States.Active);

            if (HasDebrisClearer)
            {
                placeable.SetAnimatorViewState("ViewState_Clearable", true);
            }
        }

        /// <summary>
        /// Called when the building gets deselected.
        /// </summary>
        public override void Deselected()
        {
            base.Deselected();

            HideBuildingSelectedRing();

            if (HasDebrisClearer)
            {
                placeable.SetAnimatorViewState("ViewState_Clearable", false);
            }
        }

        public void UpdateDoobrisIcon()
        {
            if (doobrisController != null)
            {
                //attempt to get loot model so we can get the iconassetkey for debris icon
                string debrisIconKey = null;

                // With no loot id, or no loot found, the controller is still initialised, with a
                // null icon key.
                if (!string.IsNullOrEmpty(DebrisClearLootId))
                {
                    // Only the first loot model for the id decides the icon.
                    LootModel lootModel = LootManager.GetLoot(DebrisClearLootId).FirstOrDefault();

                    if(lootModel != null)
                    {
                        //get the item icon key
                        debrisIconKey = ItemManager.GetIconAssetKey(lootModel.ItemId);
                    }
                }

                doobrisController.Init(debrisIconKey);   
            }
        }

        public string DebrisClearLootId
        {
            get
            {
                string debrisClearLootId = string.Empty;

                placeable.PlaceableModel.TryGetInstanceData(DEBRIS_CLEAR_LOOT_KEY, out debrisClearLootId);

                return debrisClearLootId;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this debris building is movable.
        /// </summary>
        public override bool Movable
        {
            // Debris never moves, whatever the base building allows.
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether this debris building is Destroyable.
        /// </summary>
        public bool Destroyable
        {
            // A Character anywhere under this object blocks destruction unless ForcedDestroyable
            // is set.
            get { return ForcedDestroyable || GetComponentInChildren<Character>() == null; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this debris building is forced to be destroyable.
        /// </summary>
        public bool ForcedDestroyable
        {
            get;
            set;
        }

        public bool HasDebrisClearer
        {
            get { return !string.IsNullOrEmpty(model.BuildingDef.DebrisClearerId); } 
        }

        public bool CanClear
        {
            // When a clearer is required, at least one of that clearer item must be in the
            // inventory. The clearer def is looked up only in that case, because of the
            // short-circuit.
            get { return Destroyable && (!HasDebrisClearer || InventoryManager.InventoryItemCount(ItemDef.ItemType.DebrisClearer, BuildingManager.GetDebrisClearerDef(model.BuildingDef.DebrisClearerId).Id) > 0); }
        }

        public bool IsDestroyed
        {
            get { return isDestroyed; }
            set { isDestroyed = value; }
        }
    }
}
