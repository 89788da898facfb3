using System;
using gs;
using Talrora.UI.Errors;

namespace Talrora.State
{
	/// <summary>
	/// Watches the GS state for the online game (OnlineOnlyManager): reports a state update (a new version of the state
	/// from the server, not a commit of the device's own changes), and when the state
	/// can no longer be kept or reconciled with the server (a branched state) reports the exception, shows the
	/// blocking error panel and asks for a restart when the player presses its button.
	/// </summary>
	public class StateBranchingMonitor : IDisposable
	{
		const int STATE_BRANCHING_ERROR_CODE = 1;	// ErrorCode.StateBranchingException

		public event EventHandler StateUpdated;
		public event EventHandler ExceptionOccurred;
		public event EventHandler RestartRequested;

		Client api;
		readonly Func<ErrorHandlingUI> errorUIProvider;
		ErrorHandlingUI errorUI;

		public StateBranchingMonitor(Client api, Func<ErrorHandlingUI> errorUIProvider)
		{
			this.api = api;
			this.errorUIProvider = errorUIProvider;
			api.OnStateChange += OnStateChange;
			api.OnStateException += OnStateException;
		}

		void OnStateChange(object sender, EventArgs e)
		{
			StateChangeEventArgs stateChange = e as StateChangeEventArgs;
			EventHandler handler = StateUpdated;
			if (handler != null && stateChange != null && stateChange.FromServer)
			{
				handler(this, e);
			}
		}

		void OnStateException(object sender, EventArgs e)
		{
			StateExceptionEventArgs stateException = e as StateExceptionEventArgs;
			string message = stateException != null && stateException.Exception != null ? stateException.Exception.Message : "Unknown state exception";

			EventHandler handler = ExceptionOccurred;
			if (handler != null)
			{
				handler(this, new StateExceptionArgs(STATE_BRANCHING_ERROR_CODE, message));
			}

			errorUI = errorUIProvider != null ? errorUIProvider() : null;
			if (errorUI != null)
			{
				errorUI.Reset();
				errorUI.Style = ErrorHandlingUI.StyleType.Large;
				errorUI.PrimaryText = "error-general";
				errorUI.Clicked += OnRestartClicked;
				errorUI.Show();
			}
			else
			{
				OnRestartClicked();
			}
		}

		void OnRestartClicked()
		{
			if (errorUI != null)
			{
				errorUI.Clicked -= OnRestartClicked;
				errorUI.Hide();
			}
			EventHandler handler = RestartRequested;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		public void Dispose()
		{
			if (api != null)
			{
				api.OnStateChange -= OnStateChange;
				api.OnStateException -= OnStateException;
				api = null;
			}
			if (errorUI != null)
			{
				errorUI.Clicked -= OnRestartClicked;
				errorUI = null;
			}
		}
	}
}
