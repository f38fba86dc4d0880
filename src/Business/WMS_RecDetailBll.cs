/*
 * Reads receiving detail rows for a document number, either joined with product name and specs or
 * as raw rows. It also pages scanned or object code rows for a detail and inserts a detail entity.
 * Each query starts with "WHERE 1=1" so that every filter is appended as " AND ...".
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
    public class WMS_RecDetailBll : RepositoryFactory<WMS_RecDetail>
    {
        #region 获取数据
        public System.Data.DataTable GetRecDetilList(string RecNo)
        {
            var sbSql = new StringBuilder();
            List<DbParameter> dbParameter = new List<DbParameter>();

            // The left join keeps detail rows without a trc_product match, with null product
            // columns. No nolock hint is used here.
            sbSql.Append(@"select r.*,p.productname,p.spec,p.packagespec from WMS_RecDetail as r                                      
                                left join trc_product as p on p.typeno=r.productno   WHERE 1=1");
            sbSql.Append(" AND RecNo = @RecNo");
            dbParameter.Add(DbFactory.CreateDbParameter("@RecNo", RecNo));


            return this.Database.FindTableBySql(sbSql.ToString(), dbParameter.ToArray());
        }

        public System.Data.DataTable GetRecDetilTable(string RecNo)
        {
            var sbSql = new StringBuilder();
            List<DbParameter> dbParameter = new List<DbParameter>();

            sbSql.Append("select * from WMS_RecDetail WHERE 1=1");

            sbSql.Append(" AND RecNo = @RecNo");
            dbParameter.Add(DbFactory.CreateDbParameter("@RecNo", RecNo));

            // Unlike GetRecDetilList, this runs through Repository() rather than Database, with no
            // join.
            return this.Repository().FindTableBySql(sbSql.ToString(), dbParameter.ToArray());

        }
        /// <summary>
        /// When type is exactly "1" the rows come from WMS_Rec_ScanIn; any other value, null
        /// included, reads WMS_RecDetailObj. An empty RecDetailID means no ID filter, so the whole
        /// table is paged.
        /// </summary>
        public System.Data.DataTable GetDetailJCode(string RecDetailID, string type, string ParameterJson, ref JqGridParam jqgridparam)
        {

            StringBuilder sbSql = new StringBuilder();
            List<DbParameter> dbParameter = new List<DbParameter>();
            if (type == "1")
            {
                sbSql.Append("select  * from WMS_Rec_ScanIn where 1=1 ");
            }
            else
            {
                sbSql.Append("select  * from WMS_RecDetailObj where 1=1 ");
            }
            if (!string.IsNullOrEmpty(RecDetailID))
            {
                sbSql.Append(" AND RecDetailID = @RecDetailID ");
                dbParameter.Add(DbFactory.CreateDbParameter("@RecDetailID", RecDetailID));
            }
            if (!string.IsNullOrEmpty(ParameterJson))
            {
                List<DbParameter> dbParamet = new List<DbParameter>();
                // JSON conditions add their own parameters, which are merged into the main list.
                sbSql.Append(ConditionBuilder.GetWhereSql(JsonHelper.JonsToList<Condition>(ParameterJson), ref dbParamet, "", ""));
                dbParameter.AddRange(dbParamet);
            }
            // jqgridparam is passed by reference straight through to the paging call.
            return this.Repository().FindTablePageBySql(sbSql.ToString(), dbParameter.ToArray(), ref jqgridparam);
        }
        #endregion

        #region 扩展方法
        public int Insert(WMS_RecDetail entity)
        {
            return this.Repository().Insert(entity);
        }



        #endregion
    }
}
