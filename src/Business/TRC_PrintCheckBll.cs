/*
 * Lists print-check records for a paged grid and audits one check by updating the track codes tied
 * to it. The audit reads the check's detail rows, then collects each detail JCode with all of its
 * descendants in the packaging tree and, separately, all of its ancestors. It sets Status=3 on the
 * first set and PackFlag=3 on the ancestors in TRC_TrackCode, then sets the check's Status to 1,
 * with all of this SQL in one transaction on this class's Database. Around these updates each
 * code's check state is saved through TRC_CheckOrderBll, first with true and then with false.
 * Failures inside the audit are rolled back and reported as the exception text instead of being
 * thrown.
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
using System;
namespace Mirara.Business
{
    /// <summary>
    /// 类名:TRC_PrintCheckBll
    /// 属性描述:实体业务类
    /// 创建时间:2019-12-28
    /// </summary>
    public class TRC_PrintCheckBll : RepositoryFactory<TRC_PrintCheck>
    {

        #region 获取列表数据
        /// <summary>
        /// 获取列表数据
        /// </summary>
        /// <param name="CheckNo">反馈单号</param>
        /// <param name="StrDate">开始时间</param>
        /// <param name="EndDate">结束时间</param>
        /// <param name="jqgridparam">分页实体</param>
        /// <returns></returns>
        public DataTable GetPageList(string CheckNo, string StrDate, string EndDate, ref JqGridParam jqgridparam)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            // The 1=1 clause lets each optional filter begin with AND.
            strSql.Append(@"SELECT  * FROM    TRC_PrintCheck  where 1=1");

            if (!string.IsNullOrEmpty(CheckNo))
            {
                strSql.Append(" AND CheckNo= @CheckNo ");
                parameter.Add(DbFactory.CreateDbParameter("@CheckNo", CheckNo));
            }
            if (!string.IsNullOrEmpty(StrDate))
            {
                // The start bound is strict, so a record stamped exactly at StrDate is excluded.
                strSql.Append(" and AddOn >@StrDate ");
                parameter.Add(DbFactory.CreateDbParameter("@StrDate", StrDate));
            }
            if (!string.IsNullOrEmpty(EndDate))
            {
                strSql.Append(" and AddOn <=@EndDate ");
                // The end date gets 23:59:59.997 appended, the last time SQL Server datetime
                // stores before midnight, so an end date D includes records from the whole of day
                // D.
                parameter.Add(DbFactory.CreateDbParameter("@EndDate", EndDate + " 23:59:59.997"));
            }
            return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        #endregion

        /// <summary>
        /// KeyValue is the CheckNo of the check being audited; the method returns a success
        /// message, or the exception text of a failure raised inside the try.
        /// </summary>
        public string CheckOrderAudit(string KeyValue)
        {
            TRC_CheckOrderBll bll = new TRC_CheckOrderBll();
            var database = this.Database;
            var trans = database.BeginTrans();
            try
            {
                int count = 0;
                //获取下级编码
                List<string> CodeListDown = new List<string>();
                //获取上级编码
                List<string> CodeListUp = new List<string>();
                //纯追溯编码
                List<string> CodeListTrac = new List<string>();
                // Detail rows are matched where their CheckNo equals KeyValue.
                List<TRC_PrintCheck_Detail> details = database.FindList<TRC_PrintCheck_Detail>("CheckNo", KeyValue);
                foreach (var j in details)
                {
                    // GetDownJCode adds the code itself plus its descendants, while GetUpJCode
                    // adds only its ancestors; both skip codes already listed, so a parent shared
                    // by several details appears once.
                    GetDownJCode(CodeListDown, j.JCode);
                    GetUpJCode(CodeListUp, j.JCode);
                    //改编码状态，true表示包装
                    bll.SaveCheckCodeState(KeyValue, j.JCode, true);
                    CodeListTrac.Add(j.JCode);
                }
                // The IN list is built before the count check, but the update runs only when the
                // list is non-empty, so no statement with an empty IN () is executed.
                StringBuilder statusSql = new StringBuilder("update TRC_TrackCode set Status=3 where JCode in(" + GetStrByList(CodeListDown) + ")");
                if (CodeListDown.Count > 0)
                {
                    count = count + database.ExecuteBySql(statusSql, trans);
                }
                StringBuilder packFlagSql = new StringBuilder("update TRC_TrackCode set PackFlag=3 where JCode in(" + GetStrByList(CodeListUp) + ")");
                if (CodeListUp.Count > 0)
                {
                    database.ExecuteBySql(packFlagSql, trans);
                }

                // The state of each detail code is saved a second time with false, after the
                // track-code updates have been issued.
                foreach (var jj in CodeListTrac)
                {
                    //改编码状态，false表示取消包装
                    bll.SaveCheckCodeState(KeyValue, jj, false);
                }
                // KeyValue goes into the literal with its quotes doubled, rather than being bound
                // as a parameter.
                StringBuilder checkSql = new StringBuilder("update TRC_PrintCheck set Status=1 where CheckNo='" + EscapeSql(KeyValue) + "'");
                database.ExecuteBySql(checkSql, trans);
                database.Commit();
                return "审核成功";
            }
            catch (Exception ep)
            {
                database.Rollback();
                // ep.ToString() gives the caller the exception type, message and stack trace as
                // the result string.
                return ep.ToString();
            }
        }

        private List<string> GetUpJCode(List<string> ls, string JCode)
        {
            // Walks up the ParentJCode chain recursively, adding each ancestor once but not the
            // starting code; the walk ends at a code whose ParentJCode is empty.
            var trackCode = this.Database.FindEntity<Mirara.Entity.E9TrcModule.TRC_TrackCode>("JCode", JCode);
            if (!string.IsNullOrEmpty(trackCode.ParentJCode))
            {
                if (!ls.Contains(trackCode.ParentJCode))
                {
                    ls.Add(trackCode.ParentJCode);
                }
                ls = GetUpJCode(ls, trackCode.ParentJCode);
            }
            return ls;
        }

        /// <summary>
        /// 获取包装关系下级数据
        /// </summary>
        /// <param name="ls"></param>
        /// <param name="ParentJCode"></param>
        /// <returns></returns>
        private List<string> GetDownJCode(List<string> ls, string ParentJCode)
        {
            // Adds the starting code itself, then each direct child; it recurses only into
            // children whose Level is above 1, so a Level 1 child is listed but not searched
            // further.
            if (!ls.Contains(ParentJCode))
            {
                ls.Add(ParentJCode);
            }

            List<Mirara.Entity.E9TrcModule.TRC_TrackCode> children = this.Database.FindList<Mirara.Entity.E9TrcModule.TRC_TrackCode>("ParentJCode", ParentJCode);
            foreach (var j in children)
            {
                if (!ls.Contains(j.JCode))
                {
                    ls.Add(j.JCode);
                }
                if (j.Level > 1)
                {
                    GetDownJCode(ls, j.JCode);
                }
            }
            return ls;
        }

        private string GetStrByList(List<string> ls)
        {
            // Joins codes into a quoted, comma-separated list: the codes A and B'C give
            // 'A','B''C', and an empty list gives an empty string.
            string result = string.Empty;
            foreach (var code in ls)
            {
                result += ",'" + EscapeSql(code) + "'";
            }
            // Each code was prefixed with a comma, so dropping the first character removes the
            // leading one.
            if (result != string.Empty) { result = result.Substring(1); }
            return result;
        }

        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

    }

}
