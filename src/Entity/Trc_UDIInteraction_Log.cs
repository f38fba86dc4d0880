/*
 * Logs each UDI action against a document by JobNo. Each row holds the action, status and message;
 * the reply's time, text and file; when the action was added and run; and display names for the
 * status and bill type. Create and Modify change nothing, so every timestamp, including AddOn and
 * ExeOn, is set by the caller.
 */
using System;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;

namespace Mirara.Entity
{
    /// <summary>
    /// UDI操作日志表
    /// </summary>
    [Description("Trc_UDIInteraction_Log")]
    [PrimaryKey("ID")]
    public class Trc_UDIInteraction_Log : E9TrackEntity
    {
        [DisplayName("ID")]
        public int? ID { get; set; }
        [DisplayName("单据号")]
        public string JobNo { get; set; }
        [DisplayName("操作类型")]
        public string Action { get; set; }
        /// <summary>
        /// Status is a number and StatusName holds its text separately; nothing in this class keeps
        /// the two in step.
        /// </summary>
        [DisplayName("Status")]
        public int? Status { get; set; }
        [DisplayName("Msg")]
        public string Msg { get; set; }
        [DisplayName("ReturnOn")]
        public DateTime? ReturnOn { get; set; }
        [DisplayName("ReturnMsg")]
        public string ReturnMsg { get; set; }
        [DisplayName("ReturnFile")]
        public string ReturnFile { get; set; }
        [DisplayName("AddBy")]
        public string AddBy { get; set; }
        [DisplayName("AddOn")]
        public DateTime? AddOn { get; set; }
        [DisplayName("执行时间")]
        public DateTime? ExeOn { get; set; }
        /// <summary>
        /// 状态名称
        /// </summary>
        [DisplayName("StatusName")]
        public string StatusName { get; set; }
        /// <summary>
        /// 类型名称
        /// </summary>
        [DisplayName("单据类型")]
        public string BillType { get; set; }

       public override void Create()
        {
        }

        public override void Modify(string KeyValue)
        {
        }
    }
}
