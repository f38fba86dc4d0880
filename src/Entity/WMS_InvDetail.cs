/*
 * Maps a detail line of the WMS_InvDetail table, keyed by the integer ID and carrying the InvNo
 * string of its header along with product, batch, count, PO, PRCode and Voucher fields. Create
 * stamps the creation time and Modify turns the key string into ID. Nullable counts let an
 * unrecorded quantity stay null rather than 0.
 */
using System;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using Mirara.Entity;

namespace Mirara.Entity
{
    [Description("WMS_InvDetail")]
    [PrimaryKey("ID")]
    public class WMS_InvDetail : E9TrackEntity
    {
        /// <summary>
        ///ID
        /// </summary>
        [DisplayName("ID")]
        public Int32? ID { get; set; }
        /// <summary>
        ///InvNo
        /// </summary>
        [DisplayName("InvNo")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public String InvNo { get; set; }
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
        ///NoScan
        /// </summary>
        [DisplayName("NoScan")]
        public Int32? NoScan { get; set; }
        /// <summary>
        ///AddOn
        /// </summary>
        [DisplayName("AddOn")]
        public DateTime? AddOn { get; set; }
        /// <summary>
        ///PO
        /// </summary>
        [DisplayName("PO")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public String PO { get; set; }
        /// <summary>
        ///PRCode
        /// </summary>
        [DisplayName("PRCode")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public String PRCode { get; set; }
        /// <summary>
        ///Voucher
        /// </summary>
        [DisplayName("Voucher")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public String Voucher { get; set; }

        /// <summary>
        /// DateTime.Now gives local machine time and overwrites any AddOn the caller had already
        /// set.
        /// </summary>
        public override void Create()
        {
            AddOn = DateTime.Now;
        }
        /// <summary>
        /// Convert.ToInt32 parses the key: "15" gives ID = 15 and null gives 0, while "abc" throws
        /// FormatException and "3000000000" throws OverflowException, since it is beyond
        /// Int32.MaxValue.
        /// </summary>
        public override void Modify(string KeyValue)
        {
            this.ID = Convert.ToInt32(KeyValue);
        }
    }
}
