/*
 * Reads the detail rows of one custom report as a page of results, binding the report ID as a
 * parameter and leaving paging and sorting to the repository through the grid parameter object.
 */
using System.Data;
using System.Collections.Generic;
using System.Data.OleDb;
using Mirara.Repository;
using Mirara.Entity;
using Mirara.Utilities;
using Mirara.DataAccess;
using System.Text;
using System.Data.Common;
namespace Mirara.Business
{
    /// <summary>
    /// 类名:TRC_CustomReport_DetailBll
    /// 属性描述:实体业务类
    /// 创建时间:2018-11-12
    /// </summary>
    public class TRC_CustomReport_DetailBll : RepositoryFactory<TRC_CustomReport_Detail>
    {

        #region 获取Grid数据
        /// <summary>
        /// 获取Grid数据
        /// </summary>
        /// <param name="ReportID">报表ID</param>
        /// <param name="ParameterJson">参数</param>
        /// <param name="jqgridparam">分页实体</param>
        /// <returns></returns>
        public DataTable GetPageList(string ReportID, string ParameterJson, ref JqGridParam jqgridparam)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            // The 1=1 clause lets each later condition start with AND, so conditions can be
            // appended without tracking whether one came first.
            strSql.Append(@"select* from  TRC_CustomReport_Detail where 1=1 ");

            // The report filter is appended unconditionally, so every call is limited to the rows
            // of a single ReportID.
            strSql.Append(" AND ReportID=@ReportID");
            parameter.Add(DbFactory.CreateDbParameter("@ReportID", ReportID));

            // jqgridparam is passed by ref, so the repository can write paging results back into
            // the caller's object.
            return new RepositoryFactory<TRC_CustomReport_Detail>().Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        #endregion


    }

}
