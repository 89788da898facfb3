// Stand-in for Unity's engine API (UnityEngine): coroutines and what they can wait on: YieldInstruction,
// Coroutine, WaitForSeconds(Realtime), WaitForEndOfFrame, WaitForFixedUpdate, WaitUntil/WaitWhile,
// CustomYieldInstruction, AsyncOperation and ResourceRequest. The host resumes them on its frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public virtual void Reset()
		{
		}
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float until;

		public WaitForSecondsRealtime(float time)
		{
			until = Time.realtimeSinceStartup + time;
		}

		public override bool keepWaiting
		{
			get { return Time.realtimeSinceStartup < until; }
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }

		public float progress { get; internal set; }

		// marks the operation finished and tells the listeners
		internal void Complete()
		{
			isDone = true;
			progress = 1f;
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		internal string path;
		internal Type type;
		internal Object loaded;

		public Object asset
		{
			get { return loaded; }
		}
	}

	// A running coroutine: a stack of enumerators (a yielded IEnumerator runs nested) and what it waits on.
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal readonly string methodName;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object waitingOn;
		int waitFrame;
		float waitUntil;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner;
			this.routine = routine;
			this.methodName = methodName;
			stack.Push(routine);
		}

		internal void Stop()
		{
			done = true;
			stack.Clear();
		}

		// true when what it waits on lets it go on in this phase of the current frame
		internal bool IsReady(bool endOfFrame)
		{
			if (done)
			{
				return false;
			}
			if (waitingOn is WaitForEndOfFrame)
			{
				return endOfFrame && Time.frameCount >= waitFrame;
			}
			if (endOfFrame || Time.frameCount <= waitFrame)
			{
				return false;
			}
			if (waitingOn is WaitForSeconds)
			{
				return Time.time >= waitUntil;
			}
			CustomYieldInstruction custom = waitingOn as CustomYieldInstruction;
			if (custom != null)
			{
				return !custom.keepWaiting;
			}
			Coroutine inner = waitingOn as Coroutine;
			if (inner != null)
			{
				return inner.done;
			}
			AsyncOperation operation = waitingOn as AsyncOperation;
			if (operation != null)
			{
				return operation.isDone;
			}
			return true;
		}

		// runs the coroutine up to its next yield
		internal void Step()
		{
			while (!done)
			{
				if (stack.Count == 0)
				{
					done = true;
					return;
				}
				IEnumerator top = stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					done = true;
					Host.ReportException(e);
					return;
				}
				if (done)
				{
					return;
				}
				if (!moved)
				{
					stack.Pop();
					continue;
				}
				object current = top.Current;
				CustomYieldInstruction custom = current as CustomYieldInstruction;
				if (custom != null && !custom.keepWaiting)
				{
					continue;
				}
				IEnumerator nested = current as IEnumerator;
				if (custom == null && nested != null)
				{
					stack.Push(nested);
					continue;
				}
				waitingOn = current;
				waitFrame = Time.frameCount;
				if (current is WaitForEndOfFrame && Host.InEndOfFrame)
				{
					waitFrame++;
				}
				WaitForSeconds seconds = current as WaitForSeconds;
				if (seconds != null)
				{
					waitUntil = Time.time + seconds.seconds;
				}
				return;
			}
		}
	}
}
