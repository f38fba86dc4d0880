/*
 * Maps a user row of code, name and an integer Enabled flag, keyed by ID. Create and Modify both
 * leave the object unchanged, and Modify ignores its key, so ID is not filled from it.
 */
using System.ComponentModel;
using Mirara.DataAccess.Attributes;

namespace Mirara.Entity
{
    [Description("TRC_Users")]
    [PrimaryKey("ID")]
    public class TRC_Users : E9TrackEntity
    {
        [DisplayName("ID")]
        public int? ID { get; set; }
        [DisplayName("UserCode")]
        public string UserCode { get; set; }
        [DisplayName("UserName")]
        public string UserName { get; set; }
        [DisplayName("Enabled")]
        public int? Enabled { get; set; }

        public override void Create()
        {
        }

        public override void Modify(string KeyValue)
        {
        }
    }
}
