// Stand-in for the LeanTween tweening library (LeanTween, LTDescr, LeanTweenType): tweens of position (straight or
// along a Catmull-Rom spline), scale, Y rotation, alpha and plain values, and delayed calls. They advance each frame
// in a hidden updater MonoBehaviour on the engine's frame loop (Time.deltaTime), with easing, delay, and their
// onStart/onUpdate/onComplete callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tweens are kept in one static list and advanced by LeanTween.Update, which the hidden updater
/// object calls each frame; that object is created with the first tween. Each LTDescr holds its
/// kind, target, end value and callbacks. Its start value is read from the object only once its
/// delay has run out. The ease list is shorter than the library's, which also has quart, quint,
/// bounce, elastic and punch curves.
/// </summary>
public enum LeanTweenType
{
	notUsed,
	linear,
	easeOutQuad,
	easeInQuad,
	easeInOutQuad,
	easeInCubic,
	easeOutCubic,
	easeInOutCubic,
	easeInSine,
	easeOutSine,
	easeInOutSine,
	easeInExpo,
	easeOutExpo,
	easeInOutExpo,
	easeInCirc,
	easeOutCirc,
	easeInOutCirc,
	easeInBack,
	easeOutBack,
	easeInOutBack,
}

/// <summary>One running tween; the set... methods chain.</summary>
public class LTDescr
{
	internal enum Kind
	{
		Move,
		MoveLocal,
		MoveLocalX,
		MoveSpline,
		MoveSplineLocal,
		Scale,
		RotateY,
		Alpha,
		Value,
		DelayedCall,
	}

	static int nextId = 1;

	public readonly int uniqueId;
	public GameObject gameObject;
	public float time;
	public float delay;
	public float passed;
	public LeanTweenType tweenType = LeanTweenType.linear;

	internal Kind kind;
	internal bool hasGameObject;
	internal bool started;
	internal bool removed;
	internal Vector3 from;
	internal Vector3 to;
	internal Transform toTransform;
	internal Vector3[] path;
	internal Action onStart;
	internal Action onComplete;
	internal Action<object> onCompleteObject;
	internal Action<float> onUpdateFloat;

	internal LTDescr()
	{
		uniqueId = nextId++;
	}

	public LTDescr setEase(LeanTweenType easeType)
	{
		tweenType = easeType;
		return this;
	}

	public LTDescr setDelay(float delay)
	{
		this.delay = delay;
		return this;
	}

	public LTDescr setOnStart(Action onStart)
	{
		this.onStart = onStart;
		return this;
	}

	public LTDescr setOnComplete(Action onComplete)
	{
		this.onComplete = onComplete;
		return this;
	}

	public LTDescr setOnComplete(Action<object> onComplete)
	{
		onCompleteObject = onComplete;
		return this;
	}

	public LTDescr setOnUpdate(Action<float> onUpdate)
	{
		onUpdateFloat = onUpdate;
		return this;
	}

	/// <summary>Stops the tween and forgets its callbacks.</summary>
	public void cleanup()
	{
		removed = true;
		onStart = null;
		onComplete = null;
		onCompleteObject = null;
		onUpdateFloat = null;
	}
}

public static class LeanTween
{
	static readonly List<LTDescr> tweens = new List<LTDescr>();
	static LeanTweenUpdater updater;

	public static LTDescr move(GameObject gameObject, Vector3 to, float time)
	{
		return Add(gameObject, LTDescr.Kind.Move, to, time);
	}

	public static LTDescr move(GameObject gameObject, Transform to, float time)
	{
		LTDescr d = Add(gameObject, LTDescr.Kind.Move, to.position, time);
		d.toTransform = to;
		return d;
	}

	public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
	{
		return Add(gameObject, LTDescr.Kind.MoveLocal, to, time);
	}

	public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
	{
		return Add(gameObject, LTDescr.Kind.MoveLocalX, new Vector3(to, 0f, 0f), time);
	}

	/// <summary>Moves along the path; its first and last points only shape the ends of the curve.</summary>
	public static LTDescr moveSpline(GameObject gameObject, Vector3[] path, float time)
	{
		LTDescr d = Add(gameObject, LTDescr.Kind.MoveSpline, path[path.Length - 1], time);
		d.path = (Vector3[])path.Clone();
		return d;
	}

	public static LTDescr moveSplineLocal(GameObject gameObject, Vector3[] path, float time)
	{
		LTDescr d = Add(gameObject, LTDescr.Kind.MoveSplineLocal, path[path.Length - 1], time);
		d.path = (Vector3[])path.Clone();
		return d;
	}

	public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
	{
		return Add(gameObject, LTDescr.Kind.Scale, to, time);
	}

	public static LTDescr rotateY(GameObject gameObject, float to, float time)
	{
		return Add(gameObject, LTDescr.Kind.RotateY, new Vector3(0f, to, 0f), time);
	}

