// Stand-in for NGUI's NGUITools and NGUIMath: hierarchy helpers (AddChild, AddMissingComponent, FindInParents,
// GetActive, layers, destroy) and the widget maths (pivot offsets, widget bounds, camera-to-camera positions,
// resizing, spring interpolation) worked out from the widgets' sizes and transforms.
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools
{
	public static T AddMissingComponent<T>(this GameObject go) where T : Component
	{
		T comp = go.GetComponent<T>();
		if (comp == null)
		{
			comp = go.AddComponent<T>();
		}
		return comp;
	}

	public static bool GetActive(GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}

	public static bool GetActive(Behaviour mb)
	{
		return mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		return go == null ? null : FindInParents<T>(go.transform);
	}

	public static T FindInParents<T>(Transform trans) where T : Component
	{
		for (Transform t = trans; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null)
			{
				return comp;
			}
		}
		return null;
	}

	/// <summary>An instance of the prefab under the parent, reset to the parent's origin and layer.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab);
		go.name = prefab.name;
		Attach(parent, go);
		return go;
	}

	static void Attach(GameObject parent, GameObject go)
	{
		if (parent == null)
		{
			return;
		}
		Transform t = go.transform;
		t.SetParent(parent.transform, false);
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.layer = parent.layer;
	}

	public static void SetChildLayer(Transform t, int layer)
	{
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform child = t.GetChild(i);
			child.gameObject.layer = layer;
			SetChildLayer(child, layer);
		}
	}

	public static void Destroy(Object obj)
	{
		if (obj == null)
		{
			return;
		}
		if (obj is Transform)
		{
			obj = ((Transform)obj).gameObject;
		}
		if (obj is GameObject)
		{
			((GameObject)obj).transform.SetParent(null);
		}
		Object.Destroy(obj);
	}

	public static void DestroyChildren(this Transform t)
	{
		for (int i = t.childCount - 1; i >= 0; --i)
		{
			Destroy(t.GetChild(i).gameObject);
		}
	}

	/// <summary>The camera of the UI or world that draws the given layer.</summary>
	public static Camera FindCameraForLayer(int layer)
	{
		int mask = 1 << layer;
		foreach (UICamera uiCam in UICamera.list)
		{
			Camera cam = uiCam.cachedCamera;
			if (cam != null && (cam.cullingMask & mask) != 0)
			{
				return cam;
			}
		}
		Camera main = Camera.main;
		if (main != null && (main.cullingMask & mask) != 0)
		{
			return main;
		}
		return UICamera.mainCamera != null ? UICamera.mainCamera : main;
	}

	/// <summary>The camera's view corners (bottom-left, top-left, top-right, bottom-right) halfway into its range.</summary>
	public static Vector3[] GetWorldCorners(Camera cam)
	{
		float depth = Mathf.Lerp(cam.nearClipPlane, cam.farClipPlane, 0.5f);
		return new Vector3[]
		{
			cam.ViewportToWorldPoint(new Vector3(0f, 0f, depth)),
			cam.ViewportToWorldPoint(new Vector3(0f, 1f, depth)),
			cam.ViewportToWorldPoint(new Vector3(1f, 1f, depth)),
			cam.ViewportToWorldPoint(new Vector3(1f, 0f, depth)),
		};
	}
}

public static class NGUIMath
{
	/// <summary>0..1 position of the pivot inside the rectangle (x from the left, y from the bottom).</summary>
	public static Vector2 GetPivotOffset(UIWidget.Pivot pv)
	{
		Vector2 v = Vector2.zero;
		if (pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Bottom)
		{
			v.x = 0.5f;
		}
		else if (pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight)
		{
			v.x = 1f;
		}
		if (pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Right)
		{
			v.y = 0.5f;
		}
		else if (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.TopRight)
		{
			v.y = 1f;
		}
		return v;
	}

	/// <summary>World-space bounds of every active widget under (and on) the transform.</summary>
	public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
	{
		return CalculateWidgetBounds(null, trans, false);
	}

	/// <summary>Bounds of the widgets under 'content', in the space of 'relativeTo'.</summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
	{
		return CalculateWidgetBounds(relativeTo, content, false);
	}

	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content, bool considerInactive)
	{
		return CalculateWidgetBounds(relativeTo, content, considerInactive);
	}

	static Bounds CalculateWidgetBounds(Transform relativeTo, Transform content, bool considerInactive)
	{
		if (content == null)
		{
			return new Bounds(Vector3.zero, Vector3.zero);
		}
		bool any = false;
		Vector3 min = Vector3.zero;
		Vector3 max = Vector3.zero;
		foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>(considerInactive))
		{
			if (!considerInactive && !w.enabled)
			{
				continue;
			}
			foreach (Vector3 corner in w.worldCorners)
			{
				Vector3 p = relativeTo != null ? relativeTo.InverseTransformPoint(corner) : corner;
				min = any ? Vector3.Min(min, p) : p;
				max = any ? Vector3.Max(max, p) : p;
				any = true;
			}
		}
		if (!any)
		{
			Vector3 p = relativeTo != null ? relativeTo.InverseTransformPoint(content.position) : content.position;
			return new Bounds(p, Vector3.zero);
		}
		Bounds b = new Bounds(min, Vector3.zero);
		b.Encapsulate(max);
		return b;
	}

	/// <summary>Point seen by 'worldCam' at 'worldPos', as seen by 'uiCam', in the space of 'relativeTo'.</summary>
	public static Vector3 WorldToLocalPoint(Vector3 worldPos, Camera worldCam, Camera uiCam, Transform relativeTo)
	{
		worldPos = worldCam.WorldToViewportPoint(worldPos);
		worldPos = uiCam.ViewportToWorldPoint(worldPos);
		if (relativeTo == null)
		{
			return worldPos;
		}
		relativeTo = relativeTo.parent;
		if (relativeTo == null)
		{
			return worldPos;
		}
		return relativeTo.InverseTransformPoint(worldPos);
	}

	/// <summary>Places the UI transform over the spot of the 3D world that 'worldCam' shows at 'worldPos'.</summary>
	public static void OverlayPosition(Transform trans, Vector3 worldPos, Camera worldCam, Camera myCam)
	{
		worldPos = worldCam.WorldToViewportPoint(worldPos);
		worldPos = myCam.ViewportToWorldPoint(worldPos);
		Transform parent = trans.parent;
		trans.localPosition = parent != null ? parent.InverseTransformPoint(worldPos) : worldPos;
		Vector3 local = trans.localPosition;
		local.x = Mathf.Round(local.x);
		local.y = Mathf.Round(local.y);
		local.z = 0f;
		trans.localPosition = local;
	}

	/// <summary>Gives the widget the new size (not below the minimum), its pivot point staying where it is.</summary>
	public static void ResizeWidget(UIWidget w, UIWidget.Pivot pivot, float x, float y, int minWidth, int minHeight)
	{
		if (w.pivot != pivot)
		{
			w.pivot = pivot;
		}
		w.width = Mathf.Max(Mathf.RoundToInt(x), minWidth);
		w.height = Mathf.Max(Mathf.RoundToInt(y), minHeight);
	}

	/// <summary>Frame-rate independent spring from 'from' towards 'to'.</summary>
	public static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime)
	{
		float factor = 1f - Mathf.Exp(-strength * deltaTime);
		return Vector3.Lerp(from, to, factor);
	}
}
