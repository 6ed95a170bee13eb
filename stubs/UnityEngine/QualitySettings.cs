// Stand-in for UnityEngine.QualitySettings: the vertical sync and antialiasing chosen, kept (nothing renders).
namespace UnityEngine
{
	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
		public static int antiAliasing { get; set; }
	}
}
