// Stand-in for Unity's engine API (UnityEngine): Component, Behaviour and MonoBehaviour. Script messages
// (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy...) are found by reflection on the
// component's type hierarchy, public or private, and called as Unity calls them; coroutines run on the host's
// frame loop (see Host and Coroutine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Component : Object
	{
		GameObject owner;

		/// <summary>
		/// Outside AddComponent pendingOwner is null, so a component made with new simply has no
		/// game object here, unlike Unity, which warns that a MonoBehaviour must be added with
		/// AddComponent rather than created with new.
		/// </summary>
		public Component()
		{
			owner = GameObject.pendingOwner;
		}

		public GameObject gameObject
		{
			get { return owner; }
			internal set { owner = value; }
		}

		public Transform transform
		{
			get { return owner == null ? null : owner.transform; }
		}

		public override string name
		{
			get { return owner == null ? base.name : owner.name; }
			set
			{
				if (owner == null)
				{
					base.name = value;
				}
				else
				{
					owner.name = value;
				}
			}
		}

		public T GetComponent<T>() { return owner.GetComponent<T>(); }
		public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return owner.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return owner.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { owner.BroadcastMessage(methodName, parameter, options); }
	}

	public class Behaviour : Component
	{
		bool enabledFlag = true;

		// Awake was sent (the object has been active in the scene)
		internal bool awoken;
		// OnEnable was sent and OnDisable not since
		internal bool enabledLive;
		internal bool started;

		public bool enabled
		{
			get { return enabledFlag; }
			set
			{
				if (enabledFlag == value)
				{
					return;
				}
				enabledFlag = value;
				GameObject go = gameObject;
				if (go == null || !awoken || !IsAlive)
				{
					return;
				}
				if (value && go.IsLive && !enabledLive)
				{
					enabledLive = true;
					Messages.Call(this, "OnEnable");
				}
				else if (!value && enabledLive)
				{
					enabledLive = false;
					Messages.Call(this, "OnDisable");
				}
			}
		}

		public bool isActiveAndEnabled
		{
			get { return enabledFlag && gameObject != null && gameObject.activeInHierarchy; }
		}

		// the object became active in the scene: Awake once, then OnEnable if enabled
		internal void BecameLive()
		{
			if (!awoken)
			{
				awoken = true;
				Messages.Call(this, "Awake");
			}
			if (enabledFlag && !enabledLive && IsAlive && gameObject.IsLive)
			{
				enabledLive = true;
				Messages.Call(this, "OnEnable");
			}
		}

		internal void BecameDead()
		{
			if (enabledLive)
			{
				enabledLive = false;
				Messages.Call(this, "OnDisable");
			}
			Host.StopCoroutines(this, null);
		}

		internal void SendDestroy()
		{
			if (awoken && IsAlive)
			{
				Messages.Call(this, "OnDestroy");
			}
			Host.StopCoroutines(this, null);
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return StartCoroutine(routine, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo method = Messages.Find(GetType(), methodName, value == null ? 0 : 1) ?? Messages.Find(GetType(), methodName, 1);
			if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			IEnumerator routine = (IEnumerator)method.Invoke(this, method.GetParameters().Length == 0 ? null : new object[] { value });
			return StartCoroutine(routine, methodName);
		}

		Coroutine StartCoroutine(IEnumerator routine, string methodName)
		{
			if (routine == null)
			{
				throw new NullReferenceException("routine is null");
			}
			if (!gameObject.IsLive)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			return Host.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && routine.owner == this)
			{
				routine.Stop();
			}
		}

		public void StopCoroutine(IEnumerator routine)
		{
			Host.StopCoroutines(this, c => c.routine == routine);
		}

		public void StopAllCoroutines()
		{
			Host.StopCoroutines(this, null);
		}
	}

	// finds and calls script messages by reflection (cached per type)
	internal static class Messages
	{
		static readonly Dictionary<string, MethodInfo> cache = new Dictionary<string, MethodInfo>();

		internal static MethodInfo Find(Type type, string name, int parameterCount)
		{
			string key = type.FullName + ":" + name + ":" + parameterCount;
			MethodInfo found;
			if (cache.TryGetValue(key, out found))
			{
				return found;
			}
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == name && m.GetParameters().Length == parameterCount && !m.IsGenericMethodDefinition)
					{
						found = m;
						break;
					}
				}
				if (found != null)
				{
					break;
				}
			}
			cache[key] = found;
			return found;
		}

		// calls a parameterless message; a coroutine-shaped message (IEnumerator Start) is started as a coroutine
		internal static void Call(Behaviour target, string name)
		{
			MethodInfo method = Find(target.GetType(), name, 0);
			if (method != null)
			{
				Invoke(target, method, null);
			}
		}

		internal static bool Send(Behaviour target, string name, object value)
		{
			MethodInfo method = Find(target.GetType(), name, 1);
			object[] args = new object[] { value };
			if (method == null)
			{
				method = Find(target.GetType(), name, 0);
				args = null;
			}
			if (method == null)
			{
				return false;
			}
			AnimationEvent animationEvent = value as AnimationEvent;
			if (animationEvent != null && args != null && !method.GetParameters()[0].ParameterType.IsInstanceOfType(value))
			{
				// an animation event calls its function with the parameter of the function's type
				Type parameter = method.GetParameters()[0].ParameterType;
				args[0] = parameter == typeof(string) ? animationEvent.stringParameter : parameter == typeof(float) ? animationEvent.floatParameter
					: parameter == typeof(int) ? animationEvent.intParameter : (object)animationEvent.objectReferenceParameter;
			}
			Invoke(target, method, args);
			return true;
		}

		static void Invoke(Behaviour target, MethodInfo method, object[] args)
		{
			try
			{
				object result = method.Invoke(target, args);
				IEnumerator routine = result as IEnumerator;
				MonoBehaviour mb = target as MonoBehaviour;
				if (routine != null && mb != null)
				{
					mb.StartCoroutine(routine);
				}
			}
			catch (TargetInvocationException e)
			{
				Host.ReportException(e.InnerException ?? e);
			}
		}
	}
}
