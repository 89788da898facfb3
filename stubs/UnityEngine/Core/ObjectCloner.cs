// Stand-in for Unity's engine API (UnityEngine): the copying behind Object.Instantiate. A GameObject tree is
// cloned with new components of the same types; field values are copied as Unity's serializer would carry them:
// values, strings, references (a reference to an object inside the cloned tree points at its counterpart),
// lists/arrays and [Serializable] plain classes deep-copied; other objects (dictionaries, delegates, caches) and
// interface-typed fields, lists and arrays (not serialized) keep the clone's own initial values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class ObjectCloner
	{
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		internal static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject clone = CloneObjects(source, map);
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				Component from = pair.Key as Component;
				if (from != null && (!(from is Transform) || from is RectTransform))
				{
					CopyFields(from, pair.Value, map);
				}
			}
			return clone;
		}

		// the objects and components, without field values (a detached template until it enters the scene)
		static GameObject CloneObjects(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject clone = new GameObject(source.name, true);
			clone.tag = source.tag;
			clone.layer = source.layer;
			if (!source.activeSelf)
			{
				clone.SetActive(false);
			}
			map[source] = clone;
			foreach (Component c in source.ComponentList)
			{
				Component copy = clone.AddComponentInternal(c.GetType());
				Behaviour b = c as Behaviour;
				if (b != null)
				{
					((Behaviour)copy).enabled = b.enabled;
				}
				map[c] = copy;
			}
			clone.transform.CopyLocalFrom(source.transform);
			foreach (Transform child in source.transform.ChildrenSnapshot())
			{
				GameObject childClone = CloneObjects(child.gameObject, map);
				childClone.transform.SetParentNoMessages(clone.transform);
			}
			return clone;
		}

		internal static FieldInfo[] Fields(Type type)
		{
			FieldInfo[] fields;
			if (fieldCache.TryGetValue(type, out fields))
			{
				return fields;
			}
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Transform) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Unity carries only public fields and fields marked SerializeField. This
					// filter also copies private and protected fields that lack the attribute, so
					// a clone gets the source's values where Unity would leave its own initial
					// ones.
					if (!f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized)
					{
						list.Add(f);
					}
				}
			}
			fields = list.ToArray();
			fieldCache[type] = fields;
			return fields;
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			ISerializationCallbackReceiver receiver = from as ISerializationCallbackReceiver;
			if (receiver != null)
			{
				receiver.OnBeforeSerialize();
			}
			foreach (FieldInfo f in Fields(from.GetType()))
			{
				object value;
				if (TryCopy(f.GetValue(from), f.FieldType, map, 0, out value))
				{
					f.SetValue(to, value);
				}
			}
			receiver = to as ISerializationCallbackReceiver;
			if (receiver != null)
			{
				receiver.OnAfterDeserialize();
			}
		}

		internal static object NewInstance(Type type)
		{
			if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				return Activator.CreateInstance(type, true);
			}
			return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
		}

		// false when the value is not carried (the clone keeps its own)
		static bool TryCopy(object value, Type type, Dictionary<Object, Object> map, int depth, out object copy)
		{
			copy = value;
			Type declared = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : type;
			if (declared.IsInterface)
			{
				return false;
			}
			// Unity's serializer keeps no null for a list, an array or a [Serializable] class
			// field: the clone gets an empty or new instance. Here null is copied as null.
			if (value == null)
			{
				return !typeof(Delegate).IsAssignableFrom(type);
			}
			Type valueType = value.GetType();
			if (valueType.IsPrimitive || valueType.IsEnum || value is string || value is decimal)
			{
				return true;
			}
			if (value is Object)
			{
				Object mapped;
				if (map.TryGetValue((Object)value, out mapped))
				{
					copy = mapped;
				}
				return true;
			}
			if (depth > 8)
			{
				return false;
			}
			Array array = value as Array;
			if (array != null)
			{
				Type elementType = valueType.GetElementType();
				Array result = Array.CreateInstance(elementType, array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					object element;
					TryCopy(array.GetValue(i), elementType, map, depth + 1, out element);
					result.SetValue(element, i);
				}
				copy = result;
				return true;
			}
			if (valueType.IsGenericType && valueType.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type elementType = valueType.GetGenericArguments()[0];
				IList result = (IList)Activator.CreateInstance(valueType);
				foreach (object item in (IList)value)
				{
					object element;
					TryCopy(item, elementType, map, depth + 1, out element);
					result.Add(element);
				}
				copy = result;
				return true;
			}
			// Unity serializes a [Serializable] struct field by field. Here any other struct is
			// copied as one boxed value, so references inside it are neither remapped to the
			// cloned tree nor deep-copied.
			if (valueType.IsValueType)
			{
				return true;
			}
			if (valueType.Assembly == typeof(Object).Assembly && valueType.IsSerializable && !typeof(Delegate).IsAssignableFrom(valueType))
			{
				object result = NewInstance(valueType);
				foreach (FieldInfo f in Fields(valueType))
				{
					object fieldCopy;
					if (TryCopy(f.GetValue(value), f.FieldType, map, depth + 1, out fieldCopy))
					{
						f.SetValue(result, fieldCopy);
					}
				}
				ISerializationCallbackReceiver receiver = result as ISerializationCallbackReceiver;
				if (receiver != null)
				{
					receiver.OnAfterDeserialize();
				}
				copy = result;
				return true;
			}
			return false;
		}
	}
}
