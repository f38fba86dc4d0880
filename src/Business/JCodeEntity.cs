namespace Mirara.Business
{
    /// <summary>
    /// Row shape for the ImportRecFile query; property names must match its column aliases, and
    /// InvNo carries the receipt number.
    /// </summary>
    public class JCodeEntity
    {
       /// <summary>
       /// 追溯码
       /// </summary>
         
            public string JCode { get; set; }
        /// <summary>
        /// 父追溯码
        /// </summary>
        public string ParentJCode { get; set; }
        /// <summary>
        /// 层级
        /// </summary>
        public int? Level { get; set; }
        /// <summary>
        /// 批次号
        /// </summary>
        public string BatchNo { get; set; }
        /// <summary>
        /// 品类
        /// </summary>
        public string TypeNo { get; set; }
        /// <summary>
        /// 出库单号
        /// </summary>
        public string InvNo { get; set; }
    }
}
