namespace Talrora.DataModel
{
	/// <summary>
	/// The next bonus requirement of a building: which item and how many.
	/// </summary>
	public class BuildingBonusReqVO
	{
		public BuildingBonusReqVO(BuildingBonusReqDef def, int itemAmount)
		{
			Def = def;
			ItemAmount = itemAmount;
		}

		public BuildingBonusReqDef Def { get; private set; }
		public string ItemId { get { return Def.ItemId; } }
		public string BuildingId { get { return Def.Id; } }
		public int ItemAmount { get; private set; }
	}
}
