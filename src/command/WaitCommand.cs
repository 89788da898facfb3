using Core;
using gs;
using gs.data;
using gs.log;
using gs.quest;

namespace Talrora.Command
{
	/// <summary>
	/// Commands the quest to wait a certain amount of time.
	/// </summary>
	public class WaitCommand : BaseCommand
	{
		/// <inheritdoc cref="BaseCommand.Start"/>
		public override void Start()
		{
			// Default to -1 so that a missing duration is reported as invalid
			float duration = gs.data.Data.Opt(data, DURATION_KEY, -1.0f);
			// Zero is accepted and passed to DelayCall; only negative values, including the -1
			// default, are rejected.
			if(duration < 0.0f)
			{
				Complete();
				logger.Error("Delay is missing or invalid.");
				return;
			}

			DelayedCallController.DelayCall(duration, Complete);
		}
	}
}
