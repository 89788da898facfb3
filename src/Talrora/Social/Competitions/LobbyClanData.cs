using Core;
using Core.JSON;
using System;
using System.Collections.Generic;
using gs.data;

namespace Talrora.Social.Competitions
{
	/// <summary>
	/// Container for clan-specific competition time information.
	/// </summary>
	public class LobbyClanData : IMappable
	{
		/// <summary>
		/// These keys are shared by the constructor and ToMap, so renaming one changes the stored
		/// format both ways.
		/// </summary>
		const string ID_PATH = "id";
		const string START_TIME_PATH = "starttime";
		const string END_TIME_PATH = "endtime";

		/// <summary>
		/// Initializes a new instance of the <see cref="LobbyClanData"/> object with provided data.
		/// </summary>
		/// <param name="data">Map of data provided by server.</param>
		public LobbyClanData(object data)
		{
			// Sanity checks.
			if (data == null)
				throw new ArgumentNullException("data");
			if ((IDictionary<string, object>)Data.As(data) == null)
				throw new ArgumentException("data is not a map", "data");
			
			// All three fields use Get with no fallback, unlike the Opt reads with defaults in the
			// other containers.
			Id = gs.data.Data.Get<string>(data, ID_PATH);
			// Times arrive as millisecond Unix timestamps.
			StartTime = GSUtils.Get<long,DateTime>(data, START_TIME_PATH, DateUtils.FromTimestampMS);
			EndTime = GSUtils.Get<long,DateTime>(data, END_TIME_PATH, DateUtils.FromTimestampMS);
		}

		/// <summary>
		/// Gets the clan Id.
		/// </summary>
		/// <value>The clan Id.</value>
		public string Id { get; private set; }

		/// <summary>
		/// Gets the start time.
		/// </summary>
		/// <value>The start time.</value>
		public DateTime StartTime { get; private set; }

		/// <summary>
		/// Gets the end time.
		/// </summary>
		/// <value>The end time.</value>
		public DateTime EndTime { get; private set; }

		/// <summary>
		/// Is this instance dirty?
		/// </summary>
		public bool Dirty { get; set; }

		/// <summary>
		/// Generates a dictionary map version of LobbyClanData.
		/// </summary>
		/// <returns>Map version.</returns>
		public IDictionary<string,object> ToMap()
		{
			// Times are written back as millisecond timestamps so the map reads back through the
			// constructor unchanged.
			Dictionary<string,object> ret = Data.Obj();
			Data.Set(ret, ID_PATH, Id);
			Data.Set(ret, START_TIME_PATH, DateUtils.ToTimestampMS(StartTime));
			Data.Set(ret, END_TIME_PATH, DateUtils.ToTimestampMS(EndTime));
			return ret;
		}
	}
}
