using System.Collections.Generic;
using gs.data;

namespace Talrora.DataModel
{
	/// <summary>
	/// An order to fill (a timed-order cargo, a train car): the good and count required, its rewards,
	/// whether it is filled and its cooldown timer. Its state map is handed over by its owner.
	/// </summary>
	public abstract class BaseOrderModel : BaseModel
	{
		public const string REQUIRED_GOOD_KEY = "requiredgood";
		public const string REQUIRED_GOOD_COUNT_KEY = "requiredgoodcount";
		public const string XP_REWARD_KEY = "xpreward";
		public const string COIN_REWARD_KEY = "coinreward";
		public const string FILLED_KEY = "filled";
		public const string COOLDOWN_TIMER_ID_KEY = "cooldowntimerid";

		private string cachedRequiredGoodId;
		private int cachedRequiredGoodCount;
		private int cachedXpReward;
		private int cachedCoinReward;
		private bool cachedFilled;
		private string cachedCooldownTimerId;

		/// <summary>
		/// Sets the state map of this order and reads it.
		/// </summary>
		public void SetAndCacheGSData(Dictionary<string, object> data)
		{
			stateData = data ?? Data.Obj();
			CacheGSData();
		}

		/// <summary>
		/// Fills a new order from the data of its generator: requiredGoodId, requiredGoodCount, xpReward, coinReward.
		/// </summary>
		public virtual void CreateStateData(object orderData)
		{
			RequiredGoodId = Data.Get<string>(orderData, "requiredGoodId");
			RequiredGoodCount = Data.Opt<int>(orderData, "requiredGoodCount", 1);
			XpReward = Data.Opt<int>(orderData, "xpReward", 0);
			CoinReward = Data.Opt<int>(orderData, "coinReward", 0);
			Filled = false;
		}

		protected override void CacheGSData()
		{
			base.CacheGSData();
			TryGetStateProperty(REQUIRED_GOOD_KEY, out cachedRequiredGoodId);
			TryGetStateProperty(REQUIRED_GOOD_COUNT_KEY, out cachedRequiredGoodCount);
			TryGetStateProperty(XP_REWARD_KEY, out cachedXpReward);
			TryGetStateProperty(COIN_REWARD_KEY, out cachedCoinReward);
			TryGetStateProperty(FILLED_KEY, out cachedFilled);
			TryGetStateProperty(COOLDOWN_TIMER_ID_KEY, out cachedCooldownTimerId);
		}

		public string RequiredGoodId
		{
			get { return cachedRequiredGoodId; }
			set { cachedRequiredGoodId = value; SetStateProperty(REQUIRED_GOOD_KEY, value); }
		}

		public int RequiredGoodCount
		{
			get { return cachedRequiredGoodCount; }
			set { cachedRequiredGoodCount = value; SetStateProperty(REQUIRED_GOOD_COUNT_KEY, value); }
		}

		public int XpReward
		{
			get { return cachedXpReward; }
			set { cachedXpReward = value; SetStateProperty(XP_REWARD_KEY, value); }
		}

		public int CoinReward
		{
			get { return cachedCoinReward; }
			set { cachedCoinReward = value; SetStateProperty(COIN_REWARD_KEY, value); }
		}

		public bool Filled
		{
			get { return cachedFilled; }
			set { cachedFilled = value; SetStateProperty(FILLED_KEY, value); }
		}

		public string CooldownTimerId
		{
			get { return cachedCooldownTimerId; }
			set { cachedCooldownTimerId = value; SetStateProperty(COOLDOWN_TIMER_ID_KEY, value, string.IsNullOrEmpty); }
		}
	}
}
