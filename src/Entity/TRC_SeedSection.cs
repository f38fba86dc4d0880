/*
 * Sub-range of a seed, linked by SeedID, with start and end codes, the seed position and length,
 * min and max values and an order. Create marks a new section enabled and valid and stamps the
 * creating user and time; Modify parses the key into ID and stamps the editor and time.
 */
using System;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;

using Mirara.Utilities;



namespace Mirara.Entity
{
    ///<summary>
    ///TRC_SeedSection
    ///</summary>
    [Description("TRC_SeedSection")]
    [PrimaryKey("ID")]
    public class TRC_SeedSection : E9TrackEntity
    {
		[DisplayName("ID")]
		public int? ID { set; get; }
		
		[DisplayName("种子ID")]
		public int? SeedID { set; get; }
		
		[DisplayName("起始码")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string StrJCode { set; get; }
		
		[DisplayName("结束码")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string EndJCode { set; get; }
		
		/// <summary>
		/// SeedPositionStr, SeedLength and OrderNum are non-nullable, so a row the caller never
		/// filled carries 0 for each.
		/// </summary>
		[DisplayName("种子起始")]
		public long SeedPositionStr { set; get; }
		
		[DisplayName("种子长度")]
		public int SeedLength { set; get; }
		
		[DisplayName("最大值")]
		public long? MaxSeed { set; get; }
		
		[DisplayName("最小值")]
		public long? MinSeed { set; get; }
		
		[DisplayName("前导")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Leading { set; get; }
		
		[DisplayName("后缀")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Trailing { set; get; }
		
		[DisplayName("排序")]
		public int OrderNum { set; get; }
		
		[DisplayName("是否有效")]
		public int? IsValid { set; get; }
		
		[DisplayName("是否在用")]
		public int? Enabled { set; get; }
		
		[DisplayName("创建时间")]
		public DateTime? AddOn { set; get; }
		
		[DisplayName("编辑时间")]
		public DateTime? EditOn { set; get; }
		
		[DisplayName("创建人")]
		public string AddBy { set; get; }
		
		[DisplayName("编辑人")]
		public string EditBy { set; get; }

		public override void Create()
		{
			// Both flags start at 1 whatever the caller passed in.
			this.Enabled = 1;
			this.IsValid = 1;
			this.AddOn = DateTime.Now;
			// Current() is used without a null check, so a null result makes Create throw.
			this.AddBy = ManageProvider.Provider.Current().UserId;
		}
		
		public override void Modify(string KeyValue)
		{
			// A non-integer key throws here, before EditBy and EditOn are set.
			this.ID = Convert.ToInt32(KeyValue);
			this.EditBy = ManageProvider.Provider.Current().UserId;
			this.EditOn = DateTime.Now;
		}
	}
}
