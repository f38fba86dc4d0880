/*
 * Business logic for check orders. It keeps check orders and their detail rows in step with the
 * trace-code tables TRC_TrackCode, TRC_TrackCode_Export and TRC_TrackCode_Actived. SubmitChForm
 * inserts a new order with Status 0 and its detail rows in one transaction. CheckOrderAudit later
 * reads those details, either replaces codes or flags the whole parent/child code tree, and sets
 * Status 1. ExportReportExcelForALi writes each order's original and new codes to an .xls file and
 * sets Status 2. GetPageList pages orders and can climb the ParentJCode chain to find an order for
 * a packed code. All work goes through the inherited Database accessor and Repository().
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data;
using System.Security.Cryptography;
using Mirara.DataAccess;
using Mirara.Entity;
using Mirara.Entity.E9TrcModule;
using Mirara.Repository;
using Mirara.Utilities;
using System.Text;

using System.Collections;
using Mirara.Resource.Areas.AreaQuality;
using NPOI.HSSF.Util;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace Mirara.Business
{
    /// <summary>
    /// Check-order operations built on RepositoryFactory&lt;TRC_CheckOrder&gt;. Repository() serves
    /// the paged grid query, and Database serves every other read, write, procedure call and
    /// transaction.
    /// </summary>
    public class TRC_CheckOrderBll : RepositoryFactory<TRC_CheckOrder>
    {
        /// <summary>
        /// For each comma-separated check number, this builds a one-sheet .xls with a header row
        /// and one row per detail line (RowNum, JCode, JCode_New). It saves the file under the
        /// export folder, sets that order's Status to 2, and then sends one file or a batch to the
        /// browser. For example, "A1,B2" produces two files and a batch download. "A1" downloads
        /// "A1" plus the fixed file-name suffix directly.
        /// </summary>
        public void ExportReportExcelForALi(string CheckNos)
        {
            // The relative form, with leading and trailing backslashes, is what the download
            // helpers receive. The absolute form built below is only used for writing files.
            string FilesPath = @"\" + "exportFile" + @"\" + "taskReportExportExcel" + @"\";
            string exportFilesPath = AppDomain.CurrentDomain.BaseDirectory + FilesPath;
            // The folder is created on the first export, so a fresh deployment needs no setup.
            if (!System.IO.Directory.Exists(exportFilesPath))
            {
                System.IO.Directory.CreateDirectory(exportFilesPath);
            }
            // Split does not trim entries, so a space after a comma stays part of the check
            // number, the SQL parameter and the file name.
            string[] CheckNosArr = CheckNos.Split(',');
            foreach (string CheckNo in CheckNosArr)
            {
                // Any check number whose file name resolves outside the export folder (for example
                // one containing "..\") stops the whole call here. This happens before that number
                // is queried or written, but numbers earlier in the list are already exported and
                // set to Status 2.
                if (!IsInsideFolder(exportFilesPath, CheckNo + "阿里替换报表Excel文件.xls"))
                {
                    throw new ArgumentException("CheckNo");
                }
                string sql = @"select row_number()over(order by id )as RowNum,JCode,JCode_New from TRC_CheckOrder_Detail where CheckNo=@CheckNo";
                DataTable dt = Database.FindTableBySql(sql, new DbParameter[] { DbFactory.CreateDbParameter("@CheckNo", CheckNo) });
                string path = exportFilesPath + CheckNo + "阿里替换报表Excel文件.xls";
                // HSSFWorkbook writes the legacy binary .xls format, which matches the ".xls"
                // extension used in every path and download pattern.
                IWorkbook workbook = new HSSFWorkbook(); //工作簿对象
                workbook.CreateSheet();
                ISheet sheet = workbook.GetSheetAt(0);
                IRow headerRow = sheet.CreateRow(0);
                this.GetCell(headerRow, 0).SetCellValue("序号");
                this.GetCell(headerRow, 1).SetCellValue("原追溯码");
                this.GetCell(headerRow, 2).SetCellValue("新追溯码");
                // Data starts at row 1 because row 0 holds the three headers.
                int index = 1;
                foreach (DataRow dr in dt.Rows)
                {
                    IRow row = sheet.GetRow(index);
                    if (row == null)
                        row = sheet.CreateRow(index);
                    SetRowCellValue(row, dr);
                    index++;
                }
                // FileMode.Create overwrites an earlier export for the same check number instead
                // of failing.
                using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
                {
                    workbook.Write(fs);
                }
                // The status update runs only after workbook.Write returns, so an order whose file
                // could not be written keeps its previous status. It does not use a transaction.
                StringBuilder sb = new StringBuilder();
                // Status 2 is written per check order once its sheet has been written.
                sb.Append("update TRC_CheckOrder set Status=2 where CheckNo=@CheckNo");
                Database.ExecuteBySql(sb, new DbParameter[] { DbFactory.CreateDbParameter("@CheckNo", CheckNo) });
            }
            // With one entry, CheckNos equals that entry, so the path matches the file just
            // written. Otherwise the batch name gets a timestamp to the second and the "{0}"
            // pattern is filled per check number.
            if (CheckNosArr.Length == 1)
            {
                FileDownHelper.DownLoad(FilesPath + CheckNos + "阿里替换报表Excel文件.xls");
            }
            else
                Common.BatDownload(CheckNosArr, FilesPath, "阿里替换报表Bat" + DateTime.Now.ToString("yyyyMMddHHmmss"), "{0}阿里替换报表Excel文件.xls", null);

        }
        /// <summary>
        /// Both paths are resolved with Path.GetFullPath, and the folder gets exactly one trailing
        /// separator so that a sibling such as "…ExcelX" cannot pass the prefix test. The
        /// comparison ignores case. For example, folder "C:\app\exportFile\taskReportExportExcel\"
        /// with file "..\x.xls" resolves to "C:\app\exportFile\x.xls", which lacks the prefix, so
        /// the result is false. A rooted fileName makes Path.Combine return it unchanged, and that
        /// is rejected the same way.
        /// </summary>
        private static bool IsInsideFolder(string folder, string fileName)
        {
            string baseFull = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(Path.Combine(folder, fileName));
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// All three columns are written as strings, so RowNum appears as text in the sheet.
        /// </summary>
        private void SetRowCellValue(IRow row, DataRow dr)
        {
            this.GetCell(row, 0).SetCellValue(this.IsNull(dr["RowNum"]));
            this.GetCell(row, 1).SetCellValue(this.IsNull(dr["JCode"]));
            this.GetCell(row, 2).SetCellValue(this.IsNull(dr["JCode_New"]));

        }
        /// <summary>
        /// Get-or-create, so writing into a cell never depends on whether the row already had one.
        /// </summary>
        private ICell GetCell(IRow row, int index)
        {
            ICell cell = row.GetCell(index);
            if (cell == null)
                cell = row.CreateCell(index);
            return cell;
        }
        /// <summary>
        /// Null becomes "". DBNull.Value is not null, but its ToString also returns "", so database
        /// NULLs end up as empty cells too.
        /// </summary>
        private string IsNull(object value)
        {
            if (value == null)
                return "";
            else
                return value.ToString();
        }
        /// <summary>
        /// Without JCode, this runs one paged query filtered by type, line and date. That query
        /// adds BatchNo, ProductName and Spec through subqueries on the detail's TaskNo. With
        /// JCode, it runs a narrower query (order columns plus LineName) filtered on that code. If
        /// no order matches, it replaces the code with its ParentJCode and retries until rows
        /// appear or no parent remains. For example, if C has no order, its parent B is tried, and
        /// the orders holding B are returned. jqgridparam is passed by ref to each paged call, so
        /// the values from the last call are the ones left.
        /// </summary>
        public DataTable GetPageList(string CheckType, string LineNo, string StrDate, string EndDate, ref JqGridParam jqgridparam, string JCode = null)
        {
            string nextJCode = JCode;
            DataTable table = null;
            if (string.IsNullOrEmpty(nextJCode))
            {
                StringBuilder strSql = new StringBuilder();
                List<DbParameter> parameter = new List<DbParameter>();
                // The left joins repeat an order once per detail line. DISTINCT collapses repeats
                // only where line name and the task subqueries also agree.
                strSql.Append(@"SELECT distinct o.*,w.[LineName],(SELECT t.BatchNo From TRC_WorkTask t WITH(nolock) where t.TaskNo=d.TaskNo) BatchNo,(SELECT p.ProductName From TRC_WorkTask t WITH(nolock) JOIN TRC_Product p WITH(nolock) ON t.ProductID=p.ID where t.TaskNo=d.TaskNo) ProductName,(SELECT p.Spec From TRC_WorkTask t WITH(nolock) JOIN TRC_Product p WITH(nolock) ON t.ProductID=p.ID where t.TaskNo=d.TaskNo) Spec FROM    TRC_CheckOrder as o ");
                strSql.Append(@"       left join TRC_CheckOrder_Detail as d on d.CheckNo=o.CheckNo                                
                                    left join dbo.TRC_WorkTask_Line as l on d.TaskNo=l.TaskNo
                                    left join TRC_WorkLine as w on w.[LineNo]=l.[LineNo]
                                    where 1=1 ");
                if (!string.IsNullOrEmpty(CheckType))
                {
                    strSql.Append(" AND o.CheckType= @CheckType ");
                    parameter.Add(DbFactory.CreateDbParameter("@CheckType", CheckType));
                }
                if (!string.IsNullOrEmpty(LineNo))
                {
                    strSql.Append(" AND l.[LineNo]= @LineNo ");
                    parameter.Add(DbFactory.CreateDbParameter("@LineNo", LineNo));
                }
                if (!string.IsNullOrEmpty(StrDate))
                {
                    // The start bound is strict (>). The end value gets " 23:59:59.000" appended,
                    // so a date-only EndDate covers that day up to, but not including,
                    // 23:59:59.000.
                    strSql.Append(" and o.AddOn >@StrDate ");
                    parameter.Add(DbFactory.CreateDbParameter("@StrDate", StrDate));
                }
                if (!string.IsNullOrEmpty(EndDate))
                {
                    strSql.Append(" and o.AddOn <@EndDate ");
                    parameter.Add(DbFactory.CreateDbParameter("@EndDate", EndDate + " 23:59:59.000"));
                }
                if (!string.IsNullOrEmpty(JCode))
                {
                    strSql.Append(" AND d.JCode= @JCode ");
                    parameter.Add(DbFactory.CreateDbParameter("@JCode", nextJCode));
                }
                table = Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
            }
            else
            {
                // The loop ends when the paged query returns rows or when the parent lookup yields
                // null or "". On entry, table is null and nextJCode is non-empty, so at least one
                // query always runs.
                while ((table == null || table.Rows.Count == 0) && !string.IsNullOrEmpty(nextJCode))
                {
                    StringBuilder strSql = new StringBuilder();
                    List<DbParameter> parameter = new List<DbParameter>();
                    strSql.Append(@"SELECT distinct o.*,w.[LineName] FROM    TRC_CheckOrder as o ");
                    strSql.Append(@"       left join TRC_CheckOrder_Detail as d on d.CheckNo=o.CheckNo                                
                                    left join dbo.TRC_WorkTask_Line as l on d.TaskNo=l.TaskNo
                                    left join TRC_WorkLine as w on w.[LineNo]=l.[LineNo]
                                    where 1=1 ");
                    if (!string.IsNullOrEmpty(CheckType))
                    {
                        strSql.Append(" AND o.CheckType= @CheckType ");
                        parameter.Add(DbFactory.CreateDbParameter("@CheckType", CheckType));
                    }
                    if (!string.IsNullOrEmpty(LineNo))
                    {
                        strSql.Append(" AND l.[LineNo]= @LineNo ");
                        parameter.Add(DbFactory.CreateDbParameter("@LineNo", LineNo));
                    }
                    if (!string.IsNullOrEmpty(StrDate))
                    {
                        strSql.Append(" and o.AddOn >@StrDate ");
                        parameter.Add(DbFactory.CreateDbParameter("@StrDate", StrDate));
                    }
                    if (!string.IsNullOrEmpty(EndDate))
                    {
                        strSql.Append(" and o.AddOn <@EndDate ");
                        parameter.Add(DbFactory.CreateDbParameter("@EndDate", EndDate + " 23:59:59.000"));
                    }
                    // In this branch JCode is non-empty, so the filter always applies. It uses the
                    // current nextJCode, which becomes the parent code after each miss.
                    if (!string.IsNullOrEmpty(JCode))
                    {
                        strSql.Append(" AND d.JCode= @JCode ");
                        parameter.Add(DbFactory.CreateDbParameter("@JCode", nextJCode));
                    }
                    table = Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);
                    if (table == null || table.Rows.Count == 0)
                    {
                        // isnull turns a NULL parent into "", so a top-level code ends the loop
                        // through string.IsNullOrEmpty rather than by a missing row.
                        DataTable newTable = Database.FindTableBySql("Select isnull(ParentJCode,'') From TRC_TrackCode WITH(nolock) where JCode=@JCode", new DbParameter[] { DbFactory.CreateDbParameter("@JCode", nextJCode) });
                        if (newTable == null || newTable.Rows.Count == 0)
                        {
                            // The export table is consulted only when TRC_TrackCode has no row for
                            // the code, so TRC_TrackCode's parent wins when both exist.
                            newTable = Database.FindTableBySql("Select isnull(ParentJCode,'') From TRC_TrackCode_Export WITH(nolock) where JCode=@JCode", new DbParameter[] { DbFactory.CreateDbParameter("@JCode", nextJCode) });
                        }
                        if (newTable != null && newTable.Rows.Count > 0)
                        {
                            nextJCode = newTable.Rows[0][0].ToString();
                        }
                        else
                        {
                            nextJCode = null;
                        }
                    }
                }
            }


            return table;
        }


        /// <summary>
        /// 判断替换码是否可以使用
        /// </summary>
        /// <param name="jcode"></param>
        /// <param name="RID"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        public bool CheckNewJCode(string jcode, int RID, int level)
        {
            // The export entity is fetched by key. A non-null ID means the code is already in the
            // export table, and such a code is always refused. Otherwise the code is first moved
            // out of the Actived table. It is then accepted only when its TRC_TrackCode row has
            // Status 1, the given RID and the given Level, and no check-order detail already uses
            // it as JCode_New. SubmitChForm calls this before inserting its own detail row, so the
            // code being submitted is not counted against itself.
            TRC_TrackCode_Export export = Database.FindEntity<TRC_TrackCode_Export>(jcode);
            if (export.ID != null)
            {
                return false;
            }
            else
            {
                // The transfer runs before the lookup so that a code still held only in
                // TRC_TrackCode_Actived can be found in TRC_TrackCode. The move happens even when
                // the method then returns false.
                TransferCodeFromActiveTable(jcode, "");//将数据从Actived迁移到TRC_TrackCode表,如果当前码不存在于Actived的话则不迁移
                TRC_TrackCode track = Database.FindEntity<TRC_TrackCode>("JCode", jcode);
                if (track.Status == 1 && track.RID == RID && track.Level == level)
                {
                    int result = Database.FindCountBySql("Select count(1) from TRC_CheckOrder_Detail with(nolock) Where 1=1 And JCode_New = '" + jcode.Replace("'", "''") + "'");
                    if (result == 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// 将Actived数据转移到典码表中
        /// </summary>
        /// <param name="jcode"></param>
        public void TransferCodeFromActiveTable(string jcode, string requestId)
        {
            // jcode may be one code or a comma list. In a list, each entry is stripped of
            // surrounding single quotes and escaped, so "'A','B'" means codes A and B. A single
            // code is only escaped, not stripped. Each code is copied into TRC_TrackCode unless a
            // row with that JCode already exists. Its Actived row is then deleted either way.
            // requestId is not read here.
            if (!string.IsNullOrEmpty(jcode))
            {
                string[] jcodeArr = jcode.Split(',');
                string insertSql = string.Empty;
                // For several codes, all the IF NOT EXISTS insert blocks go to the database in one
                // batch, then all the deletes in a second batch. Inserts run first so no row is
                // deleted before it is copied.
                if (jcodeArr.Length > 1)//批量导入操作，比单次操作高效
                {
                    StringBuilder insertSb = new StringBuilder();
                    List<string> deleteJCode = new List<string>();
                    foreach (string code in jcodeArr)
                    {
                        string temp_code = code.TrimStart(new char[] { '\'' }).TrimEnd(new char[] { '\'' }).Replace("'", "''");
                        string sqlTemp = string.Format(@"
IF NOT EXISTS (Select TOP 1 jcode From TRC_TrackCode WITH(nolock) WHERE JCode='{0}')
BEGIN
	INSERT INTO TRC_TrackCode(JCode, [Level], RCode, RID, ParentJCode, Status, PrintCount, Remark, TaskNo1, PackFlag, SourceFlag, EquipNo, ScanNo, ScanNo2, BoxNo, LineName, TaskNo, ActiveBatchNo, ImportBatchNo, PrintBatchNo, PrintBoxNo, AddBy, AddOn, EditBy, EditOn, FlagDelete, AppendCode, BatchNum1, BatchNum2, Fuzzy, SN, EquipNo1, EquipNo2)
	SELECT JCode, [Level], RCode, RID, ParentJCode, Status, PrintCount, Remark, TaskNo1, PackFlag, SourceFlag, EquipNo, ScanNo, ScanNo2, BoxNo, LineName, TaskNo, ActiveBatchNo, ImportBatchNo, PrintBatchNo, PrintBoxNo, AddBy, AddOn, EditBy, EditOn, FlagDelete, AppendCode, BatchNum1, BatchNum2, Fuzzy, SN, EquipNo1, EquipNo2
	FROM dbo.TRC_TrackCode_Actived WITH(nolock) where JCode = '{0}';	
END 
", temp_code);
                        insertSb.AppendLine(sqlTemp);
                        deleteJCode.Add("DELETE FROM TRC_TrackCode_Actived where JCode = '" + temp_code + "';");
                    }
                    if (insertSb.Length > 0)
                    {
                        Database.ExecuteBySql(insertSb);
                        Database.ExecuteBySql(new StringBuilder(string.Join("", deleteJCode))); //执行删除
                    }
                }
                else//单次导入操作
                {
                    insertSql = string.Format(@"IF NOT EXISTS (Select TOP 1 jcode From TRC_TrackCode WITH(nolock) WHERE JCode='{0}')
BEGIN

	INSERT INTO TRC_TrackCode(JCode, [Level], RCode, RID, ParentJCode, Status, PrintCount, Remark, TaskNo1, PackFlag, SourceFlag, EquipNo, ScanNo, ScanNo2, BoxNo, LineName, TaskNo, ActiveBatchNo, ImportBatchNo, PrintBatchNo, PrintBoxNo, AddBy, AddOn, EditBy, EditOn, FlagDelete, AppendCode, BatchNum1, BatchNum2, Fuzzy, SN, EquipNo1, EquipNo2)
	SELECT JCode, [Level], RCode, RID, ParentJCode, Status, PrintCount, Remark, TaskNo1, PackFlag, SourceFlag, EquipNo, ScanNo, ScanNo2, BoxNo, LineName, TaskNo, ActiveBatchNo, ImportBatchNo, PrintBatchNo, PrintBoxNo, AddBy, AddOn, EditBy, EditOn, FlagDelete, AppendCode, BatchNum1, BatchNum2, Fuzzy, SN, EquipNo1, EquipNo2
	FROM dbo.TRC_TrackCode_Actived WITH(nolock) where JCode = '{0}';
	
END 
", jcode.Replace("'", "''"));

                    // The single-code path keeps the same insert-then-delete order as the batch
                    // path.
                    Database.ExecuteBySql(new StringBuilder(insertSql));
                    Database.ExecuteBySql(new StringBuilder("DELETE FROM TRC_TrackCode_Actived where JCode = '" + jcode.Replace("'", "''") + "';")); //执行删除
                }
            }
        }
        /// <summary>
        /// 取检单审核
        /// </summary>
        /// <param name="KeyValue"></param>
        /// <returns></returns>
        public string CheckOrderAudit(string KeyValue)
        {
            // Everything runs in one transaction. Type "88" skips detail handling and only runs
            // usp_TrackCode_CheckOrder. For other types, each detail with JCode_New goes through
            // usp_DataFix_PackCodeReplace. Each detail without one has its ancestors flagged
            // PackFlag 3 and itself plus descendants set to Status 3, in both code tables. State
            // is recorded before and after those updates. The order gets Status 1 and is committed
            // only if some step reported affected rows. Otherwise, or on any exception, it is
            // rolled back and a message or exception text is returned.
            IDatabase database = Database;
            System.Data.Common.DbTransaction Trans = database.BeginTrans();
            try
            {
                // affectedRows adds up the affected row counts from every step. The order is marked audited
                // only when at least one row changed.
                int affectedRows = 0;
                TRC_CheckOrder entity = Database.FindEntity<TRC_CheckOrder>("CheckNo", KeyValue);
                if (entity.CheckType == "88")
                {

                }
                else
                {
                    List<string> DownJCode, UpJCode;
                    DownJCode = new List<string>();
                    UpJCode = new List<string>();
                    List<TRC_CheckOrder_Detail> list = Database.FindList<TRC_CheckOrder_Detail>("CheckNo", KeyValue);
                    List<string> ls = new List<string>();
                    foreach (TRC_CheckOrder_Detail item in list)
                    {
                        if (!string.IsNullOrEmpty(item.JCode_New))
                        {
                            List<DbParameter> replp = new List<DbParameter>();
                            replp.Add(DbFactory.CreateDbParameter("@Jcode1", item.JCode));
                            replp.Add(DbFactory.CreateDbParameter("@Jcode2", item.JCode_New));
                            affectedRows += Database.ExecuteByProc("usp_DataFix_PackCodeReplace", replp.ToArray(), Trans);
                        }
                        else
                        {
                            // Ancestors from both TRC_TrackCode and TRC_TrackCode_Export go into
                            // the same list, and duplicates are skipped.
                            UpJCode = GetUpJCode(UpJCode, item.JCode);//向上
                            UpJCode = GetUpJCodeExport(UpJCode, item.JCode);
                            // A level-1 code is taken alone, without looking for children. A
                            // higher-level code brings its whole subtree. For example, B at level
                            // 2 with parent A and level-1 children c1 and c2 gives UpJCode [A] and
                            // DownJCode [B, c1, c2].
                            if (item.Level > 1)
                            {
                                DownJCode = GetDownJCode(DownJCode, item.JCode);//向下
                                DownJCode = GetDownJCodeExport(DownJCode, item.JCode);
                            }
                            else
                            {
                                DownJCode.Add(item.JCode);
                            }
                            //将【校验码被取检】状态保存到辅助表
                            SaveCheckCodeState(KeyValue, item.JCode, true);
                            ls.Add(item.JCode);
                        }
                    }
                    // The statements are built for both lists up front but run only when the list
                    // is non-empty, because an empty list would yield "in()", which is not valid
                    // SQL.
                    StringBuilder strSql1 = new StringBuilder("update TRC_TrackCode set Status=3 where JCode in(" + GetStrByList(DownJCode) + ")");
                    StringBuilder strSql1_export = new StringBuilder("update TRC_TrackCode_Export set Status=3 where JCode in(" + GetStrByList(DownJCode) + ")");
                    StringBuilder strSql2 = new StringBuilder("update TRC_TrackCode set PackFlag=3 where JCode in(" + GetStrByList(UpJCode) + ")");
                    StringBuilder strSql2_export = new StringBuilder("update TRC_TrackCode_Export set PackFlag=3 where JCode in(" + GetStrByList(UpJCode) + ")");
                    if (DownJCode.Count > 0)
                    {
                        affectedRows += database.ExecuteBySql(strSql1, Trans);
                        affectedRows += database.ExecuteBySql(strSql1_export, Trans);
                    }
                    if (UpJCode.Count > 0)
                    {
                        affectedRows += database.ExecuteBySql(strSql2, Trans);
                        affectedRows += database.ExecuteBySql(strSql2_export, Trans);
                    }
                    // The "after" state is saved only once the Status and PackFlag updates have
                    // run. GetCheckCodeStateChanges pairs these rows (IsBeforeCheck 0) with the
                    // earlier ones (IsBeforeCheck 1) as new against old values.
                    foreach (string jcodeTt in ls)
                    {
                        //将【取检完成保存到辅助表
                        SaveCheckCodeState(KeyValue, jcodeTt, false);
                    }
                }

                List<DbParameter> parameter = new List<DbParameter>();
                parameter.Add(DbFactory.CreateDbParameter("@CheckNo", KeyValue));
                // This procedure runs for every check type. Its row count is what lets a type "88"
                // order, which adds nothing above, still reach the audited state.
                affectedRows += Database.ExecuteByProc("usp_TrackCode_CheckOrder", parameter.ToArray(), Trans);
                if (affectedRows > 0)
                {
                    // The row count from this status update is not added to affectedRows. The
                    // decision to commit has already been made.
                    StringBuilder strSql1 = new StringBuilder("update TRC_CheckOrder set Status=1 where CheckNo='" + KeyValue.Replace("'", "''") + "'");
                    database.ExecuteBySql(strSql1, Trans);
                    database.Commit();
                    return lang.TRC_CheckOrderBll_审核成功;
                }
                else
                {
                    database.Rollback();
                    return lang.TRC_CheckOrderBll_取检单数据不存在;
                }
            }
            catch (Exception ex)
            {
                database.Rollback();
                // The exception is not rethrown. Callers get its full text as the return string,
                // in place of the success or not-found message.
                return ex.ToString();
            }
        }

        public void SaveCheckCodeState(string checkOrderNo, string jcode, bool isCheckBefore)
        {
            try
            {

                // EXEC passes its arguments by position, so the order JCode, IsBeforeCheck,
                // CheckOrderNo must match the procedure's parameter order, whatever names are used
                // here.
                string strSql1 = @"exec Usp_SaveCheckCodeState @JCode,@IsBeforeCheck,@CheckOrderNo;";


                List<SqlParameter> parameter = new List<SqlParameter>();
                parameter.Add(new SqlParameter("@JCode", jcode));
                parameter.Add(new SqlParameter("@IsBeforeCheck", isCheckBefore));
                parameter.Add(new SqlParameter("@CheckOrderNo", checkOrderNo));

                Database.ExecuteBySql(new StringBuilder(strSql1), parameter.ToArray());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// For a checked code, this returns one row per code whose "before" state was saved under
        /// that CheckJCode. IsCheckedCode is 1 for the checked code itself. The old Status and
        /// PackFlag come from the before row. The new values come from the matching after row
        /// (IsBeforeCheck 0), and both are translated through APP_Lookup. A code with no after row
        /// gets NULL new values. The index hint makes the query fail if
        /// index_Trc_TrackCode_ForCheckState_CheckJCode does not exist.
        /// </summary>
        public DataTable GetCheckCodeStateChanges(string jcode)
        {
            try
            {
                string strSql1 = @"
                    SELECT 
                    c1.CheckOrderNo,
                    (CASE c1.CheckJCode WHEN c1.JCode THEN 1 ELSE 0 END) IsCheckedCode,
                    c1.JCode,
                    c1.[LEVEL],
                    c1.ParentJCode,
                    (select L1.Value from APP_Lookup L1 where L1.LookupID = 'TrackCode_Status' and L1.Code = c1.Status) OldStatus,
                    (select  L2.Value from  APP_Lookup L2 where L2.LookupID = 'TrackCode_Status' and L2.Code = (select Status from Trc_TrackCode_ForCheckState c2 WITH(INDEX(index_Trc_TrackCode_ForCheckState_CheckJCode)) where c1.CheckJCode=c2.CheckJCode AND c1.JCode=c2.JCode AND c2.IsBeforeCheck=0)) NewStatus,
                    (select L3.Value from APP_Lookup L3 where L3.LookupID = 'TrackCode_Flag' and L3.Code = c1.PackFlag) OldPackFlag,
                    (select  L2.Value from  APP_Lookup L2 where L2.LookupID = 'TrackCode_Flag' and L2.Code = (select PackFlag from Trc_TrackCode_ForCheckState c2 WITH(INDEX(index_Trc_TrackCode_ForCheckState_CheckJCode)) where c1.CheckJCode=c2.CheckJCode AND c1.JCode=c2.JCode AND c2.IsBeforeCheck=0)) NewPackFlag
                    From Trc_TrackCode_ForCheckState c1 WITH(INDEX(index_Trc_TrackCode_ForCheckState_CheckJCode))
                    where c1.CheckJCode=@JCode 
                    AND c1.IsBeforeCheck=1";

                List<SqlParameter> parameter1 = new List<SqlParameter>();
                parameter1.Add(new SqlParameter("@JCode", jcode));
                DataTable dt = Database.FindTableBySql(strSql1, parameter1.ToArray());

                return dt;


            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// 获取上级码
        /// </summary>
        /// <param name="ls"></param>
        /// <param name="JCode"></param>
        /// <returns></returns>
        private List<string> GetUpJCode(List<string> ls, string JCode)
        {
            // Walks up the ParentJCode chain in TRC_TrackCode, adding each parent once, and
            // mutates and returns the caller's list. The starting code itself is never added. For
            // example, C→B→A adds B and then A, and the walk stops at A because its ParentJCode is
            // empty.
            TRC_TrackCode entity = Database.FindEntity<TRC_TrackCode>("JCode", JCode);
            if (!string.IsNullOrEmpty(entity.ParentJCode))
            {
                if (!ls.Contains(entity.ParentJCode))
                    ls.Add(entity.ParentJCode);
                GetUpJCode(ls, entity.ParentJCode);
            }
            return ls;
        }
        /// <summary>
        /// 获取上级码（远程调试）
        /// </summary>
        /// <param name="ls"></param>
        /// <param name="JCode"></param>
        /// <returns></returns>
        private List<string> GetUpJCodeExport(List<string> ls, string JCode)
        {
            // The same walk as GetUpJCode, against TRC_TrackCode_Export. It uses the same list, so
            // both tables' ancestors merge.
            TRC_TrackCode_Export entity = Database.FindEntity<TRC_TrackCode_Export>("JCode", JCode);
            if (!string.IsNullOrEmpty(entity.ParentJCode))
            {
                if (!ls.Contains(entity.ParentJCode))
                    ls.Add(entity.ParentJCode);
                GetUpJCodeExport(ls, entity.ParentJCode);
            }
            return ls;
        }
        /// <summary>
        /// 获取下级码
        /// </summary>
        /// <param name="ls"></param>
        /// <param name="ParentJCode"></param>
        /// <returns></returns>
        private List<string> GetDownJCode(List<string> ls, string ParentJCode)
        {
            // Adds the starting code, then every child found by ParentJCode. It recurses only into
            // children whose Level is above 1, so level-1 codes are never searched for children.
            // The same list is mutated and returned, and Contains keeps each code once.
            if (!ls.Contains(ParentJCode))
                ls.Add(ParentJCode);
            List<TRC_TrackCode> list = Database.FindList<TRC_TrackCode>("ParentJCode", ParentJCode);
            foreach (TRC_TrackCode item in list)
            {
                if (!ls.Contains(item.JCode))
                    ls.Add(item.JCode);
                if (item.Level > 1)
                {
                    GetDownJCode(ls, item.JCode);
                }
            }
            return ls;
        }
        /// <summary>
        /// 获取下级码(远程调试)
        /// </summary>
        /// <param name="ls"></param>
        /// <param name="ParentJCode"></param>
        /// <returns></returns>
        private List<string> GetDownJCodeExport(List<string> ls, string ParentJCode)
        {
            // The export-table counterpart of GetDownJCode, with the same list and the same Level
            // rule.
            if (!ls.Contains(ParentJCode))
                ls.Add(ParentJCode);
            List<TRC_TrackCode_Export> list = Database.FindList<TRC_TrackCode_Export>("ParentJCode", ParentJCode);
            foreach (TRC_TrackCode_Export item in list)
            {
                if (!ls.Contains(item.JCode))
                    ls.Add(item.JCode);
                if (item.Level > 1)
                {
                    GetDownJCodeExport(ls, item.JCode);
                }
            }
            return ls;
        }
        /// <summary>
        /// 将集合转化为SQL字符串
        /// </summary>
        /// <param name="ls">集合</param>
        /// <returns></returns>
        private string GetStrByList(List<string> ls)
        {
            // Builds a comma list of quoted literals, doubling embedded quotes. For example, ["a",
            // "b'c"] becomes 'a','b''c'. A null item becomes ''. An empty list returns "", and
            // CheckOrderAudit guards against that case before building any IN clause.
            string backstr = string.Empty;
            foreach (string item in ls)
            {
                backstr = backstr + ",'" + (item == null ? null : item.Replace("'", "''")) + "'";
            }
            if (backstr != string.Empty)
                backstr = backstr.Substring(1);
            return backstr;
        }
        /// <summary>
        /// 撤销终端验证提交
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public string SubmitChForm(TRC_CheckOrder entity)
        {
            // Parses entity.CheckDetil JSON into detail rows. For each row with a JCode, it copies
            // RID, Level, ParentJCode, TaskNo and Status from the export table, or from
            // TRC_TrackCode if the code is not exported. It validates any replacement code and
            // inserts the row in the transaction, then inserts the header with Status 0. The reply
            // is "count,message": "0,…" for a validation stop or a failed insert, and "-1,…" for
            // an exception. Rows without a JCode are skipped.
            IDatabase database = Database;
            System.Data.Common.DbTransaction Trans = database.BeginTrans();
            try
            {
                int affectedRows = 0;
                List<TRC_CheckOrder_Detail> detailList = JsonHelper.JonsToList<TRC_CheckOrder_Detail>(entity.CheckDetil);
                entity.CheckCount = 0;
                string NewJCode = string.Empty;
                foreach (TRC_CheckOrder_Detail item in detailList)
                {
                    if (!string.IsNullOrEmpty(item.JCode))
                    {
                        Hashtable ht = new Hashtable();
                        TRC_TrackCode_Export export = database.FindEntity<TRC_TrackCode_Export>(item.JCode);
                        TRC_TrackCode track = database.FindEntity<TRC_TrackCode>("JCode", item.JCode);
                        // A code found in the export table takes its values from there, even if
                        // TRC_TrackCode also has it. A code in neither table aborts the whole
                        // submission.
                        if (export.ID != null)
                        {
                            ht.Add("RID", export.RID);
                            ht.Add("Level", export.Level);
                            ht.Add("ParentJCode", export.ParentJCode);
                            ht.Add("TaskNo", export.TaskNo);
                            ht.Add("Status", export.Status);
                        }
                        else
                        {
                            if (track.ID != null)
                            {
                                ht.Add("RID", track.RID);
                                ht.Add("Level", track.Level);
                                ht.Add("ParentJCode", track.ParentJCode);
                                ht.Add("TaskNo", track.TaskNo);
                                ht.Add("Status", track.Status);
                            }
                            else
                            {
                                database.Rollback();
                                return "0,取件码（" + item.JCode + "）不存在";
                            }
                        }
                        if (!string.IsNullOrEmpty(item.JCode_New))
                        {
                            //判断被替换码是否可用，若不可用则返回
                            bool IsSelected = new TRC_CheckOrderBll().CheckNewJCode(item.JCode_New, Convert.ToInt32(ht["RID"]), Convert.ToInt32(ht["Level"]));
                            if (!IsSelected)
                            {
                                NewJCode = item.JCode_New;
                                database.Rollback();
                                return "0," + lang.TRC_CheckOrderCtl_替换码 + "(" + NewJCode + ")" + lang.TRC_CheckOrderCtl_必须是生产中已打印状态的追溯码级别与被替换码相同且未被添加到其它取检单;
                            }
                        }
                        item.ParentJCode = ht["ParentJCode"] == null ? "" : ht["ParentJCode"].ToString();
                        // ParentJCode falls back to "", but TaskNo does not. A null TaskNo raises
                        // an exception, which the catch below turns into a "-1," reply.
                        item.TaskNo = ht["TaskNo"].ToString();
                        item.Level = Convert.ToInt32(ht["Level"]);
                        item.Status = Convert.ToInt32(ht["Status"]);
                        item.CheckNo = entity.CheckNo;
                        item.FlagDelete = 0;
                        database.Insert(item, Trans);
                        entity.CheckCount = entity.CheckCount + 1;
                    }
                }
                // Status 0 is the starting state. CheckOrderAudit later sets 1, and the Excel
                // export sets 2.
                entity.CheckBy = "终端取检";
                entity.CheckOn = DateTime.Now;
                entity.FlagDelete = 0;
                entity.Status = 0;
                // CheckCount is set to the number of submitted rows that carry a JCode.
                entity.CheckCount = detailList.FindAll(d => !string.IsNullOrEmpty(d.JCode)).Count;
                affectedRows = database.Insert(entity, Trans);
                // The log entry is written before affectedRows is checked, so it is written even
                // when the header insert reports no rows.
                Base_SysLogBll.Instance.WriteLog<TRC_CheckOrder>(entity, OperationType.Insert, "1", "取检成功", "");
                // Commit happens only if the header insert affected a row. Otherwise the detail
                // rows inserted above are rolled back with it.
                if (affectedRows > 0)
                {
                    database.Commit();
                    return entity.CheckCount + ",取检成功";
                }
                else
                {
                    database.Rollback();
                    return "0,操作失败";
                }
            }
            catch (Exception ex)
            {
                database.Rollback();
                // Only ex.Message is returned here, unlike CheckOrderAudit, which returns the full
                // exception text.
                return "-1," + lang.TRC_CheckOrderCtl_异常错误 + ex.Message;
            }
        }
    }
}
