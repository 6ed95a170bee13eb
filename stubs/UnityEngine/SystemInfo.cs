// Stand-in for UnityEngine.SystemInfo: the machine as .NET sees it; no graphics device runs headless (Unity's "Null" device).
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public enum DeviceType
	{
		Unknown = 0,
		Handheld = 1,
		Console = 2,
		Desktop = 3
	}

	public enum OperatingSystemFamily
	{
		Other = 0,
		MacOSX = 1,
		Windows = 2,
		Linux = 3
	}

	public static class SystemInfo
	{
		public static string deviceModel => Environment.MachineName;
		/// <summary>
		/// This is always Desktop, even on a machine where Unity would report Handheld or Console.
		/// </summary>
		public static DeviceType deviceType => DeviceType.Desktop;

		public static string deviceUniqueIdentifier
		{
			get
			{
				string id = File.Exists( "/etc/machine-id" ) ? File.ReadAllText( "/etc/machine-id" ).Trim() : Environment.MachineName;
				return Convert.ToHexString( SHA1.HashData( Encoding.UTF8.GetBytes( id ) ) ).ToLowerInvariant();
			}
		}

		public static int graphicsDeviceID => 0;
		public static string graphicsDeviceName => "Null Device";
		public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
		public static string graphicsDeviceVendor => "Unity Technologies";
		public static int graphicsDeviceVendorID => 0;
		public static string graphicsDeviceVersion => "NULL 1.0 [1.0]";
		public static int graphicsShaderLevel => 50;
		public static int graphicsMemorySize => 0;

		public static string operatingSystem => RuntimeInformation.OSDescription;

		public static OperatingSystemFamily operatingSystemFamily =>
			OperatingSystem.IsWindows() ? OperatingSystemFamily.Windows :
			OperatingSystem.IsMacOS() ? OperatingSystemFamily.MacOSX :
			OperatingSystem.IsLinux() ? OperatingSystemFamily.Linux : OperatingSystemFamily.Other;

		public static string processorType => RuntimeInformation.ProcessArchitecture + " x" + Environment.ProcessorCount;
		/// <summary>MHz from /proc/cpuinfo where there is one, else 0 (unknown).</summary>
		public static int processorFrequency
		{
			get
			{
				string line = File.Exists( "/proc/cpuinfo" ) ? Array.Find( File.ReadAllLines( "/proc/cpuinfo" ), l => l.StartsWith( "cpu MHz" ) ) : null;
				return line != null && double.TryParse( line.Substring( line.IndexOf( ':' ) + 1 ), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double mhz ) ? (int)mhz : 0;
			}
		}
		/// <summary>
		/// This is the number of MB the .NET GC may use, which a container limit or a GC heap hard
		/// limit can set below the machine's physical RAM that Unity reports. For example, 8 GiB
		/// available gives 8192.
		/// </summary>
		public static int systemMemorySize => (int)( GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / ( 1024 * 1024 ) );
	}
}

namespace UnityEngine.Rendering
{
	public enum GraphicsDeviceType
	{
		OpenGLES2 = 8,
		Direct3D11 = 2,
		Null = 4,
		OpenGLCore = 17,
		Vulkan = 21
	}
}
