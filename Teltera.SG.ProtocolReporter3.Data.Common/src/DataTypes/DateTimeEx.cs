using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Ionic.Zip;

namespace Teltera.SG.ProtocolReporter3.Data.Common.DataTypes
{
	/// <summary>
	/// Facilitates common DateTime ToString formatting and parsing
	/// </summary>
	public static class DateTimeEx
	{
		/// <summary>
		/// String format for date
		/// </summary>
		public const string PR3DateFormat = "yyyy-MMM-dd";

		/// <summary>
		/// String format for datetime
		/// </summary>
		public const string PR3DateTimeFormat = "yyyy-MMM-dd HH:mm:ss";
	}
}
