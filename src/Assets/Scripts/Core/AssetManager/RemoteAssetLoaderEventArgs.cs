/*
 * Immutable event arguments that carry a loader's string payload together with an error code and
 * message, all set in the constructor.
 */
using System;

namespace Core.AssetManager
{
	public sealed class RemoteAssetLoaderEventArgs : EventArgs
	{
		private string data;
		private string errorMessage;
		private int errorCode;

		public RemoteAssetLoaderEventArgs(string data, int errorCode, string errorMessage)
		{
			this.data = data;
			this.errorCode = errorCode;
			this.errorMessage = errorMessage;
		}

		public string Data
		{
			get { return this.data; }
		}

		public string ErrorMessage
		{
			get { return this.errorMessage; }
		}

		public int ErrorCode
		{
			get { return this.errorCode; }
		}
	}
}
