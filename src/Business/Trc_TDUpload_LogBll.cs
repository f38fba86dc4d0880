/*
 * Returns the paged log entries for upload jobs. It filters by an exact job number and by any
 * extra conditions sent as JSON.
 */
using Mirara.Entity;
using Mirara.DataAccess;
using Mirara.Repository;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using System.Text;
using Mirara.Utilities;
using System.Linq;

namespace Mirara.Business
{
    public class Trc_TDUpload_LogBll : RepositoryFactory<Trc_TDUpload_Log>
    {
        /// <summary>
        /// 结果
        /// </summary>
        public DataTable GetLogList(string JobNo, string ParameterJson, ref JqGridParam jqgridparam)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> dbParameter = new List<DbParameter>();
            strSql.Append(@"select  * from Trc_TDUpload_Log where 1=1 ");
            if (!string.IsNullOrEmpty(JobNo))
            {
                strSql.Append(" AND JobNo = @JobNo ");
                dbParameter.Add(DbFactory.CreateDbParameter("@JobNo", JobNo));
            }
            if (!string.IsNullOrEmpty(ParameterJson))//增加多条件查询
            {
                List<DbParameter> parameterList = new List<DbParameter>();

                // The JSON conditions are turned into additional WHERE clauses with matching
                // parameters and added after the JobNo filter.
                strSql.Append(ConditionBuilder.GetWhereSql(JsonHelper.JonsToList<Condition>(ParameterJson), ref parameterList));
                dbParameter.AddRange(parameterList);
            }
            return Repository().FindTablePageBySql(strSql.ToString(), dbParameter.ToArray(), ref jqgridparam);                       
        }
    }
}
