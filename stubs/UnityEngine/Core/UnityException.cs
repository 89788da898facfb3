// Stand-in for Unity's engine API (UnityEngine): UnityException, the exception the engine and the game's
// own state checks throw with a message.
using System;

namespace UnityEngine
{
	public class UnityException : Exception
	{
		public UnityException(string message) : base(message)
		{
		}
	}
}
