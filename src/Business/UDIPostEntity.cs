using System.Collections.Generic;

namespace Mirara.Business
{
    /// <summary>
    /// UDI返回结果主体
    /// </summary>
    public class UDIResponseDto
    {
        /// <summary>
        /// 响应状态码
        /// </summary>
        public string code { get; set; }

        /// <summary>
        /// 提示信息
        /// </summary>
        public string msg { get; set; }

        /// <summary>
        /// 是否成功
        /// </summary>
        public bool success { get; set; }

        /// <summary>
        /// 返回结果
        /// </summary>
        public List<UDIProduct> result { get; set; }

        /// <summary>
        /// 特殊情况：该字段存放申报系统无法返回数据给调用方时的描述信息
        /// </summary>
        public string sysReturnMsg { get; set; }
    }

    /// <summary>
    /// UDI产品
    /// </summary>
    public class UDIProduct
    {
        /// <summary>
        /// u企业商品的系统ID 必填
        /// </summary>
        public string sku { get; set; }

        /// <summary>
        /// u企业商品的名称
        /// </summary>
        public string productCname { get; set; }

        /// <summary>
        /// c计量单位名称 必填
        /// </summary>
        public string unit { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        public string spec { get; set; }

        /// <summary>
        /// 包装规格 必填
        /// </summary>
        public string packageSpec { get; set; }

        /// <summary>
        /// 包装单位
        /// </summary>
        public string packageUnit { get; set; }

        /// <summary>
        /// 医药卫生器械注册证编号
        /// </summary>
        public string licenseNumber { get; set; }

        /// <summary>
        /// 有效期 年份数 
        /// </summary>
        public string qualityPeriod { get; set; }

        /// <summary>
        /// 医药产品注册分类 参考值见附录产品注册分类 必填
        /// </summary>
        public string catalogClass { get; set; }

        /// <summary>
        /// 品牌 必填
        /// </summary>
        public string brand { get; set; }

        /// <summary>
        /// 生产企业名称
        /// </summary>
        public string manufacture { get; set; }

        /// <summary>
        /// 生产地址
        /// </summary>
        public string productArea { get; set; }

        /// <summary>
        /// 是否有批号 是否有批号:0表示无批号，1表示有批号 必填
        /// </summary>
        public string IsLotNo { get; set; }

        /// <summary>
        /// 是否有序列号 是否有序列号:0表示无序列号，1表示有序列号  必填
        /// </summary>
        public string isSerialNo { get; set; }

        /// <summary>
        /// 是否有生产日期 是否有生产日期:0表示无生产日期，1表示有生产日期 必填
        /// </summary>
        public string isMadeDate { get; set; }

        /// <summary>
        /// 是否有有效期 是否有有效期:0表示无有效期，1表示有有效期 必填
        /// </summary>
        public string isValidateDate { get; set; }

        /// <summary>
        /// UDI包装 
        /// </summary>
        public List<udiPackage> udiPackageList { get; set; }
    }

    /// <summary>
    /// UID产品基本信息
    /// </summary>
    public class udiPackage
    {
        /// <summary>
        /// 父级商品key(package商品唯一key) 必填
        /// </summary>
        public string productKey { get; set; }

        /// <summary>
        /// 包装级别 必填
        /// </summary>
        public string packageLevel { get; set; }

        /// <summary>
        /// 确定包装实体数量 必填
        /// </summary>
        public string innerPackageAmount { get; set; }

        /// <summary>
        /// 最小销售单元，包装itemKey
        /// </summary>
        public string innerPackageKey { get; set; }

        /// <summary>
        /// 包装比例 必填
        /// </summary>
        public string packageScale { get; set; }
    }
}
