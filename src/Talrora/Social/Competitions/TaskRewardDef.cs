using Core;
using Core.JSON;
using gs.data;
using System;
using System.Collections.Generic;
using Talrora.Managers;

namespace Talrora.Social.Competitions
{
	/// <summary>
	/// A task reward definitions.
	/// </summary>
	public class TaskRewardDef : IMappable
	{
		/// <summary>
		/// Path to reward type.
		/// </summary>
		private const string TYPE_PATH = "type";

		/// <summary>
		/// Path to reward amount.
		/// </summary>
		private const string AMOUNT_PATH = "amount";

		/// <summary>
		/// Default reward amount.
		/// </summary>
		private const int DEFAULT_AMOUNT = 1;

		#region IMappable

		/// <summary>
		/// The type of reward.
		/// </summary>
		public string Type { get; private set; }

		/// <summary>
		/// Amount of reward.
		/// </summary>
		/// <value>The amount.</value>
		public int Amount { get; private set; }

		public bool Dirty { get; set; }

		/// <summary>
		/// Convert to map implementation.
		/// </summary>
		/// <returns>The map.</returns>
		public IDictionary<string, object> ToMap()
		{
			// Type is always written because the constructor requires it.
			Dictionary<string, object> map = Data.Obj();
			Data.Set(map, TYPE_PATH, Type);
			// An amount equal to the default of 1 is left out and restored on read. An amount of 5
			// is written, 1 is not.
			GSUtils.Set(map, AMOUNT_PATH, Amount, DEFAULT_AMOUNT.Equals);
			return map;
		}

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="TaskRewardDef"/> class.
		/// </summary>
		/// <param name="data">Data.</param>
		public TaskRewardDef(object data)
		{
			// Sanity checks.
			if (data == null)
				throw new ArgumentNullException("data");
			if ((IDictionary<string, object>)Data.As(data) == null)
				throw new ArgumentException("data is not a map", "data");
			
			// Type is required, unlike Amount, which falls back to DEFAULT_AMOUNT.
			Type = Data.Get<string>(data, TYPE_PATH);
			Amount = Data.Opt<int>(data, AMOUNT_PATH, DEFAULT_AMOUNT);
		}
	}
}
