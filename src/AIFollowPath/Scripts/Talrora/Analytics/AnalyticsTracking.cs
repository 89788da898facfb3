using System.Collections.Generic;
using gs;

using Talrora.DataModel;
namespace Talrora.Analytics
{
	/// <summary>
	/// An event: a hook name plus a payload that subclass constructors fill.
	/// </summary>
	public abstract class AnalyticsTracking
	{
		public readonly string Hook;
		protected Dictionary<string, object> hookData = new Dictionary<string, object>();
		protected bool validPayload = true;

		
		/// <summary>
		/// Determine whether the payload can be sent to the server. Some parameters may not be properly set and must not be sent.
		/// </summary>
		public bool IsPayloadValid
		{
			get { return validPayload; }
		}
		public Dictionary<string, object> HookData
		{
			get { return hookData; }
		}

		public AnalyticsTracking(string hook) { Hook = hook; }

		/// <summary>
		/// Adds four player fields, all zero when no PlayerModel exists. A second call throws,
		/// since Dictionary.Add rejects duplicate keys.
		/// </summary>
		public void AddCommonData()
		{
			if(PlayerModel.HasInstance)
			{
				hookData.Add("level_cd", PlayerModel.Instance.Level);
				hookData.Add("sub_level_cd", PlayerModel.Instance.Xp);
				hookData.Add("sc_bal", PlayerModel.Instance.CurrencyBalance("soft"));
				hookData.Add("hc_bal", PlayerModel.Instance.CurrencyBalance("premium"));
			}
			else
			{
				hookData.Add("level_cd", 0);
				hookData.Add("sub_level_cd", 0);
				hookData.Add("sc_bal", 0);
				hookData.Add("hc_bal", 0);
			}
		}

		/// <summary>
		/// Override point for subclasses. The base does nothing.
		/// </summary>
		public virtual void FinalizePayload()
		{

		}
	}
}
