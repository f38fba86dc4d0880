/*
 * Holds two E9TrackEntity classes, each keyed on ID. Trc_ProductRCode_Log carries four counts of
 * product and RCode adds and updates, along with DataName and AddOn/AddBy. Its Create and Modify
 * bodies are empty, so every value comes from the caller. TRC_Product_RCode ties an RCode to a
 * product through ProductID and adds level, version, package ratio, sub-code and the two template
 * numbers. Its Create sets FlagDelete to 0 and stamps AddBy. Its Modify parses the key string into
 * ID and stamps EditBy and EditOn. Most of its strings keep a bound empty value as "" instead of
 * null.
 */
using System;
using Mirara.Utilities;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;
using System.ComponentModel.DataAnnotations;

namespace Mirara.Entity
{
    ///<summary>
    ///Trc_ProductRCode_Log
    ///</summary>
    [Description("Trc_ProductRCode_Log"), PrimaryKeyAttribute("ID")]
    public class Trc_ProductRCode_Log : E9TrackEntity
    {
        ///<summary>
        ///ID
        ///</summary>		
        [DisplayName("ID")]
        public int? ID { get; set; }
        ///<summary>
        ///DataName
        ///</summary>		
        [DisplayName("DataName"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string DataName { get; set; }
        ///<summary>
        ///ProAddNum
        ///</summary>		
        [DisplayName("ProAddNum")]
        public int? ProAddNum { get; set; }
        ///<summary>
        ///ProUpdateNum
        ///</summary>		
        [DisplayName("ProUpdateNum")]
        public int? ProUpdateNum { get; set; }
        ///<summary>
        ///RcodeAddNum
        ///</summary>		
        [DisplayName("RcodeAddNum")]
        public int? RcodeAddNum { get; set; }
        ///<summary>
        ///RcodeUpdateNum
        ///</summary>		
        [DisplayName("RcodeUpdateNum")]
        public int? RcodeUpdateNum { get; set; }
        ///<summary>
        ///AddOn
        ///</summary>		
        [DisplayName("AddOn")]
        public DateTime? AddOn { get; set; }
        ///<summary>
        ///AddBy
        ///</summary>		
        [DisplayName("AddBy")]
        public string AddBy { get; set; }
        /// <summary>
        /// 创建用户主键
        /// </summary>       
        public override void Create()
        {

        }

        /// <summary>
        /// 修改用户主键
        /// </summary>
        /// <param name="KeyValue"></param>
        public override void Modify(string KeyValue)
        {
            
        }
    }
    ///<summary>
    ///TRC_Product_RCode
    ///</summary>
    [Description("TRC_Product_RCode"), PrimaryKeyAttribute("ID")]
    public class TRC_Product_RCode:E9TrackEntity
    {
        ///<summary>
        ///ID
        ///</summary>		
        [DisplayName("ID")]
        public int? ID { get; set; }
        ///<summary>
        ///子类编码
        ///</summary>		
        [DisplayName("子类编码"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string TypeNo { get; set; }
        ///<summary>
        ///产品ID
        ///</summary>		
        [DisplayName("产品ID")]
        public int? ProductID { get; set; }
        ///<summary>
        ///资源码(GTIN)
        ///</summary>		
        [DisplayName("资源码(GTIN)")]
        public string RCode { get; set; }
        ///<summary>
        ///版本
        ///</summary>		
        [DisplayName("版本"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Version { get; set; }
        ///<summary>
        ///级别
        ///</summary>		
        [DisplayName("级别")]
        public int? Level { get; set; }
        ///<summary>
        ///CITICVersion
        ///</summary>		
        [DisplayName("CITICVersion"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string CITICVersion { get; set; }
        ///<summary>
        ///种子
        ///</summary>		
        [DisplayName("种子"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string PackageSpec { get; set; }
        ///<summary>
        ///创建人
        ///</summary>		
        [DisplayName("创建人")]
        public string AddBy { get; set; }
        ///<summary>
        ///创建时间
        ///</summary>		
        [DisplayName("创建时间")]
        public DateTime? AddOn { get; set; }
        ///<summary>
        ///编辑人
        ///</summary>		
        [DisplayName("编辑人")]
        public string EditBy { get; set; }
        ///<summary>
        ///编辑时间
        ///</summary>		
        [DisplayName("编辑时间")]
        public DateTime? EditOn { get; set; }
        ///<summary>
        ///是否有效
        ///</summary>		
        [DisplayName("是否有效")]
        public int? FlagDelete { get; set; }
        /// <summary>
        /// 包装比例
        /// </summary>   	
        [DisplayName("包装比例"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string PkgRatio { get; set; }
        /// <summary>
        /// 子级编码
        /// </summary>   	
        [DisplayName("子级编码"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string SubRCode { get; set; }
        /// <summary>
        /// 子级数量
        /// </summary>   	
        [DisplayName("子级数量"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string SubRCodeCount { get; set; }
        /// <summary>
        /// 整箱模板
        /// </summary>   	
        [DisplayName("整箱模板"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string SeedTemplateNo { get; set; }
        /// <summary>
        /// 零箱模板
        /// </summary>   	
        [DisplayName("零箱模板"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string SeedTemplateNo2 { get; set; }
        /// <summary>
        /// 码标识类
        /// </summary>   	
        [DisplayName("码标识类")]
        public Int32 IdentityType { get; set; }
        /// <summary>
        /// 包装类型
        /// </summary>   	
        [DisplayName("包装类型"),DisplayFormat(ConvertEmptyStringToNull = false)]
        public string PackingType { get; set; }
        /// <summary>
        /// AI has only a DisplayName and no summary. A bound empty string is kept as "" rather than
        /// turned into null.
        /// </summary>
        [DisplayName("AI"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string AI { get; set; }
        /// <summary>
        /// Filter follows the same empty-string rule as AI.
        /// </summary>
        [DisplayName("Filter"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Filter { get; set; }
        /// <summary>
        /// SnSource is an int?, so an unset value stays null. IdentityType, by contrast, is a plain
        /// Int32 and reads 0 when never assigned.
        /// </summary>
        [DisplayName("SnSource")]
        public int? SnSource { get; set; }
        /// <summary>   
        /// GCP  
        /// </summary>
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string GCP { get; set; }
        /// <summary>
        /// 创建用户主键
        /// </summary>       
        public override void Create()
        {
            // FlagDelete is set to 0 on every call, overwriting any value the caller set. Create
            // assigns no timestamp, so AddOn keeps whatever the caller put there.
            this.FlagDelete = 0;
            // AddBy comes from ManageProvider.Provider.Current().UserId. If Current() returns
            // null, this throws NullReferenceException after FlagDelete has already been set.
            this.AddBy = ManageProvider.Provider.Current().UserId;
        }

        /// <summary>
        /// 修改用户主键
        /// </summary>
        /// <param name="KeyValue"></param>
        public override void Modify(string KeyValue)
        {
            // Convert.ToInt32 parses KeyValue as a decimal integer: "42" gives ID 42 and null
            // gives 0. "abc" throws FormatException and "3000000000" throws OverflowException, and
            // in both cases ID, EditBy and EditOn keep their old values.
            this.ID = Convert.ToInt32(KeyValue);
            // The editor is read from the current user context in the same way Create reads the
            // adder.
            this.EditBy = ManageProvider.Provider.Current().UserId;
            // EditOn takes local time from DateTime.Now. Modify writes neither AddBy nor AddOn.
            this.EditOn = DateTime.Now;
        }
    }
}
