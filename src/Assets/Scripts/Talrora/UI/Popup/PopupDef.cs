/*
 * Reads a popup's settings from PopupManager.PopupData under the config path given to the
 * constructor. Each property joins that path with its key and looks the value up anew on every
 * access, with nothing cached.
 */
namespace Talrora.UI.Popup
{
	using System.Collections.Generic;
	using gs;
	using Managers;
	using UnityEngine;

	public class PopupDef
	{
		private const string ASSET_ID_KEY = "assetId";		
		private const string TRANSITION_IN_KEY = "transitionInId";
		private const string TRANSITION_OUT_KEY = "transitionOutId";
		private const string DATA_KEY = "data";

		private string fullConfigPath;
		private Dictionary<string, object> data;

		public PopupDef(string fullConfigPath)
		{
			this.fullConfigPath = fullConfigPath;
		}

		public string AssetId
		{
			get
			{
				// For a path of "popups.reward", this reads "popups.reward.assetId".
				return gs.data.Data.Get<string>(PopupManager.PopupData, this.fullConfigPath + "." + ASSET_ID_KEY);
			}
		}

		public string TransitionInId
		{
			get
			{
				return gs.data.Data.Get<string>(PopupManager.PopupData, this.fullConfigPath + "." + TRANSITION_IN_KEY);
			}
		}

		public string TransitionOutId
		{
			get
			{
				return gs.data.Data.Get<string>(PopupManager.PopupData, this.fullConfigPath + "." + TRANSITION_OUT_KEY);
			}
		}

		public Dictionary<string, object> Data
		{
			get
			{
				// Checking first means a missing data block returns null instead of going through
				// Get.
				if (gs.data.Data.Has<Dictionary<string, object>>(PopupManager.PopupData, this.fullConfigPath + "." + DATA_KEY))
				{
					return gs.data.Data.Get<Dictionary<string, object>>(PopupManager.PopupData, this.fullConfigPath + "." + DATA_KEY);
				}

				return null;
			}
		}
	}
}
