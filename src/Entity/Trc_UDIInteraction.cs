/*
 * Tracks one UDI request document: batch, document type and status, who applied for and approved
 * it and when, the returned id, the export count and the upload token. The record is keyed by
 * JobNo, not ID, so Create generates a JobNo and Modify sets JobNo from the key to address an
 * existing row.
 */
using System;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;
using Newtonsoft.Json;

namespace Mirara.Entity
{
    /// <summary>
    /// UDI实体类
    /// </summary>
    [Description("Trc_UDIInteraction")]
    [PrimaryKey("JobNo")]
    public class Trc_UDIInteraction : E9TrackEntity
    {
        [DisplayName("ID")]
        public int? ID { get; set; }
        [DisplayName("JobNo")]
        public string JobNo { get; set; }
        [DisplayName("BatchNo")]
        public string BatchNo { get; set; }
        [DisplayName("DocType")]
        public string DocType { get; set; }
        [DisplayName("Status")]
        public int? Status { get; set; }
        [DisplayName("ApplyOn")]
        public DateTime? ApplyOn { get; set; }
        [DisplayName("ApplyBy")]
        public string ApplyBy { get; set; }
        [DisplayName("DocFile")]
        public string DocFile { get; set; }
        [DisplayName("ApprovedBy")]
        public string ApprovedBy { get; set; }
        [DisplayName("ApprovedOn")]
        public DateTime? ApprovedOn { get; set; }
        [DisplayName("ReturnID")]
        public int? ReturnID { get; set; }
        [DisplayName("AddBy")]
        public string AddBy { get; set; }
        [DisplayName("AddOn")]
        public DateTime? AddOn { get; set; }
        [DisplayName("EditBy")]
        public string EditBy { get; set; }
        [DisplayName("EditOn")]
        public DateTime? EditOn { get; set; }
        [DisplayName("InvNo")]
        public string InvNo { get; set; }
        [DisplayName("ProductNo")]
        public string ProductNo { get; set; }
        /// <summary>
        /// 导出次数
        /// </summary>
        [DisplayName("ExportCount")]
        public int? ExportCount { get; set; }
        /// <summary>
        /// UDI上传的批次号
        /// </summary>
        [DisplayName("UploadToken")]
        public string UploadToken { get; set; }
        /// <summary>
        /// 创建初始化方法
        /// </summary>
        public override void Create()
        {
            // JobNo is "JN" followed by 15 digits taken from local time: two-digit year, month,
            // day, 24-hour hour, minute, second and millisecond, 17 characters in all. Two records
            // created in the same millisecond get the same JobNo.
            JobNo = "JN" + DateTime.Now.ToString("yyMMddHHmmssfff");
        }
        /// <summary>
        /// 修改时赋值KeyValue
        /// </summary>
        /// <param name="KeyValue"></param>
        public override void Modify(string KeyValue)
        {
            // The key passed in is the JobNo itself, not the numeric ID.
            JobNo = KeyValue;
        }
    }
}
