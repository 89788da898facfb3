using Core.AssetManager;
using Core.AsyncTasks;
using gs;
using gs.log;
using Talrora.Managers;
using Talrora.UI.Errors;
using Talrora.Versioning;
using UnityEngine;

namespace Talrora.AsyncTasks
{
	/// <summary>
	/// Loading step after GS init: when the config asks for a newer client than this one (global
	/// "min-client-version-android"), shows the blocking error panel whose button opens the store page, and never
	/// completes, so an outdated client can't play. Otherwise completes at once.
	/// </summary>
	public class ForcedUpdateInitTask : AsyncTask
	{
		public const string MIN_CLIENT_VERSION_KEY = "min-client-version-android";
		public const string STORE_URL_KEY = "url-store-android";
		public const string DEFAULT_STORE_URL = "http://www.games.example/#games";

		static readonly Logger logger = LoggerFactory.GetLogger<ForcedUpdateInitTask>();

		readonly Transform uiRoot;
		ErrorHandlingUI errorUI;

		public ForcedUpdateInitTask(Transform uiRoot) : base(null)
		{
			this.uiRoot = uiRoot;
		}

		public override void StartTask()
		{
			BundleVersion minVersion = BundleVersion.Parse(GlobalsManager.Opt(MIN_CLIENT_VERSION_KEY, string.Empty), false);
			BundleVersion currentVersion = BundleVersion.Parse(Utils.Environment.Instance.BundleVersion, false);

			if (minVersion == null || currentVersion == null || currentVersion >= minVersion)
			{
				Complete();
				return;
			}

			logger.Warn("Client version {0} is older than the required {1}; update required.", currentVersion, minVersion);
			errorUI = AssetManager.Instance.Instantiate<GameObject>("ErrorHandlingUI").GetComponent<ErrorHandlingUI>();
			errorUI.transform.SetParent(uiRoot, false);
			errorUI.Init();
			errorUI.Style = ErrorHandlingUI.StyleType.Large;
			errorUI.Clicked += OnUpdateClicked;
			errorUI.PrimaryText = "error-update-required";
			errorUI.Show();
		}

		public override void StopTask()
		{
			if (errorUI != null)
			{
				Object.Destroy(errorUI.gameObject);
				errorUI = null;
			}
		}

		void OnUpdateClicked()
		{
			Application.OpenURL(GlobalsManager.Opt(STORE_URL_KEY, DEFAULT_STORE_URL));
			Application.Quit();
		}
	}
}
