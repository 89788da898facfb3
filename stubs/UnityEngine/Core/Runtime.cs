// Stand-in for Unity's engine API (UnityEngine): Time (advanced by the host's frames), Debug (to the console),
// Application (data folder, platform, quit), PlayerPrefs (kept in a JSON file in the data folder) and Profiler
// (its settings kept as plain state).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float timeScale = 1f;

		public static float fixedTime
		{
			get { return time; }
		}

		internal static void Reset()
		{
			time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = 0f;
			frameCount = 0;
			timeScale = 1f;
		}

		internal static void Advance(float seconds)
		{
			frameCount++;
			unscaledDeltaTime = seconds;
			unscaledTime += seconds;
			realtimeSinceStartup += seconds;
			deltaTime = seconds * timeScale;
			time += deltaTime;
		}
	}

	public static class Debug
	{
		// true as in a development build: the game's debug tools stay reachable
		public static bool isDebugBuild = true;

		public static void Log(object message) { Write("", message); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogError(object message) { Write("Error: ", message); }
		public static void LogError(object message, Object context) { Write("Error: ", message); }
		public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args)); }
		public static void LogException(Exception exception) { Write("Exception: ", exception); }

		static void Write(string prefix, object message)
		{
			string line = prefix + (message == null ? "Null" : message.ToString());
			if (prefix.Length == 0)
			{
				Console.Out.WriteLine(line);
			}
			else
			{
				Console.Error.WriteLine(line);
			}
		}
	}

	public enum ThreadPriority
	{
		Low = 0,
		BelowNormal = 1,
		Normal = 2,
		High = 4
	}

	public static class Application
	{
		public static bool isEditor
		{
			get { return false; }
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		public static ThreadPriority backgroundLoadingPriority = ThreadPriority.Normal;

		// the player's data folder: $TALRORA_DATA_PATH if set, else Talrora under the user's local app data
		public static string persistentDataPath
		{
			get
			{
				string path = System.Environment.GetEnvironmentVariable("TALRORA_DATA_PATH");
				if (string.IsNullOrEmpty(path))
				{
					path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create), "Talrora");
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static RuntimePlatform platform
		{
			get
			{
				string name = OperatingSystemName();
				RuntimePlatform result;
				if (Enum.TryParse(name, out result))
				{
					return result;
				}
				// a desktop player: never one of the phone platforms the game checks for
				return (RuntimePlatform)(-1);
			}
		}

		static string OperatingSystemName()
		{
			if (OperatingSystem.IsWindows())
			{
				return "WindowsPlayer";
			}
			return OperatingSystem.IsMacOS() ? "OSXPlayer" : "LinuxPlayer";
		}

		public static void OpenURL(string url)
		{
			// no browser here: the request is logged and kept for the host
			Host.OpenedURLs.Add(url);
			Debug.Log("Application.OpenURL: " + url);
		}

		public static void Quit()
		{
			Host.QuitRequested = true;
		}
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;
		static string loadedFrom;

		static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
		}

		static Dictionary<string, object> Values
		{
			get
			{
				string file = FilePath;
				if (values == null || loadedFrom != file)
				{
					loadedFrom = file;
					values = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(file)) : null;
					values = values ?? new Dictionary<string, object>();
				}
				return values;
			}
		}

		// drops the values in memory: the next call reads the file again
		internal static void Reload()
		{
			values = null;
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static int GetInt(string key, int defaultValue) { object v; return Values.TryGetValue(key, out v) && (v is long || v is double) ? Convert.ToInt32(v) : defaultValue; }
		public static string GetString(string key) { return GetString(key, string.Empty); }
		public static string GetString(string key, string defaultValue) { object v; return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
		public static void SetInt(string key, int value) { Set(key, (long)value); }
		public static void SetString(string key, string value) { Set(key, value ?? string.Empty); }

		public static void DeleteKey(string key)
		{
			if (Values.Remove(key))
			{
				Save();
			}
		}

		public static void DeleteAll()
		{
			Values.Clear();
			Save();
		}

		public static void Save()
		{
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
		}

		static void Set(string key, object value)
		{
			Values[key] = value;
			Save();
		}
	}

	public static class Profiler
	{
		public static int maxNumberOfSamplesPerFrame = 65536;
	}
}
