// Stand-in for Unity's engine API (UnityEngine): the device and platform side: RuntimePlatform,
// SystemInfo (read from this machine), AndroidJavaClass/AndroidJavaObject (there is no Android here: calls
// log and answer the default value of the asked type) and Caching (there is no download cache).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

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
		private static string uniqueId;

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

		// Stable per machine: a hash of the machine id (or of the machine name where there is none).
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (uniqueId == null)
				{
					string source = Environment.MachineName;
					try
					{
						if (File.Exists("/etc/machine-id"))
						{
							source = File.ReadAllText("/etc/machine-id").Trim();
						}
					}
					catch (IOException)
					{
					}
					using (SHA1 sha = SHA1.Create())
					{
						byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(source));
						StringBuilder sb = new StringBuilder();
						foreach (byte b in hash)
						{
							sb.Append(b.ToString("x2"));
						}
						uniqueId = sb.ToString();
					}
				}
				return uniqueId;
			}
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