	/// <summary>Fades the widget/panel alpha of the object, or its renderer's material colour.</summary>
	public static LTDescr alpha(GameObject gameObject, float to, float time)
	{
		return Add(gameObject, LTDescr.Kind.Alpha, new Vector3(to, 0f, 0f), time);
	}

	public static LTDescr value(GameObject gameObject, float from, float to, float time)
	{
		LTDescr d = Add(gameObject, LTDescr.Kind.Value, new Vector3(to, 0f, 0f), time);
		d.from = new Vector3(from, 0f, 0f);
		return d;
	}

	public static LTDescr delayedCall(float delayTime, Action callback)
	{
		return delayedCall(null, delayTime, callback);
	}

	/// <summary>A delayed call tied to the object: cancel(gameObject) drops it, and it goes with the object.</summary>
	public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
	{
		LTDescr d = Add(gameObject, LTDescr.Kind.DelayedCall, Vector3.zero, delayTime);
		d.onComplete = callback;
		return d;
	}

	public static void cancel(GameObject gameObject)
	{
		foreach (LTDescr d in tweens)
		{
			if (d.hasGameObject && d.gameObject == gameObject)
			{
				d.removed = true;
			}
		}
	}

	public static void cancel(int uniqueId)
	{
		foreach (LTDescr d in tweens)
		{
			if (d.uniqueId == uniqueId)
			{
				d.removed = true;
			}
		}
	}

	static LTDescr Add(GameObject gameObject, LTDescr.Kind kind, Vector3 to, float time)
	{
		if (updater == null)
		{
			GameObject go = new GameObject("~LeanTween");
			updater = go.AddComponent<LeanTweenUpdater>();
		}
		LTDescr d = new LTDescr();
		d.gameObject = gameObject;
		d.hasGameObject = gameObject != null;
		d.kind = kind;
		d.to = to;
		d.time = time;
		tweens.Add(d);
		return d;
	}

	internal static void Clear()
	{
		tweens.Clear();
	}

	/// <summary>Advances every tween by 'dt' seconds (called each frame by the updater).</summary>
	internal static void Update(float dt)
	{
		LTDescr[] current = tweens.ToArray();
		foreach (LTDescr d in current)
		{
			if (d.removed || (d.hasGameObject && d.gameObject == null))
			{
				d.removed = true;
				continue;
			}
			float step = dt;
			if (d.delay > 0f)
			{
				d.delay -= step;
				if (d.delay > 0f)
				{
					continue;
				}
				step = -d.delay;
			}
			if (!d.started)
			{
				d.started = true;
				d.from = StartValue(d);
				if (d.onStart != null)
				{
					d.onStart();
				}
			}
			d.passed += step;
			float ratio = d.time > 0f ? Mathf.Clamp01(d.passed / d.time) : 1f;
			if (!d.removed)
			{
				Apply(d, Ease(d.tweenType, ratio));
			}
			if (ratio >= 1f && !d.removed)
			{
				d.removed = true;
				if (d.onComplete != null)
				{
					d.onComplete();
				}
				if (d.onCompleteObject != null)
				{
					// The library passes the value given to setOnCompleteParam here; this stub has
					// no such setter and always passes null.
					d.onCompleteObject(null);
				}
			}
		}
		tweens.RemoveAll(d => d.removed);
	}

	static Vector3 StartValue(LTDescr d)
	{
		Transform t = d.hasGameObject ? d.gameObject.transform : null;
		switch (d.kind)
		{
			case LTDescr.Kind.Move: return t.position;
			case LTDescr.Kind.MoveLocal: return t.localPosition;
			case LTDescr.Kind.MoveLocalX: return new Vector3(t.localPosition.x, 0f, 0f);
			case LTDescr.Kind.Scale: return t.localScale;
			case LTDescr.Kind.RotateY: return new Vector3(0f, t.localEulerAngles.y, 0f);
			case LTDescr.Kind.Alpha: return new Vector3(GetAlpha(d.gameObject), 0f, 0f);
			default: return d.from;
		}
	}

	static void Apply(LTDescr d, float e)
	{
		Transform t = d.hasGameObject ? d.gameObject.transform : null;
		switch (d.kind)
		{
			case LTDescr.Kind.Move:
				Vector3 to = d.toTransform != null ? d.toTransform.position : d.to;
				t.position = d.from + (to - d.from) * e;
				break;
			case LTDescr.Kind.MoveLocal:
				t.localPosition = d.from + (d.to - d.from) * e;
				break;
			case LTDescr.Kind.MoveLocalX:
				Vector3 local = t.localPosition;
				local.x = Mathf.LerpUnclamped(d.from.x, d.to.x, e);
				t.localPosition = local;
				break;
			case LTDescr.Kind.MoveSpline:
				t.position = SplinePoint(d.path, e);
				break;
			case LTDescr.Kind.MoveSplineLocal:
				t.localPosition = SplinePoint(d.path, e);
				break;
			case LTDescr.Kind.Scale:
				t.localScale = d.from + (d.to - d.from) * e;
				break;
			case LTDescr.Kind.RotateY:
				Vector3 euler = t.localEulerAngles;
				euler.y = Mathf.LerpUnclamped(d.from.y, d.to.y, e);
				t.localEulerAngles = euler;
				break;
			case LTDescr.Kind.Alpha:
				SetAlpha(d.gameObject, Mathf.LerpUnclamped(d.from.x, d.to.x, e));
				break;
			case LTDescr.Kind.Value:
				if (d.onUpdateFloat != null)
				{
					d.onUpdateFloat(Mathf.LerpUnclamped(d.from.x, d.to.x, e));
				}
				return;
		}
		if (d.onUpdateFloat != null)
		{
			d.onUpdateFloat(e);
		}
	}

