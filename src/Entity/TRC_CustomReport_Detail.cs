/*
 * Carries one detail row of a custom report as nullable properties, mapped through the attributes
 * on the class, with a Modify step that turns a string key into the integer ID.
 */
using Mirara.DataAccess.Attributes;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Mirara.Entity
{
    /// <summary>
    /// The class attributes give the entity name "TRC_CustomReport_Detail" and name ID as the
    /// primary key property.
    /// </summary>
    [DescriptionAttribute("TRC_CustomReport_Detail"),PrimaryKeyAttribute("ID")]
    public class TRC_CustomReport_Detail:E9TrackEntity
    {
        #region Model
        [DisplayNameAttribute("ID")]
        public int? ID { get; set; }
        [DisplayName("ReportID")]  
        public int? ReportID { get; set; }
        [DisplayName("ConType")]  
        public int? ConType { get; set; }
        [DisplayName("Content"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string Content { get; set; }
        [DisplayName("ConStyle"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string ConStyle { get; set; }
        [DisplayName("ColumnNum")]  
        public int? ColumnNum { get; set; }
        /// <summary>
        /// 数据源
        /// </summary> 
        [DisplayName("Source"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string Source { get; set; }
        /// <summary>
        /// 1：主表数据源，2：副表数据源
        /// </summary> 
        [DisplayName("SourceType")]  
        public int? SourceType { get; set; }
        [DisplayName("SourceWhere"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string SourceWhere { get; set; }
        [DisplayName("Sort")]  
        public int? Sort { get; set; }
        [DisplayName("Addon")]  
        public DateTime? Addon { get; set; }
        [DisplayName("AddBy"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string AddBy { get; set; }
        [DisplayName("Remark"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string Remark { get; set; }
        #endregion Model

        /// <summary>
        /// Create sets nothing, so Addon and AddBy stay null unless the caller fills them before
        /// saving.
        /// </summary>
        public override void Create()
        {

        }

        /// <summary>
        /// Modify parses the key with Convert.ToInt32. "17" gives ID 17 and a null string gives 0,
        /// while text such as "abc" or a number past the int range throws instead of leaving ID
        /// unchanged.
        /// </summary>
        public override void Modify(string KeyValue)
        {
            ID = Convert.ToInt32(KeyValue);
        }
    }
}
