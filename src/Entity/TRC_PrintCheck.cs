/*
 * Holds one print check header keyed by CheckNo rather than ID. Create stamps the creating account
 * and time and starts Status at 0. Modify sets only CheckNo from the key, with no conversion.
 */
using Mirara.DataAccess.Attributes;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Mirara.Entity
{
    [DescriptionAttribute("TRC_PrintCheck"),PrimaryKeyAttribute("CheckNo")]
    public class TRC_PrintCheck:E9TrackEntity
    {
        #region Model
        [DisplayNameAttribute("ID")]
        public int? ID { get; set; }
        [DisplayName("编号"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string CheckNo { get; set; }
        [DisplayName("状态")]  
        public int? Status { get; set; }
        [DisplayName("数量")]  
        public int? Count { get; set; }
        [DisplayName("备注"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string Remark { get; set; }
        [DisplayName("创建人"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string AddBy { get; set; }
        [DisplayName("创建时间")]  
        public DateTime? AddOn { get; set; }
        /// <summary>
        /// EditBy lacks the DisplayFormat setting used on the other strings, so wherever that
        /// attribute is honoured an empty EditBy is converted to null by default.
        /// </summary>
        [DisplayName("编辑人")] 
        public string EditBy { get; set; }
        [DisplayName("编辑时间")]  
        public DateTime? EditOn { get; set; }
        [DisplayName("是否有效")]  
        public bool? FlagDelete { get; set; }
        #endregion Model

        public override void Create()
        {
            // Account is used here, not UserId as in TRC_ExportTemplate and
            // TRC_Product_ExtendInfo.
            AddBy = Mirara.Utilities.ManageProvider.Provider.Current().Account;
            AddOn = DateTime.Now;
            Status = 0;
        }

        public override void Modify(string KeyValue)
        {
            CheckNo = KeyValue;
        }
    }
}
