/*
 * Reusable seed template keyed on ID, describing a code's leading and trailing text, length,
 * character set, placeholder, encryption settings and pre- and post-appended text. Create sets
 * nothing and Modify only parses the key into ID.
 */
using System;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;




namespace Mirara.Entity
{
    ///<summary>
    ///Trc_SeedTemplate
    ///</summary>
    [Description("Trc_SeedTemplate")]
    [PrimaryKey("ID")]
    public class Trc_SeedTemplate : E9TrackEntity
    {
		[DisplayName("ID")]
		public int? ID { set; get; }
		
		[DisplayName("TemplateNo")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string TemplateNo { set; get; }
		
		[DisplayName("Leading")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Leading { set; get; }
		
		[DisplayName("Trailing")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Trailing { set; get; }
		
		/// <summary>
		/// Length is nullable here while SeedLength on sections is a plain int.
		/// </summary>
		[DisplayName("Length")]
		public int? Length { set; get; }
		
		/// <summary>
		/// CharSet and EncryptionCharset are plain strings with no format rules enforced in this
		/// class.
		/// </summary>
		[DisplayName("CharSet")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string CharSet { set; get; }
		
		[DisplayName("PlaceHolder")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string PlaceHolder { set; get; }
		
		[DisplayName("Encryption")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Encryption { set; get; }
		
		[DisplayName("EncryptionCharset")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string EncryptionCharset { set; get; }
		
		/// <summary>
		/// EncryLen matches the EncryLen property on TRC_Seed in name and type.
		/// </summary>
		[DisplayName("EncryLen")]
		public int? EncryLen { set; get; }
		
		[DisplayName("PreAppend")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string PreAppend { set; get; }
		
		[DisplayName("PostAppend")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string PostAppend { set; get; }
		
		[DisplayName("Remark")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Remark { set; get; }
		
		/// <summary>
		/// Neither AddOn nor EditOn is stamped by Create or Modify, so both stay as supplied.
		/// </summary>
		[DisplayName("AddOn")]
		public DateTime? AddOn { set; get; }
		
		[DisplayName("EditOn")]
		public DateTime? EditOn { set; get; }
		
		public override void Create()
		{
			
		}
		
		public override void Modify(string KeyValue)
		{
			// Convert.ToInt32 yields 0 for a null key and throws FormatException or
			// OverflowException for text that is not numeric or is outside the int range.
			this.ID = Convert.ToInt32(KeyValue);
		}
	}
}
