/*
 * Maps a document header row of the WMS_Rec table with purchase order, source, party, shipping,
 * status, warehouse, factory, audit, soft-delete and quantity fields. Its declared key is the
 * string RecNo, so ID is an ordinary column. WMS_RecDetail, WMS_RecDetailObj and WMS_Rec_ScanIn
 * each carry a RecNo string as well. Compared with WMS_Inv it has RecType in place of InvType and
 * no Desadv field, and Create stamps AddOn where WMS_Inv's Create does nothing.
 */
using System;
using System.ComponentModel;
using Mirara.DataAccess.Attributes;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using Mirara.Entity;

namespace Mirara.Entity
{
    /// <summary>
    /// PrimaryKey names RecNo, not ID. Where a binder honours
    /// DisplayFormat(ConvertEmptyStringToNull = false), the string properties marked with it keep
    /// "" rather than null, so an empty RecNo would stay an empty string.
    /// </summary>
    [Description("WMS_Rec")]
    [PrimaryKey("RecNo")]
    public class WMS_Rec : E9TrackEntity
    {
        /// <summary>
        ///ID
        /// </summary>
        [DisplayName("ID")]
        public Int32? ID { get; set; }
        /// <summary>
        ///编号
        /// </summary>
        [DisplayName("编号")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public String RecNo { get; set; }
        /// <summary>
        ///采购订单号
        /// </summary>
        [DisplayName("采购订单号")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public String PO { get; set; }
        /// <summary>
        ///类型
        /// </summary>
        [DisplayName("类型")]
        public Int32? RecType { get; set; }
        /// <summary>
        ///来源单号
        /// </summary>
        [DisplayName("来源单号")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public String SourceCode { get; set; }
        /// <summary>
        ///生产商
        /// </summary>
        [DisplayName("生产商")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public String Manufacture { get; set; }
        /// <summary>
        ///发货方
        /// </summary>
        [DisplayName("发货方")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public String Sender { get; set; }
        /// <summary>
        ///收货方
        /// </summary>
        [DisplayName("收货方")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public String Reciever { get; set; }
        /// <summary>
        ///发运单号
        /// </summary>
        [DisplayName("发运单号")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public String ShippingNo { get; set; }
        /// <summary>
        ///发运时间
        /// </summary>
        [DisplayName("发运时间")]
        public DateTime? ShippingOn { get; set; }
        /// <summary>
        ///发运方式
        /// </summary>
        [DisplayName("发运方式")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public String ShippingType { get; set; }
        /// <summary>
        ///状态
        /// </summary>
        [DisplayName("状态")]
        public Int32? Status { get; set; }
        /// <summary>
        ///仓库
        /// </summary>
        [DisplayName("仓库")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public String CompanyId { get; set; }
        /// <summary>
        ///所属工厂
        /// </summary>
        [DisplayName("所属工厂")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public String DepartmentId { get; set; }
        /// <summary>
        ///创建时间
        /// </summary>
        [DisplayName("创建时间")]
        public DateTime? AddOn { get; set; }
        /// <summary>
        ///创建人
        /// </summary>
        [DisplayName("创建人")]
        public String AddBy { get; set; }
        /// <summary>
        ///编辑时间
        /// </summary>
        [DisplayName("编辑时间")]
        public DateTime? EditOn { get; set; }
        /// <summary>
        ///编辑人
        /// </summary>
        [DisplayName("编辑人")]
        public String EditBy { get; set; }
        /// <summary>
        ///删除时间
        /// </summary>
        [DisplayName("删除时间")]
        public DateTime? DeleteOn { get; set; }
        /// <summary>
        ///删除人
        /// </summary>
        [DisplayName("删除人")]
        public String DeleteBy { get; set; }
        /// <summary>
        ///是否删除
        /// </summary>
        [DisplayName("是否删除")]
        public Boolean? IsDeleted { get; set; }
        /// <summary>
        ///数量
        /// </summary>
        [DisplayName("数量")]
        public Int32? Quantity { get; set; }

        /// <summary>
        /// Every call replaces AddOn with the current local time, discarding any value already set.
        /// </summary>
        public override void Create()
        {
            AddOn = DateTime.Now;
        }
        /// <summary>
        /// KeyValue is copied into RecNo unchanged: "REC01" gives RecNo = "REC01", and null or ""
        /// is stored as it is.
        /// </summary>
        public override void Modify(string KeyValue)
        {
            this.RecNo = KeyValue;
        }
    }
}
