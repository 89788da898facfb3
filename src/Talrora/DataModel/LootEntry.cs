/*
 * Holds one loot line (an id, an amount and an icon id) read from a generic data map and written
 * back by ToMap. The map constructor needs an id and falls back to amount 1 and an empty icon id.
 * Each setter sets Dirty only when the new value differs, so assigning the same value leaves Dirty
 * as it was.
 */
using Core.JSON;
using gs;
using gs.data;
using gs.util;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Talrora.DataModel
{
	public class LootEntry : IMappable
	{
		// Map keys
		private const string ID_PATH = "id";
		private const string AMOUNT_PATH = "amount";
		private const string ICON_PATH = "icon";
		
		// Defaults
		private const int DEFAULT_AMOUNT = 1;
		
		private string id;
		private int amount;
		private string displayIconId;
		
		/// <summary>
		/// Throws ArgumentNullException for null and ArgumentException when data is not a
		/// string-keyed map. Neither constructor sets Dirty, so it starts false.
		/// </summary>
		public LootEntry(object data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			if (gs.data.Data.As(data) as IDictionary<string, object> == null)
			{
				throw new ArgumentException("data is not a map", "data");
			}
			
			id = gs.data.Data.Get<string>(data, ID_PATH);
			amount = gs.data.Data.Opt<int>(data, AMOUNT_PATH, DEFAULT_AMOUNT);
			displayIconId = gs.data.Data.Opt(data, ICON_PATH, string.Empty);
		}
		
		public LootEntry(string id, int amount = DEFAULT_AMOUNT, string displayIconId = "")
		{
			this.id = id;
			this.amount = amount;
			this.displayIconId = displayIconId;
		}
		
		public string Id
		{
			get { return id; }
			set { if (id != value) { id = value; Dirty = true; } }
		}
		
		public int Amount
		{
			get { return amount; }
			set { if (amount != value) { amount = value; Dirty = true; } }
		}

		public string DisplayIconId
		{
			get { return displayIconId; }
			set { if (displayIconId != value) { displayIconId = value; Dirty = true; } }
		}

		public bool Dirty { get; set; }

		public IDictionary<string, object> ToMap()
		{
			Dictionary<string, object> ret = gs.data.Data.Obj();
			gs.data.Data.Set(ret, ID_PATH, id);
			// The predicates passed on these two lines match the default amount 1 and a null or
			// empty icon id.
			Core.GSUtils.Set(ret, AMOUNT_PATH, amount, DEFAULT_AMOUNT.Equals);
			Core.GSUtils.Set(ret, ICON_PATH, displayIconId, string.IsNullOrEmpty);
			return ret;
		}
	}
}
