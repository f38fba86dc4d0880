using System;
using Mirara.Utilities;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;
using System.ComponentModel.DataAnnotations;

namespace Mirara.Entity
{
    ///<summary>
    ///TRC_Product
    ///</summary>
    [Description("TRC_Product"), PrimaryKeyAttribute("ID")]
    public class TRC_Product:E9TrackEntity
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
        ///编号
        ///</summary>		
        [DisplayName("编号"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string ProductNo { get; set; }
        ///<summary>
        ///剂型
        ///</summary>		
        [DisplayName("剂型"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string ProdType { get; set; }
        ///<summary>
        ///制剂规格
        ///</summary>		
        [DisplayName("制剂规格"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Spec { get; set; }
        ///<summary>
        ///名称
        ///</summary>		
        [DisplayName("名称"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string ProductName { get; set; }
        ///<summary>
        ///准字号
        ///</summary>		
        [DisplayName("准字号"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string AuthorizedNo { get; set; }
        ///<summary>
        ///包装规格
        ///</summary>		
        [DisplayName("包装规格"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string PackageSpec { get; set; }
        ///<summary>
        ///包装单位
        ///</summary>		
        [DisplayName("包装单位"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string PackUnit { get; set; }
        ///<summary>
        ///备注
        ///</summary>		
        [DisplayName("备注"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Remark { get; set; }
        ///<summary>
        ///状态
        ///</summary>		
        [DisplayName("状态")]
        public int? Status { get; set; }
        ///<summary>
        ///CITICVersion
        ///</summary>		
        [DisplayName("CITICVersion"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string CITICVersion { get; set; }
        ///<summary>
        ///创建人
        ///</summary>		
        [DisplayName("创建人"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string AddBy { get; set; }
        ///<summary>
        ///创建时间
        ///</summary>		
        [DisplayName("创建时间")]
        public DateTime? AddOn { get; set; }
        ///<summary>
        ///编辑人
        ///</summary>		
        [DisplayName("编辑人"), DisplayFormat(ConvertEmptyStringToNull = false)]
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
        /// 来源
        /// </summary>
        [DisplayName("来源")]
        public int? ComeFrom { get; set; }  
        /// <summary>
        /// 产品类别
        /// </summary>
        [DisplayName("产品类别")]
        public int? PhysicDetailType { get; set; }
        /// <summary>
        /// 物流产品码
        /// </summary>
        [DisplayName("物流产品码"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string SourceCode { get; set; }
        /// <summary>
        /// 有效期
        /// </summary>
        [DisplayName("有效期")]
        public int? ValidityTerm { get; set; }
        /// <summary>
        /// 称重起始
        /// </summary>
        [DisplayName("称重起始")]
        public float? WeighStart { get; set; }
        /// <summary>
        /// 称重结束
        /// </summary>
        [DisplayName("称重结束")]
        public float? WeighEnd { get; set; }
        /// <summary>
        /// 产品图片地址
        /// </summary>
        [DisplayName("产品图片地址"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string ImageUrl { get; set; }
        /// <summary>
        /// 总含量
        /// </summary>
        [DisplayName("总含量"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string TotalContent { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        [DisplayName("类型"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string ProductCategory { get; set; }
        /// <summary>
        /// 标准号
        /// </summary>
        [DisplayName("标准号"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string StandardNo { get; set; }
        /// <summary>
        /// 有效期至
        /// </summary>
        [DisplayName("有效期至"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string ValidUntil { get; set; }
        /// <summary>
        /// 毒性
        /// </summary>
        [DisplayName("毒性"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Toxicity { get; set; }
        /// <summary>
        /// 生产类型
        /// </summary>
        [DisplayName("生产类型"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string PesticideProduceType { get; set; }
        /// <summary>
        /// 往来单位编号
        /// </summary>
        [DisplayName("往来单位编号"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string ContactNo { get; set; }
        /// <summary>
        /// 国家药品编码
        /// </summary>
        [DisplayName("国家药品编码"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string CountryDrugCode { get; set; }
        /// <summary>
        /// 国家药品编码类型
        /// </summary>
        [DisplayName("国家药品编码类型"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string CountryDrugCodeType { get; set; }
        /// <summary>
        /// 自定义1
        /// </summary>
        [DisplayName("自定义1"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Print1 { get; set; }
        /// <summary>
        /// 自定义2
        /// </summary>
        [DisplayName("自定义2"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Print2 { get; set; }
        /// <summary>
        /// 自定义3
        /// </summary>
        [DisplayName("自定义3"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Print3 { get; set; }
        /// <summary>
        /// 自定义4
        /// </summary>
        [DisplayName("自定义4"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Print4 { get; set; }
        /// <summary>   
        /// 产品标签  
        /// </summary>
        [DisplayName("产品标签"), DisplayFormat(ConvertEmptyStringToNull = false)]
        public string E2 { get; set; }
        /// <summary>
        /// 创建用户主键
        /// </summary>       
        public override void Create()
        {
            // AuthorizedNo is forced to an empty string when it is null or empty, so the stored
            // value is never null for a new product. Because ConvertEmptyStringToNull is false on
            // this property, the empty string is kept rather than being turned back into null.
            if (string.IsNullOrEmpty(AuthorizedNo))
            {
                AuthorizedNo = "";
            }
            // A new product always starts with FlagDelete 0 and Status 0, whatever the caller set.
            // Code that creates a product in another state has to change these after Create runs,
            // or set them through a later update.
            this.FlagDelete = 0;
            // AddBy and AddOn are stamped here, as in TRC_PackSpec_Detail. The current user is read
            // from ManageProvider and needs a signed-in session.
            this.AddBy = ManageProvider.Provider.Current().UserId;
            this.AddOn = DateTime.Now;
            this.Status = 0;
        }

        /// <summary>
        /// 修改用户主键
        /// </summary>
        /// <param name="KeyValue"></param>
        public override void Modify(string KeyValue)
        {
            // KeyValue must be a numeric string. Convert.ToInt32 throws FormatException for text
            // such as "abc" and OverflowException for values beyond the Int32 range. A null
            // KeyValue becomes 0, which would point the update at ID 0. For example, "57" sets ID
            // 57.
            this.ID = Convert.ToInt32( KeyValue );
            // The editor and edit time are overwritten on every Modify, while AddBy and AddOn are
            // left alone, so the creation stamp survives edits.
            this.EditBy = ManageProvider.Provider.Current().UserId;
            // Local server time, matching the DateTime.Now stamp used elsewhere in these entities.
            this.EditOn = DateTime.Now;
        }
    }
}
