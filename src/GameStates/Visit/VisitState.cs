/*
 * Gets a world state either by downloading it with the visited player's contact info or from data
 * passed in, and only then runs base.OnLoad. A load failure or missing data sends the player back
 * to the world named returnWorldName. OnEnter starts the view-only action, and UI events route to
 * leaving or reporting.
 */
using System.Collections.Generic;
using System.Linq;
using Core;
using Core.AsyncTasks;
using gs;
using gs.data;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using Talrora.Social.Contacts;
using Talrora.Social.World.Ops;
using Talrora.UI.Popup;
using Talrora.Utils;

namespace Talrora.GameStates.Visit
{
	/// <summary>
	/// Shows another player's world in a view-only mode.
	/// Production buildings are scrubbed of their timers and goods after the world is initialized.
	/// </summary>
	public class VisitState : WorldViewerState<VisitUI>
	{
		private string returnWorldName;
		private IDictionary<string, object> state;
		private StateMachine<VisitState> actionStateMachine;
		private Contact contact;
		
		public override IDictionary<string, object> State
		{
			get
			{
				return state;
			}
		}
		
		public override void OnLoad()
		{
			// Read first because every failure branch below returns through ReturnToPreviousWorld,
			// which needs it.
			returnWorldName = (string) stateData["returnWorldName"];;
			if (stateData.ContainsKey("userId"))
			{
				string userId = stateData.Get<string>("userId");
				
				// Both tasks write here on failure, so the popup shows the message of whichever
				// failed last.
				APIError loadError = null;
				// if we'e using user id, we haven't downloaded the state yet.  Load it
				GetWorldStateOp stateDownloader = new GetWorldStateOp(userId);
				stateDownloader.OperationSucceeded += data =>
				{
					// state stays unset unless the download succeeds.
					state = Data.Get<IDictionary<string, object>>(data, "state");
				};
				stateDownloader.OperationFailed += error =>
				{
					loadError = error;
				};
				
				contact = ContactsManager.GetContactById(userId);
				// Some actions require Contact info, such as the name of the person being viewed.
				ContactInfoRequest infoTask = ContactsManager.CreateGetContactInfoRequest(new Contact[] { contact }, false);
				infoTask.TaskError += _ => {
					loadError = infoTask.ErrorResult;
				};
				
				// base.OnLoad is held back until both the world state and the contact info have
				// arrived.
				AsyncTaskGroup group = new AsyncTaskGroup(new IAsyncTask[] { stateDownloader, infoTask });
				group.TaskCompleted += _ =>
				{
					// Built before base.OnLoad so it exists when OnEnter changes its state.
					actionStateMachine = new StateMachine<VisitState>(this);
					base.OnLoad();
				};
				group.TaskError += _ =>
				{
					PopupManager.Queue.Push(
						"generic",
						null,
						null,
						new PropertyContainer(
							"numButtons", 1,
							"titleText", LocalizationUtils.Get("oh-no"),
							"bodyText", loadError.Message,
							"button1Text", LocalizationUtils.Get("ok")
						)
					);
					ReturnToPreviousWorld();
				};
				group.StartTask();
			}
			else if (stateData.ContainsKey("worldState"))
			{
				// Already-fetched state: the load completes at once, and contact stays null.
				state = (IDictionary<string, object>) stateData["worldState"];
				actionStateMachine = new StateMachine<VisitState>(this);
				base.OnLoad();
			}
			else
			{
				logger.Error("VisitState was not given sufficient data to show a world.");
				ReturnToPreviousWorld();
			}
		}
		
		public override void OnEnter()
		{
			base.OnEnter();
			
			ViewOnlyAction viewOnlyAction = new ViewOnlyAction();
			
			// Each entry starts on a fresh view-only action with no state data.
			actionStateMachine.ChangeState(viewOnlyAction, null);
		}
		
		public override void OnExit()
		{
			base.OnExit();
			
			actionStateMachine.Dispose();
		}
		
		#region StateMachine Event Handlers
		public override void OnStateMachineEvent(string e, PropertyContainer data)
		{
			base.OnStateMachineEvent(e, data);
			
			switch (e)
			{
				case VisitUI.EXIT_VISIT_EVENT:
					ReturnToPreviousWorld();
					break;
				case VisitUI.REPORT_VISIT_EVENT:
					ReportPlayer();
					break;
			}
		}
		
		public override bool HandleBackButton()
		{
			// The action stack gets the back press first; if it declines, a confirm popup is
			// pushed and true reports the press as handled.
			if (!actionStateMachine.HandleBackButton())
			{
				PopupManager.Queue.Push(
					"generic",
					(popup) =>
					{
						ReturnToPreviousWorld();
					},
					null,
					new PropertyContainer(
						"numButtons", 2,
						"titleText", LocalizationUtils.Get("visit-quit-confirm-title"),
						"bodyText", LocalizationUtils.Get("visit-quit-confirm-body"),
						"button1Text", LocalizationUtils.Get("cta-yes"),
						"button2Text", LocalizationUtils.Get("cta-no")
					)
				);
				return true;
			}
			return false;
		}
		#endregion
		
		protected override void OnLoaded()
		{
			// Set before base.OnLoaded; in the worldState path it is null, so the UI hides the
			// player info.
			Container.Contact = contact;
			base.OnLoaded();
		}
		
		protected override void InitializeWorld()
		{
			base.InitializeWorld();
			
			ScrubBuildings();
		}
		
		private void ScrubBuildings()
		{
			foreach (ProductionBuilding pb in BuildingManager.PlacedBuildings.Values.OfType<ProductionBuilding>())
			{
				pb.Timer = null;
				pb.Model.TimerId = null;
				pb.ClearQueuedGoods();
				// Reset to an empty list rather than null.
				pb.Model.CompletedGoodIds = new List<string>();
			}
		}
		
		private void ReturnToPreviousWorld()
		{
			controller.ChangeState("World", new PropertyContainer("worldName", returnWorldName), false);
		}
		
		private void ReportPlayer()
		{
			PopupManager.Queue.Push(
				"generic",
				(popup) =>
				{
					UrlUtils.OpenSupportPage();
				},
				null,
				new PropertyContainer(
					"numButtons", 2,
					"titleText", LocalizationUtils.Get("oh-no"),
					"bodyText", "Reporting a player doesn't work yet.  Visit our support site?",
					"button1Text", LocalizationUtils.Get("cta-yes"),
					"button2Text", LocalizationUtils.Get("cta-no")
				)
			);
		}
	}
}
