/*
 * NGUI component that stacks its child widgets in a row or column with padding between them and a
 * border around them, resizes its own widget to fit, and places each child relative to the chosen
 * pivot. Reposition drives the work: it lays out nested layouts first, gathers and orders the
 * children, forces the widget pivot to layoutMode, and then ResetPosition sizes the parent and
 * positions each child. Layout runs in Start, once per enable through Update, in the editor
 * through OnValidate, and from the Execute context menu.
 */
using System.Collections.Generic;
using System;

/// <summary>
/// Represents an easy way to add padding between children of a layout. 
/// </summary>
[UnityEngine.AddComponentMenu("NGUI/Interaction/UI Layout")]
[UnityEngine.RequireComponent(typeof(UIWidget))]
public class UILayout : UIWidgetContainer
{
    public enum Arrangement
    {
        Horizontal,
        Vertical,
    }

    public enum Sorting
    {
        Forward,
        Backward,
        Custom,
    }

    /// <summary>
    /// Direction in which the children are placed.
    /// </summary>
    public Arrangement arrangement;

    /// <summary>
    /// Padding between the widgets
    /// </summary>
    public float padding;

    /// <summary>
    /// Forward keeps hierarchy order, Backward reverses it, and Custom uses onCustomSort if set or
    /// else the virtual Sort.
    /// </summary>
    public Sorting sorting;

    /// <summary>
    /// Invoked at the end of every Reposition, after the children have been placed.
    /// </summary>
    public UILayout.OnReposition onReposition;

    public Comparison<UnityEngine.Transform> onCustomSort;

    /// <summary>
    /// Pivot forced onto this object's UIWidget before each layout; it decides where the row or
    /// column starts and how children line up across it.
    /// </summary>
    public UIWidget.Pivot layoutMode = UIWidget.Pivot.Center;

    public delegate void OnReposition();

    public UnityEngine.Vector2 border = UnityEngine.Vector2.zero;

    /// <summary>
    /// When true, inactive children are skipped and take no space.
    /// </summary>
    public bool hideInactive = true;

    /// <summary>
    /// When true, Reposition first lays out every UILayout below this one in the hierarchy.
    /// </summary>
    public bool updateChildren = true;

    protected bool mReposition;

    protected UIPanel mPanel;

    protected bool mInitDone;

    /// <summary>
    /// Setting true re-enables the component so the next Update lays out once and disables it
    /// again; setting false does nothing.
    /// </summary>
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

    /// <summary>
    /// Create a list of all transforms being managed by this layout.
    /// </summary>
    public List<UnityEngine.Transform> GetChildList()
    {
        UnityEngine.Transform myTrans = base.transform;
        List<UnityEngine.Transform> list = new List<UnityEngine.Transform>();

        for (int i = 0; i < myTrans.childCount; ++i)
        {
            UnityEngine.Transform t = myTrans.GetChild(i);
            // With hideInactive off, every child is kept whether it is active or not.
            if (!hideInactive || (t && NGUITools.GetActive(t.gameObject)))
                list.Add(t);
        }

        if (sorting != Sorting.Forward)
        {
            if (sorting == Sorting.Backward)
            {
                list.Reverse();
            }
            else if (onCustomSort != null)
            {
                list.Sort(onCustomSort);
            }
            else
            {
                // Custom without a delegate falls back to Sort, which by default leaves the list
                // in hierarchy order.
                Sort(list);
            }
        }

        return list;
    }

    /// <summary>
    /// Initialize the grid. Register for events.
    /// </summary>
    protected virtual void Init()
    {
        mInitDone = true;
        mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
    }

    /// <summary>
    /// Positioning should always happen after widgets have updated.
    /// </summary>
    protected virtual void Start()
    {
        if (!mInitDone)
            Init();

        // After the first layout the component disables itself, so Update only runs again when
        // repositionNow re-enables it.
        Reposition();
        enabled = false;
    }

    protected virtual void Update()
    {
        Reposition();
        enabled = false;
    }

    private void OnValidate()
    {
        // Only in the editor outside play mode: negative border and padding values are clamped to
        // zero and the layout is refreshed so inspector edits show at once.
        if (!UnityEngine.Application.isPlaying)
        {
            if (border.x < 0f)
            {
                border.x = 0f;
            }

            if (border.y < 0f)
            {
                border.y = 0f;
            }

            if (padding < 0f)
            {
                padding = 0f;
            }

            Reposition();
        }
    }

    /// <summary>
    /// Custom sorting functionality goes here if using Sorting.Custom
    /// </summary>
    protected virtual void Sort(List<UnityEngine.Transform> list)
    {
    }

