// Stand-in for Unity's engine API (UnityEngine): Transform (the scene hierarchy: parent/children, sibling order,
// path Find, local and world position/rotation/scale and point/direction conversions) and RectTransform (its
// layout values kept as plain state).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space
	{
		World = 0,
		Self = 1
	}

	public class Transform : Component, IEnumerable
	{
		Transform parentTransform;
		readonly List<Transform> children = new List<Transform>();
		Vector3 position_ = Vector3.zero;
		Quaternion rotation_ = Quaternion.identity;
		Vector3 scale_ = Vector3.one;

		#region Hierarchy

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.parentTransform != null)
				{
					t = t.parentTransform;
				}
				return t;
			}
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			// An index out of range throws the list's ArgumentOutOfRangeException here, where
			// Unity throws a UnityException for a child out of bounds.
			return children[index];
		}

		internal Transform[] ChildrenSnapshot()
		{
			return children.ToArray();
		}

		public IEnumerator GetEnumerator()
		{
			return children.ToArray().GetEnumerator();
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (ReferenceEquals(parent, parentTransform))
			{
				return;
			}
			for (Transform t = parent; t != null; t = t.parentTransform)
			{
				if (ReferenceEquals(t, this))
				{
					Debug.LogError("SetParent: a transform cannot be parented under itself or its children");
					return;
				}
			}
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			bool before = gameObject.IsLive;
			SetParentNoMessages(parent);
			if (worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
				Vector3 parentScale = parent == null ? Vector3.one : parent.lossyScale;
				localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
			}
			gameObject.LiveChanged(before);
		}

		// changes the hierarchy only (no messages); keeps the scene's root list in step
		internal void SetParentNoMessages(Transform parent)
		{
			bool asset = root.gameObject.isAsset;
			if (parentTransform != null)
			{
				parentTransform.children.Remove(this);
			}
			else
			{
				Host.RemoveRoot(gameObject);
			}
			parentTransform = parent;
			if (parent != null)
			{
				parent.children.Add(this);
			}
			else
			{
				gameObject.isAsset = asset;
				if (!asset && !gameObject.destroyed)
				{
					Host.AddRoot(gameObject);
				}
			}
		}

		// swaps this transform for a RectTransform (Unity does so when a UI component is added)
		internal void ReplaceWith(Transform replacement)
		{
			replacement.position_ = position_;
			replacement.rotation_ = rotation_;
			replacement.scale_ = scale_;
			replacement.parentTransform = parentTransform;
			if (parentTransform != null)
			{
				parentTransform.children[parentTransform.children.IndexOf(this)] = replacement;
			}
			foreach (Transform child in children)
			{
				child.parentTransform = replacement;
				replacement.children.Add(child);
			}
			children.Clear();
			gameObject.SetTransform(replacement);
			destroyed = true;
		}

		public Transform Find(string name)
		{
			Transform current = this;
			foreach (string part in name.Split('/'))
			{
				if (part.Length == 0)
				{
					continue;
				}
				Transform next = null;
				foreach (Transform child in current.children)
				{
					if (child.name == part)
					{
						next = child;
						break;
					}
				}
				if (next == null)
				{
					return null;
				}
				current = next;
			}
			return current;
		}

		public Transform FindChild(string name)
		{
			return Find(name);
		}

		public int GetSiblingIndex()
		{
			return parentTransform == null ? Host.RootIndex(gameObject) : parentTransform.children.IndexOf(this);
		}

		public void SetSiblingIndex(int index)
		{
			// Unity reorders a root object among the scene's roots. Here a root transform keeps
			// its place, although GetSiblingIndex still reports its index in the host's root list.
			if (parentTransform == null)
			{
				return;
			}
			List<Transform> list = parentTransform.children;
			list.Remove(this);
			list.Insert(Mathf.Clamp(index, 0, list.Count), this);
		}

		public void SetAsFirstSibling()
		{
			SetSiblingIndex(0);
		}

		public void SetAsLastSibling()
		{
			SetSiblingIndex(int.MaxValue);
		}

		#endregion

		#region Position, rotation, scale

		public Vector3 localPosition
		{
			get { return position_; }
			set { position_ = value; }
		}

		public Quaternion localRotation
		{
			get { return rotation_; }
			set { rotation_ = value; }
		}

		public Vector3 localScale
		{
			get { return scale_; }
			set { scale_ = value; }
		}

		public Vector3 localEulerAngles
		{
			get { return rotation_.eulerAngles; }
			set { rotation_ = Quaternion.Euler(value); }
		}

		public Vector3 position
		{
			get { return parentTransform == null ? position_ : parentTransform.TransformPoint(position_); }
			set { position_ = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? rotation_ : parentTransform.rotation * rotation_; }
			set { rotation_ = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			get { return parentTransform == null ? scale_ : Vector3.Scale(parentTransform.lossyScale, scale_); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
			set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
			set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(position_, rotation_, scale_);
				return parentTransform == null ? local : parentTransform.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get { return localToWorldMatrix.inverse; }
		}

		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 p = position_ + rotation_ * Vector3.Scale(scale_, point);
			return parentTransform == null ? p : parentTransform.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 p = parentTransform == null ? point : parentTransform.InverseTransformPoint(point);
			p = Quaternion.Inverse(rotation_) * (p - position_);
			return new Vector3(Divide(p.x, scale_.x), Divide(p.y, scale_.y), Divide(p.z, scale_.z));
		}

		public Vector3 TransformDirection(Vector3 direction)
		{
			return rotation * direction;
		}

		public void Translate(Vector3 translation, Space relativeTo)
		{
			position = position + (relativeTo == Space.World ? translation : TransformDirection(translation));
		}

		internal void CopyLocalFrom(Transform other)
		{
			position_ = other.position_;
			rotation_ = other.rotation_;
			scale_ = other.scale_;
		}

		static float Divide(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}

		#endregion
	}

	/// <summary>
	/// Unlike Unity, these layout values are plain fields. Anchors, pivot, anchoredPosition and
	/// sizeDelta are not tied to localPosition or to the parent's rectangle, so changing them does
	/// not move the transform.
	/// </summary>
	public class RectTransform : Transform
	{
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 anchoredPosition;
		public Vector2 sizeDelta = new Vector2(100f, 100f);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);

		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
			set
			{
				Vector2 offset = value - offsetMin;
				sizeDelta -= offset;
				anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
			}
		}

		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
			set
			{
				Vector2 offset = value - offsetMax;
				sizeDelta += offset;
				anchoredPosition += Vector2.Scale(offset, pivot);
			}
		}
	}
}
