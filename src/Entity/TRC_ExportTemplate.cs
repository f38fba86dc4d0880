/*
 * Holds one export template: sender, manufacturer and receiver details, all as strings, plus who
 * created and last edited it. Create stamps AddOn and AddBy from the clock and the current user.
 * Modify(int?) sets the key together with EditOn and EditBy. A new row should therefore go through
 * Create, and an update through Modify, before it is saved. Both methods depend on
 * ManageProvider.Provider.Current() returning a user.
 */
using Mirara.DataAccess.Attributes;
using Mirara.Utilities;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Mirara.Entity
{
    /// <summary>
    /// The attributes give the entity name "TRC_ExportTemplate" and declare ID, the value Modify
    /// assigns, as its primary key.
    /// </summary>
    [DescriptionAttribute("TRC_ExportTemplate"),PrimaryKeyAttribute("ID")]
    public class TRC_ExportTemplate:E9TrackEntity
    {
        #region Model
        [DisplayNameAttribute("ID")]
        public int? ID { get; set; }
        /// <summary>
        /// 发件方公司全称
        /// </summary> 
        [DisplayName("SenderCompany"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string SenderCompany { get; set; }
        /// <summary>
        /// SenderINV and SenderPO, like the other string columns here, are free text with no format
        /// or length checks in this class.
        /// </summary>
        [DisplayName("SenderINV"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string SenderINV { get; set; }
        [DisplayName("SenderPO"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string SenderPO { get; set; }
        /// <summary>
        /// 发件方GLN
        /// </summary> 
        [DisplayName("SenderGLN"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string SenderGLN { get; set; }
        /// <summary>
        /// 发件方药品经营许可证号
        /// </summary> 
        [DisplayName("SenderLicense"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string SenderLicense { get; set; }
        /// <summary>
        /// 生产企业名称（标识单品/集合包装的生产企业的各项信息）
        /// </summary> 
        [DisplayName("ManufactureCompany"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string ManufactureCompany { get; set; }
        /// <summary>
        /// 生产企业省份名称（标识单品/集合包装的生产企业的各项信息）
        /// </summary> 
        [DisplayName("ManufactureState"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string ManufactureState { get; set; }
        /// <summary>
        /// 生产企业城市名称（标识单品/集合包装的生产企业的各项信息）
        /// </summary> 
        [DisplayName("ManufactureCity"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string ManufactureCity { get; set; }
        /// <summary>
        /// 生产企业GLN（标识单品/集合包装的生产企业GLN）
        /// </summary> 
        [DisplayName("ManufactureGLN"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string ManufactureGLN { get; set; }
        /// <summary>
        /// 生产企业国家地区（标识单品/集合包装的生产企业国家地区）
        /// </summary> 
        [DisplayName("ManufactureCountry"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string ManufactureCountry { get; set; }
        /// <summary>
        /// 生产企业邮编（标识单品/集合包装的生产企业邮编）
        /// </summary> 
        [DisplayName("ManufacturePostalCode"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string ManufacturePostalCode { get; set; }
        /// <summary>
        /// 生产企业街道地址（标识单品/集合包装的生产企业地址）
        /// </summary> 
        [DisplayName("ManufactureStreet"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string ManufactureStreet { get; set; }
        /// <summary>
        /// 收件方公司名称
        /// </summary> 
        [DisplayName("RecieverCompany"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string RecieverCompany { get; set; }
        /// <summary>
        /// 收件方GLN
        /// </summary> 
        [DisplayName("RecieverGLN"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string RecieverGLN { get; set; }
        /// <summary>
        /// 收件方公司所在城市名称
        /// </summary> 
        [DisplayName("RecieverCity"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string RecieverCity { get; set; }
        /// <summary>
        /// 收件方公司所在省份名称
        /// </summary> 
        [DisplayName("RecieverState"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string RecieverState { get; set; }
        /// <summary>
        /// 收件方邮政编码
        /// </summary> 
        [DisplayName("RecieverPostalCode"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string RecieverPostalCode { get; set; }
        /// <summary>
        /// 收件方国家地区
        /// </summary> 
        [DisplayName("RecieverCountry"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string RecieverCountry { get; set; }
        /// <summary>
        /// 收件方公司所在街道
        /// </summary> 
        [DisplayName("RecieverStreet"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string RecieverStreet { get; set; }
        /// <summary>
        /// RecieverShippingDate is a string, not a DateTime, so no date parsing or validation
        /// happens here; any text, including an empty one, is stored as given.
        /// </summary>
        [DisplayName("RecieverShippingDate"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string RecieverShippingDate { get; set; }
        [DisplayName("Remark"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string Remark { get; set; }
        /// <summary>
        /// AddOn and EditOn are filled from DateTime.Now, which is local machine time, not UTC.
        /// </summary>
        [DisplayName("AddOn")]  
        public DateTime? AddOn { get; set; }
        [DisplayName("EditOn")]  
        public DateTime? EditOn { get; set; }
        [DisplayName("AddBy"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string AddBy { get; set; }
        [DisplayName("EditBy"),DisplayFormat(ConvertEmptyStringToNull = false)]    //空值转空字符
        public string EditBy { get; set; }
        #endregion Model
        /// <summary>
        /// Create only stamps the creation audit fields; it leaves ID null and does not touch
        /// EditOn or EditBy.
        /// </summary>
        public override void Create()
        {
            AddOn = DateTime.Now;
            // This stores the UserId property of the current user, not the Account property that
            // TRC_PrintCheck.Create records.
            AddBy = ManageProvider.Provider.Current().UserId;
        }
        /// <summary>
        /// Modify takes an int? instead of the string key that the other entities' Modify overrides
        /// take. It is therefore a separate method, not an override, and a call through the string
        /// signature does not run it.
        /// </summary>
        public void Modify(int? KeyValue)
        {
            // Passing null leaves the key null but still stamps EditOn and EditBy.
            this.ID = KeyValue;
            EditOn = DateTime.Now;
            EditBy = ManageProvider.Provider.Current().UserId;
        }
    }
}
