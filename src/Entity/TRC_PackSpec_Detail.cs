/*
 * Maps one TRC_PackSpec_Detail record as an E9TrackEntity with nullable fields, keyed on ID
 * through PrimaryKeyAttribute. Create stamps the adding user and the local time, while Modify has
 * an empty body and changes no field, so EditBy and EditOn hold only what the caller assigns. Each
 * string property carries DisplayFormat(ConvertEmptyStringToNull = false), so a bound empty string
 * stays "" instead of becoming null. IsPallet and PrintSpec are nullable too, so an unset value
 * stays null rather than becoming false or 0.
 */
using System;
using Mirara.Utilities;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;
using System.ComponentModel.DataAnnotations;

namespace Mirara.Entity
{
    ///<summary>
    ///TRC_PackSpec_Detail
    ///</summary>
    [Description("TRC_PackSpec_Detail"), PrimaryKeyAttribute("ID")]
    public class TRC_PackSpec_Detail : E9TrackEntity
    {
        ///<summary>
        ///ID
        ///</summary>		
        [DisplayName("ID")]
        public int? ID { get; set; }
        ///<summary>
        ///PackSpecNo
        ///</summary>		
        [DisplayName("PackSpecNo"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string PackSpecNo { get; set; }
        ///<summary>
        ///Level
        ///</summary>		
        [DisplayName("Level")]
        public int? Level { get; set; }
        ///<summary>
        ///Name
        ///</summary>		
        [DisplayName("Name"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Name { get; set; }
        ///<summary>
        ///Count
        ///</summary>		
        [DisplayName("Count")]
        public int? Count { get; set; }
        ///<summary>
        ///PrintCount
        ///</summary>		
        [DisplayName("PrintCount")]
        public int? PrintCount { get; set; }
        ///<summary>
        ///PrintSpec
        ///</summary>		
        [DisplayName("PrintSpec")]
        public float? PrintSpec { get; set; }
        ///<summary>
        ///Remark
        ///</summary>		
        [DisplayName("Remark"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Remark { get; set; }
        ///<summary>
        ///ReportID
        ///</summary>		
        [DisplayName("ReportID"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string ReportID { get; set; }
        ///<summary>
        ///AddBy
        ///</summary>		
        [DisplayName("AddBy"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string AddBy { get; set; }
        ///<summary>
        ///AddOn
        ///</summary>		
        [DisplayName("AddOn")]
        public DateTime? AddOn { get; set; }
        ///<summary>
        ///EditBy
        ///</summary>		
        [DisplayName("EditBy"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string EditBy { get; set; }
        ///<summary>
        ///EditOn
        ///</summary>		
        [DisplayName("EditOn")]
        public DateTime? EditOn { get; set; }
        ///<summary>
        ///FlagDelete
        ///</summary>		
        [DisplayName("FlagDelete")]
        public int? FlagDelete { get; set; }
        /// <summary>
        /// IsPallet
        /// </summary>
        [DisplayName("IsPallet")]
        public Boolean? IsPallet { get; set; }
        /// <summary>   
        /// ReportID2  
        /// </summary>
        [DisplayName("ReportID2"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string ReportID2 { get; set; }
        /// <summary>
        /// 创建用户主键
        /// </summary>       
        public override void Create()
        {
            // AddBy is the UserId of the object that ManageProvider.Provider.Current() returns.
            // The chain is dereferenced with no null check, so if Current() returns null this line
            // throws NullReferenceException and AddOn below is never set.
            this.AddBy = ManageProvider.Provider.Current().UserId;
            // DateTime.Now gives local time, not UTC. Calling Create again overwrites both AddBy
            // and AddOn with the current user and the new time.
            this.AddOn = DateTime.Now;
        }

        /// <summary>
        /// 修改用户主键
        /// </summary>
        /// <param name="KeyValue"></param>
        public override void Modify(string KeyValue)
        {
        }
    }
}
