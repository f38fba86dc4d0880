/*
 * Holds per-batch outbound product data: the drug id, spec, batch number and code counts. Its
 * dates are held as integers.
 */
namespace Mirara.Business.Ali
{
    public class ProductOut
    {
        /// <summary>
        /// Jcode 计数
        /// </summary>
        public int codeCount { get; set; }
        public string commDrugId { get; set; }
        public int exprieDate { get; set; }

        public string physicInfo { get; set; }
        public string pkgSpec { get; set; }

        public int prepnCount { get; set; }

        public string produceBatchNo { get; set; }

        public int produceDate { get; set; }
    }
}
