/*
 * Returns a paged list of SN application log rows. It can filter by apply number and by extra
 * conditions given as JSON.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Mirara.Entity;
using Mirara.Utilities;
using Mirara.Business;
using System.Data.Common;
using Mirara.Repository;
using Mirara.DataAccess;

namespace Mirara.Business
{
	public class Trc_ApplySN_LogBll : RepositoryFactory<Trc_ApplySN_Log>
    {
        /// <summary>
        /// 获取SN申请日志列表
        /// </summary>
        /// <returns></returns>
        public DataTable GetLogList(string ApplyNo, string ParameterJson, ref JqGridParam jqgridparam)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            // The always-true 1=1 lets each optional filter append with AND.
            strSql.Append(@"select  * from Trc_ApplySN_Log where 1=1 ");
            if (!string.IsNullOrEmpty(ApplyNo))
            {
                strSql.Append(" AND ApplyNo = @ApplyNo ");
                parameter.Add(DbFactory.CreateDbParameter("@ApplyNo", ApplyNo));
            }
            if (!string.IsNullOrEmpty(ParameterJson))
            {
                // ConditionBuilder turns the conditions parsed from the JSON into extra WHERE
                // text. Their parameters are collected separately and then merged into the main
                // list.
                List<DbParameter> parameter1 = new List<DbParameter>();
                strSql.Append(ConditionBuilder.GetWhereSql(JsonHelper.JonsToList<Condition>(ParameterJson), ref parameter1, "", ""));
                parameter.AddRange(parameter1);
            }
            // Paging settings travel in jqgridparam by ref.
            return Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }
	}
}
