// Stand-in for NGUI's EventDelegate: a call kept in the event lists of buttons, toggles, sliders, popup lists and
// tweens, either a C# callback or a target MonoBehaviour plus a method name (as a prefab wires it), called by reflection.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;

	/// <summary>Removed from its list after it fired once.</summary>
	public bool oneShot;

	Callback mCachedCallback;

	public EventDelegate() { }

	public EventDelegate(Callback call)
	{
		Set(call);
	}

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		Set(target, methodName);
	}

	void Set(Callback call)
	{
		mCachedCallback = call;
		if (call != null && call.Target is MonoBehaviour)
		{
			mTarget = (MonoBehaviour)call.Target;
			mMethodName = call.Method.Name;
		}
	}

	public void Set(MonoBehaviour target, string methodName)
	{
		mTarget = target;
		mMethodName = methodName;
		mCachedCallback = null;
	}

	/// <summary>Calls the callback, or the named method (any visibility, no parameters) on the target.</summary>
	public bool Execute()
	{
		if (mCachedCallback != null)
		{
			if (mCachedCallback.Target is UnityEngine.Object && (UnityEngine.Object)mCachedCallback.Target == null)
			{
				return false;
			}
			mCachedCallback();
			return true;
		}
		if (mTarget == null || string.IsNullOrEmpty(mMethodName))
		{
			return false;
		}
		for (Type t = mTarget.GetType(); t != null; t = t.BaseType)
		{
			// Only a method that takes no parameters is found here, unlike NGUI's EventDelegate,
			// which can also call a method with parameters filled from its parameter list.
			MethodInfo method = t.GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			if (method != null)
			{
				method.Invoke(mTarget, null);
				return true;
			}
		}
		Debug.LogWarning("EventDelegate: " + mTarget.GetType().Name + " has no method " + mMethodName + "()");
		return false;
	}

	public override bool Equals(object obj)
	{
		if (obj is Callback)
		{
			Callback callback = (Callback)obj;
			if (mCachedCallback != null)
			{
				return mCachedCallback.Equals(callback);
			}
			return mTarget == callback.Target as MonoBehaviour && mMethodName == callback.Method.Name;
		}
		EventDelegate del = obj as EventDelegate;
		if (del == null)
		{
			return false;
		}
		if (ReferenceEquals(del, this))
		{
			return true;
		}
		if (mCachedCallback != null || del.mCachedCallback != null)
		{
			return mCachedCallback != null && mCachedCallback.Equals(del.mCachedCallback);
		}
		return mTarget == del.mTarget && mMethodName == del.mMethodName;
	}

	public override int GetHashCode()
	{
		return mMethodName != null ? mMethodName.GetHashCode() : 0;
	}

	public override string ToString()
	{
		return (mTarget != null ? mTarget.GetType().Name : "[delegate]") + "/" + mMethodName;
	}

	/// <summary>Fires every delegate of the list in order; one-shot delegates are removed after firing.</summary>
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
		{
			return;
		}
		for (int i = 0; i < list.Count; )
		{
			EventDelegate del = list[i];
			if (del == null)
			{
				// A null entry is removed from the list here, while NGUI's EventDelegate skips it
				// and leaves it in place.
				list.RemoveAt(i);
				continue;
			}
			del.Execute();
			if (i >= list.Count)
			{
				break;
			}
			if (list[i] != del)
			{
				continue;
			}
			if (del.oneShot)
			{
				list.RemoveAt(i);
				continue;
			}
			++i;
		}
	}

	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		if (list == null)
		{
			return null;
		}
		EventDelegate del = new EventDelegate(callback);
		list.Clear();
		list.Add(del);
		return del;
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		return Add(list, callback, false);
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
	{
		if (list == null)
		{
			return null;
		}
		foreach (EventDelegate existing in list)
		{
			if (existing != null && existing.Equals(callback))
			{
				return existing;
			}
		}
		EventDelegate del = new EventDelegate(callback);
		del.oneShot = oneShot;
		list.Add(del);
		return del;
	}

	public static void Add(List<EventDelegate> list, EventDelegate ev)
	{
		Add(list, ev, ev != null && ev.oneShot);
	}

	public static void Add(List<EventDelegate> list, EventDelegate ev, bool oneShot)
	{
		if (list == null || ev == null)
		{
			return;
		}
		foreach (EventDelegate existing in list)
		{
			if (existing != null && existing.Equals(ev))
			{
				return;
			}
		}
		ev.oneShot = oneShot;
		list.Add(ev);
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		if (list == null)
		{
			return false;
		}
		for (int i = 0; i < list.Count; ++i)
		{
			if (list[i] != null && list[i].Equals(callback))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}

	public static bool Remove(List<EventDelegate> list, EventDelegate ev)
	{
		if (list == null)
		{
			return false;
		}
		for (int i = 0; i < list.Count; ++i)
		{
			if (list[i] != null && list[i].Equals(ev))
			{
				list.RemoveAt(i);
				return true;
			}
		}
		return false;
	}
}
