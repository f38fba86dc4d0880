/*
 * Reads and refreshes tracking-code stock figures: warning rows per product type, the per-RID
 * counters in TRC_TrackCode_Counting, and the uv_TrackCode_Counting view used for the paged and
 * unpaged lists. RepeatCounting runs the stored procedure usp_FreshTrackCodeCounting and reports
 * "1" once it finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mirara.Entity;
using Mirara.Utilities;
using Mirara.DataAccess;
using System.Data;
using Mirara.Repository;
using System.Data.Common;

namespace Mirara.Business
{
    public class TRC_TrackCode_WarningBll : RepositoryFactory<TRC_TrackCode_Warning>
    {
        /// <summary>
        /// Returns every warning row for the given type number.
        /// </summary>
        public List<TRC_TrackCode_Warning> GetWarnDetilList(string typeno)
        {
            var strSql = new StringBuilder();
            List<System.Data.Common.DbParameter> lp = new List<System.Data.Common.DbParameter>();
            strSql.Append(@"select * from TRC_TrackCode_Warning WHERE 1=1");

            strSql.Append(@" AND typeno = @typeno");
            lp.Add(DbFactory.CreateDbParameter("@typeno", typeno));
            return Database.FindListBySql<TRC_TrackCode_Warning>(strSql.ToString(),lp.ToArray());



        }

        public void ChangeJcode(string TaskNo, string NewStatus, string NewTaskNo, DbTransaction isOpenTrans)
        {

        }


        /// <summary>
        /// 获取资源码数量统计
        /// </summary>
        /// <param name="RID"></param>
        /// <returns></returns>

        public string GetJcodeCountByRID(string RID)
        {
            // Joins the counters S0 to S8, S11 and S12 of every matching row into one comma list,
            // reading a NULL S12 as 0, and wraps the list as a JSON object. Example: one row
            // 10,0,3,... gives {"RealCountStr":"10,0,3,..."}. An empty RID or no matching row
            // gives {"RealCountStr":""}.
            string strCount = string.Empty;

            List<DbParameter> lp = new List<DbParameter>();
            lp.Add(DbFactory.CreateDbParameter("@RID", RID));

            DataTable dt = new DataTable();
            if (!string.IsNullOrEmpty(RID))
            {
                dt = Database.FindDataSetBySql("select S0,S1,S2,S3,S4,S5,S6,S7,S8,S11,case when S12 is null then 0 else S12 end as S12 from TRC_TrackCode_Counting  where RID=@RID ", lp.ToArray()).Tables[0];
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        strCount = strCount + "," + dt.Rows[i][j]?.ToString();
                    }
                }
                if (strCount != string.Empty)
                {
                    // Drops the leading comma, since each value was prefixed with one.
                    strCount = strCount.Substring(1);
                }


            }
            var strJson = "{}";
            // Inserting at index 1 puts the property between the two braces of "{}".
            strJson = strJson.Insert(1, "\"RealCountStr\":\"" + strCount + "\"");
            return strJson;
        }

        /// <summary>
        /// Filters the view by its product-name and code columns with a %keyword% match, and by
        /// brand-owner number with an exact match.
        /// </summary>
        public DataTable GetPageList(string keywords, string contactno, string ParameterJson, ref JqGridParam jqgridparam)
        {
            var strSql = new StringBuilder();
            List<System.Data.Common.DbParameter> lp = new List<System.Data.Common.DbParameter>();
            strSql.Append(@"select * from uv_TrackCode_Counting WHERE 1=1 ");

            if (!string.IsNullOrEmpty(keywords))
            {
                strSql.Append(@" AND (产品名称 like @keyword Or 资源码 like @keyword)");
                lp.Add(DbFactory.CreateDbParameter("@keyword", "%" + keywords + "%"));
            }
            if (!string.IsNullOrEmpty(contactno))
            {
                strSql.Append(@" And 品牌商编号 = @contactno");
                lp.Add(DbFactory.CreateDbParameter("@contactno", contactno));
            }

            return this.Repository().FindTablePageBySql(strSql.ToString(), lp.ToArray(), ref jqgridparam);
        }

        /// <summary>
        /// Unpaged list of selected view columns for all rows.
        /// </summary>
        public DataTable GetPageList()
        {
            var strSql = new StringBuilder();
            strSql.Append(@"select 品牌商,产品名称,资源码,包装级别,可用合计,总量 from uv_TrackCode_Counting WHERE 1=1 ");
            return this.Repository().FindDataSetBySql(strSql.ToString()).Tables[0];
        }

        /// <summary>
        /// 刷新预警表追溯码数量统计
        /// </summary>
        /// <returns></returns>
        public string RepeatCounting()
        {
            try
            {
                // Returns "1" after the procedure completes. Any exception it raises propagates
                // unchanged to the caller.
                Database.ExecuteByProc("usp_FreshTrackCodeCounting");
                return "1";

            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
