/*
 * Maps a detail line of the WMS_RecDetail table, keyed by integer ID and holding its header's
 * RecNo with product, batch, Count, PlanCount, BaseCount and AddOn. It has no NoScan, PO, PRCode
 * or Voucher fields, unlike WMS_InvDetail.
 */
using System;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using Mirara.Entity;

namespace Mirara.Entity
{
    [Description("WMS_RecDetail")]
    [PrimaryKey("ID")]
    public class WMS_RecDetail : E9TrackEntity
    {
        /// <summary>
        ///ID
        /// </summary>
        [DisplayName("ID")]
        public Int32? ID { get; set; }
        /// <summary>
        ///RecNo
        /// </summary>
        [DisplayName("RecNo")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public String RecNo { get; set; }
        /// <summary>
        ///ProductNo
        /// </summary>
        [DisplayName("ProductNo")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public String ProductNo { get; set; }
        /// <summary>
        ///BatchNo
        /// </summary>
        [DisplayName("BatchNo")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public String BatchNo { get; set; }
        /// <summary>
        ///Count
        /// </summary>
        [DisplayName("Count")]
        public Int32? Count { get; set; }
        /// <summary>
        ///PlanCount
        /// </summary>
        [DisplayName("PlanCount")]
        public Int32? PlanCount { get; set; }
        /// <summary>
        ///BaseCount
        /// </summary>
        [DisplayName("BaseCount")]
        public Int32? BaseCount { get; set; }
        /// <summary>
        ///AddOn
        /// </summary>
        [DisplayName("AddOn")]
        public DateTime? AddOn { get; set; }

        /// <summary>
        /// Create is empty, so unlike WMS_InvDetail the creation time is not stamped here.
        /// </summary>
        public override void Create()
        {
        }
        /// <summary>
        /// Convert.ToInt32 turns "42" into ID = 42 and null into 0, while non-numeric or
        /// out-of-range text throws.
        /// </summary>
        public override void Modify(string KeyValue)
        {
            this.ID = Convert.ToInt32(KeyValue);
        }
    }
}
