using System;
using System.IO;
using gs;
using Talrora.UI.Errors;
using UnityEngine;

namespace Talrora.State
{
	/// <summary>
	/// Warns the player when the device runs out of room for the save: checks the free space of persistentDataPath
	/// when created and after each state update, and shows the small error banner when a state write fails for
	/// lack of space or the free space falls under LOW_STORAGE_BYTES. It lives as long as the API it watches.
	/// </summary>
	public class LowStorageMonitor : IDisposable
	{
		public const long LOW_STORAGE_BYTES = 10L * 1024 * 1024;
		const string LOW_STORAGE_STRING_ID = "error-low-storage";

		Client api;
		readonly Func<ErrorHandlingUI> errorUIProvider;
		ErrorHandlingUI errorUI;

		public LowStorageMonitor(Client api, Func<ErrorHandlingUI> errorUIProvider)
		{
			this.api = api;
			this.errorUIProvider = errorUIProvider;
			api.OnStateChange += OnStateChange;
			api.OnStateException += OnStateException;
			Check();
		}

		public bool IsLow { get; private set; }

		/// <summary>Free bytes on the drive that holds the save, or -1 when it can't be told.</summary>
		public static long AvailableBytes
		{
			get
			{
				try
				{
					return new DriveInfo(Path.GetFullPath(Application.persistentDataPath)).AvailableFreeSpace;
				}
				catch (Exception)
				{
					return -1;
				}
			}
		}

		void OnStateChange(object sender, EventArgs e)
		{
			Check();
		}

		void OnStateException(object sender, EventArgs e)
		{
			StateExceptionEventArgs stateException = e as StateExceptionEventArgs;
			if (stateException != null && stateException.Exception is IOException)
			{
				SetLow(true);
			}
		}

		void Check()
		{
			long available = AvailableBytes;
			SetLow(available >= 0 && available < LOW_STORAGE_BYTES);
		}

		void SetLow(bool low)
		{
			if (low == IsLow)
			{
				return;
			}
			IsLow = low;
			if (low)
			{
				if (errorUI == null && errorUIProvider != null)
				{
					errorUI = errorUIProvider();
				}
				if (errorUI != null)
				{
					errorUI.Reset();
					errorUI.Style = ErrorHandlingUI.StyleType.Small;
					errorUI.PrimaryText = LOW_STORAGE_STRING_ID;
					errorUI.Show();
				}
			}
			else if (errorUI != null)
			{
				errorUI.Hide();
			}
		}

		public void Dispose()
		{
			if (api != null)
			{
				api.OnStateChange -= OnStateChange;
				api.OnStateException -= OnStateException;
				api = null;
			}
		}
	}
}
