/*
 * Holds extended packaging and tagging details for a product, joined by ProductID. Create stamps
 * AddOn and AddBy. Modify parses the string key into ID and stamps EditOn and EditBy. Both methods
 * take the time from DateTime.Now and the user from the current user's UserId.
 */
using Mirara.DataAccess.Attributes;
using Mirara.Utilities;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Mirara.Entity
{
    [DescriptionAttribute("TRC_Product_ExtendInfo"), PrimaryKeyAttribute("ID")]
    public class TRC_Product_ExtendInfo : E9TrackEntity
    {
        #region Model
        public int? ID { get; set; }
        public int? ProductID { get; set; }
        [DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string TypeNo { get; set; }
        /// <summary>
        /// PackageSpec is the one string here without ConvertEmptyStringToNull = false, so where
        /// the attribute default is honoured an empty value may become null.
        /// </summary>
        public string PackageSpec { get; set; }
        [DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string ProductSpec { get; set; }
        [DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string MinTagUnit { get; set; }
        [DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string MinPackUnit { get; set; }
        /// <summary>
        /// TagPackRatio and TagRatio are strings; nothing here parses or checks the ratios they
        /// hold.
        /// </summary>
        [DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string TagPackRatio { get; set; }
        [DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string TagRatio { get; set; }
        [DisplayNameAttribute("创建人"), DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string AddBy { get; set; }
        [DisplayNameAttribute("创建时间")]
        public DateTime? AddOn { get; set; }
        [DisplayNameAttribute("编辑人"), DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string EditBy { get; set; }
        [DisplayNameAttribute("编辑时间")]
        public DateTime? EditOn { get; set; }
        #endregion Model

        public override void Create()
        {
            AddOn = DateTime.Now;
            AddBy = ManageProvider.Provider.Current().UserId;
        }
        public override void Modify(string KeyValue)
        {
            // A key of "5" sets ID 5, while a non-numeric key throws before EditOn and EditBy are
            // stamped.
            ID = Convert.ToInt32(KeyValue);
            EditOn = DateTime.Now;
            EditBy = ManageProvider.Provider.Current().UserId;
        }
    }
}
