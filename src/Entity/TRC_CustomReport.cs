/*
 * Entity for TRC_CustomReport rows keyed by ID. It holds Name, Code, Version, Source, SourceType,
 * SourceWhere, an Addon time, AddBy and Remark. Create leaves these fields as the caller set them,
 * so Addon and AddBy are not filled automatically. Modify parses the string key into the integer
 * ID.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Mirara.Utilities;
using Mirara.DataAccess.Attributes;
namespace Mirara.Entity
{
	/// <summary>
	///TRC_CustomReport
	/// </summary>
	[Description("TRC_CustomReport")]
	[PrimaryKey("ID")]
	public class TRC_CustomReport : E9TrackEntity
	{
		/// <summary>
		/// ID
		/// </summary>
		[DisplayName("ID")]
		public int? ID {get;set;}
		/// <summary>
		/// Name
		/// </summary>
		[DisplayName("Name")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Name {get;set;}
		/// <summary>
		/// Code
		/// </summary>
		[DisplayName("Code")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Code {get;set;}
		/// <summary>
		/// Version
		/// </summary>
		[DisplayName("Version")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Version {get;set;}
		/// <summary>
		/// Source
		/// </summary>
		[DisplayName("Source")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Source {get;set;}
		/// <summary>
		/// SourceType
		/// </summary>
		[DisplayName("SourceType")]
		public int? SourceType {get;set;}
		/// <summary>
		/// SourceWhere
		/// </summary>
		[DisplayName("SourceWhere")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string SourceWhere {get;set;}
		/// <summary>
		/// Addon
		/// </summary>
		[DisplayName("Addon")]
		public DateTime? Addon {get;set;}
		/// <summary>
		/// AddBy
		/// </summary>
		[DisplayName("AddBy")]
		public string AddBy {get;set;}
		/// <summary>
		/// Remark
		/// </summary>
		[DisplayName("Remark")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Remark {get;set;}
		/// <summary>
		/// Sets no defaults: ID, Addon and AddBy stay null unless the caller assigns them.
		/// </summary>
		public override void Create()
		{
		}
		public override void Modify(string KeyValue)
		{
			// Convert.ToInt32 turns "17" into 17 and null into 0. It throws FormatException for
			// text such as "abc" and OverflowException for values beyond the Int32 range.
			this.ID= Convert.ToInt32(KeyValue);
		}
	}
}
