/*
 * Reads and writes one item's count in the shared state tree. The item's state map is created on
 * the first count assignment.
 */
using System.Collections.Generic;
using gs.data;
using Talrora.Managers;

namespace Talrora.DataModel.Inventory
{
	/// <summary>
	/// One inventory entry, kept in state at "inventory.&lt;itemId&gt;" as { count }.
	/// </summary>
	public class InventoryItemModel : BaseModel
	{
		public const string COUNT_KEY = "count";

		private string id;

		public InventoryItemModel(string fullStatePath, string id)
		{
			this.fullStatePath = fullStatePath;
			this.id = id;
		}

		public string Id
		{
			get { return id; }
		}

		public void CreateStateData()
		{
			Dictionary<string, object> data = Data.Obj();
			data[COUNT_KEY] = 0L;
			Data.Set(TalroraDataManager.State, fullStatePath, data);
			stateData = data;
		}

		public long Count
		{
			// An item with no state reads as 0, so unknown items need no entry. Setting Count
			// first creates the map with count 0, then writes the value.
			get { return State != null ? Data.Opt<long>(State, COUNT_KEY, 0L) : 0L; }
			set
			{
				if (State == null)
				{
					CreateStateData();
				}
				SetStateProperty(COUNT_KEY, value);
			}
		}
	}
}
