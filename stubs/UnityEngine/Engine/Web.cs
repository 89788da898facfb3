// Stand-in for Unity's engine API (UnityEngine, UnityEngine.Networking): WWW, UnityWebRequest, AssetBundle.
// There is no network here: a request completes at once with the error "no network", except a file:// URL,
// which WWW reads from disk, and an http(s) URL when the setting TALRORA_WEB_ROOT names a folder of this machine
// that stands for the web: WWW reads <root>/<host>/<path> from it. Asset bundles can't be read: loading one fails with an error.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		public const string NoNetworkError = "no network";

		private readonly string m_Url;
		private byte[] m_Bytes;
		private string m_Error;

		public WWW(string url)
		{
			m_Url = url;
			Fetch();
		}

		private WWW(string url, bool bundle)
		{
			m_Url = url;
			Fetch();
			if (m_Error == null)
			{
				m_Error = "asset bundles can't be loaded here: " + url;
				m_Bytes = null;
			}
		}

		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
		{
			return new WWW(url, true);
		}

		private void Fetch()
		{
			Uri uri;
			string webRoot = System.Environment.GetEnvironmentVariable("TALRORA_WEB_ROOT");
			if (m_Url != null && Uri.TryCreate(m_Url, UriKind.Absolute, out uri) && (uri.IsFile || (!string.IsNullOrEmpty(webRoot) && uri.Scheme.StartsWith("http"))))
			{
				try
				{
					m_Bytes = File.ReadAllBytes(uri.IsFile ? uri.LocalPath : Path.Combine(webRoot, uri.Host, uri.AbsolutePath.TrimStart('/')));
				}
				catch (Exception e)
				{
					m_Error = e is FileNotFoundException || e is DirectoryNotFoundException ? "404 Not Found" : e.Message;
				}
				return;
			}
			m_Error = NoNetworkError;
		}

		/// <summary>True while the web answers: TALRORA_WEB_ROOT names a folder that is there.</summary>
		internal static bool NetworkAvailable
		{
			get
			{
				string webRoot = System.Environment.GetEnvironmentVariable("TALRORA_WEB_ROOT");
				return !string.IsNullOrEmpty(webRoot) && Directory.Exists(webRoot);
			}
		}

		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
		public float uploadProgress { get { return m_Error == null ? 1f : 0f; } }
		public string error { get { return m_Error; } }
		public string text { get { return m_Bytes != null ? Encoding.UTF8.GetString(m_Bytes) : string.Empty; } }

		// Bundles are never read here: a bundle request has always failed with an error.
		public AssetBundle assetBundle
		{
			get { return null; }
		}

		public override bool keepWaiting
		{
			get { return !isDone; }
		}

		public void Dispose()
		{
			m_Bytes = null;
		}
	}

	public class AssetBundleRequest : AsyncOperation
	{
		internal Object loaded;

		public Object asset
		{
			get { return loaded; }
		}
	}

	// A bundle with nothing readable in it: assets load as null.
	public class AssetBundle : Object
	{
		public AssetBundleRequest LoadAssetAsync(string name)
		{
			Debug.LogWarning("AssetBundle: can't load '" + name + "': asset bundles can't be read here");
			AssetBundleRequest request = new AssetBundleRequest();
			request.Complete();
			return request;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			Object.Destroy(this);
		}
	}
}

namespace UnityEngine.Networking
{
	// Only a parameter type in the game (its asset loader goes through WWW); a request would fail at once.
	public class UnityWebRequest
	{
		public bool isError { get { return true; } }
		public long responseCode { get { return 0; } }
	}
}
