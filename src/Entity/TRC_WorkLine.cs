/*
 * Describes one production line: its number, name, manager, state, process, level and
 * organisation, plus audit columns and the factory and workshop keys. ParentLineNo holds another
 * line's number, so a line can be linked to a parent line. Create sets nothing, so audit fields
 * such as AddOn and AddBy are left for the caller. Modify parses the string key into ID.
 */
using System;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;

namespace Mirara.Entity
{
    /// <summary>
    /// 生产线建模
    /// </summary>
    [Description("TRC_WorkLine")]
    [PrimaryKey("ID")]
    public class TRC_WorkLine : E9TrackEntity
    {
        /// <summary>
        /// 主键
        /// </summary>
        [DisplayName("主键")]
        public int? ID { get; set; }
        /// <summary>
        /// 编号
        /// </summary>
        [DisplayName("编号")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string LineNo { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        [DisplayName("名称")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string LineName { get; set; }
        /// <summary>
        /// 负责人
        /// </summary>
        [DisplayName("负责人")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string LineManager { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        [DisplayName("备注")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Remark { get; set; }
        /// <summary>
        /// 父级编号
        /// </summary>
        [DisplayName("父级编号")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string ParentLineNo { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        [DisplayName("状态")]
        public int? State { get; set; }
        [DisplayName("ProcessNo")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string ProcessNo { get; set; }
        /// <summary>
        /// 级别
        /// </summary>
        [DisplayName("级别")]
        public int? Level { get; set; }
        /// <summary>
        /// 组织
        /// </summary>
        [DisplayName("组织")]
        public int? OrgID { get; set; }
        /// <summary>
        /// AddBy through FlagDelete are plain audit columns that nothing in this class fills, and
        /// FlagDelete is an int? rather than a bool.
        /// </summary>
        [DisplayName("创建人")]
        public string AddBy { get; set; }
        [DisplayName("创建时间")]
        public DateTime? AddOn { get; set; }
        [DisplayName("编辑人")]
        public string EditBy { get; set; }
        [DisplayName("编辑时间")]
        public DateTime? EditOn { get; set; }
        [DisplayName("是否有效")]
        public int? FlagDelete { get; set; }

        /// <summary>
        /// MTask is a nullable Boolean, so it has three states: true, false and not set.
        /// </summary>
        [DisplayName("MTask")]
        public Boolean? MTask { get; set; }
        [DisplayName("工厂主键")]
        public string CompanyId { get; set; }
        [DisplayName("车间主键")]
        public string DepartmentId { get; set; }
        public override void Create()
        {
        }
        /// <summary>
        /// Convert.ToInt32 turns "12" into 12 and null into 0. A non-numeric key throws
        /// FormatException, and a key beyond the Int32 range throws OverflowException; in both
        /// cases ID stays unchanged.
        /// </summary>
        public override void Modify(string KeyValue)
        {
            ID = Convert.ToInt32(KeyValue);
        }

    }
   
}
