/*
 * Holds one row of a track-code query as plain settable properties, mixing code links (JCode,
 * ParentJCode, Level), product details and work-task details. It has no behaviour of its own, so
 * any property not filled keeps its type default: null strings, zero numbers and
 * DateTime.MinValue.
 */
using System;

namespace Mirara.Business.Entity.E9TrcModule
{
    /// <summary>
    /// 二维码查询
    /// </summary>
    public class TRC_TrackCodeFind
    {
        public int ID { get; set; }
        public string JCode { get; set; }
        public string ParentJCode { get; set; }
        public string BatchNo { get; set; }
        public int Level { get; set; }
        public string ProductName { get; set; }
        public string RCode { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// Non-nullable, so a row with no edit time reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime EditOn { get; set; }
        public string PackFlag { get; set; }
        public string TaskNo { get; set; }
        public string BoxNo { get; set; }
        public int ScanNo { get; set; }
        public string PrintBatchNo { get; set; }
        public int ProductID { get; set; }
        public string AppendCode { get; set; }
        public string PkgLayerAction { get; set; }
        public int Count { get; set; }
        public string ProductNo { get; set; }
        public string TypeNo { get; set; }
        public string ProductShortName { get; set; }
        public string SourceCode { get; set; }
        public string Spec { get; set; }
        public string ProdType { get; set; }
        public string AuthorizedNo { get; set; }
        public string PackageSpec { get; set; }
        public string PackUnit { get; set; }
        /// <summary>
        /// Kept as text rather than a number, so any ratio arithmetic must parse it first.
        /// </summary>
        public string PkgRatio { get; set; }
        public string Version { get; set; }
        public string TaskStatus { get; set; }

        /// <summary>
        /// The empty constructor lets the object be created first and have its properties filled
        /// one by one afterward.
        /// </summary>
        public TRC_TrackCodeFind()
        {

        }
    }
}
