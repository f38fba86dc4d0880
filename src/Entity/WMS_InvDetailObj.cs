/*
 * Maps a WMS_InvDetailObj row linking a JCode and its ParentJCode at a given Level to a detail
 * line through InvDetailID and InvNo, keyed by integer ID. Create is not overridden, so AddOn is
 * not stamped here.
 */
using System;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using Mirara.Entity;

namespace Mirara.Entity
{
    [Description("WMS_InvDetailObj")]
    [PrimaryKey("ID")]
    public class WMS_InvDetailObj : E9TrackEntity
    {
        public Int32? ID { get; set; }
        public Int32? InvDetailID { get; set; }
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public String InvNo { get; set; }
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public String JCode { get; set; }
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public String ParentJCode { get; set; }
        public Int32? Level { get; set; }
        /// <summary>
        ///AddOn
        /// </summary>
        [DisplayName("AddOn")]
        public DateTime? AddOn { get; set; }

        /// <summary>
        /// As in WMS_InvDetail, "7" sets ID = 7, null sets 0, and non-numeric text throws
        /// FormatException.
        /// </summary>
        public override void Modify(string KeyValue)
        {
            this.ID = Convert.ToInt32(KeyValue);
        }
    }
}
