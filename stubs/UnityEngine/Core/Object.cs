// Stand-in for Unity's engine API (UnityEngine): Object, the base of every engine object, with Unity's null
// semantics (a destroyed object compares equal to null and is false as a bool), Instantiate (clones a GameObject
// tree with its components), Destroy (deferred to the end of the frame) / DestroyImmediate, and FindObjectOfType.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int nextInstanceId = 1;

		int instanceId;
		string objectName;
		internal bool destroyed;

		public Object()
		{
			instanceId = nextInstanceId++;
		}

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		public int GetInstanceID()
		{
			return instanceId;
		}

		internal bool IsAlive
		{
			get { return !destroyed; }
		}

		public override string ToString()
		{
			return IsAlive ? (name ?? string.Empty) + " (" + GetType().Name + ")" : "null";
		}

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object))
			{
				return false;
			}
			return this == (Object)other;
		}

		public override int GetHashCode()
		{
			return instanceId;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.destroyed;
			bool bNull = ReferenceEquals(b, null) || b.destroyed;
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !ReferenceEquals(o, null) && !o.destroyed;
		}

		#region Instantiate

		public static Object Instantiate(Object original)
		{
			return InstantiateInternal(original, null, false);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)InstantiateInternal(original, null, false);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)InstantiateInternal(original, parent, worldPositionStays);
		}

		static Object InstantiateInternal(Object original, Transform parent, bool worldPositionStays)
		{
			if (!original)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject sourceObject = original as GameObject;
			Component sourceComponent = original as Component;
			if (sourceComponent != null)
			{
				sourceObject = sourceComponent.gameObject;
			}
			// Unity copies an asset through its serializer, so the copy gets fresh lists and
			// arrays and its non-serialized fields are reset. Here a plain asset is a shallow
			// MemberwiseClone instead: it shares reference-typed fields with the original and
			// keeps every field, serialized or not.
			if (sourceObject == null)
			{
				// a plain asset (texture, material, scriptable object...): a field-for-field copy
				Object copy = (Object)original.MemberwiseClone();
				copy.instanceId = nextInstanceId++;
				copy.name = original.name + "(Clone)";
				return copy;
			}

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceComparer.Instance);
			GameObject clone = ObjectCloner.CloneTree(sourceObject, map);
			clone.name = sourceObject.name + "(Clone)";
			Transform t = clone.transform;
			if (parent != null)
			{
				t.SetParentNoMessages(parent);
				if (worldPositionStays)
				{
					t.position = sourceObject.transform.position;
					t.rotation = sourceObject.transform.rotation;
				}
			}
			else
			{
				t.localPosition = sourceObject.transform.position;
				t.localRotation = sourceObject.transform.rotation;
			}
			clone.EnterScene();
			if (sourceComponent != null)
			{
				return map[sourceComponent];
			}
			return clone;
		}

		#endregion

		#region Destroy

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (!obj)
			{
				return;
			}
			Host.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			DestroyNow(obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (!obj)
			{
				return;
			}
			GameObject go = obj as GameObject;
			Component component = obj as Component;
			if (go != null)
			{
				go.DestroyTree();
			}
			else if (component != null)
			{
				if (component is Transform)
				{
					component.gameObject.DestroyTree();
				}
				else
				{
					component.gameObject.RemoveComponent(component);
				}
			}
			else
			{
				obj.destroyed = true;
			}
		}

		/// <summary>
		/// In Unity the object's root is moved into a separate DontDestroyOnLoad scene. Here
		/// nothing changes: its scene and its place in the host's root list stay as they were.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
			// there is a single scene that is never unloaded: every object survives already
		}

		#endregion

		#region Find

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] found = FindObjectsOfType(type, true);
			return found.Length > 0 ? found[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			Object[] found = FindObjectsOfType(typeof(T), false);
			T[] result = new T[found.Length];
			Array.Copy(found, result, found.Length);
			return result;
		}

		static Object[] FindObjectsOfType(Type type, bool firstOnly)
		{
			List<Object> result = new List<Object>();
			foreach (GameObject go in Host.AllSceneObjects())
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					result.Add(go);
				}
				foreach (Component c in go.ComponentList)
				{
					if (type.IsInstanceOfType(c))
					{
						result.Add(c);
					}
				}
				if (firstOnly && result.Count > 0)
				{
					break;
				}
			}
			return result.ToArray();
		}

		#endregion
	}

	// Compares engine objects by reference (a destroyed object stays a distinct key).
	internal class ReferenceComparer : IEqualityComparer<Object>
	{
		public static readonly ReferenceComparer Instance = new ReferenceComparer();

		public bool Equals(Object a, Object b)
		{
			return ReferenceEquals(a, b);
		}

		public int GetHashCode(Object o)
		{
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
		}
	}
}
