// Stand-in for UnityEngine.QualitySettings: nothing renders here, so the chosen values are only kept.
namespace UnityEngine
{
	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
		public static int antiAliasing { get; set; }
	}
}
