/*
 * Records one packaging level set for a task: the product, its count and level, the batch, the
 * production date and the expiry text, with the creator and creation time. Create stamps AddOn and
 * AddBy, and Modify parses the key into ID.
 */
using System;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;

namespace Mirara.Entity
{
    [Description("Trc_WorkTask_PackSet")]
    [PrimaryKey("ID")]

    public class TRC_WorkTask_PackSet : E9TrackEntity
    {
        public int? ID { get; set; }
        public  string TaskNo { get; set; }
        public int? ProductId { get; set; }
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string ProductNo { get; set; }
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string TypeNo { get; set; }
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string ProductName { get; set; }

        public int? Count { get; set; }
        public int? Level { get; set; }
        public string BatchNo { get; set; }
        public DateTime? ProductOn { get; set; }
        public string Overdudate { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>
        [DisplayName("创建人")]
        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string AddBy { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        [DisplayName("创建时间")]
        public DateTime? AddOn { get; set; }
        public override void Create()
        {
            AddOn = System.DateTime.Now;
            // The null-conditional call makes AddBy null instead of throwing when no current user
            // is available. This entity stores UserName, where the other entities store UserId.
            AddBy = Mirara.Utilities.ManageProvider.Provider.Current()?.UserName;
        }

        public override void Modify(string KeyValue)
        {
            // Convert.ToInt32 maps a null key to 0 and throws FormatException for text such as
            // "abc".
            this.ID = Convert.ToInt32(KeyValue);
        }

    }

}
