/*
 * Builds and runs SQL for production-line data: a paged and permission-filtered line list, product
 * rows per line from a caller-named view, lines linked to a task, an upsert and read of
 * line/product speed, and two tree builders for the UI. Most queries start from "where 1=1" and
 * append each optional AND clause together with its DbParameter. The parameterless TreeJson reuses
 * GetPageList with a fixed condition list, while TreeJson(sql) turns line/batch/task rows into
 * three node levels plus file leaves read from LogData folders. TrackCodeExport holds one code row
 * with parent and child links for building a hierarchy.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Mirara.Utilities;
using Mirara.DataAccess;
using Mirara.Entity;
using Mirara.Repository;
namespace Mirara.Business
{
    /// <summary> 生产线信息
    /// 
    /// </summary>
    public class TRC_WorkLineBll : RepositoryFactory<TRC_WorkLine>
    {
        #region 获取数据
        /// <summary>
        /// 获取数据
        /// </summary>
        /// <param name="keyword"></param>
        /// <param name="CompanyId"></param>
        /// <param name="DepartmentId"></param>
        /// <param name="ParameterJson"></param>
        /// <param name="jqgridparam"></param>
        /// <returns></returns>
        public DataTable GetPageList(string keyword, string CompanyId, string DepartmentId, string ParameterJson, ref JqGridParam jqgridparam)
        {
            // Each optional filter below appends its clause and adds its parameter in the same
            // branch, so placeholders and the parameter list stay in step.
            var sb = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            sb.Append(@"SELECT  w.id,
                                    w.[LineNo],
                                    w.linename,
									w.linemanager,
									u.RealName AS managename,
                                    w.remark,
                                    w.parentlineno,
                                    w.state ");
            // Base_User is read from the database named by the DB_BaseName setting through the
            // two-dot form; the LEFT JOIN keeps lines with no matching manager, whose managename
            // is then null.
            sb.Append(" FROM    TRC_WorkLine AS w LEFT JOIN " + Mirara.Utilities.ConfigHelper.AppSettings("DB_BaseName") + "..Base_User AS u ON w.LineManager=u.UserId where 1=1 ");
            if (!string.IsNullOrEmpty(keyword))
            {
                sb.Append(@" AND ([LineNo] like @keyword
                                    OR linename LIKE @keyword)");
                // The keyword is wrapped in %, so "A1" matches any LineNo or line name that
                // contains A1.
                parameter.Add(DbFactory.CreateDbParameter("@keyword", '%' + keyword + '%'));
            }
            if (!string.IsNullOrEmpty(CompanyId))
            {
                sb.Append(" AND w.CompanyId = @CompanyId");
                parameter.Add(DbFactory.CreateDbParameter("@CompanyId", CompanyId));
            }
            if (!string.IsNullOrEmpty(DepartmentId))
            {
                sb.Append(" AND w.DepartmentId = @DepartmentId");
                parameter.Add(DbFactory.CreateDbParameter("@DepartmentId", DepartmentId));
            }
            String EnableDataPermission = Mirara.Utilities.ConfigHelper.AppSettings("EnableDataPermission");
            // A missing setting turns the permission filter off; a nonempty value other than a
            // boolean string makes Convert.ToBoolean throw FormatException.
            bool enableDataPermission = !String.IsNullOrEmpty(EnableDataPermission) && Convert.ToBoolean(EnableDataPermission);
            // The data-scope restriction applies only when neither company nor department was
            // given, the current user is not a system user and the setting is on; passing either
            // filter skips it.
            if (string.IsNullOrEmpty(CompanyId) && string.IsNullOrEmpty(DepartmentId) && !ManageProvider.Provider.Current().IsSystem && enableDataPermission)
            {
                // ObjectId is a comma-separated list turned into a quoted IN list inside the SQL
                // text, so "a,b" becomes 'a','b'.
                sb.Append(" AND w.DepartmentId IN ( SELECT ResourceId FROM " + Mirara.Utilities.ConfigHelper.AppSettings("DB_BaseName") + "..Base_DataScopePermission  WHERE ObjectId IN ('" + ManageProvider.Provider.Current().ObjectId.Replace(",", "','") + "')) ");
            }
            if (!string.IsNullOrEmpty(ParameterJson))
            {
                List<DbParameter> where = new List<DbParameter>();
                // ParameterJson is deserialized to a Condition list; ConditionBuilder returns the
                // SQL fragment and fills where with its parameters by ref, which are then merged
                // into the main list.
                sb.Append(ConditionBuilder.GetWhereSql(JsonHelper.JonsToList<Condition>(ParameterJson), ref where, "", ""));
                parameter.AddRange(where);
            }
            // Paging and sort settings travel in jqgridparam by ref, so the repository may update
            // it for the caller.
            return this.Repository().FindTablePageBySql(sb.ToString(), parameter.ToArray(), ref jqgridparam);
        }
        /// <summary>
        /// 产线产品
        /// </summary>
        /// <param name="LineNo"></param>
        /// <param name="TypeNo"></param>
        /// <param name="SourceCode"></param>
        /// <param name="view"></param>
        /// <returns></returns>
        public DataTable GetPageLineProList(string LineNo,string TypeNo,string SourceCode,string view)
        {
            // Filters use the view's own column names for line number, subtype code and ERP
            // product code; each is applied only when its argument is nonempty.
            var sb = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            // The view name is bracketed part by part, so "db.dbo.V" becomes [db].[dbo].[V]; a
            // null view throws in Split.
            sb.Append("select  * from  " + QuoteObjectName(view) + " where 1=1 ");
            if (!string.IsNullOrEmpty(LineNo))
            {
                sb.Append(@" and 生产线编号 = @LineNo");
                parameter.Add(DbFactory.CreateDbParameter("@LineNo", LineNo));
            }
            if (!string.IsNullOrEmpty(TypeNo))
            {
                sb.Append(@" and 子类编码 = @TypeNo");
                parameter.Add(DbFactory.CreateDbParameter("@TypeNo", TypeNo));
            }
            if (!string.IsNullOrEmpty(SourceCode))
            {
                sb.Append(@" and ERP产品编码 = @SourceCode");
                parameter.Add(DbFactory.CreateDbParameter("@SourceCode", SourceCode));
            }
            // Runs through a new RepositoryFactory<TRC_WorkTask> rather than this class's
            // repository and returns every column of the view.
            return new RepositoryFactory<TRC_WorkTask>().Repository().FindTableBySql(sb.ToString(), parameter.ToArray());
        }

        /// <summary>
        /// 将对象名（可含库名、架构名）的各部分用方括号括起
        /// </summary>
        /// <param name="name">对象名</param>
        /// <returns></returns>
        private static string QuoteObjectName(string name)
        {
            // Empty parts stay empty, so "db..V" becomes "[db]..[V]" and the two-dot form
            // survives.
            return string.Join(".", name.Split('.').Select(p =>
            {
                string part = p.Trim();
                if (part.Length == 0) return part;
                // Outer brackets are removed first so "[dbo]" is not wrapped twice; the length
                // check keeps a lone "[" from being treated as bracketed.
                if (part.Length > 1 && part.StartsWith("[") && part.EndsWith("]")) part = part.Substring(1, part.Length - 2);
                // Doubling ] escapes a closing bracket inside a bracketed identifier, so "a]b"
                // becomes [a]]b].
                return "[" + part.Replace("]", "]]") + "]";
            }).ToArray());
        }

        /// <summary>
        /// 根据作业任务编号获取对应生产线集合
        /// </summary>
        /// <param name="TaskNo">任务编号</param>
        /// <returns></returns>
        public List<TRC_WorkLine> GetWorkLineToTask(string TaskNo)                                       
        {
            // The inner join through trc_worktask_line returns only lines linked to the task, and
            // a line linked by several rows appears once per row.
            var sb = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            sb.Append(@" select l.ID,l.[LineNo],l.LineName,l.AddBy,l.AddOn,l.DepartmentId,l.CompanyId from trc_workLine l join trc_worktask_line wl on l.[lineNo]=wl.[lineNo] 
                            where 1=1");
            sb.Append(" AND wl.TaskNo = @TaskNo");
            parameter.Add(DbFactory.CreateDbParameter("@TaskNo", TaskNo));
            // Only the selected columns are read, so other TRC_WorkLine properties keep their
            // defaults.
            return this.Database.FindListBySql<TRC_WorkLine>(sb.ToString(), parameter.ToArray());
        }
        /// <summary>
        /// 获取生产线
        /// </summary>
        /// <param name="lineNo">生产线号</param>
        /// <returns></returns>
        public TRC_WorkLine GetWorkLineByLineNo(string lineNo)
        {
            var sb = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            // Unlike GetWorkLineToTask, CompanyId is not selected here.
            sb.Append(@" select l.ID,l.[LineNo],l.LineName,l.AddBy,l.AddOn,l.DepartmentId from trc_workLine l where l.[lineNo]=@LineNo");
            parameter.Add(DbFactory.CreateDbParameter("@LineNo", lineNo));
            List<TRC_WorkLine> res= this.Database.FindListBySql<TRC_WorkLine>(sb.ToString(), parameter.ToArray());
            // Returns the first match; an empty result makes res[0] throw instead of returning
            // null.
            return res[0];
        }
        /// <summary>
        /// 设置生产速度
        /// </summary>
        /// <param name="typeno"></param>
        /// <param name="lineno"></param>
        /// <param name="prodspeed"></param>
        public void SetProdSpeed(string typeno, string lineno, int prodspeed)
        {
            // Upsert keyed by TypeNo and LineNo: existing rows get the new speed, otherwise one
            // row is inserted per TRC_Product with that TypeNo, and nothing is inserted when no
            // product has it.
            string sql = @"IF EXISTS (Select * From TRC_Line_Product WITH(nolock) WHERE TypeNo=@TypeNo AND [LineNo]=@LineNo)
BEGIN
  UPDATE TRC_Line_Product SET ProdSpeed=@ProdSpeed WHERE TypeNo=@TypeNo AND [LineNo]=@LineNo;
END 
ELSE
BEGIN
  INSERT INTO TRC_Line_Product([LineNo],ProductID,TypeNo,AddBy,AddOn,FlagDelete,ProdSpeed)
  SELECT @LineNo,ID,TypeNo,@User,getdate(),0,@ProdSpeed FROM TRC_Product WITH(nolock) WHERE TypeNo=@TypeNo;
END ";
            List<DbParameter> parameter = new List<DbParameter>();
            parameter.Add(DbFactory.CreateDbParameter("@LineNo", lineno));
            parameter.Add(DbFactory.CreateDbParameter("@TypeNo", typeno));
            parameter.Add(DbFactory.CreateDbParameter("@ProdSpeed", prodspeed));
            // The current account is written as AddBy only on insert; the update branch leaves
            // AddBy unchanged.
            parameter.Add(DbFactory.CreateDbParameter("@User", Mirara.Utilities.ManageProvider.Provider.Current().Account));
            this.Database.ExecuteBySql(new StringBuilder(sql), parameter.ToArray());
        }
        /// <summary>
        /// 获取生产速度
        /// </summary>
        /// <param name="typeno">产品编码</param>
        /// <param name="lineno">产线编号</param>
        /// <returns></returns>
        public int GetProdSpeed(string typeno, string lineno)
        {
            // isnull turns a stored null speed into 0, and a missing row also yields 0 below, so
            // callers cannot tell the two apart.
            string sql = "Select isnull(ProdSpeed,0) From TRC_Line_Product WITH(nolock) WHERE TypeNo=@TypeNo AND [LineNo]=@LineNo";
            List<DbParameter> parameter = new List<DbParameter>();
            parameter.Add(DbFactory.CreateDbParameter("@LineNo", lineno));
            parameter.Add(DbFactory.CreateDbParameter("@TypeNo", typeno));

            DataTable dt= this.Database.FindTableBySql(sql, parameter.ToArray());
            int r = 0;
            if (dt != null && dt.Rows.Count > 0)
            {
                r=Convert.ToInt32(dt.Rows[0][0]);
            }
            return r;
        }
        /// <summary>
        /// 根据作业任务编号获取生产线集合
        /// </summary>
        /// <param name="TaskNo"></param>
        /// <returns></returns>
        public List<Trc_WorkTaskLie> GetWorkLineInfo(string TaskNo)
        {
            var sb = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            // Inner joins mean a task with no linked lines yields an empty list; TaskNo plus every
            // TRC_WorkLine column are mapped onto Trc_WorkTaskLie.
            sb.Append(@"select a.TaskNo,workline.* from TRC_WorkTask a with(nolock)
                            inner join TRC_WorkTask_Line line with(nolock) on a.TaskNo = line.TaskNo
                            inner join TRC_WorkLine workline with(nolock) on line.[LineNo] = workline.[LineNo]
                            where 1=1");
            sb.Append(" AND a.TaskNo = @TaskNo");
            parameter.Add(DbFactory.CreateDbParameter("@TaskNo", TaskNo));
            return this.Database.FindListBySql<Trc_WorkTaskLie>(sb.ToString(), parameter.ToArray());
        }
        /// <summary>
        /// 获取所有生产线
        /// </summary>
        /// <param name="DepId"></param>
        /// <param name="LineNo"></param>
        /// <returns></returns>
        public DataTable GetList(string DepId,string LineNo)
        {
            var sb = new StringBuilder();
            // Returns only LineNo, optionally limited to a department and excluding one line, e.g.
            // LineNo "L2" returns all other lines; ordering compares text, so "L10" sorts before
            // "L2".
            sb.Append(@"SELECT [LineNo] from TRC_WorkLine
                            WHERE   1 = 1 ");
            List<DbParameter> parameter = new List<DbParameter>();
            if (!string.IsNullOrEmpty(DepId))
            {
                sb.Append(" AND DepartmentId = @DepId");
                parameter.Add(DbFactory.CreateDbParameter("@DepId", DepId));
            }
            if (!string.IsNullOrEmpty(LineNo))
            {
                sb.Append(" AND [LineNo] <> @LineNo");
                parameter.Add(DbFactory.CreateDbParameter("@LineNo", LineNo));
            }
            sb.Append(" ORDER BY [LineNo] ASC");
            return this.Database.FindTableBySql(sb.ToString(), parameter.ToArray());
        }

        /// <summary>
        /// 获取生产线结构树
        /// </summary>
        /// <returns>返回树Json</returns>>
        public List<TreeJsonEntity> TreeJson()
        {
            // A single page of Int32.MaxValue rows makes the paged query return every matching
            // line.
            JqGridParam jqgridparam = new JqGridParam();
            jqgridparam.page = 1;
            jqgridparam.records = 0;
            jqgridparam.rows = Int32.MaxValue;
            jqgridparam.sord = "desc";
            // The condition list filters FlagDelete = 0 AND State = 1; with no company or
            // department given, the data-permission clause in GetPageList may also apply.
            DataTable dtModule = GetPageList("", "", "","[{\"LeftBrace\":\"\",\"ParamName\":\"FlagDelete\",\"Operation\":\"Equal\",\"ParamValue\":\"0\",\"RightBrace\":\"\",\"Logic\":\"AND\"},{\"LeftBrace\":\"\",\"ParamName\":\"State\",\"Operation\":\"Equal\",\"ParamValue\":\"1\",\"RightBrace\":\"\"}]",ref jqgridparam);

            List<TreeJsonEntity> TreeList = new List<TreeJsonEntity>();
            foreach (DataRow item in dtModule.Rows)
            {
                bool hasChildren = false;
                // Counts rows whose ParentLineNo equals this row's LineNo, so only children inside
                // the same filtered result set count, and n rows cost n² comparisons.
                int count = dtModule.AsEnumerable().Where(t => t["ParentLineNo"].ToString() == item["LineNo"].ToString()).AsDataView().Count;
                if (count > 0)
                {
                    hasChildren = true;
                }
                TreeJsonEntity tree = new TreeJsonEntity();
                tree.id = item["LineNo"].ToString();
                tree.text = item["LineName"].ToString();
                tree.value = item["LineNo"].ToString();
                tree.isexpand = true;
                tree.complete = true;
                tree.hasChildren = hasChildren;
                // A DBNull parent becomes "" through ToString, so only a parent of exactly "0"
                // gets the root icon.
                tree.parentId = item["ParentLineNo"].ToString();

                if (item["ParentLineNo"].ToString() == "0")
                {
                    tree.img = "/Content/Images/Icon16/molecule.png";
                }
                else {
                    tree.img = "/Content/Images/Icon16/hostname.png";
                }
                TreeList.Add(tree);
            }
            return TreeList;
        }

        /// <summary>
        /// 获取生产线结构树
        /// </summary>
        /// <returns>返回树Json</returns>>
        public List<TreeJsonEntity> TreeJson(string sql)
        {

            // The caller's SQL must return BatchNo, TaskNo and LineNo columns; it is run without
            // parameters.
            DataTable dt = this.Database.FindTableBySql(sql);
            List<TreeJsonEntity> res = new List<TreeJsonEntity>();

            // One dictionary per level removes duplicates by key; the first row seen for a key
            // fixes its parent, so a batch that appears under two lines stays under the first.
            Dictionary<string, TreeJsonEntity> NodesBatchNo = new Dictionary<string, TreeJsonEntity>();
            Dictionary<string, TreeJsonEntity> NodesLine = new Dictionary<string, TreeJsonEntity>();
            Dictionary<string, TreeJsonEntity> NodesTaskNo = new Dictionary<string, TreeJsonEntity>();

            foreach (DataRow item in dt.Rows)
            {
                // Every line, batch and task node is marked as having children, even when no
                // deeper node or file exists.
                bool hasChildren = true;
                string BatchNo = item["BatchNo"].ToString();
                string TaskNo = item["TaskNo"].ToString();
                string LineNo = item["LineNo"].ToString();

                if (!NodesLine.ContainsKey(LineNo))
                {
                    TreeJsonEntity tree = new TreeJsonEntity();
                    tree.id = LineNo;
                    tree.text = LineNo;
                    tree.value = LineNo;
                    tree.parentId = "0";
                    tree.Attribute = "Line";
                    tree.isexpand = true;
                    tree.complete = true;
                    tree.hasChildren = hasChildren;
                    // AttributeA is set to "CompanyId" at every level while AttributeValueA holds
                    // the line, batch or task number.
                    tree.AttributeA = "CompanyId";
                    tree.AttributeValueA = LineNo;
                    tree.img= "/Content/Images/Icon16/molecule.png";

                    NodesLine.Add(LineNo, tree);
                }

                if (!NodesBatchNo.ContainsKey(BatchNo))
                {
                    TreeJsonEntity tree = new TreeJsonEntity();
                    tree.id = BatchNo;
                    tree.text = BatchNo;
                    tree.value = BatchNo;
                    tree.parentId = LineNo;
                    tree.Attribute = "BatchNo";
                    tree.isexpand = true;
                    tree.complete = true;
                    tree.hasChildren = hasChildren;
                    tree.AttributeA = "CompanyId";
                    tree.AttributeValueA = BatchNo;
                    tree.img= "/Content/Images/Icon16/hostname.png";

                    NodesBatchNo.Add(BatchNo, tree);
                }
                if (!NodesTaskNo.ContainsKey(TaskNo))
                {
                    TreeJsonEntity tree = new TreeJsonEntity();
                    tree.id = TaskNo;
                    tree.text = TaskNo;
                    tree.value = TaskNo;
                    tree.parentId = BatchNo;
                    tree.Attribute = "Task";
                    tree.isexpand = true;
                    tree.complete = true;
                    tree.hasChildren = hasChildren;
                    tree.AttributeA = "CompanyId";
                    tree.AttributeValueA = TaskNo;
                    tree.img= "/Content/Images/Icon16/application_view_columns.png";

                    NodesTaskNo.Add(TaskNo, tree);

                    //解析文件 LogData
                    string currpath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "LogData", BatchNo, LineNo, TaskNo);
                    // The folder path orders batch before line, while the tree places line above
                    // batch.
                    if (System.IO.Directory.Exists(currpath))
                    {
                        DirectoryInfo dir = new DirectoryInfo(currpath);
                        // Only files directly in the task folder are listed, and only the first
                        // time a TaskNo is seen; all leaves share the id "Batch|Line|Task" and
                        // differ by text and value.
                        FileInfo[] fils = dir.GetFiles();
                        foreach (FileInfo f in fils)
                        {
                            TreeJsonEntity FileInfo = new TreeJsonEntity();
                            FileInfo.id =string.Format("{0}|{1}|{2}",BatchNo, LineNo,TaskNo);
                            FileInfo.text = f.Name;
                            FileInfo.value = f.Name;
                            FileInfo.parentId = TaskNo;
                            FileInfo.isexpand = true;
                            FileInfo.complete = true;
                            FileInfo.hasChildren = false;
                            FileInfo.img = "/Content/Images/Icon16/align_left.png";
                            res.Add(FileInfo);
                        }
                    }
                }
            }

            // File leaves come first, then tasks, lines and batches, so consumers must link nodes
            // by parentId, not by position.
            res.AddRange(NodesTaskNo.Values.ToList());
            res.AddRange(NodesLine.Values.ToList());
            res.AddRange(NodesBatchNo.Values.ToList());

            return res;
        }


        /// <summary>  
        /// 获取给定时间到1985年1月1日（相对时间）的时间戳     
        /// </summary>  
        /// <param name="time">时间</param>  
        /// <returns></returns>  
        public long GetTimestamp(string time)
        {
            // The string is parsed with the current culture; the result is milliseconds since the
            // fixed epoch in the code, e.g. a time one day after it gives 86,400,000, and earlier
            // times are negative.
            DateTime date = Convert.ToDateTime(time);
            long timestamp = (long)(date - new DateTime(1985, 1, 1)).TotalMilliseconds;
            return timestamp;
        }

    

        /// <summary>
        /// Looks up the code column of Base_Company in the DB_BaseName database; a null id is sent
        /// as DBNull, and a missing row returns "".
        /// </summary>
        public string GetCompanyNoByComID(string id)
        {
            var sb = new StringBuilder();
            sb.Append("select code from " + Mirara.Utilities.ConfigHelper.AppSettings("DB_BaseName") + "..Base_Company where CompanyId=@CompanyId");
            List<DbParameter> parameter = new List<DbParameter>();
            parameter.Add(DbFactory.CreateDbParameter("@CompanyId", (object)id ?? DBNull.Value));
            DataTable dt = this.Database.FindTableBySql(sb.ToString(), parameter.ToArray());
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0]["code"].ToString();
            }
            else
                return "";
        }
        #endregion
    }
    /// <summary>
    /// One node of a code hierarchy; every constructor creates an empty Children list, so AddChild
    /// can be called at once.
    /// </summary>
    public class TrackCodeExport {
        public TrackCodeExport() {
            Children = new List<TrackCodeExport>();

        }
        /// <summary>
        /// Sets only Parent and does not add this node to p.Children; AddChild links both sides.
        /// </summary>
        public TrackCodeExport(TrackCodeExport p) : this() {
            Parent = p;
        }

       
        /// <summary>
        /// Fills the row fields from the named columns and returns this for chaining; Parent and
        /// Children are left untouched.
        /// </summary>
        public TrackCodeExport LoadFrom(DataRow datarow) {
            JCode = E9.OP.DataHelper.ReadString(datarow, "JCode");
            BoxNo = E9.OP.DataHelper.ReadString(datarow, "BoxNo");
            Level = E9.OP.DataHelper.ReadInt(datarow, "Level");
            ParentJCode = E9.OP.DataHelper.ReadString(datarow, "ParentJCode");
            AppendCode = E9.OP.DataHelper.ReadString(datarow, "AppendCode");
            PackFlag = E9.OP.DataHelper.ReadInt(datarow, "PackFlag");
            BatchNum1 = E9.OP.DataHelper.ReadInt(datarow, "BatchNum1");
            BatchNum2 = E9.OP.DataHelper.ReadInt(datarow, "BatchNum2");
            SN = E9.OP.DataHelper.ReadString(datarow, "SN");
            return this;
           
        }

        public string BoxNo { get; set; }
        public string JCode { get; set; }
        public int Level { get; set; }
        public string ParentJCode { get; set; }
        public int PackFlag { get; set; }
        public string AppendCode { get; set; }
        public int BatchNum1 { get; set; }
        public int BatchNum2 { get; set; }
        public TrackCodeExport Parent { get; set; }
        public List<TrackCodeExport> Children { get; set; }

        public string SN { get; set; }

        /// <summary>
        /// Links both directions, but does not remove the child from an earlier parent's list, and
        /// adding the same child twice keeps both entries.
        /// </summary>
        public void AddChild(TrackCodeExport child) {
            Children.Add(child);
            child.Parent = this;
        }

    }
}
