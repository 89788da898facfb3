using System.Collections.Generic;

namespace Talrora.DataModel
{
	/// <summary>
	/// Amount of the required item per bonus level (config "buildingbonusreqcurves.&lt;id&gt;": {l1: amount, l2: ...}).
	/// </summary>
	public class BuildingBonusReqCurveDef : BaseDefinition
	{
		public const string CONFIG_PATH = "buildingbonusreqcurves";
		private const string PREFIX = "l";

		public BuildingBonusReqCurveDef(string id) : base(id)
		{
			fullConfigPath = CONFIG_PATH + "." + id;
		}

		/// <summary>
		/// The amount needed to reach the level, or -1 past the end of the curve.
		/// </summary>
		public int GetReqItemAmountAtLevel(int level)
		{
			int amount;
			return TryGetConfigProperty(PREFIX + level, out amount, true) ? amount : -1;
		}
	}
}
