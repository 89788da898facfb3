/*
 * Holds one timed order's status, timer ID and an ordered list of order-set models, each backed by
 * a dictionary inside this model's state. The constructor rebuilds the models from existing state.
 * CreateStateData instead resets the status and the list, then builds state and models from the
 * supplied order data. Filled and the lookup helpers walk the list in creation order.
 */
using gs.data;
using gs.log;
using gs.util;
using System.Collections.Generic;

namespace Talrora.DataModel
{
	public class TimedOrdersModel : BaseModel
	{
		public enum TimedOrderStates
		{
			/// <summary>
			/// Stored as ints through the setter, so READY, ACTIVE and COOLDOWN persist as 0, 1 and
			/// 2.
			/// </summary>
			READY,
			ACTIVE,
			COOLDOWN
		}
		
		public const string STATE_PATH = "timedorder";
		public const string ORDER_SETS_KEY = "ordersets";
		public const string TIMED_ORDER_STATE_KEY = "timedorderstate";
		public const string TIMER_ID_KEY = "timerid";
		
		string id;
		TimedOrdersModel.TimedOrderStates cachedTimedOrderState;
		string cachedTimerId;
		List<TimedOrdersOrderSetModel> cachedOrderSetModels = new List<TimedOrdersOrderSetModel>();
		
		public TimedOrdersModel(string id, IDictionary<string, object> stateData)
		{	
			this.id = id;
			this.stateData = stateData;
			
			if(stateData != null)
				CacheGSData();
		}
		
		protected override void CacheGSData()
		{
			base.CacheGSData();
			
			int timedOrderState;
			this.TryGetStateProperty(TIMED_ORDER_STATE_KEY, out timedOrderState);
			// The stored int is cast straight to the enum, with no range check.
			this.cachedTimedOrderState = (TimedOrdersModel.TimedOrderStates) timedOrderState;
			
			this.TryGetStateProperty(TIMER_ID_KEY, out this.cachedTimerId);
			
			Dictionary<string, object> orderSetsData;
			if(this.TryGetStateProperty(ORDER_SETS_KEY, out orderSetsData))
			{
				// index is the position among the stored order sets and is passed to each model as
				// it is created.
				int index = 0;
				foreach(KeyValuePair<string, object> kvp in orderSetsData)
				{
					CreateOrderSetModel(kvp.Key, index, kvp.Value as Dictionary<string, object>);
					index++;
				}
			}
		}
		
		public void CreateStateData(object timedOrderData)
		{
			this.TimedOrderState = TimedOrdersModel.TimedOrderStates.READY;
			// Clearing first keeps models from earlier loads out of the rebuilt list.
			this.cachedOrderSetModels.Clear();
			
			Dictionary<string, object> orderSetsData = Data.Get<Dictionary<string, object>>(timedOrderData, "orderSetsData");
			
			Dictionary<string, object> orderSetsStateData;
			if(!this.TryGetStateProperty(ORDER_SETS_KEY, out orderSetsStateData))
			{
				orderSetsStateData = new Dictionary<string, object>();
				Data.Set(this.State, ORDER_SETS_KEY, orderSetsStateData);
			}
			
			int index = 0;
			foreach(KeyValuePair<string, object> orderSetData in orderSetsData)
			{
				Dictionary<string, object> orderSetStateData;
				// Existing order-set state is reused, so its values are kept. Stored sets absent
				// from the new data stay in state but get no model.
				if(Data.Has(orderSetsStateData, orderSetData.Key))
				{
					orderSetStateData = Data.Get<Dictionary<string, object>>(orderSetsStateData, orderSetData.Key);
				}
				else
				{
					orderSetStateData = new Dictionary<string, object>();	
					Data.Set(orderSetsStateData, orderSetData.Key, orderSetStateData);
				}
				
				TimedOrdersOrderSetModel orderSetModel = CreateOrderSetModel(orderSetData.Key, index, orderSetStateData);
				// The model is built over the state dictionary first, then fills it from this
				// order set's data.
				orderSetModel.CreateStateData(orderSetData.Value);
				index++;
			}
		}
		
		TimedOrdersOrderSetModel CreateOrderSetModel(string id, int index, Dictionary<string, object> data)
		{
			TimedOrdersOrderSetModel orderSetModel = new TimedOrdersOrderSetModel(this, id, index, data);
			cachedOrderSetModels.Add(orderSetModel);
			return orderSetModel;
		}
		
		public TimedOrdersOrderSetModel GetPreviousOrderSetModel(TimedOrdersOrderSetModel currentOrderSetModel)
		{
			TimedOrdersOrderSetModel output = null;
			foreach(TimedOrdersOrderSetModel orderSetModel in cachedOrderSetModels)
			{
				// Returns the model just before the given one, or null when it is first. If it is
				// not in the list, the loop ends and null is returned as well.
				if(currentOrderSetModel == orderSetModel)
					return output;
				
				output = orderSetModel;
			}
			
			return null;
		}
		
		public TimedOrdersOrderSetModel GetNextFillableOrderSetModel()
		{
			// When every set is filled, which includes an empty list, nothing is fillable.
			if(Filled)
				return null;
			
			foreach(TimedOrdersOrderSetModel orderSetModel in cachedOrderSetModels)
			{
				if(!orderSetModel.Filled)
					return orderSetModel;
			}
			
			return null;
		}
		
		public int GetOrderSetModelIndex(TimedOrdersOrderSetModel orderSetModel)
		{
			// Returns -1 when the model is not in the list.
			return cachedOrderSetModels.IndexOf(orderSetModel);
		}
		
		public string Id {
			get { return id; }
		}
		
		public TimedOrdersModel.TimedOrderStates TimedOrderState {
			get { return cachedTimedOrderState; }
			set { 
				cachedTimedOrderState = value; 
				this.SetStateProperty(TIMED_ORDER_STATE_KEY, (int)this.cachedTimedOrderState);
			}
		}
		
		public string TimerId {
			get { return cachedTimerId; }
			set
			{
				this.cachedTimerId = value;
				this.SetStateProperty(TIMER_ID_KEY, this.cachedTimerId);
			}
		}
		
		public List<TimedOrdersOrderSetModel> OrderSetModels {
			get { return cachedOrderSetModels; }
		}
		
		public bool Filled {
			get
			{
				foreach(TimedOrdersOrderSetModel orderSetModel in cachedOrderSetModels)
				{
					if(!orderSetModel.Filled)
						return false;
				}
				return true;
			}
		}
	}
}
