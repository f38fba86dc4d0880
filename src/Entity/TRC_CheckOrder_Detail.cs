using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Mirara.Utilities;
using Mirara.DataAccess.Attributes;
namespace Mirara.Entity
{
	/// <summary>
	///TRC_CheckOrder_Detail
	/// </summary>
	[Description("TRC_CheckOrder_Detail")]
	[PrimaryKey("ID")]
	public class TRC_CheckOrder_Detail : E9TrackEntity
	{
		/// <summary>
		/// ID
		/// </summary>
		[DisplayName("ID")]
		public int? ID {get;set;}
		/// <summary>
		/// CheckNo
		/// </summary>
		[DisplayName("CheckNo")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string CheckNo {get;set;}
		/// <summary>
		/// JCode
		/// </summary>
		[DisplayName("JCode")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string JCode {get;set;}
		/// <summary>
		/// JCode_New
		/// </summary>
		[DisplayName("JCode_New")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string JCode_New {get;set;}
		/// <summary>
		/// ParentJCode
		/// </summary>
		[DisplayName("ParentJCode")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string ParentJCode {get;set;}
		/// <summary>
		/// TaskNo
		/// </summary>
		[DisplayName("TaskNo")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string TaskNo {get;set;}
		/// <summary>
		/// Level
		/// </summary>
		[DisplayName("Level")]
		public int? Level {get;set;}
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
		/// FlagDelete
		/// </summary>
		[DisplayName("FlagDelete")]
		public int? FlagDelete {get;set;}
		/// <summary>
		/// BaseCount
		/// </summary>
		[DisplayName("BaseCount")]
		public int? BaseCount {get;set;}
		/// <summary>
		/// Status
		/// </summary>
		[DisplayName("Status")]
		public int? Status {get;set;}
		/// <summary>
		/// NewJCode
		/// </summary>
		[DisplayName("NewJCode")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string NewJCode {get;set;}
		/// <summary>
		/// AddBy takes the UserId, as in TRC_CheckOrder. AddOn and CheckNo are not set here.
		/// </summary>
		public override void Create()
		{
			this.AddBy=Mirara.Utilities.ManageProvider.Provider.Current().UserId;
			// New detail rows start not deleted, using the same int flag as the parent order.
			this.FlagDelete = 0;
		}
		public override void Modify(string KeyValue)
		{
			this.ID = Convert.ToInt32(KeyValue);
		}
	}
}
