/*
 * Row linking a MainProductId to a component ProductId with a Count and Level, keyed on ID; Create
 * stamps the time and user name and Modify parses the string key into ID.
 */
using System;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;

using Mirara.Utilities;



namespace Mirara.Entity
{
    ///<summary>
    ///Trc_Product_PackSet
    ///</summary>
    [Description("Trc_Product_PackSet")]
    [PrimaryKey("ID")]
    public class TRC_Product_PackSet : E9TrackEntity
    {
		/// <summary>
		/// Most properties here carry no DisplayName, unlike the sibling entities.
		/// </summary>
		public int? ID { set; get; }
		
		public int? MainProductId { set; get; }
		
		public int? ProductId { set; get; }
		
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string ProductNo { set; get; }
		
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string TypeNo { set; get; }
		
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string ProductName { set; get; }
		
		public int? Count { set; get; }
		
		public int? Level { set; get; }
		
		[DisplayName("创建人")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string AddBy { set; get; }
		
		[DisplayName("创建时间")]
		public DateTime? AddOn { set; get; }
		
		public override void Create()
		{
			this.AddOn = DateTime.Now;
			// The null-conditional leaves AddBy null when there is no current user, and this
			// entity records UserName where pack specifications record UserId.
			this.AddBy = ManageProvider.Provider.Current()?.UserName;
		}
		
		public override void Modify(string KeyValue)
		{
			this.ID = Convert.ToInt32(KeyValue);
		}
	}
}
