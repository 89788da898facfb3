/*
 * Lets a cutscene timeline send named events to scripts on its actor. When the timeline item
 * fires, every CutsceneTimelineEventHandler on the actor or its children receives the item's
 * eventId. Each handler then raises EventTriggered with that id.
 */
using System;
using UnityEngine;
using CinemaDirector;

namespace Talrora.Cutscenes
{
	[global::CinemaDirector.CutsceneItem("LANVANIA", "Custom Event", new CutsceneItemGenre[] { CutsceneItemGenre.ActorItem })]
	public class CutsceneTimelineEvent : CinemaDirector.CinemaActorEvent
	{
		[SerializeField] private string eventId;
		
		public override void Trigger(GameObject actor)
		{
			if (actor != null)
			{
				// Passing true includes handlers on inactive children.
				var triggers = actor.GetComponentsInChildren<CutsceneTimelineEventHandler>(true);
				if ((triggers != null) && (triggers.Length > 0))
				{
					for (int i = 0; i < triggers.Length; ++i)
					{
						triggers[i].OnEventTriggered(eventId);
					}
				}
			}
		}
	}

	public class CutsceneTimelineEventArgs : EventArgs
	{
		protected string eventId;

		public CutsceneTimelineEventArgs(string eventId)
		{
			this.eventId = eventId;
		}
		
		public string EventId
		{
			get
			{
				return eventId;
			}
		}
	}
	
	public class CutsceneTimelineEventHandler : MonoBehaviour
	{
		public delegate void CutsceneTimelineEventHandlerDelegate(object sender, CutsceneTimelineEventArgs e);
		public event CutsceneTimelineEventHandlerDelegate EventTriggered;

		public virtual void OnEventTriggered(string eventId)
		{
			if(EventTriggered != null)
			{
				// The sender is null, so listeners can tell events apart only by EventId.
				EventTriggered(null, new CutsceneTimelineEventArgs(eventId));
			}
		}
	}

}
