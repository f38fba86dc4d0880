/*
 * Counts per user within a task: one row pairs a TaskNo and UserCode with an AMount and the time
 * AddOn. Create and Modify are empty, so AddOn is not stamped here and is left to the caller.
 */
using System;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;

namespace Mirara.Entity
{
    [Description("TRC_UserCounting")]
    [PrimaryKey("ID")]
    public class TRC_UserCounting : E9TrackEntity
    {
        [DisplayName("ID")]
        public int? ID { get; set; }
        [DisplayName("TaskNo")]
        public string TaskNo { get; set; }
        [DisplayName("UserCode")]
        public string UserCode { get; set; }
        [DisplayName("AMount")]
        public int? AMount { get; set; }
        [DisplayName("AddOn")]
        public DateTime? AddOn { get; set; }

        public override void Create()
        {
        }

        public override void Modify(string KeyValue)
        {
        }
    }
}
