using System.Collections.Generic;
using CinemaDirector;
using Core;
using gs;
using gs.data;
using Talrora.Managers;
using Talrora.Tracking;

namespace Talrora.GameStates.IntroCinematic
{
	/// <summary>
	/// Plays the intro cutscene on a first start (LoadingState enters it when "introcinematicshown" was never
	/// tracked), then marks it shown, saves, and changes to the state given in the "nextState" parameter
	/// ({name, params}). The back button skips the cutscene.
	/// </summary>
	public class IntroCinematicState : GameState<IntroCinematicContainer>
	{
		public const string NEXT_STATE_KEY = "nextState";
		public const string INTRO_CINEMATIC_SHOWN_KEY = "introcinematicshown";

		Cutscene cutscene;
		bool finished;

		public override void OnEnter()
		{
			base.OnEnter();

			cutscene = Container != null ? Container.Cutscene : null;
			if (cutscene != null)
			{
				cutscene.CutsceneFinished += OnCutsceneFinished;
				cutscene.Play();
			}
			else
			{
				// nothing to play: go on once the state change that entered us is over
				DelayedCallController.WaitForNextFrame(Finish);
			}
		}

		public override bool HandleBackButton()
		{
			if (cutscene != null && cutscene.State == Cutscene.CutsceneState.Playing)
			{
				cutscene.Skip();
			}
			return true;
		}

		public override void OnExit()
		{
			if (cutscene != null)
			{
				cutscene.CutsceneFinished -= OnCutsceneFinished;
				cutscene = null;
			}
			base.OnExit();
		}

		void OnCutsceneFinished(object sender, CutsceneEventArgs e)
		{
			DelayedCallController.WaitForNextFrame(Finish);
		}

		void Finish()
		{
			if (finished)
			{
				return;
			}
			finished = true;

			ActionTracker.Track(INTRO_CINEMATIC_SHOWN_KEY, 1);
			GS.Api.Update();
			TalroraDataManager.ForceDiskCommit();

			IDictionary<string, object> nextState = stateData[NEXT_STATE_KEY] as IDictionary<string, object>;
			string nextStateName = Data.Opt(nextState, "name", "World");
			PropertyContainer nextStateParams = Data.Opt<PropertyContainer>(nextState, "params", null);
			controller.ChangeState(nextStateName, nextStateParams);
		}
	}
}
