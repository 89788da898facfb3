using gs;
using gs.quest;
using Talrora.Poll;

namespace Talrora.Command
{
	/// <summary>
	/// Shows the review prompt in order to allow the player to leave a review.
	/// </summary>
    public class ReviewPromptCommand : BaseCommand
    {
        private AppReviewCoordinator coordinator;

	    /// <inheritdoc cref="BaseCommand.Start"/>
        public override void Start()
        {
	        // The command stays open until the coordinator reports that the review flow is
	        // complete.
	        coordinator = new AppReviewCoordinator(questId, OnReviewFlowComplete);

			coordinator.BeginReviewFlow();
        }

	    /// <summary>
	    /// Called when the review flow is complete.
	    /// </summary>
        private void OnReviewFlowComplete()
        {
	        // The coordinator is disposed and cleared before completing, so it cannot be reused
	        // afterwards.
	        coordinator.Dispose();
			coordinator = null;

			Complete();
        }
    }
}
