/*
 * Logs one action on a task: its type, description and count, and when and by whom it was added or
 * edited. Create and Modify stamp the audit fields from the current user and the local time.
 */
using System;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;

namespace Mirara.Entity
{
    [Description("TRC_WorkTaskLog")]
    [PrimaryKey("ID")]
    public class TRC_WorkTaskLog : E9TrackEntity
    {
        [DisplayName("ID")]
        public int? ID { get; set; }
        [DisplayName("TaskNo")]
        public string TaskNo { get; set; }
        [DisplayName("ActionType")]
        public string ActionType { get; set; }
        [DisplayName("ActionDescription")]
        public string ActionDescription { get; set; }
        [DisplayName("AcrionCount")]
        public int? AcrionCount { get; set; }
        [DisplayName("AddBy")]
        public string AddBy { get; set; }
        [DisplayName("AddOn")]
        public DateTime? AddOn { get; set; }
        /// <summary>
        /// AddOnN is a string kept beside the DateTime AddOn, and nothing in this class fills it.
        /// </summary>
        [DisplayName("AddOnN")]
        public string AddOnN { get; set; }
        [DisplayName("EditBy")]
        public string EditBy { get; set; }
        [DisplayName("EditOn")]
        public DateTime? EditOn { get; set; }
        [DisplayName("FlagDelete")]
        public int? FlagDelete { get; set; }

        public override void Create()
        {
            // A null or empty UserId is recorded as "System". Modify has no such fallback, so
            // EditBy may stay null or empty.
            AddBy = string.IsNullOrEmpty(Mirara.Utilities.ManageProvider.Provider.Current().UserId) ? "System" : Mirara.Utilities.ManageProvider.Provider.Current().UserId;
            AddOn = DateTime.Now;
        }

        public override void Modify(string KeyValue)
        {
            EditBy = Mirara.Utilities.ManageProvider.Provider.Current().UserId;
            EditOn = DateTime.Now;
        }
    }
}
