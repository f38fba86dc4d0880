/*
 * Holds one parameter entry with a code, category, name and string value, linked to a parent entry
 * through ParaParentID; Modify parses the string key into ID.
 */
using Mirara.DataAccess.Attributes;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Mirara.Entity
{
    [DescriptionAttribute("TRC_ParaSet"),PrimaryKeyAttribute("ID")]
    public class TRC_ParaSet:E9TrackEntity
    {
        #region Model
        [DisplayNameAttribute("ID")]
        public int? ID { get; set; }
        [DisplayName("编码"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string ParaCode { get; set; }
        [DisplayName("参数类型"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string Category { get; set; }
        [DisplayName("名称"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string ParaName { get; set; }
        /// <summary>
        /// ParaValue is kept as a string whatever the setting represents, so readers must convert
        /// it themselves, e.g. "30" to 30.
        /// </summary>
        [DisplayName("参数值"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string ParaValue { get; set; }
        [DisplayName("父级编码")]  
        public int? ParaParentID { get; set; }
        [DisplayName("备注"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string Remark { get; set; }
        #endregion Model

        public override void Create()
        {

        }

        public override void Modify(string KeyValue)
        {
            // Convert.ToInt32 gives 0 for a null key and throws on text such as "x1".
            ID = Convert.ToInt32(KeyValue);
        }
    }
}
