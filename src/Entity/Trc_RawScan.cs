/*
 * Raw scan record keyed on ID with a RawNo and creation fields; Create and Modify change nothing.
 */
using System;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;




namespace Mirara.Entity
{
    ///<summary>
    ///Trc_RawScan
    ///</summary>
    [Description("Trc_RawScan")]
    [PrimaryKey("ID")]
    public class Trc_RawScan : E9TrackEntity
    {
		[DisplayName("ID")]
		public int? ID { set; get; }
		
		[DisplayName("RawNo")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string RawNo { set; get; }
		
		[DisplayName("AddOn")]
		public DateTime? AddOn { set; get; }
		
		/// <summary>
		/// AddBy lacks the DisplayFormat attribute that RawNo carries.
		/// </summary>
		[DisplayName("AddBy")]
		public string AddBy { set; get; }
		
		public override void Create()
		{
			
		}
		
		/// <summary>
		/// KeyValue is ignored, so ID keeps the caller's value.
		/// </summary>
		public override void Modify(string KeyValue)
		{
		}
	}
}
