/*
 * Sets a warning rule per product subtype and resource code. WarnCount and ApplyQCount are the
 * counts tied to the rule, Status is its state and Flag_Delete its deletion flag. Create stamps
 * AddOn and AddBy, and Modify parses the key into ID.
 */
using System;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;
using System.ComponentModel.DataAnnotations;

namespace Mirara.Entity
{
    [Description("Trc_WarnSet")]
    [PrimaryKey("ID")]
    public class Trc_WarnSet : E9TrackEntity
    {
        [DisplayName("ID")]
        public int? ID { get; set; }

        [DisplayName("子类编码")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string TypeNo { get; set; }

        [DisplayName("资源码ID")]
        public string RID { get; set; }

        [DisplayName("资源码")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string RCode { get; set; }

        /// <summary>
        /// Status is a plain int, not int?, so an unset value reads as 0 and can never be null.
        /// </summary>
        [DisplayName("状态")]
        public int Status { get; set; }

        [DisplayName("预警数量")]
        public int? WarnCount { get; set; }
        
        /// <summary>
        /// 提醒申请数量
        /// </summary>
        [DisplayName("申请数量")]
        public int? ApplyQCount { get; set; }
        /// <summary>
        /// Flag_Delete is a bool? here, while every other entity in this set with a delete flag
        /// uses an int? FlagDelete.
        /// </summary>
        [DisplayName("是否删除")]
        public bool? Flag_Delete { get; set; }
        [DisplayName("创建时间")]
        public DateTime? AddOn { get; set; }
        [DisplayName("创建人")]
        public string AddBy { get; set; }

        public override void Create()
        {
            AddOn = DateTime.Now;
            AddBy = Mirara.Utilities.ManageProvider.Provider.Current().UserId;
        }

        public override void Modify(string KeyValue)
        {
            ID = Convert.ToInt32(KeyValue);
        }
    }
}
