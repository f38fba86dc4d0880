using System;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;
using Mirara.Repository;

namespace Mirara.Entity
{
    /// <summary>
    /// An entry of the system log: what was done to which object, by whom, and how it went (Base database).
    /// </summary>
    [Description("Base_SysLog")]
    [PrimaryKey("SysLogId")]
    public class Base_SysLog : BaseEntity
    {
        public string SysLogId { get; set; }
        public string ObjectId { get; set; }
        public string ObjectName { get; set; }
        public string OperationType { get; set; }
        public string Status { get; set; }
        public string Remark { get; set; }
        public DateTime? CreateDate { get; set; }
        public string CreateUserId { get; set; }
        public string CreateUserName { get; set; }
    }
}
