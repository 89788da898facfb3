using System;
using System.Collections.Generic;
using gs.data;
using Talrora.Analytics;
using Talrora.Managers;

namespace Talrora.DataModel
{
	/// <summary>
	/// The player's account: level, XP, currencies and capacities, kept in state under "account".
	/// XP levels come from the config curve "accountxpcurve" ({l1: minXp, l2: ...}), the soft
	/// currency cap per level from "softcurrencycapcurve" ({l<n>: cap}).
	/// </summary>
	public class PlayerModel : BaseModel
	{
		public const string STATE_PATH = "account";
		public const string TIMEWARP_STATE_PATH = "timewarp";
		public const string XP_CURVE_CONFIG_PATH = "accountxpcurve";
		public const string SOFT_CURRENCY_CAP_CURVE_CONFIG_PATH = "softcurrencycapcurve";

		public const string LEVEL_KEY = "level";
		public const string XP_KEY = "xp";
		public const string CURRENCIES_KEY = "currencies";
		public const string CONFIRM_GEM_SPEND_KEY = "confirmgemspend";
		public const string COIN_CAPACITY_KEY = "coincapacity";
		public const string GOODS_STORAGE_CAPACITY_KEY = "goodsstoragecapacity";
		public const string BUILDING_MATERIALS_STORAGE_CAPACITY_KEY = "buildingmaterialsstoragecapacity";

		/// <summary>
		/// Attribute values to change at once; the ones left null are kept.
		/// </summary>
		public class AttributeVo
		{
			public int? CoinCapacity { get; set; }
			public int? GoodsStorageCapacity { get; set; }
			public int? BuildingMaterialsStorageCapacity { get; set; }
		}

		private static PlayerModel instance;

		public static bool SkipQuests;

		public event Action<XpDeltaContext> XpChangedEvent = delegate { };
		public event Action<CurrencyDeltaContext> CurrencyChangedEvent = delegate { };
		public event Action<int> SoftCurrencyCapacityChangedEvent = delegate { };
		public event Action<int> GoodsStorageCapacityChangedEvent = delegate { };
		public event Action<int> BuildingMaterialsStorageCapacityChangedEvent = delegate { };

		private XPCurveDef accountXpCurve;
		private SoftCurrencyCapCurveDef softCurrencyCapCurve;

