/*
 * Holds one result row of a print check, tying a JCode to a CheckNo with a CheckResult and audit
 * columns. Create and Modify are empty, so every value, audit fields included, comes from the
 * caller.
 */
using Mirara.DataAccess.Attributes;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Mirara.Entity
{
    /// <summary>
    /// The key attribute names CheckNo, not ID, which is the same column TRC_PrintCheck uses as its
    /// key.
    /// </summary>
    [DescriptionAttribute("TRC_PrintCheck_Detail"),PrimaryKeyAttribute("CheckNo")]
    public class TRC_PrintCheck_Detail:E9TrackEntity
    {
        #region Model
        [DisplayNameAttribute("ID")]
        public int? ID { get; set; }
        [DisplayName("CheckNo"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string CheckNo { get; set; }
        [DisplayName("JCode"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string JCode { get; set; }
        [DisplayName("CheckResult")]  
        public int? CheckResult { get; set; }
        [DisplayName("Remark"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string Remark { get; set; }
        /// <summary>
        /// AddBy and EditBy carry no DisplayFormat here, so empty strings in them fall under the
        /// default empty-to-null conversion wherever DisplayFormat is applied.
        /// </summary>
        [DisplayName("AddBy")]  
        public string AddBy { get; set; }
        [DisplayName("AddOn")]  
        public DateTime? AddOn { get; set; }
        [DisplayName("EditBy")]  
        public string EditBy { get; set; }
        [DisplayName("EditOn")]  
        public DateTime? EditOn { get; set; }
        [DisplayName("FlagDelete")]  
        public bool? FlagDelete { get; set; }
        #endregion Model

        public override void Create()
        {

        }

        public override void Modify(string KeyValue)
        {
            
        }
    }
}