    [UnityEngine.ContextMenu("Execute")]
    public virtual void Reposition()
    {
        // Init is deferred until play mode and an active object, so layouts run in the editor
        // without looking up mPanel.
        if (UnityEngine.Application.isPlaying && !mInitDone && NGUITools.GetActive(gameObject))
        {
            Init();
        }

        if (updateChildren)
        {
            // GetComponentsInChildren includes this component, hence the self check; inner layouts
            // are sized first so this layout measures their final sizes.
            UILayout[] gridLayouts = GetComponentsInChildren<UILayout>();
            for (int i = 0; i < gridLayouts.Length; ++i)
            {
                UILayout layout = gridLayouts[i];
                if (layout == this) continue;
                layout.Reposition();
            }
        }

        List<UnityEngine.Transform> list = GetChildList();
        // The pivot must be set before ResetPosition because the start anchor is computed from the
        // widget's size relative to that pivot.
        EnsureWidgetPivot();
        ResetPosition(list);

        if (onReposition != null)
        {
            onReposition();
        }
    }

    /// <summary>
    /// Positioning the layout, taking the pivot point into account, putting the children in their intended place
    /// </summary>
    protected virtual void ResetPosition(List<UnityEngine.Transform> list)
    {
        mReposition = false;

        UIWidget parentWidget = transform.GetComponent<UIWidget>();

        // Along the arrangement child sizes add up, and across it the largest child wins. Example,
        // horizontal with widths 100 and 50, heights 40 and 60, padding 10 and border (5, 8):
        // width 150 + 10 + 10 = 170, height 60 + 16 = 76.
        float width = 0.0f;
        float height = 0.0f;

        for (int cur = 0, max = list.Count; cur < max; ++cur)
        {
            // Every listed child is expected to carry a UIWidget.
            UIWidget child = list[cur].GetComponent<UIWidget>();

            if (arrangement == Arrangement.Horizontal)
            {
                width += child.width;

                // Determine height
                height = UnityEngine.Mathf.Max(height, child.height);
            }
            else
            {
                height += child.height;

                // Determine width
                width = UnityEngine.Mathf.Max(width, child.width);
            }
        }

        if (arrangement == Arrangement.Horizontal)
        {
            // One gap falls between each pair of children; with no children Count - 1 is -1, so
            // one padding is subtracted.
            width += padding * (list.Count - 1);
        }
        else
        {
            height += padding * (list.Count - 1);
        }

        // Determine the borders
        width += border.x * 2f;
        height += border.y * 2f;

        // Sizes are rounded because the widget's width and height are whole numbers.
        parentWidget.width = UnityEngine.Mathf.RoundToInt(width);
        parentWidget.height = UnityEngine.Mathf.RoundToInt(height);

        UnityEngine.Vector2 targetChildrenAnchor = CalculateMajorDirectionPosition();

        float curX = 0.0f;
        float curY = 0.0f;

        // Both cursors advance for every child, but RepositionChildWidget only reads the one for
        // the current arrangement; x grows rightward and y grows downward as a negative value.
        for (int cur = 0, max = list.Count; cur < max; ++cur)
        {
            UIWidget child = list[cur].GetComponent<UIWidget>();

            RepositionChildWidget(child, targetChildrenAnchor, curX, curY);

            // Auto size for next
            curX += child.width + padding;
            curY -= child.height + padding;
        }
    }

    /// <summary>
    /// If the widget isn't using the correct pivot, set it to the correct mode.
    /// </summary>
    private void EnsureWidgetPivot()
    {
        UIWidget widget = GetComponent<UIWidget>();

        if (layoutMode != widget.pivot)
        {
            widget.pivot = layoutMode;
        }
    }

    /// <summary>
    /// Determine the direction we're populating, factoring in pivot and border size into account
    /// </summary>
    private UnityEngine.Vector2 CalculateMajorDirectionPosition()
    {
        // Returns the local position of the first child's leading edge. Horizontally, x starts
        // border.x in from the left edge, so nothing is subtracted for left pivots, half the width
        // for centre pivots and the full width for right pivots. With width 170, border.x 5 and a
        // centre pivot: 5 - 85 = -80.
        if (arrangement == Arrangement.Horizontal)
        {
            UnityEngine.Vector2 majorDirectionTargetPosition = new UnityEngine.Vector2(border.x, 0f);

            if (layoutMode == UIWidget.Pivot.Left || layoutMode == UIWidget.Pivot.TopLeft || layoutMode == UIWidget.Pivot.BottomLeft)
            {
                return majorDirectionTargetPosition;
            }
            else if (layoutMode == UIWidget.Pivot.Center || layoutMode == UIWidget.Pivot.Bottom || layoutMode == UIWidget.Pivot.Top)
            {
                return majorDirectionTargetPosition - (GetComponent<UIWidget>().localSize * 0.5f);
            }
            else
            {
                return majorDirectionTargetPosition - GetComponent<UIWidget>().localSize;
            }
        }
        else
        {
            // Vertically, y starts border.y below the top edge, adding half or all of the height
            // when the pivot is not at the top. With height 76, border.y 8 and a centre pivot: -8
            // + 38 = 30.
            UnityEngine.Vector2 majorDirectionTargetPosition = new UnityEngine.Vector2(0f, -border.y);

            if (layoutMode == UIWidget.Pivot.Top || layoutMode == UIWidget.Pivot.TopLeft || layoutMode == UIWidget.Pivot.TopRight)
            {
                return majorDirectionTargetPosition;
            }
            else if (layoutMode == UIWidget.Pivot.Center || layoutMode == UIWidget.Pivot.Left || layoutMode == UIWidget.Pivot.Right)
            {
                return majorDirectionTargetPosition + (GetComponent<UIWidget>().localSize * 0.5f);
            }
            else
            {
                return majorDirectionTargetPosition + GetComponent<UIWidget>().localSize;
            }
        }
    }

