namespace Talrora.UI
{
	/// <summary>
	/// Blocks the world input while a modal overlay (a CRM popup) is up: nested Enable/Disable calls are counted and
	/// the input manager is turned off until the last one is released.
	/// </summary>
	public static class InputBlockerPanel
	{
		private static int blockCount;

		public static bool IsBlocking { get { return blockCount > 0; } }

		public static void Enable()
		{
			blockCount++;
			Apply();
		}

		public static void Disable()
		{
			if (blockCount > 0)
			{
				blockCount--;
			}
			Apply();
		}

		private static void Apply()
		{
			if (Core.InputManager.Instance != null)
			{
				Core.InputManager.Instance.Enabled = blockCount == 0;
			}
		}
	}
}
