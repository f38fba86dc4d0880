/*
 * Holds one packaging vendor: code, name, postal details, a contact, three phone numbers and three
 * mailboxes. It also has created, edited and deleted audit columns and a validity flag. Create
 * fills none of the audit columns and Modify only parses the key. AddBy, AddOn, EditBy, EditOn,
 * DeleteBy, DeleteOn and Flag_Delete therefore all depend on the caller.
 */
using Mirara.DataAccess.Attributes;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Mirara.Entity
{
    [DescriptionAttribute("TRC_PackageVendor"),PrimaryKeyAttribute("ID")]
    public class TRC_PackageVendor:E9TrackEntity
    {
        #region Model
        [DisplayNameAttribute("ID")]
        public int? ID { get; set; }
        [DisplayName("编号"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string Code { get; set; }
        [DisplayName("名称"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string Name { get; set; }
        [DisplayName("邮编"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string Post { get; set; }
        [DisplayName("地址"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string Address { get; set; }
        [DisplayName("联系人"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string Contact { get; set; }
        /// <summary>
        /// Tel1 to Tel3 and Mail1 to Mail3 are separate plain strings. Nothing here checks their
        /// format or keeps them filled in order, so Tel2 may hold a value while Tel1 is empty.
        /// </summary>
        [DisplayName("联系电话"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string Tel1 { get; set; }
        [DisplayName("其他电话"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string Tel2 { get; set; }
        [DisplayName("Tel3"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string Tel3 { get; set; }
        [DisplayName("邮箱"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string Mail1 { get; set; }
        [DisplayName("Mail2"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string Mail2 { get; set; }
        [DisplayName("Mail3"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string Mail3 { get; set; }
        [DisplayName("创建人"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string AddBy { get; set; }
        [DisplayName("创建时间")]  
        public DateTime? AddOn { get; set; }
        [DisplayName("修改人"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string EditBy { get; set; }
        [DisplayName("修改时间")]  
        public DateTime? EditOn { get; set; }
        [DisplayName("删除人"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string DeleteBy { get; set; }
        [DisplayName("删除时间")]  
        public DateTime? DeleteOn { get; set; }
        /// <summary>
        /// Because it is bool?, Flag_Delete can be true, false or null. The class never sets it, so
        /// a new vendor stays null until a caller assigns it.
        /// </summary>
        [DisplayName("是否有效")]  
        public bool? Flag_Delete { get; set; }
        #endregion Model

        public override void Create()
        {

        }

        public override void Modify(string KeyValue)
        {
            // The key is parsed with Convert.ToInt32, so "12" sets ID 12 and null sets 0.
            ID = Convert.ToInt32(KeyValue);
        }
    }
}
