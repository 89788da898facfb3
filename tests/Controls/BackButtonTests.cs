using Talrora.GameStates.World;
using Talrora.GameStates.World.Actions;
using Talrora.Tests.World;
using Talrora.UI.Popup;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.Controls
{
	/// <summary>The device's back button (Escape) as InputManager reads it, through the game state controller to the World state.</summary>
	public class BackButtonTests : EngineTest
	{
		public override void Dispose()
		{
			// The World scene is left before the base tears down the session.
			WorldScene.Exit();
			base.Dispose();
		}

		static void PressBack()
		{
			// Held for exactly one frame, so InputManager sees one press; it is released before
			// time moves on.
			Input.SetKey(KeyCode.Escape, true);
			Host.Frame();
			Input.SetKey(KeyCode.Escape, false);
			Host.Advance(1f);
			WorldScene.AssertNoExceptions();
		}

		[Fact]
		public void BackInTheWorldAsksBeforeQuittingAndBackAgainClosesTheQuestion()
		{
			WorldState world = WorldScene.Enter();
			Host.Advance(1.5f);
			Assert.IsType<IdleAction>(world.ActionStateMachine.CurrentState);

			PressBack();
			GenericPopup question = Object.FindObjectOfType<GenericPopup>();
			Assert.True(question != null && question.Showing);
			// The first press only asks the question.
			Assert.False(Host.QuitRequested);

			PressBack(); // the popup queue is now on top of the back button's handlers
			Assert.Null(Object.FindObjectOfType<GenericPopup>());
			Assert.False(Host.QuitRequested);
		}
	}
}
