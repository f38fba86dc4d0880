/*
 * Builds SQL queries for user counting records and for enabled users, and hands them to the
 * repository for paged or unpaged execution. The two counting queries share the same joined select
 * and the same filter steps. Each comma-separated filter value becomes its own numbered parameter,
 * and the parameter names are joined into an IN list appended to the where clause. The finished
 * text and parameter array then go to the repository. The paged methods pass JqGridParam by ref so
 * paging results can come back on it.
 */
using Mirara.DataAccess;
using Mirara.Entity;
using Mirara.Repository;
using Mirara.Resource;
using Mirara.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace Mirara.Business
{
    /// <summary>
    /// Inherits Repository() from RepositoryFactory typed on TRC_UserCounting; every method here
    /// reaches the database through that call, with parameters built by DbFactory.
    /// </summary>
    public class TRC_UserCountingBll : RepositoryFactory<TRC_UserCounting>
    {

        /// <summary>
        /// 获取分页数据
        /// </summary>
        /// <param name="UserCode">用户编码(逗号分隔)</param>
        /// <param name="TaskNo">任务号(逗号分隔)</param>
        /// <param name="jqgridparam">分页参数(用于返回记录总数、页数)</param>
        /// <returns>返回分页列表</returns>
        public DataTable GetPageList(string UserCode, string TaskNo, ref JqGridParam jqgridparam)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> dbParameter = new List<DbParameter>();
            // Each counting row is joined to its task, the task's product, its user, and the task
            // log entry whose ActionDescription is '新建任务' (returned as Naddon). It is also joined
            // to the latest AddOn among that task's log entries with ActionDescription '计划完工'
            // (returned as Eaddon). Left joins keep counting rows that lack any of these, and
            // "where 1=1" lets every later filter start with AND.
            strSql.Append(
                @"select          c.*,
                                            u.username,
                                            t.batchno,
                                            t.ProductOn,
                                            t.OverdueDate,
                                            SubBatchNo,
                                             p.ProductName,
                                             n.AddOn as Naddon,
                                              Eaddon
                                            from  dbo.TRC_UserCounting as c
                                            left join TRC_WorkTask as t on t.TaskNo=c.taskno
                                            left join TRC_Product as p on p.TypeNo=t.TypeNo
                                            left join dbo.TRC_Users as u on u.usercode=c.usercode 
                                            left join trc_worktasklog as n on n.taskno=c.taskno and  n.ActionDescription='新建任务'
                                            LEFT JOIN (SELECT MAX(AddOn)AS eaddon ,TaskNo,ActionDescription FROM trc_worktasklog GROUP BY TaskNo,ActionDescription) e ON e.TaskNo=c.TaskNo and  e.ActionDescription='计划完工'
                                             where 1=1  ");//查询主数据
            // A null or empty UserCode skips this filter entirely, so records of all users pass.
            if (!string.IsNullOrEmpty(UserCode))
            {
                // Values are neither trimmed nor de-duplicated, so "U1, U2" binds " U2" with its
                // leading space, and an empty segment such as in "U1,,U2" binds an empty string.
                string[] userCodes = UserCode.Split(',');
                List<string> userCodeNames = new List<string>();
                for (int i = 0; i < userCodes.Length; i++)
                {
                    // The loop index keeps each name unique, e.g. "U1,U2" yields @UserCode0 bound
                    // to U1 and @UserCode1 bound to U2.
                    userCodeNames.Add("@UserCode" + i);
                    dbParameter.Add(DbFactory.CreateDbParameter("@UserCode" + i, userCodes[i]));
                }
                // Continuing that example, this appends " AND c.usercode
                // in(@UserCode0,@UserCode1)", so the caller's values reach the query only as
                // parameters.
                strSql.Append(@" AND c.usercode in(" + string.Join(",", userCodeNames) + ")");
            }
            if (!string.IsNullOrEmpty(TaskNo))
            {
                string[] taskNos = TaskNo.Split(',');
                List<string> taskNoNames = new List<string>();
                for (int i = 0; i < taskNos.Length; i++)
                {
                    taskNoNames.Add("@TaskNo" + i);
                    dbParameter.Add(DbFactory.CreateDbParameter("@TaskNo" + i, taskNos[i]));
                }
                // This tests the joined task's number rather than c.taskno, so when TaskNo is
                // given, counting rows without a matching TRC_WorkTask row drop out; the @TaskNo
                // prefix keeps these names apart from the @UserCode ones.
                strSql.Append(@" AND t.taskno in(" + string.Join(",", taskNoNames) + ")");
            }
            // jqgridparam goes by ref so the repository can set the record total and page count on
            // it, as its parameter documentation states.
            return this.Repository().FindTablePageBySql(strSql.ToString(), dbParameter.ToArray(), ref jqgridparam);
        }
        
        
        /// <summary>
        /// Same select and filters as GetPageList, but the result is fetched through FindTableBySql
        /// in one table with no paging parameter.
        /// </summary>
        public DataTable GetPageListAll(string UserCode, string TaskNo)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> dbParameter = new List<DbParameter>();
            strSql.Append(
                @"select          c.*,
                                            u.username,
                                            t.batchno,
                                            t.ProductOn,
                                            t.OverdueDate,
                                            SubBatchNo,
                                             p.ProductName,
                                             n.AddOn as Naddon,
                                              Eaddon
                                            from  dbo.TRC_UserCounting as c
                                            left join TRC_WorkTask as t on t.TaskNo=c.taskno
                                            left join TRC_Product as p on p.TypeNo=t.TypeNo
                                            left join dbo.TRC_Users as u on u.usercode=c.usercode 
                                            left join trc_worktasklog as n on n.taskno=c.taskno and  n.ActionDescription='新建任务'
                                            LEFT JOIN (SELECT MAX(AddOn)AS eaddon ,TaskNo,ActionDescription FROM trc_worktasklog GROUP BY TaskNo,ActionDescription) e ON e.TaskNo=c.TaskNo and  e.ActionDescription='计划完工'
                                             where 1=1 ");//查询主数据
            if (!string.IsNullOrEmpty(UserCode))
            {
                string[] userCodes = UserCode.Split(',');
                List<string> userCodeNames = new List<string>();
                for (int i = 0; i < userCodes.Length; i++)
                {
                    userCodeNames.Add("@UserCode" + i);
                    dbParameter.Add(DbFactory.CreateDbParameter("@UserCode" + i, userCodes[i]));
                }
                strSql.Append(@" AND c.usercode in(" + string.Join(",", userCodeNames) + ")");
            }
            if (!string.IsNullOrEmpty(TaskNo))
            {
                string[] taskNos = TaskNo.Split(',');
                List<string> taskNoNames = new List<string>();
                for (int i = 0; i < taskNos.Length; i++)
                {
                    taskNoNames.Add("@TaskNo" + i);
                    dbParameter.Add(DbFactory.CreateDbParameter("@TaskNo" + i, taskNos[i]));
                }
                strSql.Append(@" AND t.taskno in(" + string.Join(",", taskNoNames) + ")");
            }
            return this.Repository().FindTableBySql(strSql.ToString(), dbParameter.ToArray());
        }
      
        #region  获取P层数据
        /// <summary>
        /// 获取P层数据
        /// </summary>
        /// <param name="keyword">查询关键字(可模糊查询)</param>
        /// <param name="jqgridparam">分页参数(用于返回记录总数、页数)</param>
        /// <returns>返回分页列表</returns>
        public DataTable GetUserPageList(string keyword, ref JqGridParam jqgridparam)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> dbParameter = new List<DbParameter>();
            // Only users with Enabled=1 are listed; "where 1=1" stays so the keyword clause can
            // begin with AND.
            strSql.Append(
                @"SELECT  *
                            FROM    TRC_Users
                                    where 1=1 and Enabled=1");//查询主数据
            if (!string.IsNullOrEmpty(keyword))
            {
                // The single @keyword parameter is used twice, so a match in either the user code
                // or the user name is enough.
                strSql.Append(@" AND (usercode LIKE @keyword
                                    OR username LIKE @keyword)");//关键字查询
                // Wrapping in % gives a contains match, e.g. "li" becomes "%li%"; any % or _ in
                // the keyword is passed through and acts as a LIKE wildcard.
                dbParameter.Add(DbFactory.CreateDbParameter("@keyword", "%" + keyword + "%"));//模糊查询参数
            }
            // Same paging call as the counting query, here over the user table.
            return this.Repository().FindTablePageBySql(strSql.ToString(), dbParameter.ToArray(), ref jqgridparam);
        }
        #endregion
    }
}
