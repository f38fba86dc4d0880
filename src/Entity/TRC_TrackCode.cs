using System;
using Mirara.Utilities;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;
using System.ComponentModel.DataAnnotations;

namespace Mirara.Entity
{
    ///<summary>
    ///追溯码追加码表-TRC_AppendCode
    ///</summary>
    [Description("TRC_AppendCode"), PrimaryKeyAttribute("ID")]
    public class TRC_AppendCode:E9TrackEntity
    {
        ///<summary>
        ///追溯码追加码表
        ///</summary>		
        [DisplayName("ID")]
        public int? ID { get; set; }
        ///<summary>
        ///追加码
        ///</summary>		
        [DisplayName("AppendCode")]
        public string AppendCode { get; set; }
        /// <summary>
        /// 级别
        /// </summary>		
        [DisplayName("Level")]
        public int? Level { get; set; }
        ///<summary>
        ///资源码ID
        ///</summary>		
        [DisplayName("RID")]
        public int? RID { get; set; }
        ///<summary>
        ///资源码
        ///</summary>		
        [DisplayName("RCode")]
        public string RCode { get; set; }
        ///<summary>
        ///状态
        ///</summary>		
        [DisplayName("Status")]
        public int? Status { get; set; }
        ///<summary>
        ///备注
        ///</summary>		
        [DisplayName("Remark")]
        public string Remark { get; set; }
        ///<summary>
        ///打印批次号
        ///</summary>		
        [DisplayName("PrintBatchNo")]
        public string PrintBatchNo { get; set; }
        ///<summary>
        ///创建人
        ///</summary>		
        [DisplayName("AddBy")]
        public string AddBy { get; set; }
        ///<summary>
        ///创建时间
        ///</summary>		
        [DisplayName("AddOn")]
        public DateTime? AddOn { get; set; }
        ///<summary>
        ///编辑人
        ///</summary>		
        [DisplayName("EditBy")]
        public string EditBy { get; set; }
        ///<summary>
        ///编辑时间
        ///</summary>		
        [DisplayName("EditOn")]
        public DateTime? EditOn { get; set; }
        /// <summary>
        /// E1
        /// </summary>		
        public string E1 { get; set; }
        /// <summary>
        /// E2
        /// </summary>		
        public string E2 { get; set; }
        /// <summary>
        /// E3
        /// </summary>		
        public string E3 { get; set; }
        /// <summary>
        /// E4
        /// </summary>		
        public string E4 { get; set; }
        /// <summary>
        /// E5
        /// </summary>		
        public string E5 { get; set; }
        /// <summary>
        /// 创建用户主键
        /// </summary>       
        public override void Create()
        {
            // Create overwrites any AppendCode the caller set with a fresh value from
            // CommonHelper.GetGuid, so each new row gets its own append code. To store a chosen
            // code, set it after Create runs, not before.
            this.AppendCode = Utilities.CommonHelper.GetGuid;

        }

