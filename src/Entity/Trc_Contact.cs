using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Mirara.Utilities;
using Mirara.DataAccess.Attributes;
namespace Mirara.Entity
{
	/// <summary>
	///Trc_Contact
	/// </summary>
	[Description("Trc_Contact")]
	[PrimaryKey("ContactNo")]
	public class Trc_Contact : E9TrackEntity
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
		public string ContactNo {get;set;}
		/// <summary>
		/// 简称
		/// </summary>
		[DisplayName("简称")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string ContactName {get;set;}
		/// <summary>
		/// 名称
		/// </summary>
		[DisplayName("名称")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string FullName {get;set;}
		/// <summary>
		/// 分类
		/// </summary>
		[DisplayName("分类")]
		public int? Category {get;set;}
		/// <summary>
		/// GLN
		/// </summary>
		[DisplayName("GLN")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string GLN {get;set;}
		/// <summary>
		/// 国家
		/// </summary>
		[DisplayName("国家")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Add_Country {get;set;}
		/// <summary>
		/// 州
		/// </summary>
		[DisplayName("州")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Add_State {get;set;}
		/// <summary>
		/// 城市
		/// </summary>
		[DisplayName("城市")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Add_City {get;set;}
		/// <summary>
		/// 街道
		/// </summary>
		[DisplayName("街道")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Add_Street {get;set;}
		/// <summary>
		/// 街道2
		/// </summary>
		[DisplayName("街道2")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Add_Street2 {get;set;}
		/// <summary>
		/// 邮编
		/// </summary>
		[DisplayName("邮编")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Add_PostCode {get;set;}
		/// <summary>
		/// 联系人
		/// </summary>
		[DisplayName("联系人")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Con_Name {get;set;}
		/// <summary>
		/// 电话
		/// </summary>
		[DisplayName("电话")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Con_Phone {get;set;}
		/// <summary>
		/// 有效
		/// </summary>
		[DisplayName("有效")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Con_EMail {get;set;}
		/// <summary>
		/// 创建时间
		/// </summary>
		[DisplayName("创建时间")]
		public DateTime? AddOn {get;set;}
		/// <summary>
		/// 创建人
		/// </summary>
		[DisplayName("创建人")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string AddBy {get;set;}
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
		/// 是否有效
		/// </summary>
		[DisplayName("是否有效")]
		public bool? IsDeleted {get;set;}
		/// <summary>
		/// SGLN
		/// </summary>
		[DisplayName("SGLN")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string SGLN{ get; set; }
		/// <summary>
		/// 授权编号
		/// </summary>
		[DisplayName("授权编号")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string License{ get; set; }
		/// <summary>
		/// Create sets neither the key nor any audit field. ContactNo must come from the caller
		/// before inserting.
		/// </summary>
		public override void Create()
		{
		}
		/// <summary>
		/// Only ContactNo is set. EditOn and EditBy are left for the caller to fill.
		/// </summary>
		public override void Modify(string KeyValue)
		{
			// ContactNo is the PrimaryKey column, and the value is copied without any check.
			this.ContactNo=KeyValue;
		}
	}
}
