// Stand-in for NGUI's layout components: UIGrid and UITable lay their active children out in cells/rows when
// repositioned; UIScrollView moves its panel's content by drags (clip offset follows) and keeps it inside the clip
// region; EnvelopContent sizes its widget around a content tree.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
	public delegate void OnReposition();

	public enum Arrangement
	{
		Horizontal,
		Vertical,
		CellSnap,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
		Horizontal,
		Vertical,
		Custom,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool hideInactive = true;
	public OnReposition onReposition;
	public Comparison<Transform> onCustomSort;

	protected bool mReposition;

	public bool repositionNow
	{
		set
		{
			if (value)
			{
				mReposition = true;
				enabled = true;
			}
		}
	}

	/// <summary>The children being laid out, in layout order.</summary>
	public List<Transform> GetChildList()
	{
		Transform myTrans = transform;
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < myTrans.childCount; ++i)
		{
			Transform t = myTrans.GetChild(i);
			if (!hideInactive || NGUITools.GetActive(t.gameObject))
			{
				list.Add(t);
			}
		}
		// Here onCustomSort also sorts the children when sorting is None, while NGUI's UIGrid
		// leaves them unsorted for None and uses onCustomSort only for Custom.
		if (onCustomSort != null && (sorting == Sorting.Custom || sorting == Sorting.None))
		{
			list.Sort(onCustomSort);
		}
		else if (sorting == Sorting.Alphabetic)
		{
			list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		}
		else if (sorting == Sorting.Horizontal)
		{
			list.Sort((a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
		}
		else if (sorting == Sorting.Vertical)
		{
			list.Sort((a, b) => b.localPosition.y.CompareTo(a.localPosition.y));
		}
		return list;
	}

	protected virtual void Start()
	{
		Reposition();
		enabled = false;
	}

	protected virtual void Update()
	{
		Reposition();
		enabled = false;
	}

	/// <summary>Places the children in cells (cellWidth x cellHeight), maxPerLine per line, then shifts them by the pivot.</summary>
	public virtual void Reposition()
	{
		mReposition = false;
		List<Transform> list = GetChildList();
		int x = 0;
		int y = 0;
		int maxX = 0;
		int maxY = 0;
		foreach (Transform t in list)
		{
			Vector3 pos = t.localPosition;
			float depth = pos.z;
			if (arrangement == Arrangement.CellSnap)
			{
				if (cellWidth > 0f) pos.x = Mathf.Round(pos.x / cellWidth) * cellWidth;
				if (cellHeight > 0f) pos.y = Mathf.Round(pos.y / cellHeight) * cellHeight;
			}
			else
			{
				pos = arrangement == Arrangement.Horizontal
					? new Vector3(cellWidth * x, -cellHeight * y, depth)
					: new Vector3(cellWidth * y, -cellHeight * x, depth);
			}
			t.localPosition = pos;
			maxX = Mathf.Max(maxX, x);
			maxY = Mathf.Max(maxY, y);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
		if (pivot != UIWidget.Pivot.TopLeft && arrangement != Arrangement.CellSnap)
		{
			Vector2 po = NGUIMath.GetPivotOffset(pivot);
			float fx, fy;
			if (arrangement == Arrangement.Horizontal)
			{
				fx = Mathf.Lerp(0f, maxX * cellWidth, po.x);
				fy = Mathf.Lerp(-maxY * cellHeight, 0f, po.y);
			}
			else
			{
				fx = Mathf.Lerp(0f, maxY * cellWidth, po.x);
				fy = Mathf.Lerp(-maxX * cellHeight, 0f, po.y);
			}
			foreach (Transform t in list)
			{
				Vector3 pos = t.localPosition;
				pos.x -= fx;
				pos.y -= fy;
				t.localPosition = pos;
			}
		}
		if (onReposition != null)
		{
			onReposition();
		}
	}
}

public class UITable : UIWidgetContainer
{
	public delegate void OnReposition();

	public enum Direction
	{
		Down,
		Up,
	}

	public int columns;
	public Direction direction = Direction.Down;
	public UIGrid.Sorting sorting = UIGrid.Sorting.None;
	public Vector2 padding = Vector2.zero;
	public bool hideInactive = true;
	public OnReposition onReposition;
	public Comparison<Transform> onCustomSort;

	protected bool mReposition;

	protected virtual void Start()
	{
		Reposition();
		enabled = false;
	}

	protected virtual void Update()
	{
		Reposition();
		enabled = false;
	}

	/// <summary>Lays the children out in rows of 'columns' cells, each cell as big as its widgets plus padding.</summary>
	public virtual void Reposition()
	{
		mReposition = false;
		Transform myTrans = transform;
		List<Transform> children = new List<Transform>();
		for (int i = 0; i < myTrans.childCount; ++i)
		{
			Transform t = myTrans.GetChild(i);
			if (!hideInactive || NGUITools.GetActive(t.gameObject))
			{
				children.Add(t);
			}
		}
		// Only a custom comparison or Alphabetic sorting applies here; a set onCustomSort wins
		// even when sorting is None, while NGUI's UITable also sorts by position for Horizontal
		// and Vertical.
		if (onCustomSort != null)
		{
			children.Sort(onCustomSort);
		}
		else if (sorting == UIGrid.Sorting.Alphabetic)
		{
			children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		}

		int cols = columns > 0 ? columns : children.Count;
		Bounds[] bounds = new Bounds[children.Count];
		int rowCount = cols > 0 ? (children.Count + cols - 1) / cols : 0;
		float[] colWidth = new float[Mathf.Max(cols, 1)];
		float[] rowHeight = new float[Mathf.Max(rowCount, 1)];
		for (int i = 0; i < children.Count; ++i)
		{
			bounds[i] = NGUIMath.CalculateRelativeWidgetBounds(children[i], children[i]);
			colWidth[i % cols] = Mathf.Max(colWidth[i % cols], bounds[i].size.x);
			rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], bounds[i].size.y);
		}

		float y = 0f;
		for (int row = 0; row < rowCount; ++row)
		{
			float x = 0f;
			for (int col = 0; col < cols; ++col)
			{
				int i = row * cols + col;
				if (i >= children.Count)
				{
					break;
				}
				Bounds b = bounds[i];
				Vector3 pos = children[i].localPosition;
				pos.x = x + padding.x - b.min.x;
				pos.y = direction == Direction.Down ? -(y + padding.y) - b.max.y : y + padding.y - b.min.y;
				children[i].localPosition = pos;
				x += colWidth[col] + padding.x * 2f;
			}
			y += rowHeight[row] + padding.y * 2f;
		}
		if (onReposition != null)
		{
			onReposition();
		}
	}
}

