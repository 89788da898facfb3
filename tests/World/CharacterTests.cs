/*
 * Enters the shipped world and checks two characters. The owl's distance from the train-station
 * placeable and its bark after a simulated tap are checked. For Franny, the parent she gets from
 * the console's add-character command is checked.
 */
using Talrora.Characters;
using Talrora.GameStates;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Actions;
using Talrora.Managers;
using Talrora.Utils;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.World
{
	/// <summary>
	/// The shipped owl (config0's characters.owl, characterbark.owl) stands by the train station and barks when tapped;
	/// the console's add-character puts Franny at her farm's marker (state0's frannysfarm).
	/// </summary>
	public class CharacterTests : EngineTest
	{
		[Fact]
		public void TheOwlStandsByItsStationAndATapOnItShowsItsBark()
		{
			WorldState world = Talrora.Tests.Player.ShippedWorld.Enter();
			Character owl = CharacterManager.GetCharacter("owl");
			float distance = Vector3.Distance(owl.transform.position, PlaceableManager.GetPlaceable("p_train").transform.position);
			// The owl stands 2 to 4 world units from p_train.
			Assert.InRange(distance, 2f, 4f);

			// The tap lands on the screen point of the owl's tracking node, as seen by the world
			// camera.
			UICamera.Tap(null, WorldCamera.ActiveInstance.Camera.WorldToScreenPoint(owl.TrackingNode.position));
			Assert.IsType<CharacterTappedAction>(world.ActionStateMachine.CurrentState);
			BarkTechTooltip bark = TalroraGameStateController.Instance.OverlayContainer.GetComponentInChildren<BarkTechTooltip>();
			Assert.Equal(LocalizationUtils.Get("owl-bark"), bark.transform.Find("Main").GetComponent<TMPro.TextMeshPro>().text);
			// One second past the tooltip's own close delay, so it must be gone.
			Host.Advance(bark.AutoCloseDelay + 1f);
			// Unity's overloaded == treats a destroyed object as null, which Assert.Null would not
			// see.
			Assert.True(bark == null);
			Assert.IsType<IdleAction>(world.ActionStateMachine.CurrentState);
			AssertNoExceptions();
		}

		[Fact]
		public void TheConsolesAddCharacterPutsFrannyByHerFarm()
		{
			Talrora.Tests.Player.ShippedWorld.Enter();
			Talrora.Tests.Player.ShippedWorld.RunInConsole("add-character");
			Character franny = CharacterManager.GetCharacter("franny");
			// Franny is parented to the franny_anchor marker's transform itself, not just placed
			// at its position.
			Assert.Same(PlaceableManager.GetPlaceable("frannysfarm").GetMarker("franny_anchor").Transform, franny.transform.parent);
			AssertNoExceptions();
		}
	}
}
