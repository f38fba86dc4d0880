using System.ComponentModel;
using Mirara.DataAccess.Attributes;
using Mirara.Repository;

namespace Mirara.Entity
{
    /// <summary>
    /// A user of the application (Base database).
    /// </summary>
    [Description("Base_User")]
    [PrimaryKey("UserId")]
    public class Base_User : BaseEntity
    {
        public string UserId { get; set; }
        public string Account { get; set; }
        public string RealName { get; set; }
    }
}
