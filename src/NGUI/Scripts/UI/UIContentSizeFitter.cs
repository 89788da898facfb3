/*
 * Resizes a widget to fit its active child widgets along the grid's arrangement axis. Update
 * disables the component before it does any work, so each pass runs once; ResizeNow re-enables it
 * to queue another.
 */
using UnityEngine;

[RequireComponent(typeof(UIGrid))]
[RequireComponent(typeof(UIWidget))]
[AddComponentMenu("NGUI/UI/Content Size Fitter")]
[ExecuteInEditMode]
public class UIContentSizeFitter : MonoBehaviour 
{
    UIGrid grid;
    protected UIWidget widget ;
    /// <summary>
    /// Padding on each side of the child extent, so the size grows by twice this value.
    /// </summary>
    public int Buffer;
    protected bool initialized = false;
    
    protected virtual void Init()
    {
        grid = GetComponent<UIGrid>();
        if (grid == null)
        {
            Debug.LogError(string.Format("UIContentSizeFitter {0} is missing Grid.", this.name));
        }
        widget = GetComponent<UIWidget>();
        if (widget == null)
        {
            Debug.LogError(string.Format("UIContentSizeFitter {0} is missing Widget.", this.name));
        }
        initialized = true;
    }

	[ContextMenu("Execute")]
    public void Update () 
    {
        // Set before the activity check, so even an inactive object ends the pass.
        enabled = false;
        if (!NGUITools.GetActive(gameObject))
        {
            return;
        }

        if (!initialized)
        {
            Init();
        }

        // The default bounds start at the local origin, so the origin always counts in the extent.
        Bounds bounds = new Bounds();
        UIWidget[] childWidgets = GetComponentsInChildren<UIWidget>(false);
        foreach (UIWidget child in childWidgets)
        {
            if (widget == child)
                continue;
            bounds.Encapsulate(child.CalculateBounds(transform));
        }
        Bounds myBound = widget.CalculateBounds();
        switch (grid.arrangement)
        {
            case UIGrid.Arrangement.Horizontal:
                // Example: children spanning 200 units with Buffer 10 give width 220.
                NGUIMath.ResizeWidget(widget, widget.pivot, bounds.size.x + Buffer * 2, myBound.size.y, widget.minWidth, widget.minHeight);
                break;
            case UIGrid.Arrangement.Vertical:
                NGUIMath.ResizeWidget(widget, widget.pivot, myBound.size.x, bounds.size.y + Buffer*2, widget.minWidth, widget.minHeight);
                break;
        }
	}

    public void ResizeNow()
    {
        enabled = true;
    }
}
