// Stand-in for Unity's engine API (UnityEngine): Resources (assets read from the Resources folder next to the
// game's assembly), TextAsset, ScriptableObject and ISerializationCallbackReceiver.
//
// FORMAT of the Resources folder (paths are asked without extension, matched without regard to case):
//   X.txt / .json / .bytes / .csv / .xml / .html / .yaml   -> TextAsset (text, bytes)
//   X.prefab.json  -> a prefab: a GameObject template outside the scene (Instantiate puts copies in the scene):
//       { "name": "Root", "active": true, "tag": "Untagged", "layer": 0,
//         "position": [0,0,0], "rotation": [0,0,0] (local euler angles, or [x,y,z,w]), "scale": [1,1,1],
//         "components": [ "BoxCollider",
//                         { "type": "UILabel", "enabled": true, "text": "Hi", "color": "#FF8000",
//                           "target": { "ref": "Child/Sub", "component": "UISprite" },
//                           "icon": { "asset": "Textures/icon" }, "items": [ 1, 2 ] } ],
//         "children": [ { "name": "Child", ... } ] }
//     A component is named by its class (full or short name). Its other keys (or those of a "fields" object)
//     set its fields (public or private, also in base classes) or settable properties: numbers, strings,
//     bools, enums (name or number), vectors/quaternions/colours/rects as arrays ([x,y,z], [r,g,b,a]) or
//     objects ({"x":1}) or "#RRGGBB[AA]" for colours, arrays/lists, plain [Serializable] classes as objects.
//     References: {"ref": "A/B"} is the object at that path under the root ("" is the root), given as the
//     field's type (GameObject, Transform or component) or as {"ref": "A/B", "component": "Type"};
//     {"asset": "Path/In/Resources"} (or a plain string for an engine-object field) is another asset.
//   X.asset.json   -> a ScriptableObject: { "type": "ClassName", ...fields as above }
//                     (or "type": "UnityEngine.AnimationClip" with its "length", "events": [{"functionName", "time", "stringParameter"}]
//                      and "activeKeys": [{"path", "time", "active"}], keys of its curves on objects' active state)
//                     (or "type": "UnityEngine.RuntimeAnimatorController" with its "animationClips": [{"asset": ...}], "states"...)
//   any other file X.ext (art: .png, .wav, .mat, .anim...) -> a blank placeholder of the asked type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}

	public class TextAsset : Object
	{
		byte[] data = new byte[0];

		public TextAsset()
		{
		}

		internal TextAsset(byte[] bytes)
		{
			data = bytes;
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(data).TrimStart('\uFEFF'); }
		}

		public override string ToString()
		{
			return text;
		}
	}

	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			// An abstract type, or one that is not a ScriptableObject, throws here, where Unity
			// logs an error and returns null.
			ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
			instance.name = string.Empty;
			AssetLoader.CallIfPresent(instance, "Awake");
			AssetLoader.CallIfPresent(instance, "OnEnable");
			return instance;
		}
	}

	public static class Resources
	{
		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object asset = AssetLoader.Load(path, systemTypeInstance);
			return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
		}

		public static ResourceRequest LoadAsync(string path)
		{
			return LoadAsync(path, typeof(Object));
		}

		// loads at once; the request reads as done (a coroutine yielding it goes on the next frame)
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			ResourceRequest request = new ResourceRequest();
			request.path = path;
			request.type = type;
			request.loaded = Load(path, type);
			request.Complete();
			return request;
		}
	}

	internal static class AssetLoader
	{
		static readonly string[] textExtensions = { "txt", "json", "bytes", "csv", "xml", "html", "htm", "yaml", "yml", "md" };
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

		// the Resources folder: $TALRORA_RESOURCES_PATH if set, else Resources next to the game's assembly
		internal static string Root
		{
			get
			{
				string path = System.Environment.GetEnvironmentVariable("TALRORA_RESOURCES_PATH");
				return string.IsNullOrEmpty(path) ? Path.Combine(AppContext.BaseDirectory, "Resources") : path;
			}
		}

		internal static Object Load(string path, Type type)
		{
			if (string.IsNullOrEmpty(path))
			{
				return null;
			}
			path = path.Replace('\\', '/').Trim('/');
			int slash = path.LastIndexOf('/');
			string directory = FindDirectory(Root, slash < 0 ? string.Empty : path.Substring(0, slash));
			if (directory == null)
			{
				return null;
			}
			string baseName = path.Substring(slash + 1);
			string prefab = null, scriptable = null, text = null, other = null;
			foreach (string file in Directory.GetFiles(directory))
			{
				string fileName = Path.GetFileName(file);
				if (fileName.Length <= baseName.Length + 1 || !fileName.StartsWith(baseName + ".", StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}
				string extension = fileName.Substring(baseName.Length + 1).ToLowerInvariant();
				if (extension == "prefab.json")
				{
					prefab = file;
				}
				else if (extension == "asset.json")
				{
					scriptable = file;
				}
				else if (extension.IndexOf('.') >= 0 || extension == "meta")
				{
					continue;
				}
				else if (Array.IndexOf(textExtensions, extension) >= 0)
				{
					text = file;
				}
				else
				{
					other = file;
				}
			}
			bool wantsObject = type == typeof(Object) || typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type);
			if (prefab != null && wantsObject)
			{
				GameObject go = (GameObject)Cached(prefab, () => PrefabReader.ReadPrefab(JObject.Parse(File.ReadAllText(prefab)), baseName));
				return type == typeof(Object) || type == typeof(GameObject) ? (Object)go : go.GetComponent(type);
			}
			if (scriptable != null && !typeof(TextAsset).IsAssignableFrom(type))
			{
				return Cached(scriptable, () => PrefabReader.ReadScriptableObject(JObject.Parse(File.ReadAllText(scriptable)), baseName));
			}
			if (text != null && type.IsAssignableFrom(typeof(TextAsset)))
			{
				return Cached(text, () => new TextAsset(File.ReadAllBytes(text)) { name = baseName });
			}
			string placeholder = other;
			if (placeholder == null)
			{
				return null;
			}
			Type placeholderType = type.IsAbstract || type == typeof(Object) ? PlaceholderType(Path.GetExtension(placeholder)) ?? type : type;
			return Cached(placeholder + "|" + placeholderType.FullName, () => CreatePlaceholder(placeholderType, baseName));
		}

		// loaded assets are read again from the files (a new test starts from them)
		internal static void ClearCache()
		{
			cache.Clear();
		}

		static Object Cached(string key, Func<Object> load)
		{
			Object asset;
			if (!cache.TryGetValue(key, out asset) || !asset)
			{
				asset = load();
				cache[key] = asset;
			}
			return asset;
		}

		static string FindDirectory(string root, string relative)
		{
			string current = root;
			if (!Directory.Exists(current))
			{
				return null;
			}
			foreach (string part in relative.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string exact = Path.Combine(current, part);
				if (Directory.Exists(exact))
				{
					current = exact;
					continue;
				}
				string match = null;
				foreach (string dir in Directory.GetDirectories(current))
				{
					if (string.Equals(Path.GetFileName(dir), part, StringComparison.OrdinalIgnoreCase))
					{
						match = dir;
						break;
					}
				}
				if (match == null)
				{
					return null;
				}
				current = match;
			}
			return current;
		}

		static Type PlaceholderType(string extension)
		{
			switch (extension.ToLowerInvariant())
			{
				case ".png": case ".jpg": case ".jpeg": case ".tga": case ".psd": case ".gif": case ".bmp": case ".exr": case ".tif":
					return FindType("UnityEngine.Texture2D");
				case ".wav": case ".mp3": case ".ogg": case ".aif": case ".aiff":
					return FindType("UnityEngine.AudioClip");
				case ".mat":
					return FindType("UnityEngine.Material");
				case ".anim":
					return FindType("UnityEngine.AnimationClip");
				case ".controller": case ".overridecontroller":
					return FindType("UnityEngine.RuntimeAnimatorController");
				case ".shader":
					return FindType("UnityEngine.Shader");
				case ".prefab": case ".fbx": case ".obj":
					return typeof(GameObject);
				default:
					return null;
			}
		}

		// a blank object of the asked type: art that this machine does not draw or play
		internal static Object CreatePlaceholder(Type type, string name)
		{
			Object result;
			if (type == typeof(GameObject))
			{
				result = new GameObject(name, true);
			}
			else if (typeof(Component).IsAssignableFrom(type))
			{
				GameObject go = new GameObject(name, true);
				return go.AddComponentInternal(type);
			}
			else if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				result = ScriptableObject.CreateInstance(type);
			}
			else if (type.IsAbstract)
			{
				result = new Object();
			}
			else
			{
				ConstructorInfo best = null;
				foreach (ConstructorInfo c in type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (best == null || c.GetParameters().Length < best.GetParameters().Length)
					{
						best = c;
					}
				}
				ParameterInfo[] parameters = best.GetParameters();
				object[] args = new object[parameters.Length];
				for (int i = 0; i < args.Length; i++)
				{
					Type p = parameters[i].ParameterType;
					args[i] = p == typeof(int) ? 1 : (p.IsValueType ? Activator.CreateInstance(p) : null);
				}
				result = (Object)best.Invoke(args);
			}
			result.name = name;
			return result;
		}

		// a type by full name, "UnityEngine." + name, or short name, over the loaded assemblies
		internal static Type FindType(string name)
		{
			Type found;
			if (typeCache.TryGetValue(name, out found))
			{
				return found;
			}
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach (string candidate in new[] { name, "UnityEngine." + name })
			{
				foreach (Assembly a in assemblies)
				{
					found = found ?? a.GetType(candidate, false);
				}
			}
			if (found == null)
			{
				Assembly own = typeof(Object).Assembly;
				found = FindByShortName(own.GetTypes(), name);
				foreach (Assembly a in assemblies)
				{
					if (found == null && a != own && !a.IsDynamic)
					{
						try
						{
							found = FindByShortName(a.GetExportedTypes(), name);
						}
						catch (Exception)
						{
						}
					}
				}
			}
			typeCache[name] = found;
			return found;
		}

		static Type FindByShortName(Type[] types, string name)
		{
			foreach (Type t in types)
			{
				if (t.Name == name && !t.IsGenericTypeDefinition)
				{
					return t;
				}
			}
			return null;
		}

		internal static void CallIfPresent(object target, string method)
		{
			MethodInfo m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (m != null)
			{
				try
				{
					m.Invoke(target, null);
				}
				catch (TargetInvocationException e)
				{
					Host.ReportException(e.InnerException ?? e);
				}
			}
		}
	}
}
