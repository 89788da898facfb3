// Stand-in for CinemaDirector's timeline parts (TimelineItem, CinemaActorEvent, CinemaActorAction, TrackGroup,
// ActorTrackGroup, CutsceneItemAttribute, CutsceneItemGenre) and CinemaDirector.Helpers (IRevertable,
// RevertInfo, RevertMode). Items live under a Cutscene's object tree; an actor item acts on the Actor of
// the ActorTrackGroup above it.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace CinemaDirector
{
	public enum CutsceneItemGenre
	{
		GenericItem,
		ActorItem,
		MultiActorItem,
		GlobalItem
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class CutsceneItemAttribute : Attribute
	{
		public CutsceneItemAttribute(string category, string label, params CutsceneItemGenre[] genres)
		{
			Category = category;
			Label = label;
			Genres = genres;
		}

		public string Category { get; private set; }
		public string Label { get; private set; }
		public CutsceneItemGenre[] Genres { get; private set; }
	}

	public class TrackGroup : MonoBehaviour
	{
	}

	/// <summary>A track group whose items act on one actor.</summary>
	public class ActorTrackGroup : TrackGroup
	{
		[SerializeField] private Transform actor;

		public Transform Actor
		{
			get { return actor; }
			set { actor = value; }
		}
	}

	public abstract class TimelineItem : MonoBehaviour
	{
		[SerializeField] protected float firetime;

		/// <summary>The time in the cutscene at which the item fires.</summary>
		public float Firetime
		{
			get { return firetime; }
			set { firetime = Mathf.Max(0f, value); }
		}
	}

	/// <summary>An item that fires once on the actor when its time passes.</summary>
	public abstract class CinemaActorEvent : TimelineItem
	{
		public abstract void Trigger(GameObject actor);
	}

	/// <summary>An item that runs on the actor from Firetime for Duration seconds.</summary>
	public abstract class CinemaActorAction : TimelineItem
	{
		[SerializeField] protected float duration;

		public float Duration
		{
			get { return duration; }
			set { duration = Mathf.Max(0f, value); }
		}

		public float EndTime
		{
			get { return firetime + duration; }
		}

		public abstract void Trigger(GameObject actor);

		public abstract void End(GameObject actor);

		/// <summary>Called each frame while running, with the time since Firetime.</summary>
		public virtual void UpdateTime(GameObject actor, float time, float deltaTime)
		{
		}

		public IEnumerable<Transform> GetActors()
		{
			ActorTrackGroup group = GetComponentInParent<ActorTrackGroup>();
			List<Transform> actors = new List<Transform>();
			if (group != null && group.Actor != null)
			{
				actors.Add(group.Actor);
			}
			return actors;
		}
	}
}

namespace CinemaDirector.Helpers
{
	public enum RevertMode
	{
		Revert,
		Finalize
	}

	/// <summary>An item that can save the state it changes, to restore it when the cutscene is reverted.</summary>
	public interface IRevertable
	{
		RevertMode RuntimeRevertMode { get; set; }

		RevertInfo[] CacheState();
	}

	/// <summary>A saved value of a member (field or property) of an object.</summary>
	public class RevertInfo
	{
		private readonly MonoBehaviour monoBehaviour;
		private readonly object instance;
		private readonly string memberName;
		private readonly object value;

		public RevertInfo(MonoBehaviour monoBehaviour, object obj, string memberName, object value)
		{
			this.monoBehaviour = monoBehaviour;
			this.instance = obj;
			this.memberName = memberName;
			this.value = value;
		}

		/// <summary>Puts the saved value back.</summary>
		public void Revert()
		{
			Type type = instance.GetType();
			PropertyInfo property = type.GetProperty(memberName);
			if (property != null)
			{
				property.SetValue(instance, value, null);
				return;
			}
			FieldInfo field = type.GetField(memberName);
			if (field == null)
			{
				throw new MissingMemberException(type.Name, memberName);
			}
			field.SetValue(instance, value);
		}
	}
}