    /// <summary>
    /// Places a child across the arrangement so its edge sits one border from the parent's matching
    /// edge, or centred with no border when the pivot is centred; the child's pivotOffset converts
    /// that edge to its own pivot. Example, horizontal with a top pivot, child height 40,
    /// pivotOffset.y 0.5 and border.y 8: 40 * -0.5 - 8 = -28.
    /// </summary>
    private float CalculateMinorDirectionOffset(UIWidget childWidget)
    {
        if (arrangement == Arrangement.Horizontal)
        {
            if (layoutMode == UIWidget.Pivot.Top || layoutMode == UIWidget.Pivot.TopRight || layoutMode == UIWidget.Pivot.TopLeft)
            {
                return (childWidget.height * (childWidget.pivotOffset.y - 1)) - border.y;
            }
            else if (layoutMode == UIWidget.Pivot.Bottom || layoutMode == UIWidget.Pivot.BottomRight || layoutMode == UIWidget.Pivot.BottomLeft)
            {
                return (childWidget.height * childWidget.pivotOffset.y) + border.y;
            }
            else
            {
                // Center
                return childWidget.height * (childWidget.pivotOffset.y - 0.5f);
            }
        }
        else
        {
            if (layoutMode == UIWidget.Pivot.Left || layoutMode == UIWidget.Pivot.TopLeft || layoutMode == UIWidget.Pivot.BottomLeft)
            {
                return (childWidget.width * childWidget.pivotOffset.x) + border.x;
            }
            else if (layoutMode == UIWidget.Pivot.Right || layoutMode == UIWidget.Pivot.TopRight || layoutMode == UIWidget.Pivot.BottomRight)
            {
                return (childWidget.width * (childWidget.pivotOffset.x - 1)) - border.x;
            }
            else
            {
                // Center
                return childWidget.width * (childWidget.pivotOffset.x - 0.5f);
            }
        }
    }

    /// <summary>
    /// Each child needs to be individually positioned, as they may not all be the same size or layout scheme
    /// </summary>
    private void RepositionChildWidget(UIWidget childWidget, UnityEngine.Vector2 targetChildrenAnchor, float curX, float curY)
    {
        UnityEngine.Vector3 childLocalPosition = childWidget.transform.localPosition;
        // The child's z is kept, so layout only changes x and y.
        float childZPosition = childLocalPosition.z;

        if (arrangement == Arrangement.Horizontal)
        {
            // Populate Left->Right
            float majorDirectionWidthOffset = (childWidget.pivotOffset.x * childWidget.width);
            float minorDirectionHeightOffset = CalculateMinorDirectionOffset(childWidget); // directly translate to parent's bounds

            // The slot's left edge is anchor + curX, and adding pivotOffset.x * width moves it to
            // the child's pivot. Continuing the example: a first child of width 100 with a centre
            // pivot lands at -80 + 0 + 50 = -30, and a second of width 50 at curX 110 lands at -80
            // + 110 + 25 = 55.
            childLocalPosition = new UnityEngine.Vector3(
                 targetChildrenAnchor.x + curX + majorDirectionWidthOffset,
                minorDirectionHeightOffset,
                childZPosition);
        }
        else
        {
            // Populate Top->Bottom

            // since each widget's rest position is in its center, offset y position by 1/2 height, so that you'll account for the rest of the children's sizes as you place them
            float majorDirectionHeightOffset = (1 - childWidget.pivotOffset.y) * childWidget.height;
            float minorDirectionWidthOffset = CalculateMinorDirectionOffset(childWidget); // directly translate to parent's bounds

            // The slot's top edge is anchor + curY, and subtracting (1 - pivotOffset.y) * height
            // moves down to the child's pivot. With anchor 30 and a first child of height 40 with
            // a centre pivot: 30 + 0 - 20 = 10.
            childLocalPosition = new UnityEngine.Vector3(
                minorDirectionWidthOffset,
                 targetChildrenAnchor.y + curY - majorDirectionHeightOffset,
                childZPosition);
        }

        childWidget.transform.localPosition = childLocalPosition;
    }
}
