// Stand-in for NGUI's UIRect: the base of widgets and panels; keeps alpha and the four anchor points, and
// re-lays the rectangle out from its anchor targets (relative + absolute edges) each frame and on UpdateAnchors().
using System;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	[Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative;
		public int absolute;

		public AnchorPoint() { }

		public AnchorPoint(float relative)
		{
			this.relative = relative;
		}

		/// <summary>Edge position along one axis: between the target's min and max, plus the absolute offset.</summary>
		internal float Edge(float min, float max)
		{
			// Mathf.Lerp clamps 'relative' to 0..1 here, while NGUI blends unclamped, so values
			// outside that range give other edges.
			return Mathf.Lerp(min, max, relative) + absolute;
		}
	}

	public AnchorPoint leftAnchor = new AnchorPoint(0f);
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint(0f);
	public AnchorPoint topAnchor = new AnchorPoint(1f);

	Transform mTrans;
	GameObject mGo;

	public Transform cachedTransform
	{
		get
		{
			if (mTrans == null)
			{
				mTrans = transform;
			}
			return mTrans;
		}
	}

	public GameObject cachedGameObject
	{
		get
		{
			if (mGo == null)
			{
				mGo = gameObject;
			}
			return mGo;
		}
	}

	public abstract float alpha { get; set; }

	/// <summary>Corners in world space: bottom-left, top-left, top-right, bottom-right.</summary>
	public abstract Vector3[] worldCorners { get; }

	public bool isAnchored
	{
		get { return leftAnchor.target != null || rightAnchor.target != null || bottomAnchor.target != null || topAnchor.target != null; }
	}

	public void UpdateAnchors()
	{
		if (isAnchored)
		{
			OnAnchor();
		}
	}

	public void ResetAndUpdateAnchors()
	{
		mTrans = null;
		UpdateAnchors();
	}

	/// <summary>Applies the anchors to this rectangle.</summary>
	protected abstract void OnAnchor();

	protected virtual void Awake()
	{
		mTrans = transform;
		mGo = gameObject;
	}

	protected virtual void Update()
	{
		UpdateAnchors();
	}

	/// <summary>The target's rectangle in the space of 'relativeTo' (a point when the target has no UIRect).</summary>
	protected static void GetTargetRect(Transform target, Transform relativeTo, out Vector2 min, out Vector2 max)
	{
		UIRect rect = target.GetComponent<UIRect>();
		if (rect == null)
		{
			Vector3 p = relativeTo != null ? relativeTo.InverseTransformPoint(target.position) : target.position;
			min = max = new Vector2(p.x, p.y);
			return;
		}
		Vector3[] corners = rect.worldCorners;
		min = new Vector2(float.MaxValue, float.MaxValue);
		max = new Vector2(float.MinValue, float.MinValue);
		for (int i = 0; i < corners.Length; ++i)
		{
			Vector3 p = relativeTo != null ? relativeTo.InverseTransformPoint(corners[i]) : corners[i];
			min = Vector2.Min(min, new Vector2(p.x, p.y));
			max = Vector2.Max(max, new Vector2(p.x, p.y));
		}
	}
}
