/*
 * Holds plain view data for competition screens: leaderboard rows, reward entries, and reward
 * groups from which one entry is picked. Each RewardEntryVO gets a new GUID string when
 * constructed, and RewardGroupVO uses those GUIDs to mark the selected entry. Display names come
 * from the character definition when itemId has one, otherwise from the item definition.
 */
using System;
using System.Linq;

using Talrora.Characters;
using Talrora.DataModel;
using Talrora.Managers;
using Talrora.Social.Contacts;
using Talrora.Utils;

using UnityEngine;

namespace Talrora.Social.Competitions
{
    public class LeaderboardEntryVO
    {
        public Contact playerContact;
        public int playerScore;
        public int taskStarted;
    }

    public class RewardEntryVO
    {
        private string iconId;
        private string itemId;
        private int quantity;

        public RewardEntryVO()
        {
            // The three-argument constructor chains here through this(), so every entry gets its
            // own Guid.
            Guid = System.Guid.NewGuid().ToString();
        }

        public RewardEntryVO(string itemId, int quantity, string iconId) : this()
        {
            this.itemId = itemId;
            this.quantity = quantity;
            this.iconId = iconId;

            var characterDef = CharacterManager.GetDef(itemId);
            if (characterDef != null)
            {
                this.DisplayNameId = characterDef.DisplayNameId;
            }
            else
            {
                var itemDef = ItemManager.GetItemDef(itemId);
                DisplayNameId = itemDef.DisplayNameId;
            }
        }

        public bool IsKitten
        {
            get
            {
                // True when CharacterManager has a definition for itemId.
                return !(CharacterManager.GetDef(itemId) == null);
            }
        }
        public bool IsReveled
        {
            get
            {
                return string.IsNullOrEmpty(this.iconId);
            }
        }

        public string Guid { get; private set; }
        public string ItemId { get { return itemId; } }
        public string IconId 
        { 
            get
            { 
                // Without an explicit icon id, the item manager's icon key for itemId is returned.
                if (string.IsNullOrEmpty(this.iconId))
                {
                    return Talrora.Managers.ItemManager.GetIconAssetKey(itemId);
                }
                return this.iconId;
            } 
        }

        public int Quantity { get { return quantity; } }
        /// <summary>
        /// An entry with no item id counts as locked.
        /// </summary>
        public bool IsLocked { get { return string.IsNullOrEmpty(this.itemId); } }
        public string DisplayNameId { get; private set; }
        public string DescriptionId { get; private set; }
        public bool IsSelected { get; set; }
    }

    public class RewardGroupVO
    {
        public bool unlocked;
        public string unlockedLeagueId;
        public int requiredScore;
        public RewardEntryVO[] entries;

        public bool EntrySelected
        {
            get
            {
                return this.entries.Any(x => x.IsSelected);
            }
        }

        public RewardEntryVO SelectedEntry
        {
            get
            {
                // Returns null when no entry is selected.
                return this.entries.Where(x => x.IsSelected).FirstOrDefault();
            }
        }

        public void SelectEntry(string entryGuid)
        {
            // Marks the entry whose Guid matches and clears all others, so at most one entry is
            // selected; an unknown Guid clears the selection.
            foreach (var entry in entries)
            {
                entry.IsSelected = entry.Guid == entryGuid;
            }
        }
    }
}
