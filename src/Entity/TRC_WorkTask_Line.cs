/*
 * Links a task to a production line through TaskNo and LineNo. Unlike the other entities it has no
 * Description or PrimaryKey attribute, and neither Create nor Modify changes anything.
 */
using System.ComponentModel;
using Mirara.DataAccess.Attributes;

namespace Mirara.Entity
{
    public class TRC_WorkTask_Line : E9TrackEntity
    {
        [DisplayName("ID")]
        public int? ID { get; set; }
        [DisplayName("任务编号")]
        public string TaskNo { get; set; }
        [DisplayName("生产线编号")]
        public string LineNo { get; set; }

        public override void Create()
        {
        }

        public override void Modify(string KeyValue)
        {
        }
    }
}
