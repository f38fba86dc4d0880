using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Mirara.Utilities;
using Mirara.DataAccess.Attributes;
namespace Mirara.Entity
{
	/// <summary>
	///Trc_Agent
	/// </summary>
	[Description("Trc_Agent")]
	[PrimaryKey("AgnetNo")]
	public class Trc_Agent : E9TrackEntity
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
		public string AgnetNo {get;set;}
		/// <summary>
		/// EntityNo
		/// </summary>
		[DisplayName("EntityNo")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string EntityNo {get;set;}
		/// <summary>
		/// 名称
		/// </summary>
		[DisplayName("名称")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Name {get;set;}
		/// <summary>
		/// 类型
		/// </summary>
		[DisplayName("类型")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string AgentType {get;set;}
		/// <summary>
		/// RegionNo
		/// </summary>
		[DisplayName("RegionNo")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string RegionNo {get;set;}
		/// <summary>
		/// Memo
		/// </summary>
		[DisplayName("Memo")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Memo {get;set;}
		/// <summary>
		/// 联系方式
		/// </summary>
		[DisplayName("联系方式")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Contact {get;set;}
		/// <summary>
		/// 手机
		/// </summary>
		[DisplayName("手机")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Phone {get;set;}
		/// <summary>
		/// 电话
		/// </summary>
		[DisplayName("电话")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string CellPhone {get;set;}
		/// <summary>
		/// 邮箱
		/// </summary>
		[DisplayName("邮箱")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Email {get;set;}
		/// <summary>
		/// 地址
		/// </summary>
		[DisplayName("地址")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string PostAddress {get;set;}
		/// <summary>
		/// 邮编
		/// </summary>
		[DisplayName("邮编")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string PostCode {get;set;}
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
		/// 编辑时间
		/// </summary>
		[DisplayName("编辑时间")]
		public DateTime? EditOn {get;set;}
		/// <summary>
		/// 编辑人
		/// </summary>
		[DisplayName("编辑人")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string EditBy {get;set;}
		/// <summary>
		/// 是否删除
		/// </summary>
		[DisplayName("是否删除")]
		public bool? DeletFlag {get;set;}
		/// <summary>
		/// 描述
		/// </summary>
		[DisplayName("描述")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Description {get;set;}
		/// <summary>
		/// 删除时间
		/// </summary>
		[DisplayName("删除时间")]
		public DateTime? DeleteOn {get;set;}
		/// <summary>
		/// 删除人
		/// </summary>
		[DisplayName("删除人")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string DeleteBy {get;set;}
		/// <summary>
		/// E5
		/// </summary>
		[DisplayName("E5")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string E5 {get;set;}
		/// <summary>
		/// E4
		/// </summary>
		[DisplayName("E4")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string E4 {get;set;}
		/// <summary>
		/// E3
		/// </summary>
		[DisplayName("E3")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string E3 {get;set;}
		/// <summary>
		/// E2
		/// </summary>
		[DisplayName("E2")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string E2 {get;set;}
		/// <summary>
		/// E1
		/// </summary>
		[DisplayName("E1")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string E1 {get;set;}
		/// <summary>
		/// 备注
		/// </summary>
		[DisplayName("备注")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Remark {get;set;}
		/// <summary>
		/// 省
		/// </summary>
		[DisplayName("省")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Province {get;set;}
		/// <summary>
		/// 市
		/// </summary>
		[DisplayName("市")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string City {get;set;}
		
		/// <summary>
		/// 县
		/// </summary>
		[DisplayName("县")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string County {get;set;}
		/// <summary>
		/// Create fills only the key. ID, the audit fields and the delete flag stay null unless the
		/// caller or the data layer sets them.
		/// </summary>
		public override void Create()
		{
			// AgnetNo is the primary key named in the class attribute, so a new agent takes a
			// fresh GUID string from CommonHelper. The GUID format comes from CommonHelper, not
			// from this class.
			this.AgnetNo=CommonHelper.GetGuid;
		}
		/// <summary>
		/// The key value passed in is written to AgnetNo as given. Nothing is checked, so a null or
		/// empty value here becomes the key the update targets.
		/// </summary>
		public override void Modify(string KeyValue)
		{
			// The spelling AgnetNo has to match the PrimaryKey attribute. If the property is
			// renamed, the attribute string must change with it.
			this.AgnetNo=KeyValue;
		}
	}
}
