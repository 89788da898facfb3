using Talrora.DataModel;
using Talrora.DataModel.Buildings;
using Talrora.Managers;
using Talrora.Utils;

namespace Talrora.GameStates.World
{
    /// <summary>
    /// This class is a view object. It holds the logic for converting data
    /// to display information in a shop item view.
    /// </summary>
    public class ShopItemVO
    {
        /// <summary>
        /// Placeable and building defs are looked up on first access and then cached.
        /// </summary>
        private ShopItemDef shopItemDef;
        private PlaceableDef placeableDef;
        private BuildingDef buildingDef;

        /// <summary>
        /// Initializes the view object with a shop item definition.
        /// </summary>
        /// <param name="shopItemDef">Shop item def.</param>
        public ShopItemVO(ShopItemDef shopItemDef)
        {
            this.shopItemDef = shopItemDef;
        }

        /// <summary>
        /// Checks each of the quests in a shop item def to see if the user has
        /// completed them.
        /// </summary>
        /// <returns><c>true</c>, if to quests to complete was met, <c>false</c> otherwise.</returns>
        /// <param name="shopItemDef">Shop item def.</param>
        private bool MeetsQuestsToComplete(ShopItemDef shopItemDef)
        {
            // Every listed quest must reach its minimum state. An empty list counts as met.
            for (int i = 0; i < shopItemDef.QuestsToUnlockIdList.Count; ++i)
            {
                int questState = TalroraQuestManager.GetQuestState(shopItemDef.QuestsToUnlockIdList[i].QuestId);
                if (questState < shopItemDef.QuestsToUnlockIdList[i].MinimumQuestState)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks the account level to see if it meets the account level
        /// requirement of the shop item.
        /// </summary>
        /// <returns><c>true</c>, if account level to unlock was met, <c>false</c> otherwise.</returns>
        /// <param name="shopItemDef">Shop item def.</param>
        private bool MeetsAccountLevelToUnlock(ShopItemDef shopItemDef)
        {
            return PlayerModel.Instance.Level >= shopItemDef.AccountLevelToUnlock;
        }

        /// <summary>
        /// Returns true if the level and quest requirements to unlock the item are met.
        /// Items with requirements that have not been met are locked. These blocked items
        /// appear in the shop, but are greyed out. When touched they give a tooltip to the
        /// user to tell them what they need to do to unlock the item.
        /// </summary>
        /// <value><c>true</c> if unlocked; otherwise, <c>false</c>.</value>
        public bool Unlocked
        {
            get
            {
                // Quests are checked only when the level requirement is met.
                return MeetsAccountLevelToUnlock(shopItemDef) && MeetsQuestsToComplete(shopItemDef);
            }
        }

        /// <summary>
        /// Retrieves the total amount currently owned by user. This includes
        /// items placed in world and stored in inventory.
        /// </summary>
        /// <value>The total owned.</value>
        public int TotalOwned
        {
            get
            {
                // With no building def, the item counts as not owned.
                if (BuildingDef == null)
                {
                    return 0;
                }

                return (int)InventoryManager.InventoryItemCount(ItemDef.ItemType.Building, BuildingDef.Id);
            }
        }

        /// <summary>
        /// Retrieves the total amount currently stored in the world's inventory.
        /// </summary>
        /// <value>The total stored not placed.</value>
        public int TotalStoredNotPlaced
        {
            get
            {
                // Owning 3 with 2 placed leaves 1 in storage.
                return TotalOwned - BuildingManager.GetPlacedBuildingCountByDefId(BuildingDef.Id);
            }
        }

        /// <summary>
        /// Whether or not the player can own an infinite amount of the item.
        /// This is determined by the shop item def's max cap value.
        /// </summary>
        /// <value><c>true</c> if can own infinite; otherwise, <c>false</c>.</value>
        public bool CanOwnInfinite
        {
            get
            {
                // A MaxCap of -1 marks the item as unlimited.
                return shopItemDef.MaxCap == -1;
            }
        }

        /// <summary>
        /// Whether or not the player owns the maximum amount against the max cap.
        /// </summary>
        /// <value><c>true</c> if own max; otherwise, <c>false</c>.</value>
        public bool OwnMax
        {
            get
            {
                // Unlimited items never count as owning the maximum.
                return !CanOwnInfinite && TotalOwned >= shopItemDef.MaxCap;
            }
        }

        /// <summary>
        /// Returns if the shop item is available. If it is not
        /// available, the shop item is hidden from display.
        /// </summary>
        /// <value><c>true</c> if available; otherwise, <c>false</c>.</value>
        public bool Available
        {
            get
            {
                // If the building has already been placed, make sure
                // to update the UI to remove it from the shop.
                if (!CanOwnInfinite && BuildingManager.GetPlacedBuildingCountByDefId(BuildingDef.Id) >= shopItemDef.MaxCap)
                {
                    return false;
                }

                // In order for the shop item to be available, it needs to be
                // unlocked and the user cannot already own the maximum amount
                // they can own, unless they have TotalStoredNotPlaced. Which
                // means they have some in their inventory waiting to be
                // placed.
                return Unlocked && (!OwnMax || TotalStoredNotPlaced > 0);
            }
        }

        /// <summary>
        /// Gets the shop item def object.
        /// </summary>
        /// <value>The shop item def.</value>
        public ShopItemDef ShopItemDef
        {
            get { return shopItemDef; }
        }

        /// <summary>
        /// Gets the PlaceableDef object that is held by the shop item def.
        /// </summary>
        /// <value>The placeable def.</value>
        public PlaceableDef PlaceableDef
        {
            get
            {
                // The lookup runs again on every access for as long as it returns null.
                if (placeableDef == null)
                {
                    placeableDef = PlaceableManager.GetPlaceableDefFromBuildingId(shopItemDef.BuildingId);
                }

                return placeableDef;
            }
        }

        /// <summary>
        /// Gets the BuildingDef object that is held by the shop item def.
        /// </summary>
        /// <value>The building def.</value>
        public BuildingDef BuildingDef
        {
            get
            {
                if (buildingDef == null)
                {
                    buildingDef = BuildingManager.GetBuildingDef(shopItemDef.BuildingId);
                }

                return buildingDef;
            }
        }
    }
}
