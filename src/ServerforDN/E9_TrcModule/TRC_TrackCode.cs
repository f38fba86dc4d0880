using System;

namespace Mirara.ServerforDN.E9_TrcModule
{
    /// <summary>
    /// A code as the export procedures give it back: a plain row, filled column by column.
    /// </summary>
    public class TRC_TrackCode
    {
        public string TaskNo { get; set; }
        public string TaskNo1 { get; set; }
        public string JCode { get; set; }
        public string ParentJCode { get; set; }
        public string RCode { get; set; }
        public string AppendCode { get; set; }
        public int Level { get; set; }
        public int PackFlag { get; set; }
        public int BatchNum1 { get; set; }
        public int BatchNum2 { get; set; }
        public int Fuzzy { get; set; }
        public int FlagDelete { get; set; }
        public DateTime AddOn { get; set; }
        public string EditOn { get; set; }
    }
}
