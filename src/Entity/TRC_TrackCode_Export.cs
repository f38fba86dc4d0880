/*
 * Exported track-code row keyed on JCode, with its level, parent JCode, status, print count, task,
 * line and box values, activation, import, print and export batch numbers, plus audit fields.
 * Create and Modify are empty, so every value including the key comes from the caller.
 */
using System;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;




namespace Mirara.Entity
{
    ///<summary>
    ///TRC_TrackCode_Export
    ///</summary>
    [Description("TRC_TrackCode_Export")]
    [PrimaryKey("JCode")]
    public class TRC_TrackCode_Export : E9TrackEntity
    {
		/// <summary>
		/// ID is stored but is not the declared primary key; JCode is.
		/// </summary>
		[DisplayName("ID")]
		public int? ID { set; get; }
		
		/// <summary>
		/// Unlike most sibling entities, none of the string properties here carry DisplayFormat
		/// with ConvertEmptyStringToNull = false.
		/// </summary>
		[DisplayName("JCode")]
		public string JCode { set; get; }
		
		[DisplayName("Level")]
		public int? Level { set; get; }
		
		[DisplayName("RID")]
		public int? RID { set; get; }
		
		[DisplayName("RCode")]
		public string RCode { set; get; }
		
		[DisplayName("ParentJCode")]
		public string ParentJCode { set; get; }
		
		[DisplayName("Status")]
		public int? Status { set; get; }
		
		[DisplayName("PrintCount")]
		public int? PrintCount { set; get; }
		
		[DisplayName("Remark")]
		public string Remark { set; get; }
		
		[DisplayName("TaskNo1")]
		public string TaskNo1 { set; get; }
		
		[DisplayName("VerNo")]
		public string VerNo { set; get; }
		
		[DisplayName("PackFlag")]
		public int? PackFlag { set; get; }
		
		[DisplayName("SourceFlag")]
		public string SourceFlag { set; get; }
		
		[DisplayName("EquipNo")]
		public string EquipNo { set; get; }
		
		/// <summary>
		/// ScanNo and ScanNo2, like BatchNum1, BatchNum2 and Fuzzy, are nullable ints that nothing
		/// here initialises.
		/// </summary>
		[DisplayName("ScanNo")]
		public int? ScanNo { set; get; }
		
		[DisplayName("ScanNo2")]
		public int? ScanNo2 { set; get; }
		
		[DisplayName("BoxNo")]
		public string BoxNo { set; get; }
		
		[DisplayName("LineName")]
		public string LineName { set; get; }
		
		[DisplayName("TaskNo")]
		public string TaskNo { set; get; }
		
		[DisplayName("ActiveBatchNo")]
		public string ActiveBatchNo { set; get; }
		
		[DisplayName("ImportBatchNo")]
		public string ImportBatchNo { set; get; }
		
		[DisplayName("PrintBatchNo")]
		public string PrintBatchNo { set; get; }
		
		[DisplayName("ExportBatchNo")]
		public string ExportBatchNo { set; get; }
		
		[DisplayName("AddBy")]
		public string AddBy { set; get; }
		
		[DisplayName("AddOn")]
		public DateTime? AddOn { set; get; }
		
		[DisplayName("EditBy")]
		public string EditBy { set; get; }
		
		[DisplayName("EditOn")]
		public DateTime? EditOn { set; get; }
		
		[DisplayName("FlagDelete")]
		public int? FlagDelete { set; get; }
		
		[DisplayName("AppendCode")]
		public string AppendCode { set; get; }
		
		[DisplayName("BatchNum1")]
		public int? BatchNum1 { set; get; }
		
		[DisplayName("BatchNum2")]
		public int? BatchNum2 { set; get; }
		
		[DisplayName("Fuzzy")]
		public int? Fuzzy { set; get; }

		[DisplayName("SN")]
		public string SN { set; get; }

		/// <summary>
		/// No audit fields are stamped here; AddBy, AddOn, EditBy and EditOn stay as supplied.
		/// </summary>
		public override void Create()
		{
			
		}
		
		/// <summary>
		/// The key argument is ignored, so JCode is not taken from it and stays whatever the caller
		/// set.
		/// </summary>
		public override void Modify(string KeyValue)
		{
		}
	}
}
