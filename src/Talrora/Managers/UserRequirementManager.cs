using System.Collections.Generic;
using System.Linq;
using gs.data;
using Talrora.DataModel;

namespace Talrora.Managers
{
	/// <summary>
	/// User requirements (config "userreqs"): a value of the player (config "userreqvalues": where to read it)
	/// compared by an operator (config "compoperators") with a value. Requirements sharing a group id are all met
	/// for the group to be met.
	/// </summary>
	public static class UserRequirementManager
	{
		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger("UserRequirementManager");

		private static Dictionary<string, UserReqDef> userReqDefs = new Dictionary<string, UserReqDef>();
		private static Dictionary<string, UserReqValueDef> userReqValueDefs = new Dictionary<string, UserReqValueDef>();
		private static Dictionary<string, CompOperatorDef> compOperatorDefs = new Dictionary<string, CompOperatorDef>();

		public static void Init()
		{
			userReqDefs = Keys(UserReqDef.CONFIG_PATH).ToDictionary(id => id, id => new UserReqDef(id));
			userReqValueDefs = Keys(UserReqValueDef.CONFIG_PATH).ToDictionary(id => id, id => new UserReqValueDef(id));
			compOperatorDefs = Keys(CompOperatorDef.CONFIG_PATH).ToDictionary(id => id, id => new CompOperatorDef(id));

			foreach (UserReqDef def in userReqDefs.Values)
			{
				if (!userReqValueDefs.ContainsKey(def.UserReqValue ?? string.Empty) || !compOperatorDefs.ContainsKey(def.CompOperator ?? string.Empty))
				{
					logger.Error("User requirement '{0}' names an unknown value '{1}' or operator '{2}'.", def.Id, def.UserReqValue, def.CompOperator);
				}
			}
		}

		/// <summary>True when every requirement of the group holds for the player's state (or config).</summary>
		public static bool IsGroupMet(string groupId)
		{
			return userReqDefs.Values.Where(def => def.GroupId == groupId).All(IsMet);
		}

		private static bool IsMet(UserReqDef def)
		{
			UserReqValueDef valueDef;
			CompOperatorDef operatorDef;
			if (!userReqValueDefs.TryGetValue(def.UserReqValue ?? string.Empty, out valueDef) || !compOperatorDefs.TryGetValue(def.CompOperator ?? string.Empty, out operatorDef))
			{
				return false;
			}
			object root = valueDef.DataLocation == "config" ? (object)TalroraDataManager.Config : TalroraDataManager.State;
			object value = Data.Opt<object>(root, valueDef.DataValue, null);
			return Core.ComparisonUtils.CompareValues(value != null ? value.ToString() : null, operatorDef.Operator, def.CompValue, valueDef.ValueType);
		}

		private static IEnumerable<string> Keys(string configPath)
		{
			return Data.Opt<IDictionary<string, object>>(TalroraDataManager.Config, configPath, new Dictionary<string, object>()).Keys.ToList();
		}
	}
}
