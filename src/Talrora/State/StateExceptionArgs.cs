using System;

namespace Talrora.State
{
	/// <summary>
	/// Raised by StateBranchingMonitor when the state could not be kept or reconciled (OnlineOnlyManager tracks it).
	/// </summary>
	public class StateExceptionArgs : EventArgs
	{
		public int ErrorCode { get; private set; }

		public string ErrorMessage { get; private set; }

		public StateExceptionArgs(int errorCode, string errorMessage)
		{
			ErrorCode = errorCode;
			ErrorMessage = errorMessage;
		}
	}
}
