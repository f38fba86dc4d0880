using System;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;
namespace Mirara.Entity
{
    /// <summary>
    /// WMS过账日志表
    /// </summary>
    [Description("WMS_ConvertLogs")]
    [PrimaryKey("ID")]
    public class WMS_ConvertLogs : E9TrackEntity
    {
        /// <summary>
        /// 主键ID
        /// </summary>
        [DisplayName("ID")]
        public int? ID { get; set; }
        /// <summary>
        /// 业务类型
        /// </summary>
        [DisplayName("BillType")]
        public string BillType { get; set; }
        /// <summary>
        /// 文件名称
        /// </summary>
        [DisplayName("FileName")]
        public string FileName { get; set; }
        /// <summary>
        /// 执行笔数
        /// </summary>
        [DisplayName("Count")]
        public int? Count { get; set; }
        /// <summary>
        /// 来源方式
        /// </summary>
        [DisplayName("Source")]
        public string Source { get; set; }
        /// <summary>
        /// 任务时间
        /// </summary>
        [DisplayName("TaskTime")]
        public DateTime? TaskTime { get; set; }
        /// <summary>
        /// 提示消息
        /// </summary>
        [DisplayName("Message")]
        public string Message { get; set; }
        /// <summary>
        /// 处理状态
        /// 0：接收中
        /// 1：处理成功
        /// 2：处理失败
        /// </summary>
        [DisplayName("Status")]
        public int? Status { get; set; }
        
        /// <summary>
        /// WMS单号
        /// </summary>
        [DisplayName("ResultBillNo")]
        public string ResultBillNo { get; set; }
        /// <summary>
        /// Excel路径
        /// </summary>
        [DisplayName("ExcelPath")]
        public string ExcelPath { get; set; }

        /// <summary>
        /// 是否重新过账
        /// </summary>
        [DisplayName("IsAgain")]
        public int? IsAgain { get; set; }
        /// <summary>
        /// 工厂
        /// </summary>
        [DisplayName("Company")]
        public string Company { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        [DisplayName("Remark")]
        public string Remark { get; set; }
        /// <summary>
        /// 创建用户
        /// </summary>
        [DisplayName("AddBy")]
        public string AddBy { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        [DisplayName("AddOn")]
        public DateTime? AddOn { get; set; }
        /// <summary>
        /// 修改用户
        /// </summary>
        [DisplayName("EditBy")]
        public string EditBy { get; set; }
        /// <summary>
        /// 修改时间
        /// </summary>
        [DisplayName("EditOn")]
        public DateTime? EditOn { get; set; }
        /// <summary>
        /// 删除标记
        /// </summary>
        [DisplayName("FlagDelete")]
        public int? FlagDelete { get; set; }
        /// <summary>
        /// Create sets nothing: AddOn, AddBy and Status are left to the caller, so a new log keeps
        /// a null status until it is assigned.
        /// </summary>
        public override void Create()
        {
            
        }

        /// <summary>
        /// Modify does not stamp EditBy or EditOn and ignores KeyValue, so callers must set the ID
        /// and edit fields before saving.
        /// </summary>
        public override void Modify(string KeyValue)
        {
          
        }
    }
}
