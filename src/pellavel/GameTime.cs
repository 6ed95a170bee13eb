/*
 * Reads Unity's clocks: real time since startup and scaled game time, both widened to double, plus
 * the scaled and unscaled frame deltas.
 */
using UnityEngine;

namespace pellavel
{
	public static class GameTime
	{
		public static double realTime { get { return Time.realtimeSinceStartup; } }

		public static double gameTime { get { return Time.time; } }

		public static float gameDeltaTime { get { return Time.deltaTime; } }

		public static float realDeltaTime { get { return Time.unscaledDeltaTime; } }
	}
}
