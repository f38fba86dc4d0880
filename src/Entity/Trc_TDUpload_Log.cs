/*
 * Log row for an upload job, linked by JobNo, recording an Action, Status, message and the
 * returned time, message and file; Create and Modify change nothing.
 */
using System;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;




namespace Mirara.Entity
{
    ///<summary>
    ///Trc_TDUpload_Log
    ///</summary>
    [Description("Trc_TDUpload_Log")]
    [PrimaryKey("ID")]
    public class Trc_TDUpload_Log : E9TrackEntity
    {
		[DisplayName("ID")]
		public int? ID { set; get; }

		/// <summary>
		/// JobNo here is a plain column, while the key is ID.
		/// </summary>
		[DisplayName("JobNo")]
		public string JobNo { set; get; }

		[DisplayName("Action")]
		public string Action { set; get; }
		
		[DisplayName("Status")]
		public int? Status { set; get; }
		
		[DisplayName("Msg")]
		public string Msg { set; get; }
		
		[DisplayName("ReturnOn")]
		public DateTime? ReturnOn { set; get; }
		
		[DisplayName("ReturnMsg")]
		public string ReturnMsg { set; get; }
		
		[DisplayName("ReturnFile")]
		public string ReturnFile { set; get; }
		
		[DisplayName("AddBy")]
		public string AddBy { set; get; }
		
		[DisplayName("AddOn")]
		public DateTime? AddOn { set; get; }
		
		public override void Create()
		{
			
		}
		
		/// <summary>
		/// KeyValue is ignored, so ID stays as the caller set it.
		/// </summary>
		public override void Modify(string KeyValue)
		{
		}
	}
}