        /// <summary>
        /// 修改用户主键
        /// </summary>
        /// <param name="KeyValue"></param>
        public override void Modify(string KeyValue)
        {
            // Modify puts KeyValue into AppendCode, not into ID, so the key passed here is treated
            // as the append code itself. The EditBy and EditOn stamps are not set.
            this.AppendCode = KeyValue;
        }
    }
    ///<summary>
    ///TRC_TrackCode_Import
    ///</summary>
    [Description("TRC_TrackCode_Import"), PrimaryKeyAttribute("ID")]
    public class TRC_TrackCode_Import : E9TrackEntity
    {
        /// <summary>
        /// Status holds 0 for unused, 1 for used, 3 for disabled and 4 for recovered, as its own
        /// comment lists. PrintCount is stored as a string, so code that does arithmetic on it has
        /// to parse it first.
        /// </summary>
        [DisplayName("ID")]
        public int? ID { get; set; }
        ///<summary>
        ///Jar卡唯一码
        ///</summary>		
        [DisplayName("JCode")]
        public string JCode { get; set; }
        ///<summary>
        ///级别
        ///</summary>		
        [DisplayName("Level")]
        public int? Level { get; set; }
        ///<summary>
        ///资源码
        ///</summary>		
        [DisplayName("RCode")]
        public string RCode { get; set; }
        ///<summary>
        ///资源码ID
        ///</summary>		
        [DisplayName("RID")]
        public int? RID { get; set; }
        ///<summary>
        ///0未使用、1已使用、3停用、4找回、
        ///</summary>		
        [DisplayName("Status")]
        public int? Status { get; set; }
        ///<summary>
        ///备注
        ///</summary>		
        [DisplayName("Remark")]
        public string Remark { get; set; }
        ///<summary>
        ///打印次数
        ///</summary>		
        [DisplayName("PrintCount")]
        public string PrintCount { get; set; }
        ///<summary>
        ///打印批次号
        ///</summary>		
        [DisplayName("PrintBatchNo")]
        public string PrintBatchNo { get; set; }
        /// <summary>
        /// 批次号
        /// </summary>		
        [DisplayName("ImportBatchNo")]
        public string ImportBatchNo { get; set; }
        ///<summary>
        ///创建人
        ///</summary>		
        [DisplayName("AddBy")]
        public string AddBy { get; set; }
        ///<summary>
        ///创建时间
        ///</summary>		
        [DisplayName("AddOn")]
        public DateTime? AddOn { get; set; }
        ///<summary>
        ///编辑人
        ///</summary>		
        [DisplayName("EditBy")]
        public string EditBy { get; set; }
        ///<summary>
        ///编辑时间
        ///</summary>		
        [DisplayName("EditOn")]
        public DateTime? EditOn { get; set; }
        ///<summary>
        ///是否有效
        ///</summary>		
        [DisplayName("FlagDelete")]
        public int? FlagDelete { get; set; }
        /// <summary>
        /// 追加码
        /// </summary>
        [DisplayName("AppendCode")]
        public string AppendCode { get; set; }
        /// <summary>
        /// 创建用户主键
        /// </summary>       
        public override void Create()
        {
            // Create always replaces JCode with a new value from CommonHelper.GetGuid, discarding
            // any value the caller set. FlagDelete, AddBy and AddOn are not stamped by Create.
            this.JCode = Utilities.CommonHelper.GetGuid;
        }

        /// <summary>
        /// 修改用户主键
        /// </summary>
        /// <param name="KeyValue"></param>
        public override void Modify(string KeyValue)
        {
            // The key passed to Modify is written into JCode, so updates treat JCode as the
            // record's identity. ID is not touched here.
            this.JCode = KeyValue;
        }
    }
    ///<summary>
    ///Trc_ImportCode_Record
    ///</summary>
    [Description("Trc_ImportCode_Record"), PrimaryKeyAttribute("ID")]
    public class Trc_ImportCode_Record:E9TrackEntity
    {
        /// <summary>
        /// ID
        /// </summary>		
        [DisplayName("ID")]
        public int? ID { get; set; }
        /// <summary>
        /// 导码表编码日志表ID
        /// </summary>		
        [DisplayName("CodeTransLogId")]
        public Int32 CodeTransLogId { get; set; }
        /// <summary>
        /// 导码批次号
        /// </summary>		
        [DisplayName("ImportBatchNo")]
        public string ImportBatchNo { get; set; }
        /// <summary>
        /// 导码日期
        /// </summary>		
        [DisplayName("ImportTime")]
        public DateTime? ImportTime { get; set; }
        /// <summary>
        /// 打印批次号
        /// </summary>		
        [DisplayName("PrintBatchNo")]
        public string PrintBatchNo { get; set; }
        /// <summary>
        /// 打印/发货日期
        /// </summary>		
        [DisplayName("PrintTime")]
        public DateTime? PrintTime { get; set; }
        /// <summary>
        /// 激活批次
        /// </summary>		
        [DisplayName("ActiveBatchNo")]
        public string ActiveBatchNo { get; set; }
        /// <summary>
        /// 激活日期
        /// </summary>		
        [DisplayName("ActiveTime")]
        public DateTime? ActiveTime { get; set; }
        /// <summary>
        /// 原始文件名称
        /// </summary>		
        [DisplayName("OrginFileName")]
        public string OrginFileName { get; set; }
        /// <summary>
        /// 导入的实际文件名
        /// </summary>		
        [DisplayName("RealImportTempFile")]
        public string RealImportTempFile { get; set; }
        /// <summary>
        /// 编码状态
        /// </summary>		
        [DisplayName("Status")]
        public Int32 Status { get; set; }
        /// <summary>
        /// 扩展字段1
        /// </summary>		
        [DisplayName("E1")]
        public string E1 { get; set; }
        /// <summary>
        /// 扩展字段2
        /// </summary>		
        [DisplayName("E2")]
        public string E2 { get; set; }
        /// <summary>
        /// 扩展字段3
        /// </summary>		
        [DisplayName("E3")]
        public string E3 { get; set; }

    }
    
