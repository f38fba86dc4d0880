/*
 * Maps a WMS_Inv_ScanIn row recording one JCode against a detail line (InvDetailID and InvNo),
 * with ScanType, Level, BaseCount, PackCount and AddOn, keyed by integer ID. None of its strings
 * carry DisplayFormat(ConvertEmptyStringToNull = false), so a binder honouring that attribute may
 * turn empty input into null here. Both overrides at the end are empty.
 */
using System;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using Mirara.Entity;

namespace Mirara.Entity
{
    [Description("WMS_Inv_ScanIn")]
    [PrimaryKey("ID")]
    public class WMS_Inv_ScanIn : E9TrackEntity
    {
        /// <summary>
        ///ID
        /// </summary>
        [DisplayName("ID")]
        public Int32? ID { get; set; }
        /// <summary>
        ///InvDetailID
        /// </summary>
        [DisplayName("InvDetailID")]
        public Int32? InvDetailID { get; set; }
        /// <summary>
        ///InvNo
        /// </summary>
        [DisplayName("InvNo")]
        public String InvNo { get; set; }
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
        /// Create leaves AddOn untouched, so the scan time is only whatever the caller assigned.
        /// </summary>
        public override void Create()
        {
        }
        /// <summary>
        /// KeyValue is ignored and ID is not set from it, unlike WMS_InvDetail; any key must
        /// already be on the object.
        /// </summary>
        public override void Modify(string KeyValue)
        {

        }
    }
}
