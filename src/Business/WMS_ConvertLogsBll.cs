/*
 * Builds a filtered query over WMS_ConvertLogs and runs it through the repository as a paged
 * table, adding a status test and TaskTime bounds only for the inputs that are supplied.
 */
using Mirara.DataAccess;
using Mirara.Entity;
using Mirara.Repository;
using Mirara.Utilities;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace Mirara.Business
{
    public class WMS_ConvertLogsBll : RepositoryFactory<WMS_ConvertLogs>
    {
        /// <summary>
        /// 获取分页数据
        /// </summary>
        /// <param name="Status">状态(-1为全部)</param>
        /// <param name="StrDate">开始日期</param>
        /// <param name="EndDate">结束日期</param>
        /// <param name="jqgridparam">分页参数(用于返回记录总数、页数)</param>
        /// <returns>返回分页列表</returns>
        public DataTable GetPageList(string Status, string StrDate, string EndDate, ref JqGridParam jqgridparam)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> dbParameter = new List<DbParameter>();
            strSql.Append(
                @"SELECT *
                                FROM    WMS_ConvertLogs where 1=1");//查询主数据
            // An empty Status or "-1" means no status filter; any other value is bound as @Status.
            if (!string.IsNullOrEmpty(Status) && Status != "-1")
            {
                strSql.Append(@" AND Status = @Status ");//状态查询
                dbParameter.Add(DbFactory.CreateDbParameter("@Status", Status));
            }
            if (!string.IsNullOrEmpty(StrDate))
            {
                strSql.Append(" and TaskTime >=@StrDate");
                // A midnight time is appended, so a StrDate of "D" binds "D 00:00:00.000" and the
                // range starts at the beginning of that day.
                dbParameter.Add(DbFactory.CreateDbParameter("@StrDate", StrDate + " 00:00:00.000"));
            }
            if (!string.IsNullOrEmpty(EndDate))
            {
                strSql.Append(" and TaskTime <=@EndDate");
                // Appending " 23:59:59.000" moves the inclusive upper bound to the last whole
                // second of EndDate's day.
                dbParameter.Add(DbFactory.CreateDbParameter("@EndDate", EndDate + " 23:59:59.000"));
            }
            return this.Repository().FindTablePageBySql(strSql.ToString(), dbParameter.ToArray(), ref jqgridparam);
        }
    }
}
