/*
 * Code-seed row keyed on ID holding a seed value, its maximum, leading and trailing text, length,
 * placeholder and encryption length. Create and Modify both blank out the literal "&nbsp;" in
 * Leading, Trailing and PlaceHolder; Modify also parses the key into ID and stamps EditOn.
 */
using System;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;




namespace Mirara.Entity
{
    ///<summary>
    ///TRC_Seed
    ///</summary>
    [Description("TRC_Seed")]
    [PrimaryKey("ID")]
    public class TRC_Seed : E9TrackEntity
    {
		[DisplayName("ID")]
		public int? ID { set; get; }
		
		[DisplayName("类型")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string CodeType { set; get; }
		
		[DisplayName("编码")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string BatchNo { set; get; }
		
		/// <summary>
		/// TypeNo shares its display name with BatchNo.
		/// </summary>
		[DisplayName("编码")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string TypeNo { set; get; }
		
		[DisplayName("级别")]
		public int? LevelNo { set; get; }
		
		/// <summary>
		/// Seed and MaxSeed are strings here, whereas the section entity stores its bounds as long.
		/// </summary>
		[DisplayName("种子")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Seed { set; get; }
		
		[DisplayName("最大值")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string MaxSeed { set; get; }
		
		[DisplayName("前导")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Leading { set; get; }
		
		[DisplayName("后缀")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Trailing { set; get; }
		
		[DisplayName("长度")]
		public int? Length { set; get; }
		
		[DisplayName("替换位")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string PlaceHolder { set; get; }
		
		
		/// <summary>
		/// Create does not set AddOn, so it keeps whatever the caller supplied.
		/// </summary>
		[DisplayName("创建时间")]
		public DateTime? AddOn { set; get; }
		
		
		[DisplayName("编辑时间")]
		public DateTime? EditOn { set; get; }
		
		[DisplayName("Times")]
		public int? Times { set; get; }
		
		[DisplayName("加密位")]
		public int? EncryLen { set; get; }
		
		[DisplayName("备注")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Remark { set; get; }

		/// <summary>
		/// SectionID has no attributes and is a string, not an int like the other identifiers.
		/// </summary>
		public string SectionID { get; set; }

		public override void Create()
		{
			// A grid cell that shows a blank posts back the literal "&nbsp;"; turning it into an
			// empty string keeps it out of stored codes.
			if (Trailing == "&nbsp;")
			{
				Trailing = string.Empty;
			}
			// Each field is checked separately, and the match is exact and case-sensitive, so text
			// like "a&nbsp;" is left as is.
			if (Leading == "&nbsp;")
			{
				Leading = string.Empty;
			}
			if (PlaceHolder == "&nbsp;")
			{
				PlaceHolder = string.Empty;
			}
		}
		
		public override void Modify(string KeyValue)
		{
			// Same exact-match cleanup as Create, so edited rows get the same treatment as new
			// ones.
			if (Trailing == "&nbsp;")
			{
				Trailing = string.Empty;
			}
			if (Leading == "&nbsp;")
			{
				Leading = string.Empty;
			}
			if (PlaceHolder == "&nbsp;")
			{
				PlaceHolder = string.Empty;
			}
			// Convert.ToInt32 gives 0 for a null key and throws on text that is not an integer,
			// after the cleanup above has already run.
			this.ID = Convert.ToInt32(KeyValue);
			this.EditOn = DateTime.Now;
		}

		
	}
}
