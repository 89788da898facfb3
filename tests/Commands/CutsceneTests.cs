/*
 * Loads the WalkCutscene prefab, registers it with a CutsceneController under "walk", then plays
 * it while Host.Advance drives time. The tests check the Kappy child's position, the timeline
 * events from its handler, the finish callback and the cutscene state.
 */
using System.Collections.Generic;
using CinemaDirector;
using Talrora.Cutscenes;
using UnityEngine;
using Xunit;

namespace Talrora.Tests.Commands
{
	public class CutsceneTests : EngineTest
	{
		[Fact]
		public void CutscenePlaysItsTimelineToTheEndAndCallsBack()
		{
			var controller = new GameObject("World").AddComponent<CutsceneController>();
			controller.Init();
			var cutscene = Object.Instantiate(Resources.Load<GameObject>("Tests/WalkCutscene")).GetComponent<Cutscene>();
			controller.RegisterCutscene("walk", cutscene);
			var kappy = cutscene.transform.Find("Kappy");
			var events = new List<string>();
			kappy.GetComponent<CutsceneTimelineEventHandler>().EventTriggered += (s, e) => events.Add(e.EventId);
			int finished = 0;

			// Traced timeline: at 0.5 seconds Kappy's x lies between 1.5 and 2.5; at 1.7 seconds
			// it is at (4,0,0) and "wave" has fired, but the callback fires only by 2.2 seconds.
			controller.PlayCutscene("walk", (s, e) => finished++);
			Assert.Equal(Cutscene.CutsceneState.Playing, controller.GetCutsceneState("walk"));
			Host.Advance(0.5f);
			Assert.InRange(kappy.position.x, 1.5f, 2.5f);
			Assert.Empty(events);
			Host.Advance(1.2f);
			Assert.Equal(new Vector3(4, 0, 0), kappy.position);
			Assert.Equal(new[] { "wave" }, events);
			Assert.Equal(0, finished);
			Host.Advance(0.5f);
			Assert.Equal(1, finished);
			Assert.Equal(Cutscene.CutsceneState.Inactive, controller.GetCutsceneState("walk"));
			Assert.Empty(Host.Exceptions);
		}

		[Fact]
		public void ControllerRules()
		{
			var controller = new GameObject("World").AddComponent<CutsceneController>();
			var cutscene = Object.Instantiate(Resources.Load<GameObject>("Tests/WalkCutscene")).GetComponent<Cutscene>();
			controller.RegisterCutscene("walk", cutscene);
			var kappy = cutscene.transform.Find("Kappy");
			int finished = 0;

			// an unknown cutscene calls back at once
			object sender = this;
			// sender starts as this, so a null afterwards shows that the callback ran at once with
			// a null sender.
			controller.PlayCutscene("nosuchcutscene", (s, e) => sender = s);
			Assert.Null(sender);

			// a start fraction plays from that point of the timeline
			controller.PlayCutscene("walk", 0.6f, (s, e) => finished++);
			Assert.Equal(new Vector3(4, 0, 0), kappy.position);
			Assert.Equal(Cutscene.CutsceneState.Playing, cutscene.State);

			// stopped without its callback, it does not call back, and calls back again on the next play
			controller.StopCutscene("walk", false);
			Assert.Equal(0, finished);
			Assert.Equal(Cutscene.CutsceneState.Inactive, cutscene.State);
			controller.PlayCutscene("walk");
			Host.Advance(2.5f);
			Assert.Equal(1, finished);
			Assert.Empty(Host.Exceptions);
		}
	}
}
