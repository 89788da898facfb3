// Stand-in for NGUI's UIPanel, UIRoot and SpringPanel: panels keep alpha, depth and their clip region (kept values,
// nothing is drawn or clipped) and work out their corners and the offset that keeps content inside; the enabled
// roots are listed; SpringPanel springs a scroll view's content to a position over the frames.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : UIRect
{
	public enum Clipping
	{
		None,
		TextureMask,
		SoftClip,
		ConstrainButDontClip,
	}

	public static List<UIPanel> list = new List<UIPanel>();

	[SerializeField] float mAlpha = 1f;
	[SerializeField] int mDepth;
	[SerializeField] Clipping mClipping = Clipping.None;
	[SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
	[SerializeField] Vector2 mClipOffset = Vector2.zero;

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public int depth
	{
		get { return mDepth; }
		set
		{
			mDepth = value;
			list.Sort((a, b) => a.mDepth.CompareTo(b.mDepth));
		}
	}

	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set { mClipOffset = value; }
	}

	/// <summary>Clip region in the panel's space; an unclipped panel covers the screen.</summary>
	public Vector4 finalClipRegion
	{
		get
		{
			if (mClipping == Clipping.None)
			{
				// An unclipped region is the raw Screen size here. NGUI scales it by the UIRoot's
				// pixel size adjustment.
				return new Vector4(mClipOffset.x, mClipOffset.y, Screen.width, Screen.height);
			}
			return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);
		}
	}

	public float width
	{
		get { return finalClipRegion.z; }
	}

	public Vector3[] localCorners
	{
		get
		{
			Vector4 clip = finalClipRegion;
			float x0 = clip.x - clip.z * 0.5f;
			float y0 = clip.y - clip.w * 0.5f;
			float x1 = x0 + clip.z;
			float y1 = y0 + clip.w;
			return new Vector3[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
		}
	}

	public override Vector3[] worldCorners
	{
		get
		{
			Vector3[] corners = localCorners;
			for (int i = 0; i < 4; ++i)
			{
				corners[i] = cachedTransform.TransformPoint(corners[i]);
			}
			return corners;
		}
	}

	/// <summary>Offset that moves the content rectangle (min, max, in the panel's space) inside the clip region.</summary>
	public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
	{
		Vector4 clip = finalClipRegion;
		Vector2 areaMin = new Vector2(clip.x - clip.z * 0.5f, clip.y - clip.w * 0.5f);
		Vector2 areaMax = new Vector2(clip.x + clip.z * 0.5f, clip.y + clip.w * 0.5f);
		return new Vector3(ConstrainAxis(min.x, max.x, areaMin.x, areaMax.x, false), ConstrainAxis(min.y, max.y, areaMin.y, areaMax.y, true), 0f);
	}

	static float ConstrainAxis(float min, float max, float areaMin, float areaMax, bool alignToMax)
	{
		if (max - min > areaMax - areaMin)
		{
			// Content bigger than the area: it must cover the area (vertical content sticks to the top first).
			if (alignToMax && max < areaMax)
			{
				return areaMax - max;
			}
			if (min > areaMin)
			{
				return areaMin - min;
			}
			if (max < areaMax)
			{
				return areaMax - max;
			}
			return 0f;
		}
		if (min < areaMin)
		{
			return areaMin - min;
		}
		if (max > areaMax)
		{
			return areaMax - max;
		}
		return 0f;
	}

	protected override void OnAnchor()
	{
		if (mClipping == Clipping.None)
		{
			return;
		}
		Transform parent = cachedTransform.parent;
		Vector3 pos = cachedTransform.localPosition;
		Vector4 clip = finalClipRegion;
		float left = pos.x + clip.x - clip.z * 0.5f;
		float right = left + clip.z;
		float bottom = pos.y + clip.y - clip.w * 0.5f;
		float top = bottom + clip.w;
		Vector2 min, max;
		if (leftAnchor.target != null) { GetTargetRect(leftAnchor.target, parent, out min, out max); left = leftAnchor.Edge(min.x, max.x); }
		if (rightAnchor.target != null) { GetTargetRect(rightAnchor.target, parent, out min, out max); right = rightAnchor.Edge(min.x, max.x); }
		if (bottomAnchor.target != null) { GetTargetRect(bottomAnchor.target, parent, out min, out max); bottom = bottomAnchor.Edge(min.y, max.y); }
		if (topAnchor.target != null) { GetTargetRect(topAnchor.target, parent, out min, out max); top = topAnchor.Edge(min.y, max.y); }
		mClipRange = new Vector4((left + right) * 0.5f - pos.x - mClipOffset.x, (bottom + top) * 0.5f - pos.y - mClipOffset.y, right - left, top - bottom);
	}

	void OnEnable()
	{
		if (!list.Contains(this))
		{
			list.Add(this);
			list.Sort((a, b) => a.mDepth.CompareTo(b.mDepth));
		}
	}

	void OnDisable()
	{
		list.Remove(this);
	}
}

public class UIRoot : MonoBehaviour
{
	public static List<UIRoot> list = new List<UIRoot>();

	void OnEnable()
	{
		list.Add(this);
	}

	void OnDisable()
	{
		list.Remove(this);
	}
}

/// <summary>Moves a panel's transform to 'target' with a spring, shifting the clip offset to match.</summary>
public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public OnFinished onFinished;

	UIPanel mPanel;

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = NGUITools.AddMissingComponent<SpringPanel>(go);
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}

	void Start()
	{
		mPanel = GetComponent<UIPanel>();
	}

	void Update()
	{
		Transform t = transform;
		Vector3 before = t.localPosition;
		Vector3 after = NGUIMath.SpringLerp(before, target, strength, Time.unscaledDeltaTime);
		// The spring stops within a fixed 0.1 units (squared 0.01), whereas NGUI's SpringPanel
		// uses a threshold relative to the starting distance.
		bool done = (after - target).sqrMagnitude < 0.01f;
		if (done)
		{
			after = target;
		}
		t.localPosition = after;
		Vector3 offset = after - before;
		if (mPanel != null)
		{
			Vector2 clip = mPanel.clipOffset;
			clip.x -= offset.x;
			clip.y -= offset.y;
			mPanel.clipOffset = clip;
		}
		if (done)
		{
			enabled = false;
			if (onFinished != null)
			{
				OnFinished callback = onFinished;
				onFinished = null;
				callback();
			}
		}
	}
}
