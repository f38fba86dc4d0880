/*
 * Maps a WMS_RecDetailObj row linking a JCode, its ParentJCode and a Level to a receipt detail
 * through RecDetailID and RecNo, keyed by integer ID. Create is not overridden, so AddOn is not
 * stamped here.
 */
using System;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using Mirara.Entity;

namespace Mirara.Entity
{
    [Description("WMS_RecDetailObj")]
    [PrimaryKey("ID")]
    public class WMS_RecDetailObj : E9TrackEntity
    {
        public Int32? ID { get; set; }
        public Int32? RecDetailID { get; set; }
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public String RecNo { get; set; }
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
        /// "9" sets ID = 9, null sets 0, and non-numeric text throws FormatException, as in
        /// WMS_RecDetail.
        /// </summary>
        public override void Modify(string KeyValue)
        {
            this.ID = Convert.ToInt32(KeyValue);
        }
    }
}
