/*
 * Pages package vendors for a jqGrid table and adds each vendor's contact's real name as
 * managename. The name comes through a left join to Base_User in the database named by the
 * DB_BaseName app setting. An optional keyword narrows the list to vendors whose Name contains it.
 * Optional JSON conditions are turned by ConditionBuilder into extra SQL with their own
 * parameters, and both filters are appended to the where 1=1 base.
 */
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;

using Mirara.Entity;
using Mirara.Repository;
using Mirara.Utilities;
using Mirara.DataAccess;

namespace Mirara.Business
{
    /// <summary>
    /// TRC_PackageVendorBll
    /// </summary>
    public class TRC_PackageVendorBll : RepositoryFactory<TRC_PackageVendor>
    {
        /// <summary>
        /// 分页列表查询
        /// </summary>
        /// <param name="keyword">查询关键词</param>
        /// <param name="ParameterJson">查询参数查询列表json格式字符串</param>
        /// <param name="jqgridparam">表格模型</param>
        /// <returns>返回分页列表</returns>
        public DataTable GetPageList(string keyword,string ParameterJson, ref JqGridParam jqgridparam)
        {
            System.Text.StringBuilder strSql = new System.Text.StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            strSql.Append(@"SELECT  p.*,u.RealName AS managename FROM    TRC_PackageVendor AS p ");
            // The left join keeps vendors whose Contact matches no user; for them managename is
            // null.
            strSql.Append(" LEFT JOIN " + ConfigHelper.AppSettings("DB_BaseName") + "..Base_User AS u ON p.Contact=u.UserId where 1=1 ");
            if (!string.IsNullOrEmpty(keyword))
            {
                strSql.Append(" AND Name LIKE @keyword");
                parameter.Add(DbFactory.CreateDbParameter("@keyword", '%' + keyword + '%'));
            }
            if (!string.IsNullOrEmpty(ParameterJson))
            {
                List<DbParameter> ConditionDBParameters = new List<DbParameter>();
                // The conditions' parameters are collected in their own list and merged after the
                // keyword parameter, so both sets go to the one query.
                strSql.Append(ConditionBuilder.GetWhereSql(JsonHelper.JonsToList<Condition>(ParameterJson), ref ConditionDBParameters));
                parameter.AddRange(ConditionDBParameters);
            }
            return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }
    }
}
