using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Mirara.Utilities;
using Mirara.DataAccess.Attributes;
namespace Mirara.Entity
{
	/// <summary>
	///Trc_ApplySN
	/// </summary>
	[Description("Trc_ApplySN")]
	[PrimaryKey("ApplyNo")]
	public class Trc_ApplySN : E9TrackEntity
	{
		/// <summary>
		/// ID
		/// </summary>
		[DisplayName("ID")]
		public int? ID {get;set;}
		/// <summary>
		/// ApplyNo
		/// </summary>
		[DisplayName("ApplyNo")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string ApplyNo {get;set;}
		/// <summary>
		/// TypeNo
		/// </summary>
		[DisplayName("TypeNo")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string TypeNo {get;set;}
		/// <summary>
		/// RCode
		/// </summary>
		[DisplayName("RCode")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string RCode {get;set;}
		/// <summary>
		/// QCount
		/// </summary>
		[DisplayName("QCount")]
		public int? QCount {get;set;}
		/// <summary>
		/// Status
		/// </summary>
		[DisplayName("Status")]
		public int? Status {get;set;}
		/// <summary>
		/// ApplyOn
		/// </summary>
		[DisplayName("ApplyOn")]
		public DateTime? ApplyOn {get;set;}
		/// <summary>
		/// ApplyBy
		/// </summary>
		[DisplayName("ApplyBy")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string ApplyBy {get;set;}
		/// <summary>
		/// ApprovedBy
		/// </summary>
		[DisplayName("ApprovedBy")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string ApprovedBy {get;set;}
		/// <summary>
		/// ApprovedOn
		/// </summary>
		[DisplayName("ApprovedOn")]
		public DateTime? ApprovedOn {get;set;}
		/// <summary>
		/// RCount
		/// </summary>
		[DisplayName("RCount")]
		public int? RCount {get;set;}
		/// <summary>
		/// ReturnOn
		/// </summary>
		[DisplayName("ReturnOn")]
		public DateTime? ReturnOn {get;set;}
		/// <summary>
		/// SN1
		/// </summary>
		[DisplayName("SN1")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string SN1 {get;set;}
		/// <summary>
		/// SN2
		/// </summary>
		[DisplayName("SN2")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string SN2 {get;set;}
		/// <summary>
		/// AddBy
		/// </summary>
		[DisplayName("AddBy")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string AddBy {get;set;}
		/// <summary>
		/// AddOn
		/// </summary>
		[DisplayName("AddOn")]
		public DateTime? AddOn {get;set;}
		/// <summary>
		/// EditBy
		/// </summary>
		[DisplayName("EditBy")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string EditBy {get;set;}
		/// <summary>
		/// EditOn
		/// </summary>
		[DisplayName("EditOn")]
		public DateTime? EditOn {get;set;}
		/// <summary>
		/// 申请标识
		/// </summary>
		[DisplayName("申请标识")]
		public string ApplyToken{ get; set; }
		/// <summary>
		/// Create builds the request key from the clock and stamps the applicant and creator as the
		/// current user. It calls ManageProvider twice, and a failure there stops the object from
		/// being created.
		/// </summary>
		public override void Create()
		{
			// The key is "APP" plus a 15-digit timestamp in yyMMddHHmmssfff format. For example,
			// 3.5 seconds after 14:30 on 1 Feb 2024 gives APP240201143003500. Two requests made in
			// the same millisecond get the same key, and the two-digit year repeats every century.
			this.ApplyNo = "APP" + DateTime.Now.ToString("yyMMddHHmmssfff");
			// DateTime.Now is read separately for ApplyOn and for AddOn, so the two values can
			// differ by a tick. The key's timestamp is also read separately.
			this.ApplyOn=DateTime.Now;
			this.ApplyBy=Mirara.Utilities.ManageProvider.Provider.Current().UserName;
			this.AddOn=DateTime.Now;
			this.AddBy=Mirara.Utilities.ManageProvider.Provider.Current().UserName;
		}
		/// <summary>
		/// Only the key is set. EditBy and EditOn are not stamped here, so the caller must fill
		/// them on an update.
		/// </summary>
		public override void Modify(string KeyValue)
		{
			this.ApplyNo=KeyValue;
		}
	}
}
