// Stand-in for Unity's User Reporting SDK client (Unity.Cloud.UserReporting.Client): no server here,
// so a sent report is written as JSON into persistentDataPath/UserReports. Answers arrive on Update.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.Json;

namespace Unity.Cloud.UserReporting.Client
{
	public class UserReportingClient
	{
		private readonly List<UserReportScreenshot> m_screenshots = new List<UserReportScreenshot>();
		private readonly Queue<Action> m_pending = new Queue<Action>();

		public bool IsSelfReporting { get; set; }
		public bool SendEventsToAnalytics { get; set; }

		public void ClearScreenshots()
		{
			m_screenshots.Clear();
		}

		public void CreateUserReport( Action<UserReport> callback )
		{
			// This stub hands back an empty report, without the screenshots and device data that
			// the SDK's client adds.
			m_pending.Enqueue( () => callback( new UserReport() ) );
		}

		public void TakeScreenshot( int maximumWidth, int maximumHeight, Action<UserReportScreenshot> callback )
		{
			// The SDK captures the screen; this stub makes a blank PNG of exactly the maximum size
			// instead.
			var screenshot = new UserReportScreenshot
			{
				Width = maximumWidth,
				Height = maximumHeight,
				DataBase64 = Convert.ToBase64String( BlankPng( maximumWidth, maximumHeight ) ),
			};
			m_screenshots.Add( screenshot );
			m_pending.Enqueue( () => callback( screenshot ) );
		}

		public void SendUserReport( UserReport report, Action<float, float> progressCallback, Action<bool, UserReport> callback )
		{
			m_pending.Enqueue( () =>
			{
				string dir = Path.Combine( UnityEngine.Application.persistentDataPath, "UserReports" );
				Directory.CreateDirectory( dir );
				string file = Path.Combine( dir, "report_" + ( Directory.GetFiles( dir ).Length + 1 ) + ".json" );
				File.WriteAllText( file, JsonSerializer.Serialize( report, new JsonSerializerOptions { WriteIndented = true } ) );
				UnityEngine.Debug.Log( "user report sent: " + file );
				progressCallback?.Invoke( 1f, 1f );
				callback?.Invoke( true, report );
			} );
		}

		public void Update()
		{
			int count = m_pending.Count;
			for ( int i = 0; i < count; i++ )
				m_pending.Dequeue()();
		}

		private static byte[] BlankPng( int width, int height )
		{
			width = Math.Max( 1, width );
			height = Math.Max( 1, height );
			var raw = new byte[( width * 4 + 1 ) * height];
			var png = new MemoryStream();
			png.Write( new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 } );
			var ihdr = new byte[13];
			WriteInt( ihdr, 0, width );
			WriteInt( ihdr, 4, height );
			ihdr[8] = 8;
			ihdr[9] = 6;
			WriteChunk( png, "IHDR", ihdr );
			var idat = new MemoryStream();
			using ( var z = new ZLibStream( idat, CompressionLevel.Optimal, true ) )
				z.Write( raw );
			WriteChunk( png, "IDAT", idat.ToArray() );
			WriteChunk( png, "IEND", new byte[0] );
			return png.ToArray();
		}

		private static void WriteChunk( Stream s, string type, byte[] data )
		{
			var head = new byte[8];
			WriteInt( head, 0, data.Length );
			for ( int i = 0; i < 4; i++ )
				head[4 + i] = (byte)type[i];
			s.Write( head );
			s.Write( data );
			uint crc = 0xFFFFFFFF;
			for ( int i = 4; i < 8 + data.Length; i++ )
			{
				crc ^= i < 8 ? head[i] : data[i - 8];
				for ( int k = 0; k < 8; k++ )
					crc = ( crc & 1 ) != 0 ? 0xEDB88320 ^ ( crc >> 1 ) : crc >> 1;
			}
			var tail = new byte[4];
			WriteInt( tail, 0, (int)~crc );
			s.Write( tail );
		}

		private static void WriteInt( byte[] b, int at, int v )
		{
			b[at] = (byte)( v >> 24 );
			b[at + 1] = (byte)( v >> 16 );
			b[at + 2] = (byte)( v >> 8 );
			b[at + 3] = (byte)v;
		}
	}
}