	static float GetAlpha(GameObject go)
	{
		UIRect rect = go.GetComponent<UIRect>();
		if (rect != null)
		{
			return rect.alpha;
		}
		Renderer renderer = go.GetComponent<Renderer>();
		return renderer != null && renderer.material != null ? renderer.material.color.a : 1f;
	}

	static void SetAlpha(GameObject go, float alpha)
	{
		UIRect rect = go.GetComponent<UIRect>();
		if (rect != null)
		{
			rect.alpha = alpha;
			return;
		}
		Renderer renderer = go.GetComponent<Renderer>();
		if (renderer != null && renderer.material != null)
		{
			Color c = renderer.material.color;
			c.a = alpha;
			renderer.material.color = c;
		}
	}

	/// <summary>Catmull-Rom curve through path[1..n-2]; path[0] and path[n-1] are the end control points.</summary>
	static Vector3 SplinePoint(Vector3[] pts, float ratio)
	{
		int segments = pts.Length - 3;
		if (segments < 1)
		{
			// Fewer than four points give a straight line from the first point to the last here,
			// while the library's spline needs at least four points and logs an error otherwise.
			return Vector3.LerpUnclamped(pts[0], pts[pts.Length - 1], ratio);
		}
		// Progress is split evenly between segments, so the speed changes with segment length,
		// whereas the library's spline by default moves at a constant speed along the curve.
		float f = Mathf.Clamp01(ratio) * segments;
		int i = Mathf.Min(Mathf.FloorToInt(f), segments - 1);
		float u = f - i;
		Vector3 a = pts[i], b = pts[i + 1], c = pts[i + 2], d = pts[i + 3];
		return 0.5f * ((-a + 3f * b - 3f * c + d) * (u * u * u) + (2f * a - 5f * b + 4f * c - d) * (u * u) + (-a + c) * u + 2f * b);
	}

	static float Ease(LeanTweenType type, float t)
	{
		const float s = 1.70158f;
		switch (type)
		{
			case LeanTweenType.easeInQuad: return t * t;
			case LeanTweenType.easeOutQuad: return -t * (t - 2f);
			case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
			case LeanTweenType.easeInCubic: return t * t * t;
			case LeanTweenType.easeOutCubic: t -= 1f; return t * t * t + 1f;
			case LeanTweenType.easeInOutCubic: return t < 0.5f ? 4f * t * t * t : (t - 1f) * (2f * t - 2f) * (2f * t - 2f) + 1f;
			case LeanTweenType.easeInSine: return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
			case LeanTweenType.easeOutSine: return Mathf.Sin(t * Mathf.PI * 0.5f);
			case LeanTweenType.easeInOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
			case LeanTweenType.easeInExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
			case LeanTweenType.easeOutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
			case LeanTweenType.easeInOutExpo:
				if (t <= 0f || t >= 1f) return t;
				return t < 0.5f ? 0.5f * Mathf.Pow(2f, 20f * t - 10f) : 1f - 0.5f * Mathf.Pow(2f, -20f * t + 10f);
			case LeanTweenType.easeInCirc: return 1f - Mathf.Sqrt(1f - t * t);
			case LeanTweenType.easeOutCirc: t -= 1f; return Mathf.Sqrt(1f - t * t);
			case LeanTweenType.easeInOutCirc:
				return t < 0.5f ? 0.5f * (1f - Mathf.Sqrt(1f - 4f * t * t)) : 0.5f * (Mathf.Sqrt(1f - (2f * t - 2f) * (2f * t - 2f)) + 1f);
			case LeanTweenType.easeInBack: return t * t * ((s + 1f) * t - s);
			case LeanTweenType.easeOutBack: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
			case LeanTweenType.easeInOutBack:
				const float s2 = s * 1.525f;
				if (t < 0.5f) { t *= 2f; return 0.5f * (t * t * ((s2 + 1f) * t - s2)); }
				t = t * 2f - 2f;
				return 0.5f * (t * t * ((s2 + 1f) * t + s2) + 2f);
			default: return t;
		}
	}
}

/// <summary>The hidden object that runs LeanTween on the frame loop.</summary>
public class LeanTweenUpdater : MonoBehaviour
{
	void Update()
	{
		LeanTween.Update(Time.deltaTime);
	}

	// the tweens end with the object that runs them (the application's end)
	void OnDestroy()
	{
		LeanTween.Clear();
	}
}
