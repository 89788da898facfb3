/*
 * Clears handlesInput on entry so this action ignores input while it is active.
 */
namespace Talrora.GameStates.World.Actions
{
	public class ModalUiAction : BaseAction
	{
		public ModalUiAction() : base()
		{
		}

		public override void OnEnter()
		{
			base.OnEnter();

			this.handlesInput = false;
		}
	}
}
