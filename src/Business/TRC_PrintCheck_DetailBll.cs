/*
 * Builds the paged detail list for one print check, identified by the check number passed in
 * KeyValue. The list joins each detail row's JCode to a track-code record, pulls the batch number
 * from the matching work task, and counts how often the code appears in the check-state table. A
 * null key is sent as an empty string, so the parameter is never null.
 */
using Mirara.Entity;
using Mirara.Repository;
using Mirara.Utilities;
using Mirara.DataAccess;
using System.Data;
using System.Data.Common;

namespace Mirara.Business
{
    public class TRC_PrintCheck_DetailBll : RepositoryFactory<TRC_PrintCheck_Detail>
    {
        /// <summary>
        /// 获取查询条件
        /// </summary>
        public DataTable GetPageList(string KeyValue, ref JqGridParam jqgridparam)
        {
            // UNION merges detail rows matched in TRC_TrackCode with those matched in
            // TRC_TrackCode_Export and drops exact duplicate rows. The correlated isscanincode
            // subquery counts Trc_TrackCode_ForCheckState rows whose CheckJCode equals the row's
            // JCode, with an index hint on that column.
            string sql = @"
SELECT  tpcd.*,t.BatchNo,(select count(*) from Trc_TrackCode_ForCheckState with(index(index_Trc_TrackCode_ForCheckState_CheckJCode)) where CheckJCode = ce.JCode) isscanincode  FROM    TRC_PrintCheck_Detail tpcd WITH(nolock) JOIN TRC_TrackCode ce WITH(nolock) ON tpcd.JCode=ce.JCode left JOIN TRC_WorkTask t WITH(nolock) ON ce.TaskNo=t.TaskNo where tpcd.CheckNo=@CheckNo
union 
SELECT  tpcd.*,t.BatchNo,(select count(*) from Trc_TrackCode_ForCheckState with(index(index_Trc_TrackCode_ForCheckState_CheckJCode)) where CheckJCode = ce.JCode) isscanincode  FROM    TRC_PrintCheck_Detail tpcd WITH(nolock) JOIN TRC_TrackCode_Export ce WITH(nolock) ON tpcd.JCode=ce.JCode left JOIN TRC_WorkTask t WITH(nolock) ON ce.TaskNo=t.TaskNo where tpcd.CheckNo=@CheckNo
";
            DataTable table = base.Repository().FindTablePageBySql(sql, new DbParameter[] { DbFactory.CreateDbParameter("@CheckNo", KeyValue ?? "") }, ref jqgridparam);
            // A result that is null or has no rows falls through to a second query that joins only
            // TRC_TrackCode_Export. That second result is returned as is, even when it is empty or
            // null.
            if (table!=null && table.Rows.Count>0)
                return table;
            sql = @"SELECT  tpcd.*,t.BatchNo,(select count(*) from Trc_TrackCode_ForCheckState with(index(index_Trc_TrackCode_ForCheckState_CheckJCode)) where CheckJCode = ce.JCode) isscanincode  FROM    TRC_PrintCheck_Detail tpcd WITH(nolock) JOIN TRC_TrackCode_Export ce WITH(nolock) ON tpcd.JCode=ce.JCode left JOIN TRC_WorkTask t WITH(nolock) ON ce.TaskNo=t.TaskNo where tpcd.CheckNo=@CheckNo ";
            table = base.Repository().FindTablePageBySql(sql, new DbParameter[] { DbFactory.CreateDbParameter("@CheckNo", KeyValue ?? "") }, ref jqgridparam);
            return table;
        }
    }
}