		public static PlayerModel Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new PlayerModel();
				}
				return instance;
			}
		}

		public static bool HasInstance
		{
			get { return instance != null; }
		}

		private PlayerModel()
		{
			fullStatePath = STATE_PATH;
		}

		/// <summary>
		/// (Re)loads the account from state and the curves from config; creates the account state on a first run.
		/// </summary>
		public void Init()
		{
			stateData = null;
			IsInstall = !Data.Has<Dictionary<string, object>>(TalroraDataManager.State, STATE_PATH);
			if (IsInstall)
			{
				Data.Set(TalroraDataManager.State, STATE_PATH, Data.Obj());
			}

			accountXpCurve = TalroraDataManager.Config.ContainsKey(XP_CURVE_CONFIG_PATH) ? new XPCurveDef(XP_CURVE_CONFIG_PATH) : null;
			softCurrencyCapCurve = TalroraDataManager.Config.ContainsKey(SOFT_CURRENCY_CAP_CURVE_CONFIG_PATH) ? new SoftCurrencyCapCurveDef(SOFT_CURRENCY_CAP_CURVE_CONFIG_PATH) : null;

			if (!Data.Has(State, LEVEL_KEY))
			{
				Data.Set(State, LEVEL_KEY, accountXpCurve != null ? accountXpCurve.GetLevel(Xp) : 1);
			}
		}

		#region Level and XP

		public int Level
		{
			get { return Data.Opt<int>(State, LEVEL_KEY, 1); }
		}

		public long Xp
		{
			get { return Data.Opt<long>(State, XP_KEY, 0L); }
		}

		public int MaxLevel
		{
			get { return accountXpCurve != null ? accountXpCurve.MaxLevel : Level; }
		}

		public XPCurveDef AccountXpCurve
		{
			get { return accountXpCurve; }
		}

		public SoftCurrencyCapCurveDef SoftCurrencyCapCurve
		{
			get { return softCurrencyCapCurve; }
		}

		/// <summary>
		/// Adds (or, when negative, removes) XP; the level follows the XP curve. Returns the unapplied context.
		/// </summary>
		public XpDeltaContext AddXp(long amount)
		{
			long oldXp = Xp;
			long newXp = Math.Max(0L, oldXp + amount);
			int oldLevel = Level;
			int newLevel = oldLevel;
			if (accountXpCurve != null)
			{
				int curveLevel = accountXpCurve.GetLevel(newXp);
				newLevel = amount >= 0 ? Math.Max(oldLevel, curveLevel) : Math.Min(oldLevel, curveLevel);
			}

			Data.Set(State, XP_KEY, newXp);
			return SetLevel(oldXp, oldLevel, newLevel);
		}

		/// <summary>
		/// Sets the level directly, raising the XP to the level's minimum if it is below it.
		/// </summary>
		public void OverrideLevel(int level)
		{
			long oldXp = Xp;
			int oldLevel = Level;
			XPCurveDef.XPCurveEntry entry = accountXpCurve != null ? accountXpCurve.GetLevelEntryByLevel(level) : null;
			if (entry != null && oldXp < entry.MinXp)
			{
				Data.Set(State, XP_KEY, entry.MinXp);
			}
			SetLevel(oldXp, oldLevel, level).Apply();
		}

		private XpDeltaContext SetLevel(long oldXp, int oldLevel, int newLevel)
		{
			Data.Set(State, LEVEL_KEY, newLevel);
			XpDeltaContext context = new XpDeltaContext(oldXp, Xp, GetLevelEntry(oldLevel), GetLevelEntry(newLevel));

			if (newLevel != oldLevel && softCurrencyCapCurve != null)
			{
				UpdateAttributeValues(new AttributeVo { CoinCapacity = softCurrencyCapCurve.GetSoftCurrencyCapForLevel() }, false);
			}

			XpChangedEvent(context);
			DispatchModelChanged();
			return context;
		}

		private XPCurveDef.XPCurveEntry GetLevelEntry(int level)
		{
			XPCurveDef.XPCurveEntry entry = accountXpCurve != null ? accountXpCurve.GetLevelEntryByLevel(level) : null;
			if (entry == null || entry.Level != level)
			{
				entry = new XPCurveDef.XPCurveEntry(level, entry != null ? entry.MinXp : 0L, entry != null ? entry.MaxXp : 0L);
			}
			return entry;
		}

		#endregion

		#region Currencies

		/// <summary>
		/// A currency the game's data knows; none before the data is there (the world camera builds the debug
		/// console, whose currency fields ask this, at boot, before GS starts).
		/// </summary>
		public bool IsCurrency(string currencyId)
		{
			if (!TalroraDataManager.OfflineMode && gs.GS.GetAPI() == null)
			{
				return false;
			}
			return Array.IndexOf(CurrencyType.CurrencyTypes, currencyId) >= 0 || ItemManager.GetItemType(currencyId) == ItemDef.ItemType.Currency;
		}

		public int CurrencyBalance(string currencyId, string currencySubtype = null)
		{
			return Data.Opt<int>(State, CURRENCIES_KEY + "." + currencyId, 0);
		}

		/// <summary>
		/// Adds (or, when negative, removes down to 0) currency. Returns the context, applied if asked.
		/// </summary>
		public CurrencyDeltaContext CurrencyAdd(string currencyId, int amount, string type, bool applyImmediately = false, AnalyticsTracking currencyTracking = null)
		{
			int oldValue = CurrencyBalance(currencyId);
			int newValue = (int)Math.Max(0L, Math.Min((long)int.MaxValue, (long)oldValue + amount));
			CurrencyDeltaContext context = SetCurrency(currencyId, type, oldValue, newValue);

			if (currencyTracking != null)
			{
				AnalyticsManager.TrackEvent(currencyTracking);
			}
			if (applyImmediately)
			{
				context.Apply();
			}
			return context;
		}

		/// <summary>
		/// Removes currency if the balance covers it; returns the unapplied context, or null if it can't be afforded.
		/// The tracking, if given, is sent when the currency is spent.
		/// </summary>
		public CurrencyDeltaContext CurrencyConsume(string currencyId, int amount, AnalyticsTracking currencyTracking = null)
		{
			int oldValue = CurrencyBalance(currencyId);
			if (amount < 0 || oldValue < amount)
			{
				return null;
			}
			CurrencyDeltaContext context = SetCurrency(currencyId, null, oldValue, oldValue - amount);

			if (currencyTracking != null)
			{
				AnalyticsManager.TrackEvent(currencyTracking);
			}
			return context;
		}

		private CurrencyDeltaContext SetCurrency(string currencyId, string currencySubtype, int oldValue, int newValue)
		{
			Data.Set(State, CURRENCIES_KEY + "." + currencyId, newValue);
			CurrencyDeltaContext context = new CurrencyDeltaContext(currencyId, currencySubtype, oldValue, newValue);
			CurrencyChangedEvent(context);
			DispatchModelChanged();
			TalroraQuestManager.RunChecks();
			return context;
		}

		#endregion

		#region Capacities and settings

		public int CoinCapacity
		{
			get { return Data.Opt<int>(State, COIN_CAPACITY_KEY, int.MaxValue); }
		}

		public int GoodsStorageCapacity
		{
			get { return Data.Opt<int>(State, GOODS_STORAGE_CAPACITY_KEY, 0); }
		}

		public int BuildingMaterialsStorageCapacity
		{
			get { return Data.Opt<int>(State, BUILDING_MATERIALS_STORAGE_CAPACITY_KEY, 0); }
		}

		/// <summary>
		/// Stores the given capacities; dispatches the matching events for the changed ones unless suppressed.
		/// </summary>
		public void UpdateAttributeValues(AttributeVo attributes, bool suppressEvents)
		{
			if (attributes.CoinCapacity.HasValue && UpdateAttribute(COIN_CAPACITY_KEY, CoinCapacity, attributes.CoinCapacity.Value) && !suppressEvents)
			{
				SoftCurrencyCapacityChangedEvent(attributes.CoinCapacity.Value);
			}
			if (attributes.GoodsStorageCapacity.HasValue && UpdateAttribute(GOODS_STORAGE_CAPACITY_KEY, GoodsStorageCapacity, attributes.GoodsStorageCapacity.Value) && !suppressEvents)
			{
				GoodsStorageCapacityChangedEvent(attributes.GoodsStorageCapacity.Value);
			}
			if (attributes.BuildingMaterialsStorageCapacity.HasValue && UpdateAttribute(BUILDING_MATERIALS_STORAGE_CAPACITY_KEY, BuildingMaterialsStorageCapacity, attributes.BuildingMaterialsStorageCapacity.Value) && !suppressEvents)
			{
				BuildingMaterialsStorageCapacityChangedEvent(attributes.BuildingMaterialsStorageCapacity.Value);
			}
		}

		private bool UpdateAttribute(string key, int oldValue, int newValue)
		{
			if (Data.Has(State, key) && oldValue == newValue)
			{
				return false;
			}
			SetStateProperty(key, newValue);
			return true;
		}

		public bool ConfirmGemSpend
		{
			get { return Data.Opt<bool>(State, CONFIRM_GEM_SPEND_KEY, true); }
			set { SetStateProperty(CONFIRM_GEM_SPEND_KEY, value); }
		}

		/// <summary>
		/// True when this session created the account (first run).
		/// </summary>
		public bool IsInstall { get; private set; }

		public bool SocialFeaturesUnlocked
		{
			get { return BuildingManager.IsBuildingUnlockedAndUseable("clubhouse"); }
		}

		/// <summary>
		/// Time offset in seconds set on the state at "timewarp" (debug time travel); 0 when none.
		/// </summary>
		public int TimewarpSeconds
		{
			get { return Data.Opt<int>(TalroraDataManager.State, TIMEWARP_STATE_PATH, 0); }
		}

		public bool TimewarpActive
		{
			get { return TimewarpSeconds != 0; }
		}

		#endregion
	}
}
