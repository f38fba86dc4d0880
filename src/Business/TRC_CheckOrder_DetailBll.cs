/*
 * Pages the detail rows of one check order for a jqGrid table. Each row is joined to its work task
 * for the batch number and to the product for the product name and package spec. The check order
 * is first looked up by CheckNo. When it carries a task number, the plain detail query runs;
 * otherwise the query also counts scanned track codes per detail row in an extra isscanincode
 * column. Both paths filter on CheckNo and pass the caller's paging state through by reference.
 */
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Web;
using Mirara.Repository;
using Mirara.Entity; 
using Mirara.DataAccess;
using Mirara.Utilities;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using NPOI.SS.Util;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.HSSF.UserModel;
using System.Web.Security;

namespace Mirara.Business
{
    /// <summary>
    /// TRC_CheckOrder_DetailBll
    /// </summary>
    public class TRC_CheckOrder_DetailBll : RepositoryFactory<TRC_CheckOrder_Detail>
    {
        public DataTable GetPageList(string KeyValue, ref JqGridParam jqgridparam)
        {
            // A missing check order and a check order with an empty TaskNo both end up with an
            // empty TaskNo, so both take the else branch.
            var checkOrder = new RepositoryFactory<TRC_CheckOrder>().Repository().FindEntity("CheckNo", KeyValue);
            string TaskNo = checkOrder == null ? "" : checkOrder.TaskNo;
            System.Text.StringBuilder strSql = new System.Text.StringBuilder();
            if (!string.IsNullOrEmpty(TaskNo))
            {
                strSql.Append(@"SELECT  d.*,t.BatchNo,p.ProductName,p.PackageSpec
                                    FROM TRC_CheckOrder_Detail as d
                                    left join trc_worktask as t on t.taskno=d.taskno                                    
                                    left join TRC_Product as p on p.TypeNo=t.TypeNo                                    
                                    where CheckNo=@CheckNo");
                // Rows from this branch have no isscanincode column, so a caller reading that
                // column must allow for its absence. A null KeyValue is sent as an empty string.
                return this.Repository().FindTablePageBySql(strSql.ToString(), new DbParameter[] { DbFactory.CreateDbParameter("@CheckNo", KeyValue ?? "") }, ref jqgridparam);
            }
            else
            {
                strSql = new System.Text.StringBuilder();
                // isscanincode counts the Trc_TrackCode_ForCheckState rows whose CheckJCode equals
                // this detail's JCode. The hint forces the index on that column, and zero means no
                // matching row.
                strSql.Append(@"SELECT  d.*,t.BatchNo,p.ProductName,p.PackageSpec,(select count(*) from Trc_TrackCode_ForCheckState with(index(index_Trc_TrackCode_ForCheckState_CheckJCode)) where CheckJCode = d.JCode) isscanincode
                                    FROM TRC_CheckOrder_Detail as d
                                    left join trc_worktask as t on t.taskno=d.TaskNo
                                    left join TRC_Product as p on p.TypeNo=t.TypeNo                                    
                                    where CheckNo=@CheckNo");
                var data = this.Repository().FindTablePageBySql(strSql.ToString(), new DbParameter[] { DbFactory.CreateDbParameter("@CheckNo", KeyValue ?? "") }, ref jqgridparam);
                if (data != null && data.Rows.Count > 0)
                {
                    return data;
                }
                else
                {
                    // An empty or null page leads to the same query running once more with the
                    // same paging state, and that result is returned whatever it holds.
                    strSql = new System.Text.StringBuilder();
                    strSql.Append(@"SELECT  d.*,t.BatchNo,p.ProductName,p.PackageSpec,(select count(*) from Trc_TrackCode_ForCheckState with(index(index_Trc_TrackCode_ForCheckState_CheckJCode)) where CheckJCode = d.JCode) isscanincode
                                    FROM TRC_CheckOrder_Detail as d
                                    left join trc_worktask as t on t.taskno=d.TaskNo
                                    left join TRC_Product as p on p.TypeNo=t.TypeNo                                    
                                    where CheckNo=@CheckNo");
                    data = this.Repository().FindTablePageBySql(strSql.ToString(), new DbParameter[] { DbFactory.CreateDbParameter("@CheckNo", KeyValue ?? "") }, ref jqgridparam);
                    return  data;
                }
            }
        }
    }
}
