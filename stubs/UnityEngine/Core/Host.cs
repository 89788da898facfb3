// Stand-in for Unity's player loop (not a Unity type): the host that runs frames on the engine stand-in.
// A frame advances Time, sends Start (once, before a behaviour's first Update), Update, resumes coroutines,
// sends LateUpdate, resumes end-of-frame coroutines and carries out the destroys requested during the frame.
// It also keeps the scene's root objects (for Find / FindObjectOfType).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Host
	{
		static readonly List<GameObject> roots = new List<GameObject>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();

		// game time added by each frame
		public static float FrameTime = 1f / 30f;

		// set by Application.Quit: Run stops at the end of the frame
		public static bool QuitRequested;

		// the pages Application.OpenURL was asked to open, in order (no browser here)
		public static readonly List<string> OpenedURLs = new List<string>();

		// exceptions thrown by script messages and coroutines (logged and carried on, as Unity does)
		public static readonly List<Exception> Exceptions = new List<Exception>();

		internal static bool InEndOfFrame { get; private set; }

		/// <summary>Runs one frame.</summary>
		public static void Frame()
		{
			Time.Advance(FrameTime);
			List<Behaviour> live = LiveBehaviours();
			foreach (Behaviour b in live)
			{
				if (!b.started && IsRunning(b))
				{
					b.started = true;
					Messages.Call(b, "Start");
				}
			}
			Send(live, "Update");
			ResumeCoroutines(false);
			Send(LiveBehaviours(), "LateUpdate");
			InEndOfFrame = true;
			try
			{
				ResumeCoroutines(true);
			}
			finally
			{
				InEndOfFrame = false;
			}
			DestroyPending();
			Input.EndFrame();
		}

		/// <summary>Runs frames until Application.Quit is called or maxFrames have run (maxFrames &lt;= 0: until quit).</summary>
		public static int Run(int maxFrames)
		{
			int frames = 0;
			while (!QuitRequested && (maxFrames <= 0 || frames < maxFrames))
			{
				Frame();
				frames++;
			}
			if (QuitRequested)
			{
				SendToAll("OnApplicationQuit", null);
			}
			return frames;
		}

		/// <summary>Runs as many frames as needed for this much game time to pass.</summary>
		public static void Advance(float seconds)
		{
			float end = Time.time + seconds;
			while (Time.time < end - 1e-5f && !QuitRequested)
			{
				Frame();
			}
		}

		/// <summary>Sends OnApplicationFocus(hasFocus) to every live behaviour.</summary>
		public static void ApplicationFocus(bool hasFocus)
		{
			SendToAll("OnApplicationFocus", hasFocus);
		}

		/// <summary>Destroys every scene object and resets Time, the quit flag and the coroutines.</summary>
		public static void Reset()
		{
			foreach (GameObject go in roots.ToArray())
			{
				Object.DestroyNow(go);
			}
			roots.Clear();
			coroutines.Clear();
			pendingDestroys.Clear();
			Exceptions.Clear();
			Time.Reset();
			QuitRequested = false;
			OpenedURLs.Clear();
			AssetLoader.ClearCache();
			PlayerPrefs.Reload();
		}

		internal static void ReportException(Exception e)
		{
			Exceptions.Add(e);
			Debug.LogException(e);
		}

		#region Scene registry

		internal static void AddRoot(GameObject go)
		{
			if (!roots.Contains(go))
			{
				roots.Add(go);
			}
		}

		internal static void RemoveRoot(GameObject go)
		{
			roots.Remove(go);
		}

		internal static int RootIndex(GameObject go)
		{
			return roots.IndexOf(go);
		}

		// every scene object, roots first, then depth-first
		internal static IEnumerable<GameObject> AllSceneObjects()
		{
			foreach (GameObject root in roots.ToArray())
			{
				if (root.IsAlive)
				{
					yield return root;
				}
			}
			Stack<Transform> stack = new Stack<Transform>();
			foreach (GameObject root in roots.ToArray())
			{
				foreach (Transform child in Reverse(root.transform.ChildrenSnapshot()))
				{
					stack.Push(child);
				}
			}
			while (stack.Count > 0)
			{
				Transform t = stack.Pop();
				yield return t.gameObject;
				foreach (Transform child in Reverse(t.ChildrenSnapshot()))
				{
					stack.Push(child);
				}
			}
		}

		static Transform[] Reverse(Transform[] items)
		{
			Array.Reverse(items);
			return items;
		}

		static List<Behaviour> LiveBehaviours()
		{
			List<Behaviour> result = new List<Behaviour>();
			foreach (GameObject root in roots.ToArray())
			{
				Collect(root, result);
			}
			return result;
		}

		static void Collect(GameObject go, List<Behaviour> result)
		{
			if (!go.activeSelf || !go.IsAlive)
			{
				return;
			}
			foreach (Component c in go.ComponentList)
			{
				Behaviour b = c as Behaviour;
				if (b != null)
				{
					result.Add(b);
				}
			}
			foreach (Transform child in go.transform.ChildrenSnapshot())
			{
				Collect(child.gameObject, result);
			}
		}

		#endregion

		#region Messages

		static bool IsRunning(Behaviour b)
		{
			return b.IsAlive && b.enabled && b.awoken && b.gameObject.IsLive;
		}

		static void Send(List<Behaviour> behaviours, string message)
		{
			foreach (Behaviour b in behaviours)
			{
				if (b.started && IsRunning(b))
				{
					Messages.Call(b, message);
				}
			}
		}

		static void SendToAll(string message, object value)
		{
			foreach (Behaviour b in LiveBehaviours())
			{
				if (IsRunning(b) && Messages.Find(b.GetType(), message, 1) != null)
				{
					Messages.Send(b, message, value);
				}
			}
		}

		#endregion

		#region Coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine coroutine = new Coroutine(owner, routine, methodName);
			coroutines.Add(coroutine);
			coroutine.Step();
			return coroutine;
		}

		internal static void StopCoroutines(Behaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine c in coroutines)
			{
				if (ReferenceEquals(c.owner, owner) && (match == null || match(c)))
				{
					c.Stop();
				}
			}
		}

		static void ResumeCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done)
				{
					continue;
				}
				if (!c.owner.IsAlive || !c.owner.gameObject.IsLive)
				{
					c.Stop();
					continue;
				}
				if (c.IsReady(endOfFrame))
				{
					c.Step();
				}
			}
			coroutines.RemoveAll(c => c.done);
		}

		#endregion

		#region Destroy

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		static void DestroyPending()
		{
			while (true)
			{
				int index = pendingDestroys.FindIndex(p => p.Value <= Time.time + 1e-6f);
				if (index < 0)
				{
					return;
				}
				Object obj = pendingDestroys[index].Key;
				pendingDestroys.RemoveAt(index);
				Object.DestroyNow(obj);
			}
		}

		#endregion
	}
}
