using System.Collections.Generic;
using Mirara.Entity;
namespace Mirara.Business
{
    /// <summary>
    /// Inventory task payload. The code list is documented as holding at most 50000 entries.
    /// </summary>
    public class InvDto
    {
       /// <summary>
       /// 'InvTaskNo': 单据号,
       ///'InvType': '盘点类型',
       ///'IsOnLine': '是否在线',
       ///'InvReportScanRecordDtoList': '追溯码集合 ,最大上限50000条'
       /// </summary>
        public string InvTaskNo { get; set; }
        public int? InvType { get; set; }
        public bool? IsOnLine { get; set; }
        /// <summary>
        /// 追溯码集合 ,最大上限50000条
        /// </summary>
        public List<InvCodeDto> InvReportScanRecordDtoList { get; set; }
    }
    public class InvCodeDto
    {
      //  'InvTaskNo':'单号',
      //  'ScanTime':'扫码时间'，
      //  'JCode':'追溯码'
        public string InvTaskNo { get; set; }
        /// <summary>
        /// Kept as text; no parsing of it is shown here.
        /// </summary>
        public string ScanTime { get; set; }
        public string JCode { get; set; }
    }
}
