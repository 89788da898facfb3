/*
 * Renders one reward cell in one of two modes. UpdateForPreview picks a state from the entry's
 * locked, kitten and revealed flags, while UpdateForCollection also uses the group-level unlocked,
 * collectable and highlight flags passed in by its group. Both modes record the entry's Guid, so
 * the press event, which carries this component, lets a listener tell which reward was chosen.
 * Locked always takes precedence over the kitten and item states in both modes.
 */
using Core;
using Talrora.Managers;
using Talrora.Social.Competitions;
using Talrora.UI;
using Talrora.UI.State;
using TMPro;
using UnityEngine;

namespace Talrora.Social
{
    public class CompetitionRewardEntry : MonoBehaviour
    {
        private const string UNKNOWN_ITEM = "UnknownItem";
        private const string KNOWN_ITEM = "KnownItem";
        private const string SELECTED_ITEM = "SelectedItem";
        private const string AVAILABLE_ITEM = "AvailableItem";
        private const string SELECTED_KITTEN = "SelectedKitten";
        private const string AVAILABLE_KITTEN = "AvailableKitten";
        private const string KNOWN_KITTEN = "KnownKitten";
        private const string UNKNOWN_KITTEN = "UnknownKitten";
        private const string LOCKED_ITEM = "LockedItem";

        [SerializeField]
        private UIStateController rewardTypeUC;
        [SerializeField]
        private UIAsyncTexture rewardIconLabel;
        [SerializeField]
        private TextMeshPro itemQuantityLabel;

        [SerializeField]
        private Collider selectionCollider;
        [SerializeField]
        private Animation highlightAnimation;

        /// <summary>
        /// Guid of the entry most recently shown by either update method.
        /// </summary>
        public string EntryVOGuid { get; private set; }

        public void Hide()
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }

        public void UpdateForPreview(RewardEntryVO entryVO)
        {
            EntryVOGuid = entryVO.Guid;
            if (!this.gameObject.activeSelf)
            {
                this.gameObject.SetActive(true);
            }

            // Preview always enables the selection collider and stops any highlight animation left
            // from collection mode.
            selectionCollider.enabled = true;
            highlightAnimation.Stop();

            string stateLabel;
            // For example, a locked kitten shows LockedItem, and an unlocked, unrevealed kitten
            // shows UnknownKitten.
            if (entryVO.IsLocked)
            {
                stateLabel = LOCKED_ITEM;
            }
            else if (entryVO.IsKitten)
            {
                stateLabel = entryVO.IsReveled ? KNOWN_KITTEN : UNKNOWN_KITTEN;
            }
            else
            {
                stateLabel = entryVO.IsReveled ? KNOWN_ITEM : UNKNOWN_ITEM;
            }

            rewardTypeUC.ChangeState(stateLabel);
            // The icon and quantity are written only for an unlocked, revealed entry; preview
            // takes the icon from entryVO.IconId.
            if (!entryVO.IsLocked && entryVO.IsReveled)
            {
                rewardIconLabel.SetTextureAssetId(entryVO.IconId);
                itemQuantityLabel.text = entryVO.Quantity.ToString();
            }
        }

        public void UpdateForCollection(RewardEntryVO entryVO, bool unlocked, bool collectable, bool highlight)
        {
            EntryVOGuid = entryVO.Guid;
            if (!this.gameObject.activeSelf)
            {
                this.gameObject.SetActive(true);
            }

            // The collider follows the collectable flag, and the highlight animation plays only
            // when the group is highlighted.
            selectionCollider.enabled = collectable;
            if (highlight)
            {
                highlightAnimation.Play("UI_GuildComp_RewardAvailable");
            }
            else
            {
                highlightAnimation.Stop();
            }
            string stateLabel;
            // Locked when either the entry itself is locked or its group is not unlocked.
            if (entryVO.IsLocked || !unlocked)
            {
                stateLabel = LOCKED_ITEM;
            }
            else if (entryVO.IsKitten)
            {
                stateLabel = entryVO.IsSelected ? SELECTED_KITTEN : AVAILABLE_KITTEN;
            }
            else
            {
                stateLabel = entryVO.IsSelected ? SELECTED_ITEM : AVAILABLE_ITEM;
            }

            rewardTypeUC.ChangeState(stateLabel);
            // Reuses the state decision so the icon and quantity are filled whenever the cell is
            // not locked; collection mode looks the icon up by ItemId.
            if (stateLabel != LOCKED_ITEM)
            {
                rewardIconLabel.SetTextureAssetId(ItemManager.GetIconAssetKey(entryVO.ItemId));
                itemQuantityLabel.text = entryVO.Quantity.ToString();
            }
        }

        public void OnPressed()
        {
            // Sends this component as the event data; EntryVOGuid identifies the reward.
            GlobalEventDispatcher.DispatchEvent("CLAN_COMP_REWARD_ENTRY_PRESSED", this);
        }
    }
}
