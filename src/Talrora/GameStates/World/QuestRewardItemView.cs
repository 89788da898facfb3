/*
 * Fills one reward slot from a RewardDef. An "xp" or "soft" reward shows its amount after the
 * kitten bonus is applied, followed by an inline sprite. Any other type is treated as an item id:
 * the slot shows the raw value and, when a texture is set, that item's icon.
 */
using Talrora.DataModel;
using Talrora.Managers;
using Talrora.UI;
using UnityEngine;
using TMPro;

namespace Talrora.GameStates.World
{
    public class QuestRewardItemView : MonoBehaviour
    {
        /// <summary>
        /// Templates whose placeholder is replaced by the bonus-adjusted amount in Init.
        /// </summary>
        public const string XP_REWARD_STRING = "{xp} <sprite=\"TextInLine\" name=\"xp-icon\">";
        public const string COIN_REWARD_STRING = "{soft} <sprite=\"TextInLine\" name=\"soft-currency-icon\">";

        [SerializeField]
        private TextMeshPro rewardLabel;
        [SerializeField]
        private UIAsyncTexture rewardTexture;

        [SerializeField]
        private Transform dooberSpawnTarget;

        public Vector3 DooberSpawnPosition
        {
            get { return dooberSpawnTarget.position; }
        }

        public void Init(BaseQuestDef.RewardDef rewardDef)
        {
            // The slot is reactivated because QuestRewardsView deactivates slots it does not fill.
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            if (rewardDef.Type == "xp")
            {
                // The xp amount passes through KittenBonusManager with the quest-xp bonus key
                // before it is displayed. Soft currency below does the same with its own key.
                int xpValue = KittenBonusManager.GetCeiledBonusModifiedItemValue(rewardDef.Value, "kitten-bonus-quest-xp");
                rewardLabel.text = XP_REWARD_STRING.Replace("{xp}", xpValue.ToString());
            }
            else if (rewardDef.Type == "soft")
            {
                int coinValue = KittenBonusManager.GetCeiledBonusModifiedItemValue(rewardDef.Value, "kitten-bonus-quest-coin");
                rewardLabel.text = COIN_REWARD_STRING.Replace("{soft}", coinValue.ToString());
            }
            else
            {
                rewardLabel.text = rewardDef.Value.ToString();

                if (rewardTexture != null)
                {
                    // The icon is cleared before the lookup, so a type with no ItemDef shows no
                    // icon instead of a previous reward's icon.
                    rewardTexture.TextureAssetId = null;
                    ItemDef itemDef = ItemManager.GetItemDef(rewardDef.Type);
                    if (itemDef != null)
                    {
                        rewardTexture.SetTextureAssetId(itemDef.IconAssetId);
                    }
                }
            }
        }
    }
}
