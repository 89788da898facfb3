using Talrora.GameStates;
using Talrora.GameStates.World;
using Talrora.Managers;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.Player
{
	/// <summary>The game booted through player/'s own code on the shipped data, run until the World state is up.</summary>
	public static class ShippedWorld
	{
		public static WorldState Enter(float settleSeconds = 3f)
		{
			ServerTimestampManager.TimeOffsetSeconds = 0;
			Talrora.Player.Boot.BuildScene();
			for (int i = 0; i < 600 && !(TalroraGameStateController.Instance.CurrentState is WorldState); i++)
			{
				Host.Frame();
			}
			Host.Advance(settleSeconds);
			return Assert.IsType<WorldState>(TalroraGameStateController.Instance.CurrentState);
		}
	}
}
