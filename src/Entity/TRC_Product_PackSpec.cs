/*
 * Row assigning a PackRoleNo to a ProductID and TypeNo, keyed on ID; Create sets nothing and
 * Modify fills ID from the key.
 */
using System;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;




namespace Mirara.Entity
{
    ///<summary>
    ///TRC_Product_PackSpec
    ///</summary>
    [Description("TRC_Product_PackSpec")]
    [PrimaryKey("ID")]
    public class TRC_Product_PackSpec : E9TrackEntity
    {
		[DisplayName("ID")]
		public int? ID { set; get; }
		
		[DisplayName("ProductID")]
		public int? ProductID { set; get; }
		
		[DisplayName("PackRoleNo")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string PackRoleNo { set; get; }
		
		[DisplayName("FlagDelete")]
		public int? FlagDelete { set; get; }
		
		[DisplayName("TypeNo")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string TypeNo { set; get; }
		
		/// <summary>
		/// AddBy lacks the DisplayFormat attribute that the other string properties here carry.
		/// </summary>
		[DisplayName("AddBy")]
		public string AddBy { set; get; }
		
		[DisplayName("AddOn")]
		public DateTime? AddOn { set; get; }
		
		public override void Create()
		{
			
		}
		
		/// <summary>
		/// Convert.ToInt32 maps a null key to 0 and throws on non-integer text.
		/// </summary>
		public override void Modify(string KeyValue)
		{
			this.ID = Convert.ToInt32(KeyValue);
		}
	}
}
