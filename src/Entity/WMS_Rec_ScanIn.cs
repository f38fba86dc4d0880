/*
 * Maps a WMS_Rec_ScanIn row recording one JCode against a detail line (RecDetailID and RecNo),
 * with ScanType, Level, BaseCount, PackCount and AddOn, keyed by integer ID. Its strings carry no
 * DisplayFormat(ConvertEmptyStringToNull = false), so a binder honouring that attribute may store
 * empty input as null. Both overrides at the end are empty.
 */
using System;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using Mirara.Entity;

namespace Mirara.Entity
{
    [Description("WMS_Rec_ScanIn")]
    [PrimaryKey("ID")]
    public class WMS_Rec_ScanIn : E9TrackEntity
    {
        /// <summary>
        ///ID
        /// </summary>
        [DisplayName("ID")]
        public Int32? ID { get; set; }
        /// <summary>
        ///RecDetailID
        /// </summary>
        [DisplayName("RecDetailID")]
        public Int32? RecDetailID { get; set; }
        /// <summary>
        ///RecNo
        /// </summary>
        [DisplayName("RecNo")]
        public String RecNo { get; set; }
        /// <summary>
        ///JCode
        /// </summary>
        [DisplayName("JCode")]
        public String JCode { get; set; }
        /// <summary>
        ///ScanType
        /// </summary>
        [DisplayName("ScanType")]
        public Int32? ScanType { get; set; }
        /// <summary>
        ///AddOn
        /// </summary>
        [DisplayName("AddOn")]
        public DateTime? AddOn { get; set; }
        /// <summary>
        ///Level
        /// </summary>
        [DisplayName("Level")]
        public Int32? Level { get; set; }
        /// <summary>
        ///BaseCount
        /// </summary>
        [DisplayName("BaseCount")]
        public Int32? BaseCount { get; set; }
        /// <summary>
        ///PackCount
        /// </summary>
        [DisplayName("PackCount")]
        public Int32? PackCount { get; set; }


        /// <summary>
        /// No fields are filled in here, so AddOn holds only what the caller assigned.
        /// </summary>
        public override void Create()
        {
        }
        /// <summary>
        /// KeyValue is ignored and ID keeps whatever value it already had, unlike WMS_RecDetail.
        /// </summary>
        public override void Modify(string KeyValue)
        {

        }
    }
}
