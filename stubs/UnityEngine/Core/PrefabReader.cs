// Stand-in for Unity's engine API (UnityEngine): builds prefabs and ScriptableObjects from the JSON descriptions
// in the Resources folder (the format is described at the top of Resources.cs) and sets serialized field values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	internal static class PrefabReader
	{
		const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static GameObject ReadPrefab(JObject json, string assetName)
		{
			List<KeyValuePair<Component, JObject>> pending = new List<KeyValuePair<Component, JObject>>();
			GameObject root = Build(json, null, pending);
			if (json["name"] == null)
			{
				root.name = assetName;
			}
			// field values once the whole tree exists, so that references inside it resolve
			foreach (KeyValuePair<Component, JObject> p in pending)
			{
				SetMembers(p.Key, p.Value, root, true);
			}
			foreach (KeyValuePair<Component, JObject> p in pending)
			{
				ISerializationCallbackReceiver receiver = p.Key as ISerializationCallbackReceiver;
				if (receiver != null)
				{
					receiver.OnAfterDeserialize();
				}
			}
			return root;
		}

		// a ScriptableObject, or an AnimationClip (its length and events: the data an animation's events need)
		internal static Object ReadScriptableObject(JObject json, string assetName)
		{
			Type type = AssetLoader.FindType((string)json["type"] ?? string.Empty);
			if (type == null || !(typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(AnimationClip) || type == typeof(RuntimeAnimatorController)))
			{
				Debug.LogError("Resources: no ScriptableObject class named '" + json["type"] + "' for " + assetName);
				return null;
			}
			Object asset = (Object)Activator.CreateInstance(type, true);
			asset.name = assetName;
			SetMembers(asset, json, null, true);
			ISerializationCallbackReceiver receiver = asset as ISerializationCallbackReceiver;
			if (receiver != null)
			{
				receiver.OnAfterDeserialize();
			}
			AssetLoader.CallIfPresent(asset, "Awake");
			AssetLoader.CallIfPresent(asset, "OnEnable");
			return asset;
		}

		static GameObject Build(JObject node, Transform parent, List<KeyValuePair<Component, JObject>> pending)
		{
			GameObject go = new GameObject((string)node["name"] ?? "GameObject", true);
			if (parent != null)
			{
				go.transform.SetParentNoMessages(parent);
			}
			go.tag = (string)node["tag"] ?? go.tag;
			go.layer = (int?)node["layer"] ?? 0;
			JToken token;
			if ((token = node["position"]) != null)
			{
				go.transform.localPosition = (Vector3)Convert(token, typeof(Vector3), null);
			}
			if ((token = node["rotation"]) != null)
			{
				go.transform.localRotation = (Quaternion)Convert(token, typeof(Quaternion), null);
			}
			if ((token = node["scale"]) != null)
			{
				go.transform.localScale = (Vector3)Convert(token, typeof(Vector3), null);
			}
			foreach (JToken entry in (node["components"] as JArray) ?? new JArray())
			{
				JObject fields = entry as JObject;
				string typeName = fields != null ? (string)fields["type"] : (string)entry;
				Type type = AssetLoader.FindType(typeName ?? string.Empty);
				if (type == null || !typeof(Component).IsAssignableFrom(type))
				{
					Debug.LogWarning("Resources: no component class named '" + typeName + "' (object " + go.name + ")");
					continue;
				}
				Component component = go.AddComponentInternal(type);
				SerializedDefaults(component);
				Behaviour behaviour = component as Behaviour;
				if (fields != null && behaviour != null && fields["enabled"] != null)
				{
					behaviour.enabled = (bool)fields["enabled"];
				}
				if (fields != null)
				{
					pending.Add(new KeyValuePair<Component, JObject>(component, fields));
				}
			}
			foreach (JToken child in (node["children"] as JArray) ?? new JArray())
			{
				Build((JObject)child, go.transform, pending);
			}
			if (node["active"] != null && !(bool)node["active"])
			{
				go.SetActive(false);
			}
			return go;
		}

		// as Unity's serializer leaves them, a prefab's unset serialized arrays, lists and strings are empty, not null
		static void SerializedDefaults(Component component)
		{
			foreach (FieldInfo f in ObjectCloner.Fields(component.GetType()))
			{
				if ((!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) || f.GetValue(component) != null)
				{
					continue;
				}
				if (f.FieldType.IsArray)
				{
					f.SetValue(component, Array.CreateInstance(f.FieldType.GetElementType(), 0));
				}
				else if (f.FieldType == typeof(string))
				{
					f.SetValue(component, string.Empty);
				}
				else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>))
				{
					f.SetValue(component, Activator.CreateInstance(f.FieldType));
				}
			}
		}

		static void SetMembers(object target, JObject fields, GameObject root, bool topLevel)
		{
			foreach (JProperty property in fields.Properties())
			{
				if (topLevel && (property.Name == "type" || property.Name == "enabled"))
				{
					continue;
				}
				if (topLevel && property.Name == "fields" && property.Value is JObject)
				{
					SetMembers(target, (JObject)property.Value, root, false);
					continue;
				}
				try
				{
					SetMember(target, property.Name, property.Value, root);
				}
				catch (Exception e)
				{
					Debug.LogWarning("Resources: cannot set " + target.GetType().Name + "." + property.Name + ": " + e.Message);
				}
			}
		}

		static void SetMember(object target, string name, JToken value, GameObject root)
		{
			for (Type t = target.GetType(); t != null && t != typeof(object); t = t.BaseType)
			{
				// Any instance field with this name is set, including a private one without
				// [SerializeField]; if there is no field, a writable property's setter runs
				// instead. Unity's serializer sets only public or [SerializeField] fields and
				// never calls property setters.
				FieldInfo field = t.GetField(name, AnyInstance);
				if (field != null)
				{
					field.SetValue(target, Convert(value, field.FieldType, root));
					return;
				}
				PropertyInfo property = t.GetProperty(name, AnyInstance);
				if (property != null && property.CanWrite && property.GetIndexParameters().Length == 0)
				{
					property.SetValue(target, Convert(value, property.PropertyType, root), null);
					return;
				}
			}
			Debug.LogWarning("Resources: " + target.GetType().Name + " has no field '" + name + "'");
		}

		static object Convert(JToken token, Type type, GameObject root)
		{
			if (token == null || token.Type == JTokenType.Null)
			{
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				return Reference(token, type, root);
			}
			// A Nullable field gets the converted inner value here. Unity's serializer does not
			// serialize Nullable fields at all.
			Type underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null)
			{
				return Convert(token, underlying, root);
			}
			if (type == typeof(string))
			{
				return token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
			}
			if (type.IsEnum)
			{
				return token.Type == JTokenType.String ? Enum.Parse(type, (string)token, true) : Enum.ToObject(type, token.ToObject<long>());
			}
			if (type.IsPrimitive || type == typeof(decimal))
			{
				return token.ToObject(type);
			}
			JArray array = token as JArray;
			if (type.IsArray)
			{
				array = array ?? new JArray(token);
				Type elementType = type.GetElementType();
				Array result = Array.CreateInstance(elementType, array.Count);
				for (int i = 0; i < array.Count; i++)
				{
					result.SetValue(Convert(array[i], elementType, root), i);
				}
				return result;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				array = array ?? new JArray(token);
				IList result = (IList)Activator.CreateInstance(type);
				foreach (JToken item in array)
				{
					result.Add(Convert(item, type.GetGenericArguments()[0], root));
				}
				return result;
			}
			if (type.IsValueType && token.Type == JTokenType.String && type.Namespace == "UnityEngine")
			{
				array = HexColor((string)token);
			}
			if (type.IsValueType && array != null && type.Namespace == "UnityEngine")
			{
				return StructFromNumbers(type, array);
			}
			JObject obj = token as JObject;
			if (obj != null && type.Assembly == typeof(Object).Assembly)
			{
				object instance = ObjectCloner.NewInstance(type);
				SetMembers(instance, obj, root, false);
				ISerializationCallbackReceiver receiver = instance as ISerializationCallbackReceiver;
				if (receiver != null)
				{
					receiver.OnAfterDeserialize();
				}
				return instance;
			}
			return token.ToObject(type);
		}

		// [x, y, z] -> the struct's constructor taking that many floats (bytes for Color32); 3 numbers for a Quaternion are euler angles
		static object StructFromNumbers(Type type, JArray array)
		{
			if (type == typeof(Quaternion) && array.Count == 3)
			{
				return Quaternion.Euler(array[0].ToObject<float>(), array[1].ToObject<float>(), array[2].ToObject<float>());
			}
			foreach (ConstructorInfo c in type.GetConstructors())
			{
				ParameterInfo[] parameters = c.GetParameters();
				if (parameters.Length != array.Count)
				{
					continue;
				}
				object[] args = new object[parameters.Length];
				bool usable = true;
				for (int i = 0; i < args.Length && usable; i++)
				{
					Type p = parameters[i].ParameterType;
					usable = p == typeof(float) || p == typeof(byte) || p == typeof(int);
					args[i] = usable ? array[i].ToObject(p) : null;
				}
				if (usable)
				{
					return c.Invoke(args);
				}
			}
			throw new FormatException("no constructor of " + type.Name + " takes " + array.Count + " numbers");
		}

		static JArray HexColor(string text)
		{
			string hex = text.TrimStart('#');
			JArray result = new JArray();
			for (int i = 0; i + 1 < hex.Length; i += 2)
			{
				result.Add(int.Parse(hex.Substring(i, 2), NumberStyles.HexNumber) / 255f);
			}
			if (result.Count == 3)
			{
				result.Add(1f);
			}
			return result;
		}

		// {"ref": "path", "component": "Type"} inside the prefab, or {"asset": "path"} / "path" in Resources
		static Object Reference(JToken token, Type type, GameObject root)
		{
			JObject obj = token as JObject;
			if (obj == null)
			{
				return Resources.Load((string)token, type);
			}
			if (obj["ref"] != null)
			{
				string path = (string)obj["ref"];
				Transform target = root == null ? null : (path == "" || path == "." ? root.transform : root.transform.Find(path));
				if (target == null)
				{
					Debug.LogWarning("Resources: reference '" + path + "' not found");
					return null;
				}
				if (obj["component"] != null)
				{
					Type componentType = AssetLoader.FindType((string)obj["component"]);
					return componentType == null ? null : target.gameObject.GetComponent(componentType);
				}
				return typeof(Component).IsAssignableFrom(type) ? target.gameObject.GetComponent(type) : (Object)target.gameObject;
			}
			Type assetType = obj["type"] != null ? AssetLoader.FindType((string)obj["type"]) ?? type : type;
			Object asset = Resources.Load((string)obj["asset"], assetType);
			if (asset == null)
			{
				Debug.LogWarning("Resources: asset '" + obj["asset"] + "' not found");
			}
			return asset;
		}
	}
}
