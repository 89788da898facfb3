/*
 * Shows a gift item's icon, name and quantity in a dialog and later grants the item. Init resolves
 * the item definition and fills the labels, or blanks them and logs an error when the id is
 * unknown. GiveGift then adds the item to inventory and launches a collect effect from the icon's
 * position.
 */
using gs;
using Talrora.DataModel;
using Talrora.DataModel.Quests;
using Talrora.Managers;
using Talrora.UI;
using Talrora.Utils;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Talrora.GameStates.World.UI.Dialog
{
	public class CharacterDialogGiftView : MonoBehaviour
	{
		#region Exposed Public Parameters

		[SerializeField] private TextMeshPro nameLabel;
		[SerializeField] private TextMeshPro quantityLabel;
		[SerializeField] private UIAsyncTexture texture;

		#endregion

		private static gs.log.Logger logger = LoggerFactory.GetLogger<CharacterDialogGiftView>();
		private ItemDef giftItemDef;
		private int giftQuantity;
		private string questId;

		public void Init(string giftId, int giftQuantity, string questId)
		{
			this.giftQuantity = giftQuantity;
			this.questId = questId;
			this.giftItemDef = ItemManager.GetItemDef(giftId);

			if (this.giftItemDef != null)
			{
				this.texture.TextureAssetId = this.giftItemDef.IconAssetId;
				this.nameLabel.text = LocalizationUtils.Get(this.giftItemDef.DisplayNameId);
				this.quantityLabel.text = this.giftQuantity.ToString();
			}
			else
			{
				this.texture.mainTexture = null;
				this.nameLabel.text = string.Empty;
				this.quantityLabel.text = string.Empty;
				logger.Error("Can't find item {0}", giftId);
			}
		}

		/// <summary>
		/// Does nothing when Init found no definition. Without a quest id the item is added as a
		/// gift, otherwise as a quest item. The resulting delta goes to the doober, which flies
		/// from the icon to the item's loot destination.
		/// </summary>
		public void GiveGift()
		{
			if (giftItemDef == null)
			{
				return;
			}

			IDeltaContext delta;
			if (string.IsNullOrEmpty(questId))
			{
				delta = InventoryManager.AddGiftInventoryItem(giftItemDef.Id, giftQuantity, string.Empty);
			}
			else
			{
				delta = InventoryManager.AddQuestInventoryItem(giftItemDef.Id, giftQuantity, questId);
			}

			DooberManager.Instance.AddGoodsDoober(giftItemDef.Id, delta, new Dictionary<string, object>()
			{
				{"itemid", giftItemDef.Id}
			}, giftItemDef.IconAssetId, texture.transform.position, LootManager.GetLootDooberDestination(giftItemDef.Id));
			AudioManager.PlayAudio("sfx_collect_doober");
		}

	}
}
