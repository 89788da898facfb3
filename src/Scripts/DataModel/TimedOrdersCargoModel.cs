/*
 * Identifies one cargo entry within a timed-orders order set and derives its tracking source from
 * the set's.
 */
using gs.data;
using gs.log;
using gs.util;

namespace Talrora.DataModel
{
	public class TimedOrdersCargoModel : BaseOrderModel
	{
		public const string CARGO_1 = "cargo_1";
		public const string CARGO_2 = "cargo_2";
		public const string CARGO_3 = "cargo_3";
		
		string id;
		TimedOrdersOrderSetModel orderSetModel;
		
		public System.Action<TimedOrdersCargoModel> ModelChangedEvent;
		
		public TimedOrdersCargoModel(TimedOrdersOrderSetModel orderSetModel, string id)
		{
			this.orderSetModel = orderSetModel;
			this.id = id;
		}
		
		public string GetTrackingSource()
		{
			string timedOrdersTrackingSource = orderSetModel.GetTrackingSource();
			// Two-digit, 1-based position in the set's cargo list: the third cargo of set source X
			// gives X_03, and a cargo not in the list gives 00.
			string cargoTrackingSource = (orderSetModel.CargoModels.IndexOf(this) + 1).ToString("D2");
			return string.Format("{0}_{1}", timedOrdersTrackingSource, cargoTrackingSource);
		}
		
		public TimedOrdersOrderSetModel OrderSetModel {
			get { return orderSetModel; }
		}
		
		public string Id {
			get { return id; }
		}
	}
}
