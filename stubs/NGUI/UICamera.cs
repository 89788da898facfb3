// Stand-in for NGUI's UICamera: the UI event system. Nothing reads a device here: the host (or a test) feeds the
// touches through Press/Move/Release/Tap/Drag, and UICamera delivers them as NGUI does: OnPress(true/false),
// OnDragStart/OnDrag/OnDragEnd and OnClick sent by name to the components of the touched object (or to fallThrough
// when nothing is touched), to genericEventHandler and to the static onPress/onClick/onDrag... delegates, with
// currentTouch/currentTouchID/lastEventPosition/current set while the event is delivered.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);
	public delegate void VectorDelegate(GameObject go, Vector2 delta);

	/// <summary>One finger or mouse button and what it is doing.</summary>
	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 lastPos;
		public Vector2 delta;
		public Vector2 totalDelta;
		public GameObject current;
		public GameObject pressed;
		public GameObject dragged;
		public float pressTime;
		public bool dragStarted;
		public int touchID;
	}

	public static List<UICamera> list = new List<UICamera>();

	public static UICamera current;
	public static Camera currentCamera;
	public static MouseOrTouch currentTouch;
	public static int currentTouchID = -100;
	public static Vector2 lastEventPosition = Vector2.zero;
	public static GameObject fallThrough;
	public static GameObject genericEventHandler;
	public static GameObject hoveredObject;
	public static GameObject selectedObject;
	public static bool isDragging;
	public static List<MouseOrTouch> activeTouches = new List<MouseOrTouch>();

	public static VoidDelegate onClick;
	public static BoolDelegate onPress;
	public static VoidDelegate onDragStart;
	public static VectorDelegate onDrag;
	public static VoidDelegate onDragEnd;

	/// <summary>Seconds a press is held before it counts as a long press (tooltip).</summary>
	public float tooltipDelay = 1f;
	/// <summary>Pixels a touch must move before a drag starts.</summary>
	public float touchDragThreshold = 40f;
	/// <summary>The layers whose colliders receive this camera's events (the UI's layer in the scene).</summary>
	public LayerMask eventReceiverMask = -1;

	Camera mCam;

	public Camera cachedCamera
	{
		get
		{
			if (mCam == null)
			{
				mCam = GetComponent<Camera>();
			}
			return mCam;
		}
	}

	/// <summary>The camera of the first UICamera (the UI camera).</summary>
	public static Camera mainCamera
	{
		get { return list.Count > 0 ? list[0].cachedCamera : null; }
	}

	public static int dragCount
	{
		get
		{
			int count = 0;
			foreach (MouseOrTouch touch in activeTouches)
			{
				if (touch.dragStarted)
				{
					++count;
				}
			}
			return count;
		}
	}

	/// <summary>The active touch with this id, or null.</summary>
	public static MouseOrTouch GetTouch(int id)
	{
		foreach (MouseOrTouch touch in activeTouches)
		{
			if (touch.touchID == id)
			{
				return touch;
			}
		}
		return null;
	}

	void Awake()
	{
		list.Add(this);
		if (currentCamera == null)
		{
			currentCamera = cachedCamera;
		}
	}

	void OnDestroy()
	{
		list.Remove(this);
	}

	#region Events fed by the host

	/// <summary>A finger goes down at 'pos' on 'target' (null: nothing under it, the event falls through).</summary>
	public static void Press(GameObject target, Vector2 pos, int touchId = 0)
	{
		MouseOrTouch touch = GetTouch(touchId);
		if (touch == null)
		{
			touch = new MouseOrTouch();
			touch.touchID = touchId;
			activeTouches.Add(touch);
		}
		touch.pos = touch.lastPos = pos;
		touch.delta = touch.totalDelta = Vector2.zero;
		touch.pressed = touch.current = target != null ? target : fallThrough;
		touch.dragged = null;
		touch.dragStarted = false;
		touch.pressTime = Time.unscaledTime;
		Begin(touch);
		hoveredObject = touch.current;
		Notify(touch.pressed, "OnPress", true);
		if (onPress != null)
		{
			onPress(touch.pressed, true);
		}
		End();
	}

	/// <summary>The pressed finger moves to 'pos': starts the drag once past the threshold, then drags.</summary>
	public static void Move(Vector2 pos, int touchId = 0)
	{
		MouseOrTouch touch = GetTouch(touchId);
		if (touch == null)
		{
			return;
		}
		touch.lastPos = touch.pos;
		touch.delta = pos - touch.pos;
		touch.pos = pos;
		touch.totalDelta += touch.delta;
		Begin(touch);
		if (!touch.dragStarted)
		{
			float threshold = current != null ? current.touchDragThreshold : 40f;
			if (touch.totalDelta.sqrMagnitude < threshold * threshold * 0.25f)
			{
				End();
				return;
			}
			touch.dragStarted = true;
			touch.dragged = touch.pressed;
			isDragging = true;
			Notify(touch.dragged, "OnDragStart", null);
			if (onDragStart != null)
			{
				onDragStart(touch.dragged);
			}
		}
		Notify(touch.dragged, "OnDrag", touch.delta);
		if (onDrag != null)
		{
			onDrag(touch.dragged, touch.delta);
		}
		End();
	}

	/// <summary>The finger goes up: ends a drag, sends OnPress(false), and OnClick when it did not drag.</summary>
	public static void Release(int touchId = 0)
	{
		MouseOrTouch touch = GetTouch(touchId);
		if (touch == null)
		{
			return;
		}
		Begin(touch);
		touch.delta = Vector2.zero;
		if (touch.dragStarted)
		{
			Notify(touch.dragged, "OnDragEnd", null);
			if (onDragEnd != null)
			{
				onDragEnd(touch.dragged);
			}
		}
		Notify(touch.pressed, "OnPress", false);
		if (onPress != null)
		{
			onPress(touch.pressed, false);
		}
		if (!touch.dragStarted && touch.pressed != null && touch.pressed == touch.current)
		{
			Notify(touch.pressed, "OnClick", null);
			if (onClick != null)
			{
				onClick(touch.pressed);
			}
			selectedObject = touch.pressed;
		}
		activeTouches.Remove(touch);
		isDragging = dragCount > 0;
		End();
	}

	/// <summary>A tap on the object: OnPress(true), OnPress(false), OnClick.</summary>
	public static void Tap(GameObject target)
	{
		Tap(target, lastEventPosition);
	}

	public static void Tap(GameObject target, Vector2 pos, int touchId = 0)
	{
		Press(target, pos, touchId);
		Release(touchId);
	}

	/// <summary>A drag on the object from 'from' to 'to' in 'steps' moves, then the release.</summary>
	public static void Drag(GameObject target, Vector2 from, Vector2 to, int steps = 4, int touchId = 0)
	{
		Press(target, from, touchId);
		steps = Mathf.Max(1, steps);
		for (int i = 1; i <= steps; ++i)
		{
			Move(Vector2.Lerp(from, to, (float)i / steps), touchId);
		}
		Release(touchId);
	}

	/// <summary>A held press that lasted past the tooltip delay: OnLongPress.</summary>
	public static void LongPress(GameObject target, Vector2 pos, int touchId = 0)
	{
		Press(target, pos, touchId);
		MouseOrTouch touch = GetTouch(touchId);
		Begin(touch);
		Notify(touch.pressed, "OnLongPress", null);
		End();
		Release(touchId);
	}

	/// <summary>A mouse wheel turn sent to the hovered object (or fallThrough) as OnScroll(float). A hidden or destroyed
	/// object is no longer under the pointer.</summary>
	public static void Scroll(float delta)
	{
		if (hoveredObject != null && !hoveredObject.activeInHierarchy) hoveredObject = null;
		Notify(hoveredObject != null ? hoveredObject : fallThrough, "OnScroll", delta);
	}

	static void Begin(MouseOrTouch touch)
	{
		current = list.Count > 0 ? list[0] : null;
		if (current != null)
		{
			currentCamera = current.cachedCamera;
		}
		currentTouch = touch;
		currentTouchID = touch.touchID;
		lastEventPosition = touch.pos;
	}

	static void End()
	{
		currentTouch = null;
		currentTouchID = -100;
	}

	#endregion

	/// <summary>Sends the message to the components of the object (and to genericEventHandler), as SendMessage does.</summary>
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go == null || !go.activeInHierarchy)
		{
			return;
		}
		SendMessageTo(go, funcName, obj);
		if (genericEventHandler != null && genericEventHandler != go)
		{
			SendMessageTo(genericEventHandler, funcName, obj);
		}
	}

	static void SendMessageTo(GameObject go, string funcName, object obj)
	{
		foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
		{
			if (mb == null)
			{
				continue;
			}
			MethodInfo method = FindMethod(mb.GetType(), funcName, obj);
			if (method != null)
			{
				method.Invoke(mb, method.GetParameters().Length == 0 ? null : new object[] { obj });
			}
			if (go == null || !go.activeInHierarchy)
			{
				return;
			}
		}
	}

	static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();

	static MethodInfo FindMethod(Type type, string funcName, object obj)
	{
		string key = type.FullName + ":" + funcName + ":" + (obj == null ? "" : obj.GetType().Name);
		MethodInfo found;
		if (methodCache.TryGetValue(key, out found))
		{
			return found;
		}
		for (Type t = type; t != null && found == null; t = t.BaseType)
		{
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (m.Name != funcName)
				{
					continue;
				}
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 1 && obj != null && ps[0].ParameterType.IsInstanceOfType(obj))
				{
					found = m;
					break;
				}
				if (ps.Length == 0 && found == null)
				{
					found = m;
				}
			}
		}
		methodCache[key] = found;
		return found;
	}
}
