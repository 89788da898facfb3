using UnityEngine;

namespace Talrora.Managers
{
	/// <summary>
	/// Measures the frame rate each frame while enabled: the lowest, highest and average frames per second since
	/// it was last enabled (sent with the game stats at level up).
	/// </summary>
	public static class FPSTracker
	{
		private static bool enabled;
		private static int frameCount;
		private static float totalTime;

		public static float MinFps { get; private set; }
		public static float MaxFps { get; private set; }
		public static float AvgFps { get { return totalTime > 0f ? frameCount / totalTime : 0f; } }

		public static void Enable(bool enable)
		{
			if (enable == enabled)
			{
				return;
			}

			enabled = enable;
			if (enable)
			{
				frameCount = 0;
				totalTime = 0f;
				MinFps = 0f;
				MaxFps = 0f;
				MonoBehaviourProxy.Instance.LateUpdateEvent += OnLateUpdate;
			}
			else
			{
				MonoBehaviourProxy.Instance.LateUpdateEvent -= OnLateUpdate;
			}
		}

		private static void OnLateUpdate()
		{
			float frameTime = Time.unscaledDeltaTime;
			if (frameTime <= 0f)
			{
				return;
			}

			float fps = 1f / frameTime;
			MinFps = frameCount == 0 ? fps : Mathf.Min(MinFps, fps);
			MaxFps = Mathf.Max(MaxFps, fps);
			frameCount++;
			totalTime += frameTime;
		}
	}
}
