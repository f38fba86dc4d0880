/*
 * Reads inventory detail rows for a document number, either joined with product name and specs or
 * as raw rows. It also pages scanned or object code rows for a detail and inserts a detail entity.
 * Each query starts with "WHERE 1=1" so that every filter can be appended as " AND ...".
 */
using Mirara.DataAccess;
using Mirara.Entity;
using Mirara.Repository;
using Mirara.Utilities;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;

namespace Mirara.Business
{
    public class WMS_InvDetailBll : RepositoryFactory<WMS_InvDetail>
    {
        #region 获取数据
        public System.Data.DataTable GetInvDetilList(string InvNo)
        {
            var sbSql = new StringBuilder();
            List<DbParameter> dbParameter = new List<DbParameter>();

            // The left join keeps detail rows whose productno has no trc_product match; their
            // product columns come back null.
            sbSql.Append(@"select r.*,p.productname,p.spec,p.packagespec from WMS_InvDetail as r  with(nolock)
                                left join trc_product as p with(nolock) on p.typeno=r.productno   WHERE 1=1");
            sbSql.Append(" AND InvNo = @InvNo");
            dbParameter.Add(DbFactory.CreateDbParameter("@InvNo", InvNo));


            return this.Database.FindTableBySql(sbSql.ToString(), dbParameter.ToArray());
        }

        public System.Data.DataTable GetInvDetilTable(string InvNo)
        {
            var sbSql = new StringBuilder();
            List<DbParameter> dbParameter = new List<DbParameter>();
            // Same filter as above, without the product join or nolock hints.
            sbSql.Append("select * from WMS_InvDetail WHERE 1=1");
            sbSql.Append(" AND InvNo = @InvNo");
            dbParameter.Add(DbFactory.CreateDbParameter("@InvNo", InvNo));
            return this.Database.FindTableBySql(sbSql.ToString(), dbParameter.ToArray());
        }

        /// <summary>
        /// When type is exactly "1" the rows come from WMS_Inv_ScanIn; any other value, null
        /// included, reads WMS_InvDetailObj. An empty InvDetailID adds no ID filter, so the whole
        /// table is paged.
        /// </summary>
        public System.Data.DataTable GetDetailJCode(string InvDetailID, string type, string ParameterJson, ref JqGridParam jqgridparam)
        {

            StringBuilder sbSql = new StringBuilder();
            List<DbParameter> dbParameter = new List<DbParameter>();
            if (type == "1")
            {
                sbSql.Append("select  * from WMS_Inv_ScanIn where 1=1 ");
            }
            else
            {
                sbSql.Append("select  * from WMS_InvDetailObj where 1=1 ");
            }
            if (!string.IsNullOrEmpty(InvDetailID))
            {
                sbSql.Append(" AND InvDetailID = @InvDetailID ");
                dbParameter.Add(DbFactory.CreateDbParameter("@InvDetailID", InvDetailID));
            }
            if (!string.IsNullOrEmpty(ParameterJson))
            {
                List<DbParameter> dbParamet = new List<DbParameter>();
                // ParameterJson is parsed into Condition items. ConditionBuilder writes their
                // parameters into a separate list, which is then merged into the main one.
                sbSql.Append(ConditionBuilder.GetWhereSql(JsonHelper.JonsToList<Condition>(ParameterJson), ref dbParamet, "", ""));
                dbParameter.AddRange(dbParamet);
            }
            // jqgridparam is passed by reference straight through, so anything FindTablePageBySql
            // writes to it reaches the caller.
            return this.Repository().FindTablePageBySql(sbSql.ToString(), dbParameter.ToArray(), ref jqgridparam);
        }

        #endregion

        #region 扩展方法
        public int Insert(WMS_InvDetail entity)
        {
            return this.Repository().Insert(entity);
        }



        #endregion
    }
}
