using System.ComponentModel;
using Mirara.DataAccess.Attributes;
using Mirara.Repository;

namespace Mirara.Entity
{
    /// <summary>
    /// A department, e.g. the workshop of a production line (Base database).
    /// </summary>
    [Description("Base_Department")]
    [PrimaryKey("DepartmentId")]
    public class Base_Department : BaseEntity
    {
        public string DepartmentId { get; set; }
        public string FullName { get; set; }
    }
}
