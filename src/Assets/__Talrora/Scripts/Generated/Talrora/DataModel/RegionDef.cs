/*
 * Loads one region's settings from the config subtree at "region.<id>" and keeps them in fields
 * for read-only access. The constructor sets the path and then runs CacheGSData, which reads each
 * key once. It turns lists, maps and position text into typed collections and a Vector3, and the
 * properties simply hand back those cached values. Several keys fall back to defaults when absent:
 * an empty item requirement map, a zero sign position, empty anchor and teaser lists, the FogOfWar
 * locked-state asset and an empty marker array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Talrora.Managers;

namespace Talrora.DataModel
{
	public class RegionDef : BaseDefinition
	{
		private string cachedRegionId;
		private uint cachedXPReward;
        private uint cachedAccountLevelRequirement;
        private string cachedRegionDependency;
        private Dictionary<string, long> cachedItemRequirements = new Dictionary<string, long>();
        private string cachedDefaultState;
        private string cachedGridGuid;
        private Vector3 cachedSignPos;
        private List<int> cachedAnchoredCellIds = new List<int>();
        private List<TeaserEntryDef> cachedTeasers = new List<TeaserEntryDef>();
        private int cachedSoftCurrencyCost;
        private int cachedPremiumCurrencyCost;
        private string cachedLockedStateAssetId;
        private string[] cachedContainedMarkers;

		public const string CONFIG_PATH = "region";
        public const string ID_KEY = "id";
        public const string XP_REWARD_KEY = "xpreward";
        public const string ACCOUNT_LEVEL_REQUIRED_KEY = "accountlevelrequired";
        public const string REGION_DEPENDENCY_KEY = "regiondependency";
        public const string ITEM_REQUIREMENTS_KEY = "itemrequirements";
        public const string DEFAULT_STATE_KEY = "defaultstate";
        public const string GRID_GUID_KEY = "gridguid";
        public const string SIGN_POS_KEY = "signpos";
        public const string ANCHOR_CELLS_KEY = "anchorcells";
        public const string TEASERS_KEY = "teasers";
        public const string SOFT_CURRENCY_COST_KEY = "softcurrencycost";
        public const string PREMIUM_CURRENCY_COST_KEY = "premiumcurrencycost";
        public const string LOCKED_STATE_ASSET_ID = "lockedstateassetid";
        public const string CONTAINED_MARKERS_KEY = "markers";
        public const string LOCKED_STATE = "locked";
        public const string UNLOCKED_STATE = "unlocked";
        public const int BLOCK_SIZE = 4;

        /// <summary>
        /// Used for LockedStateAssetId whenever the config has no lockedstateassetid entry.
        /// </summary>
        public const string DEFAULT_LOCKED_STATE_ASSET_ID = "FogOfWar";

        /// <summary>
        /// One teaser entry, read from a config map by its marker and asset keys through
        /// gs.data.Data.Get.
        /// </summary>
        public class TeaserEntryDef
        {
            public const string MARKER_ID_PATH = "marker";
            public const string ASSET_ID_PATH = "asset";

            public TeaserEntryDef(IDictionary<string, object> data)
            {
                MarkerId = gs.data.Data.Get<string>(data, MARKER_ID_PATH);
                AssetId = gs.data.Data.Get<string>(data, ASSET_ID_PATH);
            }

            public string MarkerId { get; private set; }
            public string AssetId { get; private set; }
        }

		public RegionDef(string id) : base(id)
		{
			// Builds the dotted config path, so id "forest" gives "region.forest"; it is assigned
			// before CacheGSData runs so loading happens with the path already in place.
			this.fullConfigPath = RegionDef.CONFIG_PATH + "." + id;
			CacheGSData();
		}

        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<RegionDef>();

		protected override void CacheGSData ()
		{
            TryGetConfigProperty<string>(ID_KEY, out cachedRegionId, true);
			TryGetConfigProperty<uint>(XP_REWARD_KEY, out cachedXPReward, true);
            TryGetConfigProperty<uint>(ACCOUNT_LEVEL_REQUIRED_KEY, out cachedAccountLevelRequirement, true);
            TryGetConfigProperty<string>(REGION_DEPENDENCY_KEY, out cachedRegionDependency, true);
            {
                Dictionary<string, object> tempDict;
                // A missing itemrequirements map becomes an empty one, so the loop below adds
                // nothing and ItemRequirements stays empty rather than null.
                if (!TryGetConfigProperty<Dictionary<string, object>>(ITEM_REQUIREMENTS_KEY, out tempDict, true)) tempDict = new Dictionary<string, object>();
                foreach (string key in tempDict.Keys)
                {
                    // The unboxing cast needs each value boxed as a long; a value boxed as int or
                    // double would throw InvalidCastException here.
                    cachedItemRequirements.Add(key, (long)tempDict[key]);
                }
            }
            TryGetConfigProperty<string>(DEFAULT_STATE_KEY, out cachedDefaultState, true);
            TryGetConfigProperty<string>(GRID_GUID_KEY, out cachedGridGuid, true);
            string tempPos;
            // The sign position is stored as text and parsed into a Vector3; only a missing key
            // takes the Vector3.zero branch.
            if (TryGetConfigProperty<string>(SIGN_POS_KEY, out tempPos, true))
            {
                Core.MathUtils.TryParseVector(tempPos, out cachedSignPos);
            }
            else
            {
                cachedSignPos = Vector3.zero;
            }

            List<object> anchoredCells = new List<object>();
            if (TryGetConfigProperty<List<object>>(ANCHOR_CELLS_KEY, out anchoredCells, true))
            {
                foreach (object o in anchoredCells)
                {
                    // Convert.ToInt32 accepts any convertible boxed number or numeric string, so a
                    // long 12 from config becomes 12; values outside the int range throw
                    // OverflowException.
                    cachedAnchoredCellIds.Add(Convert.ToInt32(o));
                }
            }
            List<object> teasers = new List<object>();
            if (TryGetConfigProperty<List<object>>(TEASERS_KEY, out teasers, true))
            {
                // The foreach casts each list element to IDictionary<string, object>, so a teaser
                // entry that is not a map throws InvalidCastException.
                foreach (IDictionary<string, object> data in teasers)
                {
                    cachedTeasers.Add(new TeaserEntryDef(data));
                }
            }
            // A missing or unreadable cost is logged with the region id, but loading carries on
            // with whatever the out parameter holds.
            if (!TryGetConfigProperty<int>(SOFT_CURRENCY_COST_KEY, out cachedSoftCurrencyCost, true))
            {
                logger.Error(string.Format("RegionDef {0} has an invalid Soft currency cost", Id));
            }
            if (!TryGetConfigProperty<int>(PREMIUM_CURRENCY_COST_KEY, out cachedPremiumCurrencyCost, true))
            {
                logger.Error(string.Format("RegionDef {0} has an invalid Premium currency cost", Id));
            }
            if (!TryGetConfigProperty<string>(LOCKED_STATE_ASSET_ID, out cachedLockedStateAssetId, true)) 
            {
                cachedLockedStateAssetId = DEFAULT_LOCKED_STATE_ASSET_ID;
            }

            IList<object> markersId;
            // Each marker entry is turned into text with ToString, so numeric ids become their
            // string form; with no markers key the array is empty, not null.
            cachedContainedMarkers = (TryGetConfigProperty<IList<object>>(CONTAINED_MARKERS_KEY, out markersId, true)) ? markersId.Select(x => x.ToString()).ToArray() : new string[0];
		}

        public string RegionId 
        {
            get { return cachedRegionId; }
        }

		public uint XPReward
		{
			get { return cachedXPReward; }
		}

        public uint AccountLevelRequirement
        {
            get { return cachedAccountLevelRequirement; }
        }

        public string RegionDependency
        {
            get { return cachedRegionDependency; }
        }

        /// <summary>
        /// Returns the live dictionary, not a copy; the same holds for AnchorCellIds, Teasers and
        /// the ContainedMarkers array, so changes made through them alter this definition.
        /// </summary>
        public Dictionary<string, long> ItemRequirements
        {
            get { return cachedItemRequirements; }
        }

        public string DefaultState
        {
            get { return cachedDefaultState; }
        }

        public string GridGuid
        {
            get { return cachedGridGuid; }
        }

        public Vector3 SignPosition
        {
            get { return cachedSignPos; }
        }

        public List<int> AnchorCellIds
        {
            get { return cachedAnchoredCellIds; }
        }

        public List<TeaserEntryDef> Teasers
        {
            get { return cachedTeasers; }
        }

        public int SoftCurrencyCost
        {
            get { return cachedSoftCurrencyCost; }
        }

        public int PremiumCurrencyCost
        {
            get { return cachedPremiumCurrencyCost; }
        }

        public string LockedStateAssetId
        {
            get { return cachedLockedStateAssetId; }
        }

        public string[] ContainedMarkers
        {
            get { return cachedContainedMarkers; }
        }
	}
}
