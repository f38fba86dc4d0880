/*
 * Pack specification row keyed on PackSpecNo rather than ID; Create stamps a zero Status with the
 * creating user and time, and Modify sets the key and the editing user and time, both read from
 * ManageProvider.
 */
using System;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;

using Mirara.Utilities;



namespace Mirara.Entity
{
    ///<summary>
    ///TRC_PackSpec
    ///</summary>
    [Description("TRC_PackSpec")]
    [PrimaryKey("PackSpecNo")]
    public class TRC_PackSpec : E9TrackEntity
    {
		
		/// <summary>
		/// ID is not the declared primary key here, so Modify does not assign it.
		/// </summary>
		[DisplayName("ID")]
		public int? ID { set; get; }
		
		[DisplayName("编号")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string PackSpecNo { set; get; }
		
		[DisplayName("级别数量")]
		public int? LevelCount { set; get; }
		
		[DisplayName("名称")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string PackSpecName { set; get; }
		
		[DisplayName("备注")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Remark { set; get; }
		
		[DisplayName("Status")]
		public int? Status { set; get; }
		
		[DisplayName("包装比例")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string PackageCascade { set; get; }
		
		[DisplayName("创建人")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string AddBy { set; get; }
		
		[DisplayName("创建时间")]
		public DateTime? AddOn { set; get; }
		
		[DisplayName("修改人")]
		[System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
		public string EditBy { set; get; }
		
		[DisplayName("修改时间")]
		public DateTime? EditOn { set; get; }
		
		[DisplayName("是否有效")]
		public int? FlagDelete { set; get; }
		
		[DisplayName("取消最大级别")]
		public int? LastIsPallet { set; get; }

		public override void Create()
		{
			// Status starts at 0 for every new pack specification regardless of any value the
			// caller set.
			this.Status = 0;
			// Current() is dereferenced without a null check, so a null result makes Create throw
			// NullReferenceException.
			this.AddBy = ManageProvider.Provider.Current().UserId;
			this.AddOn = DateTime.Now;

		}
		
		public override void Modify(string KeyValue)
		{
			// The key is kept as the raw string, so no numeric conversion can fail here, unlike
			// the ID-keyed entities.
			this.PackSpecNo = KeyValue;
			this.EditBy = ManageProvider.Provider.Current().UserId;
			this.EditOn = DateTime.Now;
		}
	}
}
