/*
 * Row model for TRC_Line_Product keyed on ID, pairing a LineNo with a ProductID and TypeNo plus
 * add and delete markers; Create leaves everything as the caller set it and Modify only fills the
 * key.
 */
using System;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;




namespace Mirara.Entity
{
    ///<summary>
    ///TRC_Line_Product
    ///</summary>
    [Description("TRC_Line_Product")]
    [PrimaryKey("ID")]
    public class TRC_Line_Product : E9TrackEntity
    {
		[DisplayName("ID")]
		public int? ID { set; get; }
		
		[DisplayName("[LineNo]")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string LineNo { set; get; }
		
		[DisplayName("ProductID")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public int? ProductID { set; get; }
		
		[DisplayName("TypeNo")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string TypeNo { set; get; }
		
		[DisplayName("AddBy")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string AddBy { set; get; }
		
		[DisplayName("AddOn")]
		public DateTime? AddOn { set; get; }
		
		[DisplayName("FlagDelete")]
		public int? FlagDelete { set; get; }

		public override void Create()
		{
			
		}
		
		/// <summary>
		/// Convert.ToInt32 turns a null key into 0 and throws FormatException or OverflowException
		/// for text that is not a 32-bit integer.
		/// </summary>
		public override void Modify(string KeyValue)
		{
			this.ID = Convert.ToInt32(KeyValue);
		}
	}
}
