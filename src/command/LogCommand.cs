using Core;
using gs;
using gs.data;

namespace Talrora.Command
{
	/// <summary>
	/// Logs out a message to the console.  Used by Game Engineers to troubleshoot potential issues in quest content.
	/// </summary>
	public class LogCommand : BaseCommand
	{
		/// <inheritdoc cref="BaseCommand.Start"/>
		public override void Start()
		{
			// The log text is read from the dialog id key; there is no separate message key.
			string message = gs.data.Data.Opt(data, DIALOG_ID_KEY, (string)null);
			if(string.IsNullOrEmpty(message))
			{
				logger.Error("Log message is missing.");
				Complete();
				return;
			}

			UnityEngine.Debug.Log( message );

			float duration = gs.data.Data.Opt(data, DURATION_KEY, 0f);
			// A zero, negative or missing duration completes at once. A positive value holds the
			// quest open for that duration.
			if(duration > 0f)
			{
				DelayedCallController.DelayCall(duration, Complete);
			}
			else
			{
				Complete();
			}
		}
	}
}
