/*
 * Reads system parameter rows from TRC_ParaSet: distinct categories, a paged list for a jqGrid
 * table, and a single parameter by code or name. GetParaSetInfo is the shared lookup. Flag methods
 * such as IsRCodeYaojianDisplay read a parameter through it and turn its value into a bool.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Mirara.DataAccess;
using Mirara.Repository;
using Mirara.Utilities;
using Mirara.Entity;
using Mirara.Business;
namespace Mirara.Business
{
    public class TRC_ParaSetBll : RepositoryFactory<TRC_ParaSet>
    {
        /// <summary>
        /// 查询方法
        /// </summary>
        /// <param name="Category"></param>
        /// <returns></returns>
        public DataTable GetList(string Category)
        {
            System.Text.StringBuilder strSql = new System.Text.StringBuilder();
            //根据分组查询参数分类信息
            strSql.Append(@"SELECT  distinct Category
                            FROM    TRC_ParaSet with(nolock) ");
            if (!string.IsNullOrEmpty(Category))
            {
                // Single quotes are stripped from Category before it is placed in the SQL text, so
                // a search for a'b looks for ab anywhere in the category.
                strSql.Append(" where Category like '%" + Category.Replace("'", "") + "%' ");
            }
            return this.Repository().FindTableBySql(strSql.ToString());
        }


        /// <summary>
        /// 获取分页数据源
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public DataTable GetPageList(string keyword, string ParameterJson, ref JqGridParam jqgridparam)
        {
            System.Text.StringBuilder strSql = new System.Text.StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();

            strSql.Append(@"SELECT  *
                            FROM    TRC_ParaSet
                                    where 1=1");
            if (!string.IsNullOrEmpty(keyword))
            {
                strSql.Append(@" AND (ParaCode LIKE @keyword
                                    OR ParaName LIKE @keyword)");
                // The keyword matches when the parameter code or name contains it anywhere. The
                // JSON conditions below add further filters with their own parameters.
                parameter.Add(DbFactory.CreateDbParameter("@keyword", '%' + keyword + '%'));
            }
            if (!string.IsNullOrEmpty(ParameterJson))
            {
                List<DbParameter> ConditionDBParameters = new List<DbParameter>();
                strSql.Append(ConditionBuilder.GetWhereSql(JsonHelper.JonsToList<Condition>(ParameterJson), ref ConditionDBParameters));
                parameter.AddRange(ConditionDBParameters);
            }
            return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// 获取实体
        /// </summary>
        /// <param name="ParaCode">参数代码</param>
        /// <param name="ParaName">参数名称</param>
        /// <returns></returns>
        public TRC_ParaSet GetParaSetInfo(string ParaName, string ParaCode = "")
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> dbParameter = new List<DbParameter>();
            strSql.Append(@"  select ID,ParaCode,ParaName,ParaValue,ParaParentID,Remark from [TRC_ParaSet]
                            where 1=1  ");
            // Both filters are optional and combine with AND. With both empty, the first row of
            // the whole table comes back.
            if (!string.IsNullOrEmpty(ParaCode))
            {
                strSql.Append(" AND ParaCode = @ParaCode");
                dbParameter.Add(DbFactory.CreateDbParameter("@ParaCode", ParaCode));
            }
            if (!string.IsNullOrEmpty(ParaName))
            {
                strSql.Append(" AND ParaName = @ParaName");
                dbParameter.Add(DbFactory.CreateDbParameter("@ParaName", ParaName));
            }
            List<TRC_ParaSet> list = this.Database.FindListBySql<TRC_ParaSet>(strSql.ToString(), dbParameter.ToArray());
            // When no row matches, a new empty TRC_ParaSet is returned rather than null. When
            // several rows match, only the first in the order the database returns is kept.
            TRC_ParaSet info = new TRC_ParaSet();
            if (list.Count > 0)
                info = list[0];
            return info;
        }

        #region 获取参数 返回bool的方法
        /// <summary>
        /// 是否在辅料标签显示尺寸
        /// </summary>
        /// <returns></returns>
        public bool IsRCodeYaojianDisplay()
        {
            TRC_ParaSet info = GetParaSetInfo("", "IsRCodeYaojianDisplay");
            // Only the exact text 1 gives true. A missing parameter gives false through its empty
            // ParaValue, and values such as true or 2 also give false.
            if (info != null && !string.IsNullOrEmpty(info.ParaValue) && info.ParaValue == "1")
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion
    }
}
