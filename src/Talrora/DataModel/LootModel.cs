/*
 * Holds an item id and a count for one piece of loot and turns them into a space-separated string.
 * The setters change only the fields.
 */
using Core.JSON;
using gs.data;

namespace Talrora.DataModel
{
	public class LootModel : BaseModel
    {
		public const string BASE_CONFIG_PATH = "loottypes";

        public const string DISPLAY_NAME_ID_KEY = "displaynameid";
        public const string LOOT_TYPE_KEY = "loottype";

		public const string LOOT_ID_KEY = "lootid";

		public const char SERIALIZE_SPLIT_CHAR = ' ';

		private string itemId;
		private int count;

		public LootModel(string itemId, int count)
		{
			this.itemId = itemId;
			this.count = count;
		}

		public string SerializeContents()
		{
			// Each value is followed by the split char, so item "gem" with count 3 gives "gem 3 "
			// with a trailing space.
			return this.itemId + LootModel.SERIALIZE_SPLIT_CHAR + this.count + LootModel.SERIALIZE_SPLIT_CHAR;
		}

		public string ItemId
		{
			get { return this.itemId; }
			set { this.itemId = value; }
		}

		public int Count
		{
			get { return this.count; }
			set { this.count = value; }
		}
    }
}
