// Stand-in for Unity's User Reporting SDK (Unity.Cloud.UserReporting): the report and its parts.
using System.Collections.Generic;

namespace Unity.Cloud.UserReporting
{
	public struct UserReportNamedValue
	{
		public UserReportNamedValue( string name, string value )
		{
			Name = name;
			Value = value;
		}

		public string Name { get; set; }
		public string Value { get; set; }
	}

	public struct UserReportAttachment
	{
		public UserReportAttachment( string name, string fileName, string contentType, byte[] data )
		{
			Name = name;
			FileName = fileName;
			ContentType = contentType;
			DataBase64 = System.Convert.ToBase64String( data ?? new byte[0] );
		}

		public string Name { get; set; }
		public string FileName { get; set; }
		public string ContentType { get; set; }
		public string DataBase64 { get; set; }
	}

	public struct UserReportScreenshot
	{
		public int Width { get; set; }
		public int Height { get; set; }
		public string DataBase64 { get; set; }
	}

	public class UserReportPreview
	{
		public string Summary { get; set; }
		public List<UserReportNamedValue> Dimensions { get; set; } = new List<UserReportNamedValue>();
	}

	public class UserReport : UserReportPreview
	{
		public List<UserReportAttachment> Attachments { get; set; } = new List<UserReportAttachment>();
		public List<UserReportNamedValue> Fields { get; set; } = new List<UserReportNamedValue>();
		public List<UserReportScreenshot> Screenshots { get; set; } = new List<UserReportScreenshot>();
	}
}
