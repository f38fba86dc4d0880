/*
 * Entity for Trc_ApplySN_Log rows keyed by ID. Each row holds an ApplyNo, an Action string, an
 * integer Status, a Msg, an AddOn time and OperateBy. Create and Modify set nothing, so the caller
 * must fill every field, including the time.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Mirara.Utilities;
using Mirara.DataAccess.Attributes;
namespace Mirara.Entity
{
	/// <summary>
	///Trc_ApplySN_Log
	/// </summary>
	[Description("Trc_ApplySN_Log")]
	[PrimaryKey("ID")]
	public class Trc_ApplySN_Log : E9TrackEntity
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
		///<summary>
		/// Action
		/// </summary>
		[DisplayName("Action")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Action {get;set;}
		/// <summary>
		/// Status
		/// </summary>
		[DisplayName("Status")]
		public int? Status {get;set;}
		/// <summary>
		/// Msg
		/// </summary>
		[DisplayName("Msg")]
		[DisplayFormat(ConvertEmptyStringToNull = false)]
		public string Msg {get;set;}
		/// <summary>
		/// AddOn
		/// </summary>
		[DisplayName("AddOn")]
		public DateTime? AddOn {get;set;}
        /// <summary>
        /// Unlike the other strings here, OperateBy has no DisplayFormat attribute, so
        /// ConvertEmptyStringToNull keeps its default of true for it.
        /// </summary>
        [DisplayName("OperateBy")]
        public string OperateBy { get; set; }
		public override void Create()
		{
		}
		/// <summary>
		/// KeyValue is ignored, and ID is left unchanged.
		/// </summary>
		public override void Modify(string KeyValue)
		{
		}
	}
}
