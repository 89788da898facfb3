// Stand-in for NGUI's UIWidget: a rectangle (pivot, width, height) with colour, alpha and depth, whose corners and
// bounds are worked out from the transform; nothing is drawn.
using UnityEngine;

public class UIWidget : UIRect
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth;
	[SerializeField] protected Vector4 mBorder = Vector4.zero;
	[SerializeField] protected Material mMat;
	[SerializeField] protected Shader mShader;

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	public override float alpha
	{
		get { return mColor.a; }
		set { mColor.a = value; }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	/// <summary>Changing the pivot keeps the rectangle where it is (the transform moves).</summary>
	public Pivot pivot
	{
		get { return mPivot; }
		// Only the world position is shifted here, whereas NGUI's UIWidget also rounds the new
		// local x and y to whole units and keeps the old local z after the shift.
		set
		{
			if (mPivot == value)
			{
				return;
			}
			Vector3 before = worldCorners[0];
			mPivot = value;
			Vector3 after = worldCorners[0];
			cachedTransform.position += before - after;
		}
	}

	public Vector2 pivotOffset
	{
		get { return NGUIMath.GetPivotOffset(mPivot); }
	}

	public int width
	{
		get { return mWidth; }
		set { mWidth = Mathf.Max(value, minWidth); }
	}

	public int height
	{
		get { return mHeight; }
		set { mHeight = Mathf.Max(value, minHeight); }
	}

	public virtual int minWidth
	{
		get { return 2; }
	}

	public virtual int minHeight
	{
		get { return 2; }
	}

	public Vector2 localSize
	{
		get { return new Vector2(mWidth, mHeight); }
	}

	/// <summary>Sliced border sizes (left, bottom, right, top).</summary>
	public virtual Vector4 border
	{
		get { return mBorder; }
		set { mBorder = value; }
	}

	public virtual Material material
	{
		get { return mMat; }
		set { mMat = value; }
	}

	public virtual Shader shader
	{
		get { return mShader; }
		set { mShader = value; }
	}

	/// <summary>Corners in local space: bottom-left, top-left, top-right, bottom-right.</summary>
	public Vector3[] localCorners
	{
		get
		{
			Vector2 offset = pivotOffset;
			float x0 = -offset.x * mWidth;
			float y0 = -offset.y * mHeight;
			float x1 = x0 + mWidth;
			float y1 = y0 + mHeight;
			return new Vector3[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
		}
	}

	public override Vector3[] worldCorners
	{
		get
		{
			Vector3[] corners = localCorners;
			Transform t = cachedTransform;
			for (int i = 0; i < 4; ++i)
			{
				corners[i] = t.TransformPoint(corners[i]);
			}
			return corners;
		}
	}

	public void SetDimensions(int w, int h)
	{
		width = w;
		height = h;
	}

	/// <summary>Places the widget over the rectangle (x, y = bottom-left) given in its parent's space.</summary>
	public void SetRect(float x, float y, float w, float h)
	{
		Vector2 offset = pivotOffset;
		width = Mathf.RoundToInt(w);
		height = Mathf.RoundToInt(h);
		Vector3 pos = cachedTransform.localPosition;
		pos.x = x + offset.x * w;
		pos.y = y + offset.y * h;
		cachedTransform.localPosition = pos;
	}

	/// <summary>Bounds in the widget's own space.</summary>
	public Bounds CalculateBounds()
	{
		return CalculateBounds(null);
	}

	/// <summary>Bounds in the space of 'relativeParent' (the widget's own space when null).</summary>
	public Bounds CalculateBounds(Transform relativeParent)
	{
		Vector3[] corners = relativeParent == null ? localCorners : worldCorners;
		if (relativeParent != null)
		{
			for (int i = 0; i < 4; ++i)
			{
				corners[i] = relativeParent.InverseTransformPoint(corners[i]);
			}
		}
		Bounds b = new Bounds(corners[0], Vector3.zero);
		for (int i = 1; i < 4; ++i)
		{
			b.Encapsulate(corners[i]);
		}
		return b;
	}

	protected override void OnAnchor()
	{
		Transform parent = cachedTransform.parent;
		Vector2 offset = pivotOffset;
		Vector3 pos = cachedTransform.localPosition;
		float left = pos.x - offset.x * mWidth;
		float right = left + mWidth;
		float bottom = pos.y - offset.y * mHeight;
		float top = bottom + mHeight;
		Vector2 min, max;

		if (leftAnchor.target != null)
		{
			GetTargetRect(leftAnchor.target, parent, out min, out max);
			left = leftAnchor.Edge(min.x, max.x);
			if (rightAnchor.target == null)
			{
				right = left + mWidth;
			}
		}
		if (rightAnchor.target != null)
		{
			GetTargetRect(rightAnchor.target, parent, out min, out max);
			right = rightAnchor.Edge(min.x, max.x);
			if (leftAnchor.target == null)
			{
				left = right - mWidth;
			}
		}
		if (bottomAnchor.target != null)
		{
			GetTargetRect(bottomAnchor.target, parent, out min, out max);
			bottom = bottomAnchor.Edge(min.y, max.y);
			if (topAnchor.target == null)
			{
				top = bottom + mHeight;
			}
		}
		if (topAnchor.target != null)
		{
			GetTargetRect(topAnchor.target, parent, out min, out max);
			top = topAnchor.Edge(min.y, max.y);
			if (bottomAnchor.target == null)
			{
				bottom = top - mHeight;
			}
		}

		mWidth = Mathf.Max(Mathf.RoundToInt(right - left), minWidth);
		mHeight = Mathf.Max(Mathf.RoundToInt(top - bottom), minHeight);
		pos.x = left + offset.x * mWidth;
		pos.y = bottom + offset.y * mHeight;
		if (pos != cachedTransform.localPosition)
		{
			cachedTransform.localPosition = pos;
		}
	}
}
