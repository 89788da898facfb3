// Stand-in for Unity's engine API (UnityEngine): the device and platform side: RuntimePlatform,
// SystemInfo (read from this machine), AndroidJavaClass/AndroidJavaObject (there is no Android here: calls
// log and answer the default value of the asked type) and Caching (there is no download cache).
using System;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16
	}

	public static class SystemInfo
	{
		public static string deviceModel
		{
			get { return Environment.MachineName + " (" + Environment.OSVersion.Platform + ")"; }
		}

		public static string operatingSystem
		{
			get { return Environment.OSVersion.VersionString; }
		}

		// In megabytes.
		public static int systemMemorySize
		{
			get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024L * 1024L)); }
		}
	}

	public class AndroidJavaObject : IDisposable
	{
		protected readonly string className;
		private bool disposed;

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
		}

		public void Call(string methodName, params object[] args)
		{
			Log("Call", methodName);
		}

		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			Log("Call", methodName);
			return default(ReturnType);
		}

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			Log("CallStatic", methodName);
			return default(ReturnType);
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			Log("GetStatic", fieldName);
			return default(FieldType);
		}

		// Releases the (absent) Java reference: later calls only log that the object is gone.
		public void Dispose()
		{
			disposed = true;
		}

		private void Log(string kind, string member)
		{
			if (disposed)
			{
				Debug.LogWarning("AndroidJava: " + className + "." + member + " called after Dispose");
				return;
			}
			Debug.Log("AndroidJava: no Android runtime here; " + kind + " " + className + "." + member + " answers nothing");
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}

	public static class Caching
	{
		// Nothing is downloaded, so there is nothing cached to clear.
		public static bool CleanCache()
		{
			Debug.Log("Caching.CleanCache: no asset bundle cache here");
			return true;
		}
	}
}