    ///<summary>
    ///追溯码编码及激活日志-TRC_TrackCode_Trans_Log
    ///</summary>
    [Description("TRC_TrackCode_Trans_Log"), PrimaryKeyAttribute("ID")]
    public class TRC_TrackCode_Trans_Log : E9TrackEntity
    {
        /// <summary>
        /// TransType records which kind of operation the log entry is for. StartNo and EndNo are
        /// strings, so ranges compare as text unless code converts them first. ShcemaID is a
        /// Boolean, while SchemaID is the int range ID.
        /// </summary>
        [DisplayName("ID")]
        public int? ID { get; set; }
        ///<summary>
        ///级别
        ///</summary>		
        [DisplayName("Level")]
        public int? Level { get; set; }
        ///<summary>
        ///类型-编码-激活-升级
        ///</summary>		
        [DisplayName("TransType"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string TransType { get; set; }
        ///<summary>
        ///批次号
        ///</summary>		
        [DisplayName("BatchNo"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string BatchNo { get; set; }
        ///<summary>
        ///子类编码
        ///</summary>		
        [DisplayName("TypeNo"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string TypeNo { get; set; }
        ///<summary>
        ///码起始值
        ///</summary>		
        [DisplayName("StartNo"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string StartNo { get; set; }
        ///<summary>
        ///码结束值
        ///</summary>		
        [DisplayName("EndNo"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string EndNo { get; set; }
        ///<summary>
        ///数量
        ///</summary>		
        [DisplayName("Count")]
        public int? Count { get; set; }
        ///<summary>
        ///实际新增数量
        ///</summary>		
        [DisplayName("ActionCount")]
        public int? ActionCount { get; set; }
        ///<summary>
        ///资源码版本
        ///</summary>		
        [DisplayName("Version"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Version { get; set; }
        ///<summary>
        ///打印模板
        ///</summary>		
        [DisplayName("TemplateNo"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string TemplateNo { get; set; }
        ///<summary>
        ///打印机
        ///</summary>		
        [DisplayName("PrinterNo"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string PrinterNo { get; set; }
        ///<summary>
        ///批次码文件路径
        ///</summary>		
        [DisplayName("FileName"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string FileName { get; set; }
        ///<summary>
        ///备注
        ///</summary>		
        [DisplayName("Remark"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Remark { get; set; }
        ///<summary>
        ///是否激活
        ///</summary>		
        [DisplayName("IsActived")]
        public Boolean? IsActived { get; set; }
        ///<summary>
        ///谁激活的
        ///</summary>		
        [DisplayName("ActiveBy")]
        public string ActiveBy { get; set; }
        ///<summary>
        ///激活时间
        ///</summary>		
        [DisplayName("ActiveOn")]
        public DateTime? ActiveOn { get; set; }
        ///<summary>
        ///创建人
        ///</summary>		
        [DisplayName("AddBy")]
        public string AddBy { get; set; }
        ///<summary>
        ///创建时间
        ///</summary>		
        [DisplayName("AddOn")]
        public DateTime? AddOn { get; set; }
        ///<summary>
        ///编辑人
        ///</summary>		
        [DisplayName("EditBy")]
        public string EditBy { get; set; }
        ///<summary>
        ///编辑时间
        ///</summary>		
        [DisplayName("EditOn")]
        public DateTime? EditOn { get; set; }
        ///<summary>
        ///是否有效
        ///</summary>		
        [DisplayName("FlagDelete")]
        public int? FlagDelete { get; set; }
        /// <summary>
        /// 复制码
        /// </summary>		
        [DisplayName("CopyCount")]
        public int? CopyCount { get; set; }
        /// <summary>
        /// 是否通过复制创建
        /// </summary>		
        [DisplayName("CopyByCopy")]
        public int? CopyByCopy { get; set; }
        /// <summary>
        /// 原始父级编码
        /// </summary>		
        [DisplayName("SourceLevel")]
        public int? SourceLevel { get; set; }
        /// <summary>
        /// 码段
        /// </summary>		
        [DisplayName("ShcemaID")]
        public Boolean? ShcemaID { get; set; }
        /// <summary>
        /// 码段ID
        /// </summary>		
        [DisplayName("SchemaID")]
        public int? SchemaID { get; set; }
        /// <summary>
        /// 物理码
        /// </summary>		
        [DisplayName("RCode"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string RCode { get; set; }
        /// <summary>
        /// 供应商编码
        /// </summary>		
        [DisplayName("SupplierCode"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string SupplierCode { get; set; }
        /// <summary>
        /// RID and EventID have no DisplayName attribute, unlike the surrounding fields.
        /// </summary>
        public int? RID { get; set; }
        /// <summary>
        /// 事件ID
        /// </summary>		
        public int? EventID { get; set; }
        /// <summary>
        /// 未确认次数
        /// </summary>		
        [DisplayName("DownTimes")]
        public int? DownTimes { get; set; }
        /// <summary>
        /// 创建用户主键
        /// </summary>       
        public override void Create()
        {
            // A new log entry always starts with EventID -1 and DownTimes 0, whatever the caller
            // set. Create stamps nothing else, so AddBy, AddOn, IsActived and FlagDelete come from
            // the caller.
            this.EventID = -1;
            this.DownTimes = 0;
        }

        /// <summary>
        /// 修改用户主键
        /// </summary>
        /// <param name="KeyValue"></param>
        public override void Modify(string KeyValue)
        {
            
        }
    }
    ///<summary>
    ///追溯码预警-TRC_TrackCode_Warning
    ///</summary>
    [Description("TRC_TrackCode_Warning"), PrimaryKeyAttribute("ID")]
    public class TRC_TrackCode_Warning : E9TrackEntity
    {
        /// <summary>
        /// The Status0 through Status5 and StatusOther counts are nullable snapshots of stock at
        /// each state. A null count is not the same as a count of zero. Create and Modify stamp
        /// nothing, so AddBy and AddOn must be set by the caller.
        /// </summary>
        [DisplayName("ID")]
        public int? ID { get; set; }
        ///<summary>
        ///子类编码
        ///</summary>		
        [DisplayName("TypeNo"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string TypeNo { get; set; }
        ///<summary>
        ///资源码ID
        ///</summary>		
        [DisplayName("RCode"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string RCode { get; set; }
        ///<summary>
        ///未生产状态库存量
        ///</summary>		
        [DisplayName("Status0")]
        public int? Status0 { get; set; }
        ///<summary>
        ///生产状态库存量
        ///</summary>		
        [DisplayName("Status1")]
        public int? Status1 { get; set; }
        ///<summary>
        ///已填充工厂发货状态库存量
        ///</summary>		
        [DisplayName("Status2")]
        public int? Status2 { get; set; }
        ///<summary>
        ///已填充扫码发货状态库存量
        ///</summary>		
        [DisplayName("Status3")]
        public int? Status3 { get; set; }
        ///<summary>
        ///源位置扫码发货状态库存量
        ///</summary>		
        [DisplayName("Status4")]
        public int? Status4 { get; set; }
        ///<summary>
        ///源位置扫码机构收货状态库存量
        ///</summary>		
        [DisplayName("Status5")]
        public int? Status5 { get; set; }
        ///<summary>
        ///未填充工厂发货状态库存量
        ///</summary>		
        [DisplayName("StatusOther1")]
        public int? StatusOther1 { get; set; }
        ///<summary>
        ///未填充扫码发货状态库存量
        ///</summary>		
        [DisplayName("StatusOther2")]
        public int? StatusOther2 { get; set; }
        ///<summary>
        ///创建人
        ///</summary>		
        [DisplayName("AddBy")]
        public string AddBy { get; set; }
        ///<summary>
        ///创建时间
        ///</summary>		
        [DisplayName("AddOn")]
        public DateTime? AddOn { get; set; }

        /// <summary>
        /// 创建用户主键
        /// </summary>       
        public override void Create()
        {

        }

        /// <summary>
        /// 修改用户主键
        /// </summary>
        /// <param name="KeyValue"></param>
        public override void Modify(string KeyValue)
        {

        }
    }
}
