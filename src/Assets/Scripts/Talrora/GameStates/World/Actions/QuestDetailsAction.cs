/*
 * Shows the quest details panel for the sub-quest id in stateData and points its nose at that
 * quest's entry in the quest log. The action completes when the panel's complete button is
 * pressed, when a click's ray hits any collider, or when the placeable shop opens. Complete
 * notifies ClosingEvent listeners with the quest id and whether completion was pressed, then
 * clears them and hides the panel.
 */
namespace Talrora.GameStates.World.Actions
{
	using System;
	using UnityEngine;
	using Core;
	using Talrora.DataModel;
	using Talrora.Managers;
	
	public class QuestDetailsAction : BaseAction
	{
		public const string QUEST_ID_KEY = "questid";
		
		private string questId;
		
		private bool questCompleted;

		public event Action<string, bool> ClosingEvent;

		public QuestDetailsAction() : base()
		{
		}

		public override void OnEnter()
		{		
			this.handlesPlaceableSelection = false;
			this.handlesBuildingSelection = false;
			this.handlesWorldDrag = true;
			this.handlesQuestProductionSwap = true;
			
			base.OnEnter();

			this.questId = stateData.Get<string>(QUEST_ID_KEY);

			var subQuestDef = TalroraQuestManager.GetQuestDef<SubQuestDef>(this.questId);
			
			QuestLogSubQuestView subQuestView = WorldUI.Instance.QuestLogView.GetSubQuestView(this.questId);
			
			// The panel appears only if both the log entry and the definition exist; otherwise the
			// action stays active with nothing shown until a completing event.
			if (subQuestView != null && subQuestDef != null)
			{
				WorldUI.Instance.QuestLogView.QuestDetailsView.Show(subQuestDef, OnDetailsViewCompleteQuestClicked);
				
				MonoBehaviourProxy.Instance.StartCoroutine(WorldUI.Instance.QuestLogView.SetNosePosition(subQuestView.transform.position));
			}

			GlobalEventDispatcher.Subscribe("PLACEABLE_SHOP_OPENED", this);
		}
		
		public override void OnExit()
		{
			GlobalEventDispatcher.Unsubscribe("PLACEABLE_SHOP_OPENED", this);
			
			base.OnExit();
		}

		private void OnDetailsViewCompleteQuestClicked(string questId)
		{
			this.questCompleted = true;
			
			this.Complete();
		}

		public override void Complete()
		{
			base.Complete();

			if (this.ClosingEvent != null)
			{
				this.ClosingEvent(this.questId, this.questCompleted);
			}

			// Clearing the listeners means a second Complete call notifies nobody.
			this.ClosingEvent = null;

			WorldUI.Instance.QuestLogView.QuestDetailsView.Hide();
		}

		public override void OnInputEvent(InputEvents inputEvent, InputManager.InputEventInfo inputEventInfo)
		{
			if (!this.handlesInput)
				return;
			
			switch (inputEvent)
			{
				case InputEvents.Clicked:
				{
					// A click that hits something closes the panel and is not passed to the base
					// action.
					if (TryHandleTouch(inputEventInfo))
					{
						this.Complete();
						return;
					}
					else
					{
						break;
					}
				}
			}
			
			base.OnInputEvent(inputEvent, inputEventInfo);
		}
		
		public override bool TryHandleTouch(InputManager.InputEventInfo inputEventInfo)
		{
			Ray ray = WorldCamera.ActiveInstance.Camera.ScreenPointToRay(inputEventInfo.Position);
			RaycastHit hitInfo;

			// The raycast has no layer mask, so a hit on any collider within 2147483648 units
			// counts.
			if (Physics.Raycast(ray, out hitInfo, 2147483648f))
			{
				var hitObject = hitInfo.transform;

				if (hitObject != null)
				{
					return true;
				}
			}
			
			return false;
		}

		public override void HandleEvent(string eventType, object eventData)
		{
			switch(eventType)
			{
				case "PLACEABLE_SHOP_OPENED":
					Complete();
					break;
			}
		}
		
		public override bool TryHandleDragBegin(InputManager.InputEventInfo inputEventInfo)
		{
			return true;
		}
		
		public string QuestId
		{
			get { return this.questId; }
		}
	}
}
