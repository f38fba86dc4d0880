/*
 * Handles upload job records. It can update a job's status, and optionally its upload token,
 * inside a transaction. It can also return a paged job list joined to the work task, product and
 * contact tables. Before each listing, the same call refreshes ExportCount for qualifying jobs.
 */
using Mirara.Entity;
using Mirara.DataAccess;
using Mirara.Repository;
using System.Collections.Generic;
using System;
using System.Data.Common;
using System.Data;
using System.Text;
using Mirara.Utilities;
using Mirara.Resource;
using System.Linq;
using Mirara.ServerforDN;
using Newtonsoft.Json;

namespace Mirara.Business
{
    public class Trc_TDUploadBll : RepositoryFactory<Trc_TDUpload>
    {
        /// <summary>
        /// 更新状态 
        /// </summary>
        public int UpdateApplyByStatus(string KeyValue, string Status, string token = "")
        {
            IDatabase db = Database;
            // The update runs in its own transaction on the shared Database. The result of
            // ExecuteBySql is returned after commit.
            DbTransaction trans = db.BeginTrans();
            try
            {
                string strSql = string.Empty;
                List<DbParameter> dbParameter = new List<DbParameter>();
                dbParameter.Add(DbFactory.CreateDbParameter("@Status", Status));
                dbParameter.Add(DbFactory.CreateDbParameter("@ID", KeyValue ?? ""));
                // UploadToken is written only when a non-empty token is given. Otherwise the
                // stored token is left as it was.
                if (!string.IsNullOrEmpty(token))
                {
                    strSql = @"update Trc_TDUpload set Status=@Status,UploadToken=@UploadToken where id=@ID";
                    dbParameter.Add(DbFactory.CreateDbParameter("@UploadToken", token));
                }
                else
                {
                    strSql = @"update Trc_TDUpload set Status=@Status where id=@ID";
                }
                StringBuilder strSB = new StringBuilder(strSql);
                int ret = db.ExecuteBySql(strSB, dbParameter.ToArray(), trans);
                db.Commit();
                return ret;

            }
            catch (Exception)
            {
                // Any exception rolls the transaction back and returns 0, so 0 means either a
                // failure or a result of 0 from the update.
                db.Rollback();
                return 0;
            }
        }

        /// <summary>
        /// 结果
        /// </summary>
        public DataTable GetPageList(string keywords,string ContactNo, string InvNo, ref JqGridParam jqgridparam)
        {
            StringBuilder strSql = new StringBuilder();
            //20191112 exportcount在任务提交后是准确的
            strSql.Append("UPDATE TU SET TU.ExportCount=[dbo].[fn_GetSNExportCount](TU.DocType,TU.BatchNo,TU.ProductNo,TU.InvNo) FROM Trc_TDUpload TU ");           
            // Jobs that already have a non-zero ExportCount are not recalculated.
            strSql.Append(" Where EXISTS(Select * From TRC_WorkTask Where(TaskNo = TU.BatchNo OR BatchNo = TU.BatchNo) AND Status > 3)");
            strSql.Append(" AND isnull(TU.ExportCount,0)=0;");
            Repository().ExecuteBySql(strSql);
            strSql.Clear();
            List<DbParameter> dbParameter = new List<DbParameter>();
            // The work-task join matches on either TaskNo or BatchNo, so one job can join several
            // tasks. DISTINCT collapses only the rows that come out identical.
            strSql.Append(@"SELECT distinct TU.ID, TU.JobNo,TU.BatchNo, TU.DocType,c.ContactNo, c.ContactName,p.ProductName, TU.[Status], TU.ApplyOn, TU.ApplyBy, TU.DocFile, TU.ReturnID, TU.AddBy, TU.AddOn, TU.EditBy, TU.EditOn, TU.InvNo, TU.ProductNo,TU.ExportCount,
                              WT.BatchNo AS WTbatchNo,UploadToken FROM Trc_TDUpload TU LEFT JOIN TRC_WorkTask WT ON TU.BatchNo = WT.TaskNo OR TU.BatchNo = WT.BatchNo
                              LEFT JOIN TRC_Product p On TU.ProductNo = p.TypeNo
                              LEFT JOIN Trc_Contact c On c.ContactNo = p.ContactNo Where 1=1");
            
            if (!string.IsNullOrEmpty(keywords))
            {
                // The keyword matches either the job number or the joined work task's batch
                // number.
                strSql.Append(" AND (JobNo= @JobNo Or WT.BatchNo = @JobNo)");
                dbParameter.Add(DbFactory.CreateDbParameter("@JobNo", keywords));
            }
            if (!string.IsNullOrEmpty(ContactNo))
            {
                strSql.Append(" AND c.ContactNo= @ContactNo");
                dbParameter.Add(DbFactory.CreateDbParameter("@ContactNo", ContactNo));
            }
            if (!string.IsNullOrEmpty(InvNo))
            {
                // The invoice filter keeps jobs whose BatchNo appears in any WMS_InvDetail line of
                // that invoice.
                strSql.Append(" And TU.BatchNo in(Select i.BatchNo From WMS_InvDetail i Where i.InvNo = @InvNo)");
                dbParameter.Add(DbFactory.CreateDbParameter("@InvNo", InvNo));
            }
            return Repository().FindTablePageBySql(strSql.ToString(), dbParameter.ToArray(), ref jqgridparam);
        }
    }
}
