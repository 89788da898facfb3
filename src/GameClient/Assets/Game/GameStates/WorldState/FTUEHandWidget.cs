/*
 * Shows a pointing hand with an icon slot. Callers set the icon's texture and size, can parent
 * other widgets into the icon container, and can later detach those widgets. Alpha and BaseDepth
 * act on the whole container at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Talrora.GameStates.World
{
	public class FTUEHandWidget : MonoBehaviour, IDisposable
	{
		public const string ASSET_ID = "FTUEHandWidget";

		[SerializeField]
		private UIWidget containerWidget;

		[SerializeField]
		private UI2DSprite handSprite;

		[SerializeField]
		private Talrora.UI.UIAsyncTexture iconContainer;

		/// <summary>
		/// Negative sizes, including the default -1, keep the current size; a size of zero is
		/// applied.
		/// </summary>
		public void SetIcon(string assetId, int width = -1, int height = -1)
		{
			iconContainer.TextureAssetId = assetId;

			if (width >= 0)
			{
				iconContainer.width = width;
			}

			if (height >= 0)
			{
				iconContainer.height = height;
			}
		}

		public void InsertChildWidget(UIWidget widget, int width = -1, int height = -1, int depth = -1)
		{
			// With false, the widget keeps its local values instead of its world position, and its
			// position is then reset to the container's centre.
			widget.transform.SetParent(iconContainer.transform, false);

			widget.transform.localPosition = Vector3.zero;
			// The widget first takes the container's depth; a non-negative depth argument then
			// overrides it.
			widget.depth = iconContainer.depth;

			if (width >= 0)
			{
				widget.width = width;
			}

			if (height >= 0)
			{
				widget.height = height;
			}

			if (depth >= 0)
			{
				widget.depth = depth;
			}
		}

		public Talrora.UI.UIAsyncTexture IconContainer
		{
			get { return iconContainer; }
		}

		public UIWidget RemoveChildWidget(UIWidget widget)
		{
			UIWidget result = null;
			// The search covers every active descendant, not just direct children, and it includes
			// the container itself, which is skipped. A match is detached to the scene root.
			UIWidget[] widgets = iconContainer.GetComponentsInChildren<UIWidget>();
			for (int i = 0; i < widgets.Length; i++)
			{
				if (widgets[i] != iconContainer && widgets[i] == widget)
				{
					result = widgets[i];
					result.transform.SetParent(null);
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// Each descendant widget is detached on its own, so widgets nested inside inserted widgets
		/// lose their parents as well.
		/// </summary>
		public List<UIWidget> RemoveAllChildWidgets()
		{
			List<UIWidget> result = new List<UIWidget>();
			UIWidget[] widgets = iconContainer.GetComponentsInChildren<UIWidget>();
			for (int i = 0; i < widgets.Length; i++)
			{
				if (widgets[i] != iconContainer)
				{
					result.Add(widgets[i]);
					widgets[i].transform.SetParent(null);
				}
			}

			return result;
		}

		public float Alpha
		{
			get
			{
				return containerWidget.alpha;
			}
			set
			{
				containerWidget.alpha = Mathf.Clamp01(value);
			}
		}

		public int BaseDepth
		{
			get
			{
				return containerWidget.depth;
			}
			set
			{
				// Every widget shifts by the same amount, so their relative order is kept: moving
				// the base from 10 to 15 adds 5 to each one. GetComponentsInChildren skips
				// inactive objects by default, so inactive widgets are not shifted.
				int depthDelta = value - containerWidget.depth;

				// Apply the depth delta to all child widgets under
				// the container.
				UIWidget[] widgets = containerWidget.GetComponentsInChildren<UIWidget>();
				for (int i = 0; i < widgets.Length; ++i)
				{
					widgets[i].depth += depthDelta;
				}
			}
		}

		public void Dispose()
		{
		}
	}
}
