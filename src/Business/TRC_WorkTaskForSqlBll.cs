/*
 * Queries and updates production work tasks in a SQL Server database. It covers paged task lists,
 * paged code lists for a task's top packing level, KPI report views, removal reports, task audit,
 * and storage of a task's extended name/value pairs. Most list methods build SQL text, add one
 * named DbParameter for each filter that is supplied, and hand both with a JqGridParam to a paged
 * query. A null or empty filter argument adds nothing to the WHERE clause. SaveAuditTask does its
 * writes inside one transaction and returns 0 after a rollback. The static viewColumns map is
 * built on first use and then shared by every instance.
 */
using Mirara.DataAccess;
using Mirara.Entity;
using Mirara.Repository;
using Mirara.Resource;
using AreaWorkTaskForSql = Mirara.Resource.Areas.AreaWorkTaskForSql;
using Mirara.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace Mirara.Business
{
    public partial class TRC_WorkTaskForSqlBll : RepositoryFactory<TRC_WorkTask>
    {

        TRC_WorkTaskBll trcworktask = new TRC_WorkTaskBll();
        /// <summary>
        /// taskLog writes the audit entry in SaveAuditTask, inside the same transaction as the task
        /// update, so a rollback drops both.
        /// </summary>
        TRC_WorkTaskLogBll taskLog = new TRC_WorkTaskLogBll();
        TRC_ProductBll trcProduct = new TRC_ProductBll();
        TRC_PackSpecBll trcpackspec = new TRC_PackSpecBll();
        TRC_WorkLineBll trcworkline = new TRC_WorkLineBll();
        TRC_ParaSetBll trcparaset = new TRC_ParaSetBll();
        /// <summary>
        /// Read from the app settings key "corpName" once, when each instance is created.
        /// </summary>
        private string corpNames = ConfigHelper.AppSettings("corpName");

        #region 构造函数和属性
        public TRC_WorkTaskForSqlBll()
            :base()
        {
        }
        /// <summary>
        /// Hands the connection string to the RepositoryFactory base, which owns the Database used
        /// by every query here.
        /// </summary>
        public TRC_WorkTaskForSqlBll(String conn) : base(conn)
        {

        }
        #endregion

        #region 获取数据
        #region 日志方法
        /// <summary>
        /// Forwards to the shared system log instance with the string type argument; Remark is
        /// empty unless given.
        /// </summary>
        public void WriteLog(string ObjectId, OperationType OperationType, string Status, string Remark = "")
        {
            Base_SysLogBll.Instance.WriteLog<string>(ObjectId, OperationType, Status, Remark);
        }
        #endregion

        /// <summary>
        /// Doubles every single quote so the value can sit inside a single-quoted SQL literal, e.g.
        /// it's becomes it''s; null becomes an empty string, and non-strings go through ToString
        /// first.
        /// </summary>
        private static string SqlEscape(object value)
        {
            return value == null ? "" : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// The IF NOT EXISTS check against sysobjects makes repeat calls harmless: once the table
        /// exists, the CREATE block is skipped.
        /// </summary>
        private void EnsureMarkTaskTable()
        {
            //确保 Trc_MarkTaskCount 表存在，避免外连接时报错
            var sql = @"
            IF NOT EXISTS (select name from sysobjects where id = object_id(N'[Trc_MarkTaskCount]'))
            BEGIN
              CREATE TABLE Trc_MarkTaskCount
	            (
	            TaskNo    VARCHAR (50) NOT NULL,
	            MarkCount INT,
	            CONSTRAINT PK_Trc_MarkTaskCount PRIMARY KEY (TaskNo)
	            );
            END
             ";
            Database.ExecuteBySql(new StringBuilder(sql));
        }

        /// <summary>
        /// 一个最大包装内的码数：任务包装规格的层级比例（如 1:10:100）之和，导出文件按此数分割
        /// </summary>
        public int GetPackSpecCountByTaskNo(string TaskNo)
        {
            // Two lookups in a row: the task by TaskNo, then its pack spec by the task's
            // PackSpecNo.
            TRC_WorkTask task = Database.FindEntity<TRC_WorkTask>("TaskNo", TaskNo);
            TRC_PackSpec packSpec = Database.FindEntity<TRC_PackSpec>("PackSpecNo", task.PackSpecNo);
            if (string.IsNullOrEmpty(packSpec.PackageCascade))
            {
                return 0;
            }
            // Each colon-separated level is parsed and summed, e.g. "1:10:100" gives 1+10+100 =
            // 111; any segment that is empty or not an integer makes Convert.ToInt32 throw
            // FormatException.
            return packSpec.PackageCascade.Split(':').Sum(x => Convert.ToInt32(x));
        }

        /// <summary>
        /// Builds the filtered task list for the grid. Every non-empty argument ANDs one condition
        /// onto the base query, and TaskNos filters whenever it is not null. Rows are ordered by
        /// creation time, and the paged query gets the JqGridParam by ref. Only rows with
        /// FlagDelete = 0 are included.
        /// </summary>
        public DataTable GetPageList(string BatchNo, string TaskNo, string Status, string TypeNo, string NoTaskNo,
            ref JqGridParam jqgridparam, string[] TaskNos = null, string MoreStatus = "", string StrDate = "", string EndDate = "",
            string ProductOnS = "", string ProductOnE = "", string OverdueDateS = "", string OverdueDateE = "",
            string CompanyId = "",string DepartmentId="", string keywords="", string LineNo="",string ContactNo="")
        {
            // Runs before the query so the Trc_MarkTaskCount table exists on every call.
            EnsureMarkTaskTable();
            #region 参数定义
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            // TRC_WorkTask_Line is left-joined, so a task bound to two lines yields two rows.
            // ProductName wraps each part in isnull, so a missing product field adds an empty
            // piece instead of making the whole text null.
            strSql.Append($@"
                            SELECT top 100 percent  w.id,
                            w.TaskNo,
                            w.orderno,
			                w.SubBatchNo,
                            pro.TypeNo as ProductId,
                             (isnull(pro.TypeNo,'')+' '+isnull(pro.ProductName,'')+' '+isnull(pro.Spec,'')+' '+isnull(pro.AuthorizedNo,'')+' '+isnull(pro.ProdType,'')+' '+isnull(pro.PackageSpec,'')) as  ProductName,
                            pro.Spec,
							w.PackSpecNo,
							w.TaskCount,
                            w.PlanCount,
                            spec.PackageCascade as PackageCascade,
                            w.FinishCount FinishCount,
                            w.BatchNo,
                            w.TaskType,
							w.workgroup,
							w.[status],
							w.exportcount,
							w.ProductOn,
							convert(char(10),w.OverdueDate,21)as OverdueDate,
							w.Lb_Product,w.Lb_ProductOn,w.lb_Overdue,w.Remark,
							w.AddOn,
							w.AddBy,
							w.FlagDelete,
							w.AuditBy,
                            w.AuditOn,
                            w.e5,
                            w.ProductOdd,
                            w.SAPProductCode,
                            c.ContactNo
                    FROM    Trc_WorkTask AS w with(nolock)
                            left join Trc_Product pro with(nolock) on (w.ProductID = pro.ID)
                            left join TRC_PackSpec spec with(nolock) on w.PackSpecNo = spec.PackSpecNo
                            --LEFT JOIN Trc_MarkTaskCount MR WITH(nolock) ON w.TaskNo=MR.TaskNo
                            left join TRC_WorkTask_Line as wtl on wtl.TaskNo=w.TaskNo
                            left join TRC_WorkLine as wl on wtl.[LineNo]=wl.[LineNo]
                            left join Trc_Contact as c on pro.ContactNo = c.ContactNo
                            where w.FlagDelete=0");
            // wl comes from a left join, so once this condition is added, tasks with no bound line
            // drop out.
            if (!string.IsNullOrEmpty(CompanyId))
            {
                strSql.Append(" AND wl.CompanyId = @CompanyId");
                parameter.Add(DbFactory.CreateDbParameter("@CompanyId", CompanyId));
            }
            if (!string.IsNullOrEmpty(DepartmentId))
            {
                strSql.Append(" AND wl.DepartmentId = @DepartmentId");
                parameter.Add(DbFactory.CreateDbParameter("@DepartmentId", DepartmentId));
            }
            string viewDataPermission = ConfigHelper.AppSettings("EnableDataPermission");
            // Permission filtering is on only when EnableDataPermission is non-empty and parses as
            // true; Convert.ToBoolean throws on any value other than true or false, in any case.
            bool enabledDataPermission = !string.IsNullOrEmpty(viewDataPermission) && Convert.ToBoolean(viewDataPermission);
            // The scope rule applies only when the caller named neither company nor department and
            // the current user is not a system user.
            if (string.IsNullOrEmpty(CompanyId) && string.IsNullOrEmpty(DepartmentId) && !ManageProvider.Provider.Current().IsSystem && enabledDataPermission)
            {
                // Limits rows to departments listed in Base_DataScopePermission, in the database
                // named by DB_BaseName, for the user's ObjectId; a comma list such as a,b becomes
                // IN ('a','b').
                strSql.Append(@" AND wl.DepartmentId IN ( SELECT ResourceId FROM " + ConfigHelper.AppSettings("DB_BaseName") + "..Base_DataScopePermission  WHERE ObjectId IN ('" + ManageProvider.Provider.Current().ObjectId.Replace(",", "','") + "')) ");
            }
            if (!string.IsNullOrEmpty(BatchNo))
            {
                strSql.Append(" AND ( w.BatchNo = @BatchNo )");
                parameter.Add(DbFactory.CreateDbParameter("@BatchNo", BatchNo));
            }
            if (!string.IsNullOrEmpty(LineNo))
            {
                strSql.Append(" AND (wtl.[LineNo] = @LineNo)");
                parameter.Add(DbFactory.CreateDbParameter("@LineNo", LineNo));
            }
            if (!string.IsNullOrEmpty(keywords))
            {
                strSql.Append(" AND (pro.sourcecode Like @keywords)");
                // Wrapping in % makes this a contains match on the product's sourcecode.
                parameter.Add(DbFactory.CreateDbParameter("@keywords", '%' + keywords + '%'));
            }
            if (!string.IsNullOrEmpty(ContactNo))
            {
                strSql.Append(" AND (c.ContactNo = @ContactNo)");
                parameter.Add(DbFactory.CreateDbParameter("@ContactNo", ContactNo));
            }
            if (!string.IsNullOrEmpty(TaskNo))
            {
                // One parameter is reused three times, so a row matches if the text appears in the
                // task number, ProductOdd or the order number.
                strSql.Append(@" AND (w.TaskNo Like @TaskNo
                                    OR w.ProductOdd LIKE @TaskNo
                                    OR w.orderno LIKE @TaskNo)");
                parameter.Add(DbFactory.CreateDbParameter("@TaskNo", '%' + TaskNo + '%'));
            }

            if (!string.IsNullOrEmpty(Status))
            {
                strSql.Append(" AND w.Status = @Status");
                parameter.Add(DbFactory.CreateDbParameter("@Status", Status));
            }
            if (!string.IsNullOrEmpty(MoreStatus))
            {
                // The separator is quote-comma-quote. For example, 1','2 gives ["1","2"], then
                // @MoreStatus0 and @MoreStatus1, then IN (@MoreStatus0,@MoreStatus1). A value
                // without the separator gives one parameter.
                string[] statuses = MoreStatus.Split(new[] { "','" }, StringSplitOptions.None);
                List<string> statusNames = new List<string>();
                for (int i = 0; i < statuses.Length; i++)
                {
                    statusNames.Add("@MoreStatus" + i);
                    parameter.Add(DbFactory.CreateDbParameter("@MoreStatus" + i, statuses[i]));
                }
                strSql.Append(" AND w.Status in (" + string.Join(",", statusNames) + ")");
            }
            if (!string.IsNullOrEmpty(TypeNo))
            {
                strSql.Append(" AND pro.TypeNo = @TypeNo");
                parameter.Add(DbFactory.CreateDbParameter("@TypeNo", TypeNo));
            }
            if (!string.IsNullOrEmpty(NoTaskNo))
            {
                strSql.Append(" AND w.TaskNo != @NoTaskNo");
                parameter.Add(DbFactory.CreateDbParameter("@NoTaskNo", NoTaskNo));
            }
            if (TaskNos != null)
            {
                // This matches when w.TaskNo, between commas, occurs inside the joined text. An
                // empty array matches no task, and no rows come back.
                strSql.Append(" AND CHARINDEX(','+w.TaskNo+',',@TaskNos,0)>0 ");
                // For {"T1","T2"} the text is ",T1,T2,", so task T1 is found as ",T1," while a
                // task named T is not.
                parameter.Add(DbFactory.CreateDbParameter("@TaskNos", "," + string.Join(",", TaskNos) + ","));
            }
            if (!string.IsNullOrEmpty(StrDate))
            {
                strSql.Append(" and w.AddOn >=@StrDate");
                // Date filters take date-only strings. Start bounds get 00:00:00.000 and end
                // bounds get 23:59:59.000, so both the first and the last day are counted.
                parameter.Add(DbFactory.CreateDbParameter("@StrDate", StrDate + " 00:00:00.000"));
            }
            if (!string.IsNullOrEmpty(EndDate))
            {
                strSql.Append(" and w.AddOn <=@EndDate");
                parameter.Add(DbFactory.CreateDbParameter("@EndDate", EndDate + " 23:59:59.000"));
            }
            if (!string.IsNullOrEmpty(ProductOnS))
            {
                strSql.Append(" and w.ProductOn >=@ProductOnS");
                parameter.Add(DbFactory.CreateDbParameter("@ProductOnS", ProductOnS + " 00:00:00.000"));
            }
            if (!string.IsNullOrEmpty(ProductOnE))
            {
                strSql.Append(" and w.ProductOn <=@ProductOnE");
                parameter.Add(DbFactory.CreateDbParameter("@ProductOnE", ProductOnE + " 23:59:59.000"));
            }
            if(!string.IsNullOrEmpty(OverdueDateS))
            {
                strSql.Append(" and w.OverdueDate >=@OverdueDateS");
                parameter.Add(DbFactory.CreateDbParameter("@OverdueDateS", OverdueDateS + " 00:00:00.000"));
            }
            if(!string.IsNullOrEmpty(OverdueDateE))
            {
                strSql.Append(" and  w.OverdueDate  <=@OverdueDateE");
                parameter.Add(DbFactory.CreateDbParameter("@OverdueDateE", OverdueDateE + " 23:59:59.000"));
            }

            // Oldest tasks come first, by creation time.
            strSql.Append(" order by w.addon asc");

            #endregion
            var list = new RepositoryFactory<TRC_WorkTask>().Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);

            return list;

        }


        /// <summary>
        /// 获取箱码
        /// </summary>
        /// <param name="TaskNo">任务号</param>
        /// <param name="jqgridparam">分页</param>
        /// <returns></returns>
        public DataTable GetTaskPageCodes(string keyvalue, string TaskNo, int packFlag, DateTime dtScanBegin, DateTime dtScanEnd, int verNo, ref JqGridParam jqgridparam)
        {
            //最大层级
            string strMax = "Select ps.LevelCount-ISNULL(ps.LastIsPallet,0) From TRC_PackSpec ps WITH(nolock) where ps.PackSpecNo=(Select t.PackSpecNo From TRC_WorkTask t WITH(nolock) where t.TaskNo=@TaskNo)";
            // A -1 in packFlag or verNo switches that filter off, since (-1=@PackFlag) is then
            // true for every row. A null VerNo is compared as 0. Both EditOn bounds are inclusive,
            // and only rows at the task's top level are returned.
            string strSql = @"Select c.id, c.JCode,C.[Level],C.BoxNo boxno,C.EditOn,C.PackFlag,isnull(c.VerNo,0) VerNo From TRC_TrackCode_Export c WITH(Nolock) where c.TaskNo=@TaskNo AND c.[Level]=@MaxLevel and (-1=@PackFlag or PackFlag=@PackFlag) and (-1=@verNo or isnull(verNo,0)=@verNo) and EditOn>=@dtScanBegin and EditOn<=@dtScanEnd";
            List<DbParameter> parameter = new List<DbParameter>();
            parameter.Add(DbFactory.CreateDbParameter("@TaskNo", TaskNo));
            // strMax yields LevelCount minus LastIsPallet, with null counted as 0. For example,
            // LevelCount 3 with LastIsPallet 1 gives level 2; with no pallet flag it gives 3.
            int maxLevel = Database.FindCountBySql(strMax, parameter.ToArray());

            // The second query gets a fresh list of new parameter objects instead of the one used
            // by the level lookup.
            parameter = new List<DbParameter>();
            parameter.Add(DbFactory.CreateDbParameter("@TaskNo", TaskNo));
            parameter.Add(DbFactory.CreateDbParameter("@MaxLevel", maxLevel));
            parameter.Add(DbFactory.CreateDbParameter("@PackFlag", packFlag));
            parameter.Add(DbFactory.CreateDbParameter("@dtScanBegin", dtScanBegin));
            parameter.Add(DbFactory.CreateDbParameter("@dtScanEnd", dtScanEnd));
            parameter.Add(DbFactory.CreateDbParameter("@verNo", verNo));
            if (!string.IsNullOrEmpty(keyvalue))
            {
                // The % signs are joined in SQL, so keyvalue stays a bound parameter while
                // matching anywhere in JCode.
                strSql += " And JCode like '%' +@keyvalue+'%' ";
                parameter.Add(DbFactory.CreateDbParameter("@keyvalue", keyvalue));
            }

            string sidx = jqgridparam.sidx;
            string sord = jqgridparam.sord;
            int page = jqgridparam.page;
            int rowNum = jqgridparam.rows;
            int totalCount = jqgridparam.records;
            // Sort column, direction, page and page size come from the grid. The total row count
            // is passed by ref and copied back into jqgridparam.records.
            DataTable dt = Database.FindTablePageBySql(strSql, parameter.ToArray(), sidx, sord, page, rowNum, ref totalCount);
            jqgridparam.records = totalCount;
            return dt;
        }
        /// <summary>
        /// 获取散装数据
        /// </summary>
        /// <param name="keyvalue"></param>
        /// <param name="TaskNo"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetSanzhuangCodes(string keyvalue, string TaskNo, ref JqGridParam jqgridparam)
        {
            // Reads TRC_TrackCode, not the export table: rows of the task with PackFlag 1 whose
            // ParentJCode is null or empty.
            string strSql = @"Select c.id, c.JCode,C.[Level],C.BoxNo boxno,C.EditOn,C.PackFlag From TRC_TrackCode c WITH(Nolock) where c.TaskNo=@TaskNo AND c.PackFlag=1 and isnull(ParentJCode,'')=''";
            List<DbParameter> parameter = new List<DbParameter>();

            parameter.Add(DbFactory.CreateDbParameter("@TaskNo", TaskNo));
            if (!string.IsNullOrEmpty(keyvalue))
            {
                strSql += " And JCode like '%' +@keyvalue+'%' ";
                parameter.Add(DbFactory.CreateDbParameter("@keyvalue", keyvalue));
            }

            string sidx = jqgridparam.sidx;
            string sord = jqgridparam.sord;
            int page = jqgridparam.page;
            int rowNum = jqgridparam.rows;
            int totalCount = jqgridparam.records;
            // Paging works the same way as in GetTaskPageCodes, including writing the total back
            // to jqgridparam.records.
            DataTable dt = Database.FindTablePageBySql(strSql, parameter.ToArray(), sidx, sord, page, rowNum, ref totalCount);
            jqgridparam.records = totalCount;
            return dt;
        }

        /// <summary>
        /// Static, so one map serves all instances; GetPageListKPI fills it on its first call.
        /// </summary>
        static Dictionary<string,HashSet<string>> viewColumns;
        /// <summary>
        /// 过滤
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, HashSet<string>> GetDicViewColumns()
        {
            // Maps each view GetPageListKPI accepts to the column names its filters may use; a
            // view missing from this map is rejected before any SQL is built.
            Dictionary<string,HashSet<string>> dic = new Dictionary<string,HashSet<string>>();
            dic.Add("uv_Trc_WorkBox_KPI", new HashSet<string>());
            dic["uv_Trc_WorkBox_KPI"].Add("任务号");
            dic["uv_Trc_WorkBox_KPI"].Add("产品名称");
            dic["uv_Trc_WorkBox_KPI"].Add("批次号");
            dic["uv_Trc_WorkBox_KPI"].Add("产线名称");

            dic.Add("uv_Trc_WorkBoxProSum_KPI", new HashSet<string>());
            dic["uv_Trc_WorkBoxProSum_KPI"].Add("任务号");
            dic["uv_Trc_WorkBoxProSum_KPI"].Add("产品名称");
            dic["uv_Trc_WorkBoxProSum_KPI"].Add("批次号");
            dic["uv_Trc_WorkBoxProSum_KPI"].Add("产线名称");
            dic["uv_Trc_WorkBoxProSum_KPI"].Add("SAP产品编码");

            dic.Add("v_Trc_CheckRecord_Report", new HashSet<string>());
            dic["v_Trc_CheckRecord_Report"].Add("任务号");
            dic["v_Trc_CheckRecord_Report"].Add("产品名称");
            dic["v_Trc_CheckRecord_Report"].Add("批次号");
            dic["v_Trc_CheckRecord_Report"].Add("产线名称");
            dic["v_Trc_CheckRecord_Report"].Add("班组");
            dic["v_Trc_CheckRecord_Report"].Add("校验时间");
            return dic;
        }

        /// <summary>
        /// Queries one of the listed report views. Each filter is added only when its argument is
        /// non-empty and the view's column set contains the matching column; otherwise the argument
        /// is ignored.
        /// </summary>
        public DataTable GetPageListKPI(string TaskNo, string TypeNo, string BatchNo, string LineNo, string CompanyName, string WorkGroup, string ProductOnS, string ProductOnE, string view,
           ref JqGridParam jqgridparam)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            string top = "";
            if (viewColumns == null)
            {
                viewColumns = GetDicViewColumns();
            }
            // An empty or unlisted view throws ArgumentException, so only names from
            // GetDicViewColumns reach the SQL text.
            if (string.IsNullOrEmpty(view) || !viewColumns.ContainsKey(view))
            {
                throw new ArgumentException("view");
            }
            // The view name is bracket-quoted with any ] doubled; top is empty, so every row and
            // column of the view is selected.
            strSql.Append("select " + top + " * from  [" + view.Replace("]", "]]") + "] where 1=1 ");

            // For example, a WorkGroup value does nothing for uv_Trc_WorkBox_KPI, because that
            // view's set has no 班组 column.
            if (!string.IsNullOrEmpty(TaskNo) && viewColumns[view].Contains("任务号"))
            {
                strSql.Append(" and 任务号 = @TaskNo");
                parameter.Add(DbFactory.CreateDbParameter("@TaskNo", TaskNo));
            }
            if (!string.IsNullOrEmpty(TypeNo) && viewColumns[view].Contains("产品名称"))
            {
                strSql.Append(" AND 产品名称 Like @TypeNo");
                // TypeNo is matched as a contains search against the product name column, not
                // against a type number.
                parameter.Add(DbFactory.CreateDbParameter("@TypeNo", '%' + TypeNo + '%'));
            }
            if (!string.IsNullOrEmpty(BatchNo) && viewColumns[view].Contains("批次号"))
            {
                strSql.Append(" AND 批次号 Like @BatchNo");
                parameter.Add(DbFactory.CreateDbParameter("@BatchNo", '%' + BatchNo + '%'));
            }
            if (!string.IsNullOrEmpty(LineNo) && viewColumns[view].Contains("产线名称"))
            {
                strSql.Append(" AND 产线名称 Like @LineNo");
                parameter.Add(DbFactory.CreateDbParameter("@LineNo", '%' + LineNo + '%'));
            }
            if (!string.IsNullOrEmpty(CompanyName) && viewColumns[view].Contains("工厂"))
            {
                strSql.Append(" AND 工厂 Like @CompanyName");
                parameter.Add(DbFactory.CreateDbParameter("@CompanyName", '%' + CompanyName + '%'));
            }
            if (!string.IsNullOrEmpty(WorkGroup) && viewColumns[view].Contains("班组"))
            {
                strSql.Append(" AND 班组 Like @WorkGroup");
                parameter.Add(DbFactory.CreateDbParameter("@WorkGroup", '%' + WorkGroup + '%'));
            }
            if (!string.IsNullOrEmpty(ProductOnS) && viewColumns[view].Contains("生产日期"))
            {
                strSql.Append(" and 生产日期 >=@ProductOnS");
                parameter.Add(DbFactory.CreateDbParameter("@ProductOnS", ProductOnS + " 00:00:00.000"));
            }
            if (!string.IsNullOrEmpty(ProductOnE) && viewColumns[view].Contains("生产日期"))
            {
                strSql.Append(" and 生产日期 <=@ProductOnE");
                parameter.Add(DbFactory.CreateDbParameter("@ProductOnE", ProductOnE + " 23:59:59.000"));
            }
            if (!string.IsNullOrEmpty(ProductOnS) && viewColumns[view].Contains("校验时间"))
            {//大表校验时间
                // For v_Trc_CheckRecord_Report the same ProductOnS/ProductOnE range filters the
                // check time. That view's set lacks 生产日期, so each parameter name is added only
                // once.
                strSql.Append(" and 校验时间 >=@ProductOnS");
                parameter.Add(DbFactory.CreateDbParameter("@ProductOnS", ProductOnS + " 00:00:00.000"));
            }
            if (!string.IsNullOrEmpty(ProductOnE) && viewColumns[view].Contains("校验时间"))
            {
                strSql.Append(" and 校验时间 <=@ProductOnE");
                parameter.Add(DbFactory.CreateDbParameter("@ProductOnE", ProductOnE + " 23:59:59.000"));
            }

            var list = new RepositoryFactory<TRC_WorkTask>().Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
            return list;
        }

        public DataTable GetRemoveReportPageList(string TaskNo, ref JqGridParam jqgridparam)
        {
            #region 参数定义
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            // Unlike the other lists, TaskNo is always applied here, with no check for empty.
            strSql.Append("SELECT * FROM  Trc_RemoveReport where 1=1 ");

            strSql.Append(" AND TaskNo = @TaskNo");
            parameter.Add(DbFactory.CreateDbParameter("@TaskNo", TaskNo));

            #endregion
            var list = new RepositoryFactory<TRC_WorkTask>().Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);

            return list;

        }
        #endregion

        #region 提交数据
        #endregion

        #region  业务操作

        /// <summary>
        /// 审核任务
        /// </summary>
        /// <param name="TaskNo">任务号</param>
        /// <returns></returns>
        public int SaveAuditTask(string TaskNo, string auditby,string Id="")
        {
            // All writes below run in this transaction; any exception rolls them back together.
            IDatabase db = this.Database;
            DbTransaction TransactionTask = db.BeginTrans();
            int result = 0;
            try
            {
                // Only an Id of exactly "" selects the TaskNo lookup; a null Id takes the Id
                // branch.
                var oldEntity = Id!= "" ? this.Repository().FindEntity(Id) : this.Repository().FindEntity("TaskNo", TaskNo);
                // Tasks with Source 0 and a work line get a task-to-line row. The row is inserted
                // only when none exists, so auditing twice adds no duplicate.
                if (oldEntity.Source == 0 && !string.IsNullOrEmpty(oldEntity.WorkLineNo))
                {
                    var taskLineCount = db.FindTableBySql($"Select count(*) From TRC_WorkTask_Line WITH(nolock) where TaskNo='{SqlEscape(oldEntity.TaskNo)}' AND [LineNo]='{SqlEscape(oldEntity.WorkLineNo)}'");
                    if (Convert.ToInt32(taskLineCount.Rows[0][0]) == 0)
                    {
                        //绑定工厂和产线关系
                        var newTaskLine = new TRC_WorkTask_Line() { LineNo = oldEntity.WorkLineNo, TaskNo = oldEntity.TaskNo };
                        db.Insert(newTaskLine, TransactionTask);
                    }
                }

                // Takes the first task returned by the three-argument GetWorkTask. If none comes
                // back, the index throws and the catch returns 0 after rollback.
                var data = GetWorkTask(TaskNo, Id, "")[0];
                // Sets Status to 1 and stamps the auditor and editor with the current time before
                // the update.
                data.Status = 1;
                data.AuditBy = auditby;
                data.AuditOn = DateTime.Now;
                data.EditBy = ManageProvider.Provider.Current().UserId;
                data.EditOn = DateTime.Now;
                taskLog.AddWorkTaskLog(data.TaskNo, AreaWorkTaskForSql.lang.TRC_WorkTaskForSqlBll_修改, AreaWorkTaskForSql.lang.TRC_WorkTaskForSqlBll_审核任务, TransactionTask, auditby);
                result = db.Update(data, TransactionTask);

                // Logs both the old and the updated entity so the system log can hold the state
                // before and after.
                Base_SysLogBll.Instance.WriteLog(oldEntity, data, OperationType.Update, "1", $"任务“{data.TaskNo}”审核成功");

                db.Commit();
            }
            catch (Exception)
            {
                // A caller sees 0 both for a failure and for an Update that reported 0 rows.
                result = 0;
                db.Rollback();
            }
            return result;
        }
        /// <summary>
        /// Returns task rows with product, pack spec and line name. An empty TaskNo returns every
        /// task, including rows with FlagDelete set, because the query has no FlagDelete condition.
        /// </summary>
        public List<Trc_WorkTaskLie> GetWorkTask(string BatchNo, string TaskNo)
        {
            #region 参数定义
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            // The product join matches on TypeNo or on ProductID, so a task can match more than
            // one product row; DISTINCT removes only rows that are fully identical.
            strSql.Append($@"SELECT distinct w.id,
                                    w.TaskNo,
			                        w.SubBatchNo,
                                    pro.TypeNo as ProductId,
                                    pro.ProductName,
									w.PackSpecNo,
									w.TaskCount,
                                    w.PlanCount,
                                    spec.PackageCascade as PackageCascade,
                                    w.FinishCount,
                                    w.BatchNo,
                                    w.TaskType,
									w.workgroup,
									w.status,
									workLine.LineName,
									w.ProductOn,
									convert(char(10),w.OverdueDate,21)as OverdueDate,
									w.Lb_Product,w.Lb_ProductOn,w.lb_Overdue,w.Remark,
									w.AddOn,
									w.FlagDelete,
                                    w.SAPProductCode,
                                    w.ProductOdd,
                                    w.TypeNo
                            FROM    Trc_WorkTask AS w
                                    left join Trc_Product pro with(nolock) on w.TypeNo = pro.TypeNo or w.ProductID = pro.ID
                                    left join TRC_PackSpec spec with(nolock) on w.PackSpecNo = spec.PackSpecNo
								    left join TRC_WorkTask_Line taskLine with(nolock) on taskLine.TaskNo = w.taskNo
								    left join TRC_WorkLine workLine with(nolock) on taskLine.[LineNo] = workLine.[LineNo]
                                    where 1=1 ");
            if (!string.IsNullOrEmpty(TaskNo))
            {
                strSql.Append(" AND w.TaskNo = @TaskNo");
                parameter.Add(DbFactory.CreateDbParameter("@TaskNo", TaskNo));
            }
            #endregion
            return this.Database.FindListBySql<Trc_WorkTaskLie>(strSql.ToString(), parameter.ToArray());
        }

        /// <summary>
        /// 批量读取任务
        /// </summary>
        /// <param name="TaskNo"></param>
        /// <returns></returns>
        public List<Trc_WorkTaskLie> GetWorkTasko(string TaskNo)
        {
            #region 参数定义

            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            // The product join here is inner, so tasks that match no product are left out.
            // ProductName joins name and package spec with '_', and if either is null the whole
            // value is null.
            strSql.Append($@"SELECT distinct w.id,
                                    w.orderno,
                                    w.TaskNo,
			                        w.SubBatchNo,
                                    pro.TypeNo as TypeNo,
                                    w.ProductID as ProductID,
                                    pro.ProductName +'_'+ pro.PackageSpec as ProductName,
									w.PackSpecNo,
									w.TaskCount,
                                    w.PlanCount,
                                    spec.PackageCascade as PackageCascade,
                                    w.FinishCount,
                                    w.BatchNo,
                                    w.TaskType,
									w.workgroup,
									w.status,
									workLine.LineName,
                                    workLine.[LineNo],
									w.ProductOn,
									convert(char(10),w.OverdueDate,21)as OverdueDate,
									w.Lb_Product,w.Lb_ProductOn,w.lb_Overdue,w.Remark,
									w.AddOn,
									w.FlagDelete,
                                    w.TypeNo,
                                    w.ChargeBy,
                                    w.Source,
                                    w.SAPProductCode,
                                    w.ProductOdd
                            FROM    Trc_WorkTask AS w
                                    inner join Trc_Product pro with(nolock) on w.TypeNo = pro.TypeNo or w.ProductID = pro.ID
                                    left join TRC_PackSpec spec with(nolock) on w.PackSpecNo = spec.PackSpecNo
								    left join TRC_WorkTask_Line taskLine with(nolock) on taskLine.TaskNo = w.taskNo
								    left join TRC_WorkLine workLine with(nolock) on taskLine.[LineNo] = workLine.[LineNo]
                                    where 1=1 ");
            if (!string.IsNullOrEmpty(TaskNo))
            {
                strSql.Append(" AND w.TaskNo = @TaskNo");
                parameter.Add(DbFactory.CreateDbParameter("@TaskNo", TaskNo));
            }
            #endregion
            return this.Database.FindListBySql<Trc_WorkTaskLie>(strSql.ToString(), parameter.ToArray());
        }
        /// <summary>
        /// Counts matching task rows by mapping them into Trc_WorkTaskLie. An empty TaskNo counts
        /// every task row.
        /// </summary>
        public int CheckTaskCount(string TaskNo)
        {
            #region 参数定义
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            strSql.Append($@"SELECT TaskNo from Trc_worktask
                                    where 1=1 ");
            if (!string.IsNullOrEmpty(TaskNo))
            {
                strSql.Append(" AND TaskNo = @TaskNo");
                parameter.Add(DbFactory.CreateDbParameter("@TaskNo", TaskNo));
            }
            #endregion
            return this.Database.FindListBySql<Trc_WorkTaskLie>(strSql.ToString(), parameter.ToArray()).Count;
        }
        #endregion
        #region 方案扩展方法
        public void SaveTaskExtendValues(Trc_WorkTaskExtend taskExtend)
        {
            // Keyed by Name, so a repeated name keeps its last entry. For example, entries Color=A
            // and then Color=B store only B.
            Dictionary<string, Trc_WorkTaskExtendObj> dic = new Dictionary<string, Trc_WorkTaskExtendObj>();
            foreach (var item in taskExtend.Values)
            {
                dic[item.Name] = item;
            }
            // One batch deletes all existing extend rows for the task and then inserts one row per
            // distinct name. With no values, the batch only deletes.
            var strSql = new StringBuilder($@"Delete from TRC_WorkTask_Extend where TaskNo='{SqlEscape(taskExtend.TaskNo)}';");
            foreach (var item in dic.Values)
            {
                // Each text value goes through SqlEscape before it is put into a quoted literal,
                // so a null Value is stored as an empty string; IsDisplay is written as 1 or 0.
                strSql.AppendLine($@"INSERT INTO TRC_WorkTask_Extend(TaskNo,ExtendName,ExtendValue,IsDisplay)VALUES ('{SqlEscape(taskExtend.TaskNo)}','{SqlEscape(item.Name)}','{SqlEscape(item.Value)}',{(item.IsDisplay ? 1 : 0)});");
            }

            Database.ExecuteBySql(strSql);
        }
        #endregion
    }
}
