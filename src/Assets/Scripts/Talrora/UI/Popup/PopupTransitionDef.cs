/*
 * Reads a transition's method name, from and to values, duration and delay from
 * PopupManager.PopupData under the constructor's config path. Each value is looked up again on
 * every access.
 */
namespace Talrora.UI.Popup
{
	using gs;
	using Managers;

	public class PopupTransitionDef
	{
		private const string METHOD_KEY = "method";
		private const string FROM_KEY = "from";
		private const string TO_KEY = "to";
		private const string DURATION_KEY = "duration";
		private const string DELAY_KEY = "delay";

		private string fullConfigPath;

		public PopupTransitionDef(string fullConfigPath)
		{
			this.fullConfigPath = fullConfigPath;
		}

		public string Method
		{
			get
			{
				return gs.data.Data.Get<string>(PopupManager.PopupData, this.fullConfigPath + "." + METHOD_KEY);
			}
		}

		public float From
		{
			get
			{
				// From and To are plain floats here; how they are used depends on Method, which
				// this class does not interpret.
				return gs.data.Data.Get<float>(PopupManager.PopupData, this.fullConfigPath + "." + FROM_KEY);
			}
		}

		public float To
		{
			get
			{
				return gs.data.Data.Get<float>(PopupManager.PopupData, this.fullConfigPath + "." + TO_KEY);
			}
		}

		public float Duration
		{
			get
			{
				return gs.data.Data.Get<float>(PopupManager.PopupData, this.fullConfigPath + "." + DURATION_KEY);
			}
		}

		public float Delay
		{
			get
			{
				return gs.data.Data.Get<float>(PopupManager.PopupData, this.fullConfigPath + "." + DELAY_KEY);
			}
		}
	}
}