public class UIScrollView : MonoBehaviour
{
	public delegate void OnDragNotification();

	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted,
		Custom,
	}

	public Movement movement = Movement.Horizontal;
	public Vector2 customMovement = new Vector2(1f, 0f);
	public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;
	public bool restrictWithinPanel = true;
	public float momentumAmount = 35f;
	public Vector3 currentMomentum = Vector3.zero;
	public OnDragNotification onDragStarted;
	public OnDragNotification onDragFinished;

	UIPanel mPanel;
	bool mPressed;
	bool mDragStarted;

	public UIPanel panel
	{
		get
		{
			if (mPanel == null)
			{
				mPanel = GetComponent<UIPanel>();
			}
			return mPanel;
		}
	}

	public bool isPressed
	{
		get { return mPressed; }
	}

	public bool canMoveHorizontally
	{
		get { return movement == Movement.Horizontal || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.x != 0f); }
	}

	public bool canMoveVertically
	{
		get { return movement == Movement.Vertical || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.y != 0f); }
	}

	/// <summary>Bounds of the content in the panel's space.</summary>
	public Bounds bounds
	{
		get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); }
	}

	public bool shouldMoveHorizontally
	{
		get
		{
			float size = bounds.size.x;
			return panel != null && size > panel.finalClipRegion.z;
		}
	}

	/// <summary>Moves the content by 'relative' (the clip offset moves the other way, so the view follows).</summary>
	public void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		if (panel != null)
		{
			Vector2 clip = panel.clipOffset;
			clip.x -= relative.x;
			clip.y -= relative.y;
			panel.clipOffset = clip;
		}
	}

	public bool RestrictWithinBounds(bool instant)
	{
		if (panel == null)
		{
			return false;
		}
		Bounds b = bounds;
		Vector3 constraint = panel.CalculateConstrainOffset(b.min, b.max);
		if (!canMoveHorizontally) constraint.x = 0f;
		if (!canMoveVertically) constraint.y = 0f;
		if (constraint.sqrMagnitude <= 0.1f)
		{
			return false;
		}
		if (instant)
		{
			MoveRelative(constraint);
		}
		else
		{
			SpringPanel.Begin(gameObject, transform.localPosition + constraint, 13f);
		}
		currentMomentum = Vector3.zero;
		return true;
	}

	/// <summary>Puts the content back at its start: its 'contentPivot' corner on the same corner of the clip region.</summary>
	public void ResetPosition()
	{
		if (panel == null)
		{
			return;
		}
		SpringPanel sp = GetComponent<SpringPanel>();
		if (sp != null)
		{
			sp.enabled = false;
		}
		Bounds b = bounds;
		Vector4 clip = panel.finalClipRegion;
		Vector2 po = NGUIMath.GetPivotOffset(contentPivot);
		float areaX = clip.x - clip.z * 0.5f + clip.z * po.x;
		float areaY = clip.y - clip.w * 0.5f + clip.w * po.y;
		float contentX = b.min.x + b.size.x * po.x;
		float contentY = b.min.y + b.size.y * po.y;
		Vector3 offset = new Vector3(canMoveHorizontally ? areaX - contentX : 0f, canMoveVertically ? areaY - contentY : 0f, 0f);
		MoveRelative(offset);
		currentMomentum = Vector3.zero;
	}

	/// <summary>Keeps the content where it may be (no scroll bars drive the position here).</summary>
	public void UpdatePosition()
	{
		// This moves the content straight back inside the clip region, unlike NGUI's UIScrollView,
		// where UpdatePosition only updates the scroll bars from the content's position.
		RestrictWithinBounds(true);
	}

	public void Press(bool pressed)
	{
		mPressed = pressed;
		if (pressed)
		{
			currentMomentum = Vector3.zero;
			mDragStarted = false;
			SpringPanel sp = GetComponent<SpringPanel>();
			if (sp != null)
			{
				sp.enabled = false;
			}
			return;
		}
		if (restrictWithinPanel)
		{
			RestrictWithinBounds(false);
		}
		if (mDragStarted && onDragFinished != null)
		{
			onDragFinished();
		}
		mDragStarted = false;
	}

	/// <summary>Moves the content with the current touch's movement.</summary>
	public void Drag()
	{
		if (!mPressed || UICamera.currentTouch == null)
		{
			return;
		}
		if (!mDragStarted)
		{
			mDragStarted = true;
			if (onDragStarted != null)
			{
				onDragStarted();
			}
		}
		// The touch's screen delta in pixels is used as the local offset as it is, while NGUI's
		// UIScrollView projects the touch onto the panel's plane. The two differ whenever the UI
		// is not one pixel per local unit.
		Vector2 delta = UICamera.currentTouch.delta;
		Vector3 offset = new Vector3(canMoveHorizontally ? delta.x : 0f, canMoveVertically ? delta.y : 0f, 0f);
		if (movement == Movement.Custom)
		{
			offset = new Vector3(delta.x * customMovement.x, delta.y * customMovement.y, 0f);
		}
		// Momentum is only built up here and cleared in Press and RestrictWithinBounds. Nothing
		// moves the content by it after the release, while NGUI's UIScrollView keeps scrolling
		// with the momentum and lets it fade.
		currentMomentum = Vector3.Lerp(currentMomentum, currentMomentum + offset * (0.01f * momentumAmount), 0.67f);
		MoveRelative(offset);
	}

	void OnPress(bool pressed)
	{
		Press(pressed);
	}

	void OnDrag(Vector2 delta)
	{
		Drag();
	}
}

/// <summary>Sizes its widget to envelop the widgets under 'targetRoot', plus padding.</summary>
public class EnvelopContent : MonoBehaviour
{
	public Transform targetRoot;
	public int padLeft;
	public int padRight;
	public int padBottom;
	public int padTop;
	public bool ignoreDisabled = true;

	void Start()
	{
		Execute();
	}

	public void Execute()
	{
		if (targetRoot == null || targetRoot == transform)
		{
			Debug.LogError("EnvelopContent: targetRoot must be set and must not be the widget itself", this);
			return;
		}
		UIWidget w = GetComponent<UIWidget>();
		if (w == null)
		{
			Debug.LogError("EnvelopContent needs a widget", this);
			return;
		}
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(transform.parent, targetRoot, !ignoreDisabled);
		float x0 = b.min.x + padLeft;
		float y0 = b.min.y + padBottom;
		float x1 = b.max.x + padRight;
		float y1 = b.max.y + padTop;
		w.SetRect(x0, y0, x1 - x0, y1 - y0);
	}
}
