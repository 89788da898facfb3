using Talrora.Tests.World;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.Buildings
{
	public class BuildingActionTests : EngineTest
	{
		public override void Dispose()
		{
			WorldScene.Exit();
			base.Dispose();
		}

		[Fact]
		public void EnterWorld()
		{
			WorldScene.Enter();
		}
	}
}
