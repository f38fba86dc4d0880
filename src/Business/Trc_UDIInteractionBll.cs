/*
 * Handles UDI interaction jobs with the same pattern as the upload jobs. It has a transactional
 * status and token update and a paged list joined to the work task, product and contact tables.
 * This list runs no ExportCount refresh, so it returns ExportCount as stored.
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

namespace Mirara.Business
{
    public class Trc_UDIInteractionBll : RepositoryFactory<Trc_UDIInteraction>
    {
        /// <summary>
        /// 更新状态 
        /// </summary>
        public int UpdateApplyByStatus(string KeyValue, string Status, string token = "")
        {
            IDatabase db = Database;
            // The update is wrapped in a transaction that is committed on success.
            DbTransaction trans = db.BeginTrans();
            try
            {
                string strSql = string.Empty;
                List<DbParameter> dbParameter = new List<DbParameter>();
                dbParameter.Add(DbFactory.CreateDbParameter("@Status", Status));
                dbParameter.Add(DbFactory.CreateDbParameter("@ID", KeyValue ?? ""));
                // The token column is updated only when a non-empty token is passed.
                if (!string.IsNullOrEmpty(token))
                {
                    strSql = @"update Trc_UDIInteraction set Status=@Status,UploadToken=@UploadToken where id=@ID";
                    dbParameter.Add(DbFactory.CreateDbParameter("@UploadToken", token));
                }
                else
                {
                    strSql = @"update Trc_UDIInteraction set Status=@Status where id=@ID";
                }
                StringBuilder strSB = new StringBuilder(strSql);
                int ret = db.ExecuteBySql(strSB, dbParameter.ToArray(), trans);
                db.Commit();
                return ret;

            }
            catch (Exception)
            {
                // On any exception the work is rolled back and 0 is returned, so callers cannot
                // tell a failure from a result of 0.
                db.Rollback();
                return 0;
            }
        }

        /// <summary>
        /// 结果
        /// </summary>
        public DataTable GetPageList(string keywords,string ContactNo,string InvNo, ref JqGridParam jqgridparam)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> dbParameter = new List<DbParameter>();
            // Joining on TaskNo or BatchNo can match several work tasks. DISTINCT removes only
            // fully identical rows, so rows with different WTbatchNo values remain.
            strSql.Append(@"SELECT distinct TU.ID, TU.JobNo,TU.BatchNo, TU.DocType,c.ContactNo, c.ContactName,p.ProductName, TU.[Status], TU.ApplyOn, TU.ApplyBy, TU.DocFile, TU.ReturnID, TU.AddBy, TU.AddOn, TU.EditBy, TU.EditOn, TU.InvNo, TU.ProductNo,TU.ExportCount,
                              WT.BatchNo AS WTbatchNo,UploadToken FROM Trc_UDIInteraction TU LEFT JOIN TRC_WorkTask WT ON TU.BatchNo = WT.TaskNo OR TU.BatchNo = WT.BatchNo
                              LEFT JOIN TRC_Product p On TU.ProductNo = p.TypeNo
                              LEFT JOIN Trc_Contact c On c.ContactNo = p.ContactNo Where 1=1");            
            if (!string.IsNullOrEmpty(keywords))
            {
                strSql.Append(" AND (JobNo= @JobNo Or WT.BatchNo = @JobNo)");
                dbParameter.Add(DbFactory.CreateDbParameter("@JobNo", keywords));
            }
            if (!string.IsNullOrEmpty(ContactNo))
            {
                strSql.Append(" AND c.ContactNo= @ContactNo");
                dbParameter.Add(DbFactory.CreateDbParameter("@ContactNo", ContactNo));
            }
            if(!string.IsNullOrEmpty(InvNo))
            {
                // The invoice filter keeps jobs whose BatchNo is listed in WMS_InvDetail under the
                // given invoice number.
                strSql.Append(" And TU.BatchNo in(Select i.BatchNo From WMS_InvDetail i Where i.InvNo = @InvNo)");
                dbParameter.Add(DbFactory.CreateDbParameter("@InvNo", InvNo));
            }
            return Repository().FindTablePageBySql(strSql.ToString(), dbParameter.ToArray(), ref jqgridparam);
        }
    }
}
