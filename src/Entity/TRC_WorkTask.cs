/*
 * Carries a production task and the data attached to it. TRC_WorkTask is the stored row, with
 * identifiers, product and packaging codes, counts, batch, dates, audit columns and spare
 * extension strings. Its Create stamps AddOn and Source, and its Modify stamps EditBy and EditOn
 * from the current user. Trc_WorkTaskLie inherits every task column and adds display columns such
 * as product name, line and pack ratio. Extra per-task fields come in two shapes:
 * Trc_WorkTaskExtend keeps them as one JSON array in Mapings, which Values parses into
 * Trc_WorkTaskExtendObj items, while Trc_WorkTask_Extend stores one name, value and display flag
 * per row, keyed by TaskNo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;
using Newtonsoft.Json;

namespace Mirara.Entity
{
    [Description("TRC_WorkTask")]
    [PrimaryKey("ID")]
    public class TRC_WorkTask : E9TrackEntity
    {
        [DisplayName("ID")]
        public int? ID { get; set; }
        /// <summary>
        /// String columns marked with DisplayFormat(ConvertEmptyStringToNull = false) keep empty
        /// input as "" through MVC model binding. Columns without it, such as AddBy and EditBy, may
        /// bind empty input as null.
        /// </summary>
        [DisplayName("任务号")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string TaskNo { get; set; }
        [DisplayName("订单号")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string OrderNo { get; set; }
        [DisplayName("产品主键")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string ProductId { get; set; }
        [DisplayName("生产工单号")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string ProductOdd { get; set; }
        [DisplayName("SAP产品主键")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string SAPProductCode { get; set; }
        [DisplayName("子类编码")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string TypeNo { get; set; }
        [DisplayName("包装规范")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string PackSpecNo { get; set; }
        [DisplayName("描述")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Description { get; set; }
        /// <summary>
        /// TaskCount, PlanCount, FinishCount, DiscartCount and CheckCount are all int?, so a count
        /// not yet filled reads as null rather than 0, and arithmetic on them yields null when
        /// either side is null.
        /// </summary>
        [DisplayName("任务数量")]
        public int? TaskCount { get; set; }
        [DisplayName("计划数量")]
        public int? PlanCount { get; set; }
        [DisplayName("完工数量")]
        public int? FinishCount { get; set; }
        [DisplayName("DiscartCount")]
        public int? DiscartCount { get; set; }
        [DisplayName("批次号")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string BatchNo { get; set; }
        [DisplayName("亚批次号")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string SubBatchNo { get; set; }
        [DisplayName("配方")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string ChargeBy { get; set; }
        [DisplayName("工作组")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string WorkGroup { get; set; }
        [DisplayName("任务状态")]
        public int? Status { get; set; }
        [DisplayName("开始时间")]
        public DateTime? BeginOn { get; set; }
        [DisplayName("结束时间")]
        public DateTime? EndOn { get; set; }
        [DisplayName("生产日期")]
        public DateTime? ProductOn { get; set; }
        /// <summary>
        /// Unlike ProductOn, which is a DateTime?, OverdueDate is kept as free text, so it is
        /// stored as entered and is not checked as a date here.
        /// </summary>
        [DisplayName("有效期")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string OverdueDate { get; set; }
        [DisplayName("备注")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Remark { get; set; }
        [DisplayName("审核人")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string AuditBy { get; set; }
        [DisplayName("审核时间")]
        public DateTime? AuditOn { get; set; }
        [DisplayName("创建人")]
        public string AddBy { get; set; }
        [DisplayName("创建时间")]
        public DateTime? AddOn { get; set; }
        [DisplayName("修改人")]
        public string EditBy { get; set; }
        [DisplayName("修改时间")]
        public DateTime? EditOn { get; set; }
        /// <summary>
        /// 删除标记
        /// </summary>
        [DisplayName("是否有效")]
        public int? FlagDelete { get; set; }
        /// <summary>
        /// 导出版本
        /// </summary>
        [DisplayName("ExportCount")]
        public int? ExportCount { get; set; }
        [DisplayName("PkgLayerAction")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string PkgLayerAction { get; set; }
        [DisplayName("CheckCount")]
        public int? CheckCount { get; set; }
        [DisplayName("SchemaID")]
        public int? SchemaID { get; set; }
        [DisplayName("TaskType")]
        public int? TaskType { get; set; }
        /// <summary>
        /// 订制化开发打印产品编号
        /// </summary>
        [DisplayName("印箱产品")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string lb_Product { get; set; }
        /// <summary>
        /// 订制化开发打印生产日期
        /// </summary>
        [DisplayName("打印生产日期")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string lb_ProductOn { get; set; }
        /// <summary>
        /// Create sets Source to 1. A task built without calling Create keeps null or whatever
        /// value the caller assigned.
        /// </summary>
        [DisplayName("Source")]
        public int? Source { get; set; }
        /// <summary>
        /// 订制化开发打印有效期
        /// </summary>
        [DisplayName("打印有效期")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string lb_Overdue { get; set; }
        /// <summary>
        /// 服务器DNC下发包装层级数据扩展
        /// </summary>
        [DisplayName("E1")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string E1 { get; set; }
        /// <summary>
        /// 服务器DNC下发包装层级数据扩展
        /// </summary>
        [DisplayName("E2")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string E2 { get; set; }
        /// <summary>
        /// 服务器DNC下发包装层级数据扩展
        /// </summary>
        [DisplayName("E3")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string E3 { get; set; }
        /// <summary>
        /// 服务器DNC下发包装层级数据扩展
        /// </summary>
        [DisplayName("E4")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string E4 { get; set; }
        /// <summary>
        /// 服务器DNC下发包装层级数据扩展
        /// </summary>
        [DisplayName("E5")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string E5 { get; set; }

        [DisplayName("test")]
        public int? test { get; set; }

        [DisplayName("Test2")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Test2 { get; set; }
        /// <summary>
        /// 生产线编号
        /// </summary>
        [DisplayName("生产线编号")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string WorkLineNo { get; set; }
        /// <summary>
        /// 首次写入数据
        /// </summary>
        public override void Create()
        {
            // AddOn takes local time through DateTime.Now, not UTC. Create does not set AddBy, so
            // the creator is left to the caller.
            AddOn = System.DateTime.Now;
         Source=1; //本地生成
        }
        /// <summary>
        /// 修改任务时记录修改人和修改时间
        /// </summary>
        /// <param name="KeyValue"></param>
        public override void Modify(string KeyValue)
        {
          
            // The editor is read from the current user provider on every call. KeyValue is not
            // used, so ID is not taken from it.
            EditBy = Mirara.Utilities.ManageProvider.Provider.Current().UserId;
            EditOn = System.DateTime.Now;
        }

    }
    /// <summary>
    /// 生产任务汇总表
    /// </summary>
    public class Trc_WorkTaskLie : TRC_WorkTask
    {
        /// <summary>
        /// 包装比例
        /// </summary>
        [DisplayName("包装比例")]
        public string PackageCascade { get; set; }
        /// <summary>
        /// 产品名称
        /// </summary>
        [DisplayName("产品名称")]
        public string ProductName { get; set; }
        /// <summary>
        /// 生产线
        /// </summary>
        [DisplayName("生产线")]
        public string LineName { get; set; }
        /// <summary>
        /// 生产线编号
        /// </summary>
        [DisplayName("生产线编号")]
        public string LineNo { get; set; }
    }
    /// <summary>
    /// 扩展任务单实体类
    /// </summary>
   public   class Trc_WorkTaskExtend
    {
        /// <summary>
        /// 任务单号
        /// </summary>
        public string TaskNo { get; set; }

        /// <summary>
        /// 包装码
        /// </summary>
        public string Mapings { get; set; }

        /// <summary>
        /// DBValues is independent of Mapings: setting one does not change the other, and Values
        /// reads only Mapings.
        /// </summary>
        public List<Trc_WorkTaskExtendObj> DBValues { get; set; }

        /// <summary>
        /// Values has no backing field: each read parses Mapings again with Json.NET and returns a
        /// new array, so edits to the returned items are lost on the next read. For example,
        /// Mapings [{"Name":"Color","Value":"Red","IsDisplay":true}] yields one item holding those
        /// three values.
        /// </summary>
        public Trc_WorkTaskExtendObj[] Values
        {
            get
            {

                // A null or empty Mapings gives an empty array instead of null, so callers can
                // loop over Values without a null check. The JSON text null still deserializes to
                // null, and malformed JSON throws a JsonReaderException.
                if (string.IsNullOrEmpty(Mapings))
                {
                    return new Trc_WorkTaskExtendObj[0];
                }
                else
                    return JsonConvert.DeserializeObject<Trc_WorkTaskExtendObj[]>(Mapings);
            }
        }

    }
   /// <summary>
   /// One extension field, made of a name, a text value and whether it is shown. If IsDisplay is
   /// missing from the JSON, it stays false.
   /// </summary>
   public   class Trc_WorkTaskExtendObj
    {
        public string Name { get; set; }

        public string Value { get; set; }
        public bool IsDisplay { get; set; }


    }
    /// <summary>
    /// 主任务单扩展字段实体类
    /// </summary>
    [Description("Trc_WorkTask_Extend")]
    public class Trc_WorkTask_Extend
    {
        /// <summary>
        /// 任务单号
        /// </summary>
        public string TaskNo { get; set; }
        /// <summary>
        /// 扩展字段名称
        /// </summary>
        public string ExtendName { get; set; }

        /// <summary>
        /// 扩展字段值
        /// </summary>
        public string ExtendValue { get; set; }
        /// <summary>
        /// 是否显示
        /// </summary>
        public bool IsDisplay  { get; set; }
    }
}
