using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Mirara.Utilities;
using Mirara.DataAccess.Attributes;
namespace Mirara.Entity
{
	/// <summary>
	///TRC_CheckOrder
	/// </summary>
	[Description("TRC_CheckOrder")]
	[PrimaryKey("CheckNo")]
	public class TRC_CheckOrder : E9TrackEntity
	{
		/// <summary>
		/// ID
		/// </summary>
		[DisplayName("ID")]
		public int? ID {get;set;}
		/// <summary>
		/// 编号
		/// </summary>
		[DisplayName("编号")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string CheckNo {get;set;}
		/// <summary>
		/// 取检人
		/// </summary>
		[DisplayName("取检人")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string CheckBy {get;set;}
		/// <summary>
		/// 任务号
		/// </summary>
		[DisplayName("任务号")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string TaskNo {get;set;}
		/// <summary>
		/// 状态
		/// </summary>
		[DisplayName("状态")]
		public int? Status {get;set;}
		/// <summary>
		/// 取检时间
		/// </summary>
		[DisplayName("取检时间")]
		public DateTime? CheckOn {get;set;}
		/// <summary>
		/// ReturnOn
		/// </summary>
		[DisplayName("ReturnOn")]
		public DateTime? ReturnOn {get;set;}
		/// <summary>
		/// ReturnBy
		/// </summary>
		[DisplayName("ReturnBy")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string ReturnBy {get;set;}
		/// <summary>
		/// 取检数量(箱)
		/// </summary>
		[DisplayName("取检数量(箱)")]
		public int? CheckCount {get;set;}
		/// <summary>
		/// 备注
		/// </summary>
		[DisplayName("备注")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Remark {get;set;}
		/// <summary>
		/// 创建人
		/// </summary>
		[DisplayName("创建人")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string AddBy {get;set;}
		/// <summary>
		/// 创建时间
		/// </summary>
		[DisplayName("创建时间")]
		public DateTime? AddOn {get;set;}
		/// <summary>
		/// 编辑人
		/// </summary>
		[DisplayName("编辑人")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string EditBy {get;set;}
		/// <summary>
		/// 编辑时间
		/// </summary>
		[DisplayName("编辑时间")]
		public DateTime? EditOn {get;set;}
		/// <summary>
		/// 是否删除
		/// </summary>
		[DisplayName("是否删除")]
		public int? FlagDelete {get;set;}
		/// <summary>
		/// 取检数量(盒)
		/// </summary>
		[DisplayName("取检数量(盒)")]
		public int? BaseCount {get;set;}
		/// <summary>
		/// 来源单号
		/// </summary>
		[DisplayName("来源单号")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string SourceNo { get; set; }
		/// <summary>
		/// 取检类型
		/// </summary>
		[DisplayName("取检类型")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string CheckType { get; set; }

        /// <summary>
        /// CheckDetil has no DisplayName, so it shows under its property name wherever the labels
        /// are read from DisplayName.
        /// </summary>
        public string CheckDetil { get; set; }
		/// <summary>
		/// Create leaves CheckNo unset, so the caller has to supply the key. CheckBy takes the
		/// Account while AddBy takes the UserId, so the two fields hold different identifiers.
		/// </summary>
		public override void Create()
		{
            this.CheckBy = ManageProvider.Provider.Current().Account;
            this.AddBy = ManageProvider.Provider.Current().UserId;
			// A CheckOn value the caller already supplied is kept. Only a missing one falls back
			// to the current time.
			if(!this.CheckOn.HasValue)
			{
				this.CheckOn = DateTime.Now;
			}
			// FlagDelete is an int? here, unlike the bool? delete flags in other records. 0 is the
			// starting value.
			this.FlagDelete = 0;
            // Every new check order starts at status 0, and any status the caller passed in is
            // overwritten.
            this.Status = 0;
		}
		/// <summary>
		/// The parameter is named CheckNo but is not assigned, so the key must already be on the
		/// object. Only EditOn is stamped, and EditBy stays as the caller left it.
		/// </summary>
		public override void Modify(string CheckNo)
		{
			this.EditOn=DateTime.Now;
		}
	}
}
