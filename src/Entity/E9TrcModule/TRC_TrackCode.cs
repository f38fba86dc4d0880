/*
 * Maps one row of the TRC_TrackCode table onto an E9TrackEntity subclass whose key is the nullable
 * integer ID. Every value column is either a string or a nullable value type, so an unset column
 * can stay null instead of taking a default such as 0. It lists the same properties with the same
 * types and display names as TRC_TrackCode_Actived. It overrides neither Create nor Modify, so
 * both keep E9TrackEntity's behaviour.
 */
using System;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using Mirara.Entity;

namespace Mirara.Entity.E9TrcModule
{
    /// <summary>
    /// Description holds the table name as a plain string and PrimaryKey names ID; because ID is
    /// Int32?, an instance can exist with no key value at all.
    /// </summary>
    [Description("TRC_TrackCode")]
    [PrimaryKey("ID")]
    public class TRC_TrackCode : E9TrackEntity
    {
        [DisplayName("ID")]
        public Int32? ID { get; set; }
        [DisplayName("JCode")]
        public String JCode { get; set; }
        [DisplayName("Level")]
        public Int32? Level { get; set; }
        [DisplayName("RCode")]
        public String RCode { get; set; }
        [DisplayName("RID")]
        public Int32? RID { get; set; }
        [DisplayName("ParentJCode")]
        public String ParentJCode { get; set; }
        [DisplayName("Status")]
        public Int32? Status { get; set; }
        [DisplayName("PrintCount")]
        public Int32? PrintCount { get; set; }
        [DisplayName("Remark")]
        public String Remark { get; set; }
        [DisplayName("TaskNo1")]
        public String TaskNo1 { get; set; }
        [DisplayName("PackFlag")]
        public Int32? PackFlag { get; set; }
        [DisplayName("SourceFlag")]
        public Int32? SourceFlag { get; set; }
        [DisplayName("EquipNo")]
        public String EquipNo { get; set; }
        [DisplayName("ScanNo")]
        public Int32? ScanNo { get; set; }
        [DisplayName("ScanNo2")]
        public Int32? ScanNo2 { get; set; }
        [DisplayName("BoxNo")]
        public String BoxNo { get; set; }
        [DisplayName("LineName")]
        public String LineName { get; set; }
        [DisplayName("TaskNo")]
        public String TaskNo { get; set; }
        [DisplayName("ActiveBatchNo")]
        public String ActiveBatchNo { get; set; }
        [DisplayName("ImportBatchNo")]
        public String ImportBatchNo { get; set; }
        [DisplayName("PrintBatchNo")]
        public String PrintBatchNo { get; set; }
        [DisplayName("PrintBoxNo")]
        public String PrintBoxNo { get; set; }
        [DisplayName("AddBy")]
        public String AddBy { get; set; }
        /// <summary>
        ///AddOn
        /// </summary>
        [DisplayName("AddOn")]
        public DateTime? AddOn { get; set; }
        [DisplayName("EditBy")]
        public String EditBy { get; set; }
        /// <summary>
        /// EditOn is typed String while AddOn above is DateTime?, so an edit time is held as text,
        /// and parsing or formatting it is left to whatever code sets or reads it.
        /// </summary>
        [DisplayName("EditOn")]
        public String EditOn { get; set; }
        [DisplayName("FlagDelete")]
        public Int32? FlagDelete { get; set; }
        [DisplayName("AppendCode")]
        public String AppendCode { get; set; }
        [DisplayName("BatchNum1")]
        public Int32? BatchNum1 { get; set; }
        [DisplayName("BatchNum2")]
        public Int32? BatchNum2 { get; set; }
        [DisplayName("Fuzzy")]
        public Int32? Fuzzy { get; set; }
    }
}
