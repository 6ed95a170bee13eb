// Stand-in for UnityEngine.Time: fixed 1/60 s frames, advanced by the player loop.
namespace UnityEngine
{
	public static class Time
	{
		public const float FrameStep = 1f / 60f;

		public static float timeScale { get; set; } = 1f;
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }

		/// <summary>Advances every clock by one frame; the player loop calls it at the start of each frame.</summary>
		public static void AdvanceFrame()
		{
			frameCount++;
			deltaTime = FrameStep * timeScale;
			time += deltaTime;
			unscaledDeltaTime = FrameStep;
			unscaledTime += FrameStep;
			realtimeSinceStartup += FrameStep;
		}
	}
}
