// Stand-in for UnityEngine.Screen, Resolution and FullScreenMode: a fixed list of display modes; the chosen one is kept.
namespace UnityEngine
{
	public enum FullScreenMode
	{
		ExclusiveFullScreen = 0,
		FullScreenWindow = 1,
		MaximizedWindow = 2,
		Windowed = 3
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }

		public override string ToString()
		{
			return width + " x " + height + " @ " + refreshRate + "Hz";
		}
	}

	public static class Screen
	{
		private static readonly Resolution[] s_resolutions =
		{
			new Resolution { width = 1280, height = 720, refreshRate = 60 },
			new Resolution { width = 1600, height = 900, refreshRate = 60 },
			new Resolution { width = 1920, height = 1080, refreshRate = 60 }
		};

		public static Resolution[] resolutions => (Resolution[])s_resolutions.Clone();
		public static Resolution currentResolution { get; private set; } = s_resolutions[ s_resolutions.Length - 1 ];
		public static int width => currentResolution.width;
		public static int height => currentResolution.height;
		public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

		public static bool fullScreen
		{
			get { return fullScreenMode != FullScreenMode.Windowed; }
			set { fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
		}

		public static void SetResolution( int width, int height, FullScreenMode fullscreenMode )
		{
			// The new size takes effect at once and replaces currentResolution, whereas Unity
			// applies it at the end of the frame and reports the desktop resolution as
			// currentResolution in a window.
			currentResolution = new Resolution { width = width, height = height, refreshRate = currentResolution.refreshRate };
			fullScreenMode = fullscreenMode;
		}

		public static void SetResolution( int width, int height, bool fullscreen )
		{
			SetResolution( width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed );
		}
	}
}
