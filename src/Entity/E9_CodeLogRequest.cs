using System;

namespace Mirara.Entity
{
    /// <summary>
    /// Search criteria for item-code operation logs. OperateType is expected to hold one of the
    /// four operation names listed on it, and BeginTime and EndTime bound the search period.
    /// </summary>
    public class E9_CodeLogRequest
    {
        /// <summary>
        /// 起始时间
        /// </summary>
        public DateTime BeginTime { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime EndTime { get; set; }
        /// <summary>
        /// 编码
        /// </summary>
        public string JCode { get; set; }
        /// <summary>
        /// 上级编码
        /// </summary>
        public string ParentJCode { get; set; }
        /// <summary>
        /// 任务编号
        /// </summary>
        public string TaskNo { get; set; }
        /// <summary>
        /// 操作人
        /// </summary>
        public string Operator { get; set; }
        /// <summary>
        /// 操作类型（一物一码操作类型）
        /// <para>打码</para>
        /// <para>解码</para>
        /// <para>上级码打包</para>
        /// <para>上级码解包</para>
        /// </summary>
        public string OperateType { get; set; }
        /// <summary>
        /// 模块标识
        /// </summary>
        public string ShcemaID { get; set; }
    }
}
