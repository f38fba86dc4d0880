/*
 * Holds the production-task area's message texts as static read-only properties; each getter
 * returns a fixed literal, the same for every caller and every culture.
 */
namespace Mirara.Resource.Areas.AreaWorkTaskForSql
{
    /// <summary>
    /// The texts of the production-task area.
    /// </summary>
    public class lang
    {
        /// <summary>
        /// Unlike the other entries, its text differs from its name: it holds a {0} slot, so
        /// callers pass it through string.Format with one value.
        /// </summary>
        public static string TRC_WorkTaskForSqlBll_任务导出成功 { get { return "任务{0}导出成功"; } }
        public static string TRC_WorkTaskForSqlBll_任务返工 { get { return "任务返工"; } }
        public static string TRC_WorkTaskForSqlBll_修改 { get { return "修改"; } }
        public static string TRC_WorkTaskForSqlBll_删除 { get { return "删除"; } }
        public static string TRC_WorkTaskForSqlBll_删除任务 { get { return "删除任务"; } }
        public static string TRC_WorkTaskForSqlBll_回滚 { get { return "回滚"; } }
        public static string TRC_WorkTaskForSqlBll_完工回滚 { get { return "完工回滚"; } }
        public static string TRC_WorkTaskForSqlBll_审核任务 { get { return "审核任务"; } }
        public static string TRC_WorkTaskForSqlBll_导出任务 { get { return "导出任务"; } }
        public static string TRC_WorkTaskForSqlBll_状态 { get { return "状态"; } }
    }
}
