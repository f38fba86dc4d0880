/*
 * Imports work tasks and trace codes from uploaded files and writes export and report files for
 * work tasks. ImportTaskAndCodes reads a CSV through OpenCSV, then inserts the task, its line
 * relation and its level-1 codes in one transaction. The list overload of UploadifyRCode writes
 * comma-separated export lines into a dated folder under the export root; ImportTrackCodeNew maps
 * those paths back through MapExportImportPath and loads them with BatchBulkInsertNewSQL. ExportTC
 * builds a code tree with CodeEntityExport, writes it as a pipe-delimited text file through the
 * other UploadifyRCode overload, and then marks the task's status. The two report methods call
 * stored procedures, write one .xls per task and start a download.
 */
using Mirara.Entity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ZENLENIA.Track;
using System.Text;
using Mirara.ServerforDN;
using System.Data.Common;
using Mirara.Repository;
using Mirara.DataAccess;
using Mirara.Utilities;
using System.Web;
using Mirara.ServerforDN.E9_TrcModule;

namespace Mirara.Business
{
    public partial class TRC_WorkTaskForSqlBll : RepositoryFactory<TRC_WorkTask>
    {
        /// <summary>
        /// SQL字符串常量转义
        /// </summary>
        private static string SqlEscape(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal, and lets
            // null pass through as null; for example O'Neil becomes O''Neil.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 映射资源码导出文件路径，须位于导出目录下
        /// </summary>
        private static string MapExportImportPath(string file)
        {
            // The root gets a trailing separator below, so a sibling folder whose name only starts
            // with the root's name cannot pass the prefix test that follows.
            string baseDir = Path.GetFullPath(HttpContext.Current.Server.MapPath("~/Resource/TrcExportFileImport/"));
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            // GetFullPath resolves any ".." segments before the check, so the test compares the
            // real location; a path that climbs out of the export root throws ArgumentException.
            string fullPath = Path.GetFullPath(HttpContext.Current.Server.MapPath(file));
            // The prefix comparison ignores case.
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("文件路径无效：" + file);
            }
            return fullPath;
        }

        /// <summary>
        /// 从CSV中导入任务与追溯码
        /// </summary>
        /// <param name="requestId"></param>
        public void ImportTaskAndCodes(string requestId)
        {
            // Declared outside the try so the catch can roll back. tran stays null until
            // BeginTrans, so failures in the parsing and product lookup steps have nothing to
            // undo.
            IDatabase db = null;
            DbTransaction tran = null;
            try
            {
                // The CSV is read from <app base>/TaskUploadFiles/<requestId>.csv and deleted
                // after a successful commit.
                string dirPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TaskUploadFiles");
                string fileName = requestId + ".csv";
                string filePath = System.IO.Path.Combine(dirPath, fileName);

                //打开csv文件
                DataTable dtExportFile = OpenCSV(filePath);

                // Row 0 is a header record: column 0 is the batch number, 1 the task count, 3 the
                // product number and 4 the expiry text. Rows 1 onward each carry one trace code in
                // column 0. An empty file throws here.
                string strProductNo = dtExportFile.Rows[0][3].ToString();
                string strBatchNo = dtExportFile.Rows[0][0].ToString();
                int iTaskCount = Convert.ToInt32(dtExportFile.Rows[0][1]);

                //到期时间
                string strOverdueDate = dtExportFile.Rows[0][4].ToString();
                // The expiry text is read by position: the first two characters give the year
                // after "20", characters 2–3 give the month, and the last two give the day, with
                // day 0 raised to 1. For example, 301100 gives year 2030, month 11, day 1.
                int iDay = Convert.ToInt32(strOverdueDate.Substring(strOverdueDate.Length - 2));
                if (iDay == 0) //为0时采用1
                {
                    iDay = 1;
                }
                int iMonth = Convert.ToInt32(strOverdueDate.Substring(2, 2));
                int iYear = Convert.ToInt32("20" + strOverdueDate.Substring(0, 2));
                // The DateTime constructor throws on an impossible month or day, and the catch
                // rethrows that exception.
                DateTime overdueDate = new DateTime(iYear, iMonth, iDay);

                Common common = new Common();

                // The task number is taken once, before any database write, and is reused for the
                // task row, the line row and every code row.
                string strTaskNo = common.GetAuto("WorkTask");

                db = new TRC_WorkTaskBll().Database;
                TRC_WorkTask trcWorkTask = new TRC_WorkTask();
                trcWorkTask.TaskNo = strTaskNo;
                trcWorkTask.BatchNo = strBatchNo;
                trcWorkTask.TaskCount = iTaskCount;
                trcWorkTask.OverdueDate = overdueDate.ToString("yyyy-MM-dd");
                trcWorkTask.Status = 1;

                // The product lookup runs before the transaction starts, so an unknown product
                // number aborts the import without writing anything.
                DataTable dt = db.FindTableBySql("Select ID From TRC_Product p WITH(nolock) where p.ProductNo='" + SqlEscape(strProductNo) + "'");
                if (dt == null || dt.Rows.Count == 0)
                {
                    throw new Exception($"没有维护编号为[{strProductNo}]的产品！");
                }
                trcWorkTask.ProductId = dt.Rows[0][0].ToString();

                // From here every write goes through tran. A later failure, such as a missing line
                // parameter or a missing level-1 code, also rolls back the task insert.
                tran = db.BeginTrans();
                db.Insert<TRC_WorkTask>(trcWorkTask, tran);

                //插入任务产线关系表
                TRC_ParaSet trcParaSet = trcparaset.GetParaSetInfo("", "DefaultExcelImportTaskLine");
                if (trcParaSet == null || string.IsNullOrEmpty(trcParaSet.ParaValue))
                {
                    throw new Exception(@"请在web管理端参数配置中指定Code为DefaultExcelImportTaskLine对应的默认产线编号！");
                }
                string wtlsql = $@"INSERT INTO TRC_WorkTask_Line(TaskNo,[LineNo],FlagDelete)VALUES('{strTaskNo}','{SqlEscape(trcParaSet.ParaValue)}',0);";
                db.ExecuteBySql(new StringBuilder(wtlsql), tran);

                //获取第一级别的资源码
                dt = db.FindTableBySql("Select r.ID,r.RCode From TRC_Product p WITH(nolock) JOIN TRC_Product_RCode r WITH(nolock) ON p.ID=r.ProductID where p.ProductNo='" + SqlEscape(strProductNo) + "' and r.Level=1");
                if (dt == null || dt.Rows.Count == 0)
                {
                    throw new Exception($"没有维护产品[{strProductNo}]对应的一级资源码！");
                }
                // ridLevel1 is formatted into the SQL as a bare number, while rcodeLevel1 is
                // quoted and escaped.
                int ridLevel1 = Convert.ToInt32(dt.Rows[0][0]);
                string rcodeLevel1 = dt.Rows[0][1].ToString();

                //导入到TrackCode表中
                StringBuilder strInsertTCSql = new StringBuilder();
                // The loop starts at 1 to skip the header row.
                for (int i = 1; i < dtExportFile.Rows.Count; i++)
                {
                    string trackCode = SqlEscape(dtExportFile.Rows[i][0].ToString());
                    // The trace code fills both JCode and SN, and the new task number fills both
                    // TaskNo and TaskNo1.
                    strInsertTCSql.Append(string.Format("INSERT INTO TRC_TrackCode(JCode,LEVEL,Status,PackFlag,RID,RCode,TaskNo,TaskNo1,SN) VALUES('{0}', 1, 1, 2, {1}, '{2}', '{3}', '{4}', '{5}');", trackCode, ridLevel1, SqlEscape(rcodeLevel1), strTaskNo, strTaskNo, trackCode));
                    // Statements are sent in batches: once the buffer passes 5000 characters it is
                    // executed within the transaction and a new buffer is started. With statements
                    // of about 150 characters, this happens roughly every 34 rows.
                    if (strInsertTCSql.Length > 5000)
                    {
                        db.ExecuteBySql(strInsertTCSql, tran);
                        strInsertTCSql = new StringBuilder();
                    }
                }
                // Sends whatever is left after the last full batch; a file with only a header row
                // sends nothing here.
                if (strInsertTCSql.Length > 0)
                {
                    db.ExecuteBySql(strInsertTCSql, tran);
                    strInsertTCSql = new StringBuilder();
                }

                // The commit comes before deleting the file, so the CSV stays on disk whenever the
                // import fails.
                tran.Commit();

                //删除csv文件
                try
                {
                    // A failed delete is ignored, because the data is already committed.
                    System.IO.File.Delete(filePath);
                }
                catch
                {

                }
            }
            catch (Exception ex)
            {
                // Rolls back only if BeginTrans was reached.
                if (tran != null)
                {
                    tran.Rollback();
                }
                throw ex;
            }
        }

        /// <summary>
        /// 资源码文件导出
        /// </summary>
        /// <param name="li"></param>
        /// <param name="_filename"></param>
        /// <param name="TableName"></param>
        /// <returns></returns>
        public string UploadifyRCode(List<TRC_TrackCode_Export> li, string _filename, string TableName)
        {
            try
            {
                // Output goes to ~/Resource/TrcExportFileImport/<yyyyMMdd>/<name>. The returned
                // virtual path is the form that ImportTrackCodeNew later receives and maps back.
                string date = DateTime.Now.ToString("yyyyMMdd");
                string fullFileName = string.Format("~/Resource/TrcExportFileImport/{0}/{1}", date, _filename);
                //检查上传目录是否存在，不存在则创建
                StreamWriter objFileWrite = null;
                // A name that resolves outside the export root throws here, and the catch below
                // turns that into the "" return.
                string serverFileName = MapExportImportPath(fullFileName);
                string fileDynamic = Path.GetDirectoryName(serverFileName);
                Directory.CreateDirectory(fileDynamic);


                // An existing file is deleted first, so output never appends to an earlier export
                // of the same name.
                if (!File.Exists(serverFileName))
                {
                    objFileWrite = File.CreateText(serverFileName);
                }
                else
                {
                    File.Delete(serverFileName);
                    objFileWrite = File.CreateText(serverFileName);
                }
                for (int i = 0; i < li.Count; i++)
                {

                    // Each line begins with an empty field, followed by values in fixed positions.
                    // BatchBulkInsertNewSQL reads lines back by position against column names, so
                    // values must contain no commas for their columns to line up.
                    string lineText = "," + li[i].JCode + "," + li[i].Level.ToString() + "," + li[i].RID.ToString() + "," + li[i].RCode + "," + li[i].ParentJCode + "," +
               li[i].Status.ToString() + "," + li[i].PrintCount.ToString() + ",,,0," + li[i].PackFlag.ToString() + ",,,,,,," + li[i].TaskNo + ",," + li[i].ImportBatchNo + "," +
               li[i].PrintBatchNo + "," + li[i].ExportBatchNo + ",System," + li[i].AddOn.ToString() + ",,,,,,,,\r\n";
                    objFileWrite.Write(lineText);
                }
                objFileWrite.Close();
                return fullFileName;
            }
            catch (Exception)
            {
                // Any failure, including an invalid path, returns "" instead of throwing, so
                // callers must test for an empty result.
                return "";
            }
        }

        /// <summary>
        /// 查询此批次数据是否已经生成执行
        /// </summary>
        /// <returns></returns> 随机查询三条
        private bool CheckInsetIs(List<TRC_TrackCode_Export> li)
        {
            // Returns true when none of the sampled codes exists in the import, trace code or
            // export tables, and also when the list is empty.
            bool isNew = true;
            if (li.Count > 0)
            {
                Random random = new Random();
                string[] Jcode = new string[3];
                // With more than three items it samples the first, one random and the last code.
                // With one to three items only the first is set, and the other two slots stay null
                // but are still counted.
                if (li.Count > 3)
                {
                    Jcode[0] = li[0].JCode;
                    Jcode[1] = li[random.Next(li.Count)].JCode;
                    Jcode[2] = li[li.Count - 1].JCode;
                }
                else
                {
                    Jcode[0] = li[0].JCode;
                }

                for (int i = 0; i < Jcode.Length; i++)
                {
                    // The counts from the three tables are summed, and any hit marks the batch as
                    // already present and ends the search.
                    int count = base.Database.FindCount<TRC_TrackCode_Import>("Jcode", Jcode[i]);
                    count += base.Database.FindCount<TRC_TrackCode>("Jcode", Jcode[i]);

                    count += base.Database.FindCount<TRC_TrackCode_Export>("Jcode", Jcode[i]);

                    if (count > 0)
                    {
                        isNew = false;
                        break;
                    }
                }
            }
            return isNew;
        }


        /// <summary>
        /// 导入导出文件
        /// </summary>
        /// <param name="lsLog">日志</param>
        /// <param name="filepathlist">导出文件路径</param>
        /// <returns></returns>
        public int ImportTrackCodeNew(string lsLog, string filepathlist)
        {
            // This transaction covers only the log inserts. BatchBulkInsertNewSQL opens its own
            // connection and transaction, so rows it commits stay in place even if this
            // transaction rolls back.
            IDatabase db = base.Database;
            DbTransaction tran = db.BeginTrans();
            try
            {
                // lsLog is a URL-encoded JSON array. Entries with Count of 0 or less are skipped,
                // and ID is set to null before each insert so the incoming value is not written.
                List<TRC_TrackCode_Trans_Log> ls = JsonHelper.JonsToList<TRC_TrackCode_Trans_Log>(HttpUtility.UrlDecode(lsLog));
                foreach (TRC_TrackCode_Trans_Log tl in ls)
                {
                    if (tl.Count > 0)
                    {
                        tl.ID = null;
                        base.Database.Insert<TRC_TrackCode_Trans_Log>(tl, tran);
                    }
                }
                // The path list is URL-encoded and separated by '&'. Empty segments, such as those
                // from a trailing '&', are skipped in both loops.
                string[] filepaths = HttpUtility.UrlDecode(filepathlist).Split('&');
                int importedFiles = 0;
                foreach (string file in filepaths)
                {
                    if (file != "")
                    {
                        string fullFilename = MapExportImportPath(file);
                        // The export entity's property list gives the column names, so the nth
                        // comma-separated value on a line goes to the nth name.
                        string[] arrNames = ModelHandler<TRC_TrackCode_Export>.GetPropertyStr().Split(',');
                        // A file whose insert fails returns false and is left uncounted; the loop
                        // carries on with the next file.
                        if (BatchBulkInsertNewSQL("TRC_TrackCode_Export", arrNames, fullFilename))
                        {
                            importedFiles++;
                        }
                    }
                    
                }
                // Deletion runs in a second pass after all imports, and it also removes files
                // whose import failed.
                foreach (string file in filepaths)
                {
                    if (file != "")
                    {
                        string fullFilename = MapExportImportPath(file);
                        if (File.Exists(fullFilename))
                        {
                            File.Delete(fullFilename);
                        }
                    }
                }
               
                db.Commit();
                // Returns 0 when no file imported, including when the list held no paths, and 1
                // otherwise. The logs are committed in both cases.
                if (importedFiles ==0) return 0;

                return 1;
            }
            catch (Exception)
            {
                // Undoes the log inserts and rethrows; file rows committed by
                // BatchBulkInsertNewSQL are not affected.
                db.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Validates every row of an uploaded Excel sheet first and replaces nothing if any row
        /// fails. Only then does it run the replacement procedure for each pair in one transaction.
        /// Returns the per-row errors, or null on success.
        /// </summary>
        public List<JsonMessage> BatchReplaceJCode(HttpPostedFileBase Filedata)
        {
            string url = AppDomain.CurrentDomain.BaseDirectory + "/Resource/UploadFile/ReplaceJCodeExcelFiles/";
            if (!Directory.Exists(url))
            {
                Directory.CreateDirectory(url);
            }
            // A yyyyMMddHHmmss prefix keeps uploads of the same file name in different seconds
            // from overwriting each other.
            string strpath = url + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetFileName(Filedata.FileName);
            Filedata.SaveAs(strpath);
            //读取数据准备验证
            DataTable dt = ImportExcel.ExcelToDataTable(strpath);
            List<JsonMessage> messageList = new List<JsonMessage>();
            Dictionary<string, string> listRes = new Dictionary<string, string>();
            //原追溯码不存在或新追溯码状态不是1时不能替换
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Column 0 holds the row number that is reported back, column 1 the original code
                // and column 2 the new code. Rows with both codes empty are skipped.
                string originalJCode = E9.OP.DataHelper.ReadString(dt.Rows[i], 1);
                string newJCode = E9.OP.DataHelper.ReadString(dt.Rows[i], 2);
                if (string.IsNullOrEmpty(originalJCode) && string.IsNullOrEmpty(newJCode))
                {
                    continue;
                }
                int RowIndex = E9.OP.DataHelper.ReadInt(dt.Rows[i], 0);
                // The original code must exist in TRC_TrackCode_Export, and the new code must
                // exist in TRC_TrackCode with Status 1.
                int originalCount = base.Database.FindCount<TRC_TrackCode_Export>("JCode", originalJCode);
                if (originalCount == 0)
                {
                    string message = "原追溯码 '" + originalJCode + "' 不存在系统中";
                    messageList.Add(new JsonMessage() { Code = RowIndex.ToString(), Message = message });
                    continue;
                }

                int newCodeCount = base.Database.FindCountBySql("Select Count(1) From TRC_TrackCode Where JCode = '"+ SqlEscape(newJCode) + "' and [Status] = 1 ");
                if (newCodeCount == 0)
                {
                    string message = "新追溯码 '" + newJCode + "' 不存在或已扫描，不能替换";
                    messageList.Add(new JsonMessage() { Code = RowIndex.ToString(), Message = message });
                    continue;
                }
                // A repeated original code makes Dictionary.Add throw. This happens before the
                // transaction starts, so nothing has been written yet.
                listRes.Add(originalJCode, newJCode);
            }

            // A single invalid row blocks the whole sheet.
            if (messageList.Count > 0)
            {
                return messageList;
            }
            IDatabase db = base.Database;
            DbTransaction tran = db.BeginTrans();
            try
            {
                foreach (KeyValuePair<string, string> pair in listRes)
                {
                    // Every pair runs through usp_TrackCodeAssociate on the shared transaction, so
                    // a failure on any pair rolls back all earlier pairs.
                    StringBuilder strSql = new StringBuilder("Exec [usp_TrackCodeAssociate] 5, 2, '"+SqlEscape(pair.Key) + "', '"+SqlEscape(pair.Value)+"', ''");
                    base.Database.ExecuteBySql(strSql, tran);
                }
                db.Commit();
            }
            catch (Exception)
            {
                db.Rollback();
                throw;
            }
            return null;
        }

        /// <summary>
        /// 转换为实际的包装规格
        /// </summary>
        /// <param name="PackageCascade"></param>
        /// <param name="SecondMaxCount"></param>
        /// <returns></returns>
        public string GetActualPackSpec(string PackageCascade, int? SecondMaxCount)
        {
            // Drops the first colon-separated segment and divides each later one by SecondMaxCount
            // using integer division. For example, "1:10:100" with 10 gives "1:10". With null,
            // each quotient is null and the result is "". With 0, it throws DivideByZeroException.
            var arrPackSpec = PackageCascade.Split(':');
            string resStr = string.Empty;
            for (int i = 1; i < arrPackSpec.Length; i++)
            {
                resStr += Convert.ToInt32(arrPackSpec[i]) / SecondMaxCount + ":";
            }
            resStr = resStr.TrimEnd(':');
            return resStr;
        }

        /// <summary>
        /// For each comma-separated task number, loads rows from usp_TaskReportData, fills the
        /// sterilization fields, writes one .xls file, and then downloads either that single file
        /// or a batch.
        /// </summary>
        public void ExportReportExcel(string TaskNos) 
        {
            //字段和表头一一对应
            string[] strFields = new string[] { "TaskNo", "ProductName", "RCode", "Spec", "SourceCode", "BatchNo", "ProductOdd", "ProductOn", "SterBatchNo", "SterDate", "OverdueDate", "JCode", "ParentJCode", "Status", "AddOn", "EditOn" };
            string[] strHeaders = new string[] { "任务号", "产品名称", "资源码", "规格", "型号", "批次号", "跟踪号", "生产日期", "灭菌批号", "灭菌日期", "使用期限", "追溯码", "父级码", "码状态", "打印时间", "扫描时间" };
            int[] iColWidth = new int[] { 100, 300, 200, 100, 100, 100, 100, 100, 100, 100, 100, 350, 350, 100, 200, 200 };
            List<JqGridColumn> ljqGridColumn = Common.GetJqGridColumnList(strFields, strHeaders, iColWidth);

            // The same relative folder is reused to build the download path, so the write location
            // and the download location stay aligned.
            string fileDynamic = "\\exportFile\\taskReportExportExcel\\";
            string PathURL = AppDomain.CurrentDomain.BaseDirectory + fileDynamic;
            if (!Directory.Exists(PathURL))
            {
                Directory.CreateDirectory(PathURL);
            }

            string [] TaskNoArr = TaskNos.Split(',');

            //循环每个任务
            foreach (var TaskNo in TaskNoArr)
            {
                string sheetName = TaskNo + "任务报表Excel文件";
                // The file name pattern <TaskNo>任务报表Excel文件.xls is rebuilt in both download
                // branches, so all three must change together.
                string fileName = PathURL + sheetName + ".xls";

                List<DbParameter> param1 = new List<DbParameter>()
                {
                    DbFactory.CreateDbParameter("@TaskNo", TaskNo)
                };
                DataTable dt = base.Database.FindTableByProc("usp_TaskReportData", param1.ToArray());

                //populate报表数据
                List<TaskDetailReportDto> DetailList = JsonHelper.JonsToList<TaskDetailReportDto>(JsonHelper.ToJson(dt));
                TaskDetailReportDto firstRow = DetailList.FirstOrDefault();
                // Only the first row's Remark is parsed, and the result is applied to every row.
                // "A|B" gives batch A and date B. Any other split tries the first part as a date,
                // for example "B01" fails the parse and becomes the batch number. An empty or null
                // Remark leaves both fields empty.
                string SterBatch = firstRow?.Remark;   //备注
                //解析灭菌批次和使用时间
                string SterBatchNo = string.Empty;
                string SterDate = string.Empty;
                if (!string.IsNullOrEmpty(SterBatch))
                {
                    string[] SterBatchArr = SterBatch?.Split('|');

                    if (SterBatchArr.Length == 2)
                    {
                        SterBatchNo = SterBatchArr[0];
                        SterDate = SterBatchArr[1];
                    }
                    else
                    {
                        //旧数据仅保存2个有效数据可能为之前使用的数据
                        try
                        {
                            //如果能正常转日期则说明转出的是使用日期
                            SterDate = Convert.ToDateTime(SterBatchArr[0]).ToString("yyyy-MM-dd");
                        }
                        catch (Exception)
                        {
                            SterBatchNo = SterBatchArr[0];
                        }

                    }
                }
                
                foreach(TaskDetailReportDto data in DetailList)
                {
                    data.ProductName = data.ProductName.Replace('[', '(').Replace(']', ')');   //匹配不到文件时作为文件名导致后续导出有问题
                    data.SterBatchNo = SterBatchNo;
                    data.SterDate = SterDate;
                }


                string exportStr = JsonHelper.ToJson(DetailList);
                bool bIsHSSFWorkbook = true;
                bool bSetWidth = false;
                // The comma-joined field list selects and orders the exported columns to match the
                // header list.
                TRC_TrackCodeBll.JqGridToExcel(JsonHelper.ToJson(ljqGridColumn), exportStr, String.Join<string>(",", strFields), sheetName, bSetWidth, bIsHSSFWorkbook, fileName);

            }

            // A single task is downloaded directly using TaskNos, which equals the only element
            // when there is no comma. Several tasks go to BatDownload with a name pattern that
            // repeats the one above, with {0} in place of the task number.
            if (TaskNoArr.Length==1)
            {
                FileDownHelper.DownLoad(fileDynamic + TaskNos + "任务报表Excel文件.xls");
            }
            else
            {
                //多个任务号合并下载
                Common.BatDownload(TaskNoArr, fileDynamic, "任务报表Bat" + DateTime.Now.ToString("yyyyMMddHHmmss"), "{0}任务报表Excel文件.xls", null);
            }
          


        }

        /// <summary>
        /// Works like ExportReportExcel but uses usp_TaskReportData_RENRIZA and 21 columns. It does
        /// no Remark parsing, and it throws when a task returns no rows.
        /// </summary>
        public void ExportReportExcelForRENRIZA(string TaskNos)
        {
            //字段和表头一一对应
            string[] strFields = new string[] { "Customer_Code", "Peer_Number", "Product_Number", "Custom_Product_Number", "Batch_Number", "Serial_Number", "Spec", "ProductOn", "OverdueDate", 
                "Order_Number", "Registration_Number", "Arrival_Date", "ysjl", "Label_Part_Number", "Specification_Version", "Order_No", "Invoice_No", "JCode", "ParentJCode", "Level", "Status" };
            string[] strHeaders = new string[] { "客户代码", "随货同行单号", "产品标识DI", "自定义产品编号", "批号", "序列号", "规格/型号", "生产日期", "有效期", 
                "订单数量", "注册证号", "到货日期", "验收结论", "标签部件号", "说明书版本号", "客户订单号", "发票号", "UDI码", "聚合码", "级别", "码状态" };
            int[] iColWidth = new int[] { 100, 150, 180, 120, 100, 100, 100, 200, 200, 
                100, 200, 150, 100, 100, 160, 150, 120, 300, 300, 100, 100 };
            List<JqGridColumn> ljqGridColumn = Common.GetJqGridColumnList(strFields, strHeaders, iColWidth);

            string fileDynamic = "\\exportFile\\taskReportExportExcel\\";
            string PathURL = AppDomain.CurrentDomain.BaseDirectory + fileDynamic;
            if (!Directory.Exists(PathURL))
            {
                Directory.CreateDirectory(PathURL);
            }

            string[] TaskNoArr = TaskNos.Split(',');

            //循环每个任务
            foreach (var TaskNo in TaskNoArr)
            {
                string sheetName = TaskNo + "任务报表Excel文件";
                string fileName = PathURL + sheetName + ".xls";

                List<DbParameter> param1 = new List<DbParameter>()
                {
                    DbFactory.CreateDbParameter("@TaskNo", TaskNo)
                };
                DataTable dt = base.Database.FindTableByProc("usp_TaskReportData_RENRIZA", param1.ToArray());

                //populate报表数据
                List<TaskDetailReportDtoForRENRIZA> DetailList = JsonHelper.JonsToList<TaskDetailReportDtoForRENRIZA>(JsonHelper.ToJson(dt));

                // Throws on the first task with no rows. Files already written for earlier tasks
                // stay on disk, and nothing is downloaded.
                if (DetailList.Count == 0)
                {
                    throw new Exception($"示例客户任务导出无数据--usp_TaskReportData_RENRIZA");
                }
            
                string exportStr = JsonHelper.ToJson(DetailList);
                bool bIsHSSFWorkbook = true;
                bool bSetWidth = false;
                TRC_TrackCodeBll.JqGridToExcel(JsonHelper.ToJson(ljqGridColumn), exportStr, String.Join<string>(",", strFields), sheetName, bSetWidth, bIsHSSFWorkbook, fileName);

            }

            if (TaskNoArr.Length == 1)
            {
                FileDownHelper.DownLoad(fileDynamic + TaskNos + "任务报表Excel文件.xls");
            }
            else
            {
                //多个任务号合并下载
                Common.BatDownload(TaskNoArr, fileDynamic, "任务报表Bat" + DateTime.Now.ToString("yyyyMMddHHmmss"), "{0}任务报表Excel文件.xls", null);
            }

        }

        public string ConvertPackSpecForJalbeRioUDI(string PackSpecNo)
        {
            // An empty input returns null without querying. Otherwise the result is the first cell
            // of the scalar SQL function call.
            if (string.IsNullOrEmpty(PackSpecNo))
            {
                return null;
            }
            DataSet ds = base.Database.FindDataSetBySql($@" select dbo.fn_TransCascadFromLanberaToJalberio('{SqlEscape(PackSpecNo)}') ");
            string PackSpecNoForJalbeRioUDI = ds.Tables[0].Rows[0][0].ToString();
            return PackSpecNoForJalbeRioUDI;
        }

        /// <summary>
        /// Returns 1 on success, or 0 with msg set on handled failures; files is always "". It
        /// writes the code tree to &lt;outputPath&gt;/&lt;formatted name&gt;.txt, then sets the
        /// task status to "6" and logs the change in one transaction.
        /// </summary>
        public int ExportTC(String TaskNo, String LineName, String specUnit, String SpecCount, String User, String MinTagUnit, String MinPackUnit, String TagPackRatio, String outputPath, string PackageCascade,out string msg,out string files)
        {

            TRC_TrackCodeBll tcProvider = new TRC_TrackCodeBll();
            // This lookup runs outside the try, so an unknown task number throws to the caller
            // instead of returning 0.
            TRC_WorkTask workTask = GetWorkTask("", TaskNo)[0];
            msg = "文件导出成功！";
            files = "";
            try
            {
                List<TRC_Product> products = trcProduct.GetProductToTypeNo(workTask.TypeNo);
                TRC_Product product = new TRC_Product();
                // Exactly one product per TypeNo is required; zero or several matches both report
                // the product as missing.
                if (products.Count == 1)
                    product = products[0];
                else
                {
                    msg = $"任务【{workTask.TaskNo}】对应的产品不存在";
                    return 0;
                }
                List<TRC_WorkLine> workLines = trcworkline.GetWorkLineToTask(TaskNo);
                TRC_WorkLine workLine = new TRC_WorkLine();
                // Only the first work line is used. An empty list throws inside the try and is
                // reported through msg.
                workLine = workLines[0];
                string compNo = trcworkline.GetCompanyNoByComID(workLine.CompanyId);
                TRC_ParaSet formatSet = trcparaset.GetParaSetInfo("", "FormatFileName");
                if (formatSet == null)
                {
                    msg = $"请设置导出文件格式";
                    return 0;
                }

                // The FormatFileName template's bracketed placeholders are replaced with task,
                // product and argument values. Placeholders absent from the template are left
                // untouched.
                string formatName = formatSet.ParaValue;
                if (formatName.Contains("[产品]")) formatName = formatName.Replace("[产品]", product.ProductName);
                if (formatName.Contains("[产品编号]")) formatName = formatName.Replace("[产品编号]", product.ProductNo);
                if (formatName.Contains("[子类编码]")) formatName = formatName.Replace("[子类编码]", product.TypeNo);
                if (formatName.Contains("[批次]")) formatName = formatName.Replace("[批次]", workTask.BatchNo);
                if (formatName.Contains("[任务号]")) formatName = formatName.Replace("[任务号]", workTask.TaskNo);
                if (formatName.Contains("[包装规格]")) formatName = formatName.Replace("[包装规格]", product.PackageSpec);
                if (formatName.Contains("[规格]")) formatName = formatName.Replace("[规格]", specUnit);
                if (formatName.Contains("[生产线]")) formatName = formatName.Replace("[生产线]", LineName);
                // Casting a null ProductOn throws, which ends up as the returned msg.
                if (formatName.Contains("[生产日期]")) formatName = formatName.Replace("[生产日期]", ((DateTime)workTask.ProductOn).ToString("yyyyMMdd"));
                string fileName = formatName;

                // Strips separators and the listed punctuation, including '_' and ':', so the
                // result stays one file name inside outputPath; for example "A_B:1" becomes "AB1".
                fileName = fileName.Replace("%", "");
                fileName = fileName.Replace("/", "");
                fileName = fileName.Replace("|", "");
                fileName = fileName.Replace("\\", "");
                fileName = fileName.Replace("!", "");
                fileName = fileName.Replace("~", "");
                fileName = fileName.Replace("@", "");
                fileName = fileName.Replace("#", "");
                fileName = fileName.Replace("$", "");
                fileName = fileName.Replace("%", "");
                fileName = fileName.Replace("^", "");
                fileName = fileName.Replace("&", "");
                fileName = fileName.Replace("*", "");
                fileName = fileName.Replace("<", "");
                fileName = fileName.Replace(">", "");
                fileName = fileName.Replace(":", "");
                fileName = fileName.Replace("+", "");
                fileName = fileName.Replace("_", "");

                if (!Directory.Exists(outputPath)) Directory.CreateDirectory(outputPath);

                string fullFileName = System.IO.Path.Combine(outputPath, fileName);

                // Each row's code is added to the tree, and its EditOn is mapped as yyyy-MM-dd
                // HH:mm:ss in ht. A repeated JCode makes Hashtable.Add throw, which becomes msg.
                var source = tcProvider.VeterinaryExport(workTask.TaskNo, string.Empty, null, false);

                CodeEntityExport export = new CodeEntityExport();

                Hashtable ht = new Hashtable();
                foreach (var item in source)
                {
                    // With the default flag, rows with an empty parent become roots. Other rows
                    // attach only if their parent was added earlier, so the source order must list
                    // parents first; orphans are dropped.
                    export.AddCode(item.JCode, item.ParentJCode, (int)item.Level);
                    ht.Add(item.JCode, Convert.ToDateTime(item.EditOn).ToString("yyyy-MM-dd HH:mm:ss"));
                }

                UploadifyRCode(export, ht, workTask, product, workLine, compNo, fullFileName + ".txt");

                // The file is written before this transaction, so a failure here leaves the file
                // on disk while the method returns 0.
                IDatabase db = base.Database;
                DbTransaction tran = db.BeginTrans();
                try
                {
                    //更改任务状态
                    ChangeWorkTaskStute(workTask.TaskNo, "6", db, tran);
                    //添加任务日志
                    taskLog.AddWorkTaskLog(workTask.TaskNo, Mirara.Resource.Areas.AreaWorkTaskForSql.lang.TRC_WorkTaskForSqlBll_状态, Mirara.Resource.Areas.AreaWorkTaskForSql.lang.TRC_WorkTaskForSqlBll_导出任务, tran, "");
                    db.Commit();
                }
                catch (Exception)
                {
                    db.Rollback();
                    throw;
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// Writes one line per code in the form level|code|production date|company code|line
        /// no|work group|batch|edit time|overdue date. Children come before their parent, covering
        /// a root and up to three levels beneath it; deeper descendants are not written.
        /// </summary>
        public void UploadifyRCode(CodeEntityExport export, Hashtable ht, TRC_WorkTask task, TRC_Product product, TRC_WorkLine workline, string compcode, string fullFileName)
        {
            try
            {
                StreamWriter objFileWrite = null;

                string fileDynamic = Path.GetDirectoryName(fullFileName);
                Directory.CreateDirectory(fileDynamic);

                if (!File.Exists(fullFileName))
                {
                    objFileWrite = File.CreateText(fullFileName);
                }
                else
                {
                    File.Delete(fullFileName);
                    objFileWrite = File.CreateText(fullFileName);
                }

                // Every line carries the same production date, formatted yyyy-MM-dd.
                string date = Convert.ToDateTime(task.ProductOn).ToString("yyyy-MM-dd");

                for (int i = 0; i < export.Root.Count; i++)
                {
                    // A line holding only "," separates each root after the first, except before
                    // roots at level 1.
                    if (i != 0 && export.Root[i].Level != 1)
                    {
                        objFileWrite.Write(",\r\n");
                    }

                    //三级
                    foreach (CodeEntity third in export.Root[i].Children)
                    {
                        //二级
                        foreach (CodeEntity second in third.Children)
                        {
                            foreach (CodeEntity first in second.Children)
                            {
                                // The Hashtable indexer gives null for an unmapped code, which
                                // leaves the edit-time field empty.
                                objFileWrite.Write(first.Level + "|" + first.JCode + "|" + date + "|" + compcode + "|" + workline.LineNo + "|" + task.WorkGroup + "|" + task.BatchNo + "|" + ht[first.JCode] + "|" + task.OverdueDate + "\r\n");
                            }
                            objFileWrite.Write(second.Level + "|" + second.JCode + "|" + date + "|" + compcode + "|" + workline.LineNo + "|" + task.WorkGroup + "|" + task.BatchNo + "|" + ht[second.JCode] + "|" + task.OverdueDate + "\r\n");
                        }

                        objFileWrite.Write(third.Level + "|" + third.JCode + "|" + date + "|" + compcode + "|" + workline.LineNo + "|" + task.WorkGroup + "|" + task.BatchNo + "|" + ht[third.JCode] + "|" + task.OverdueDate + "\r\n");
                    }

                    objFileWrite.Write(export.Root[i].Level + "|" + export.Root[i].JCode + "|" + date + "|" + compcode + "|" + workline.LineNo + "|" + task.WorkGroup + "|" + task.BatchNo + "|" + ht[export.Root[i].JCode] + "|" + task.OverdueDate + "\r\n");
                }

                objFileWrite.Close();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 打开CSV文件：每行一条数据（无标题行），按逗号分列
        /// </summary>
        public DataTable OpenCSV(string filePath)
        {
            // Splits on commas with no quote handling. Columns grow to match the widest line seen
            // so far; earlier or shorter rows leave the extra cells empty, and a blank line
            // becomes one row with a single empty value.
            DataTable dt = new DataTable();
            foreach (string line in File.ReadAllLines(filePath, Encoding.UTF8))
            {
                string[] values = line.Split(',');
                // For example, a header "B1,100,,P01,301100" creates five columns, and later
                // single-value lines fill only the first.
                while (dt.Columns.Count < values.Length)
                {
                    dt.Columns.Add("Column" + (dt.Columns.Count + 1));
                }
                dt.Rows.Add(values);
            }
            return dt;
        }

        /// <summary>
        /// 批量导入UploadifyRCode写出的文件：每行按逗号分列，依次对应columnNames，空值不写入
        /// </summary>
        public bool BatchBulkInsertNewSQL(string tableName, string[] columnNames, string fileName)
        {
            // Uses its own ConnectionString_Track connection and transaction, so all lines of one
            // file commit or roll back together, separately from any caller's transaction.
            // Failures return false instead of throwing.
            IDatabase db = new ProviderDatabase("ConnectionString_Track");
            DbTransaction tran = db.BeginTrans();
            try
            {
                foreach (string line in File.ReadAllLines(fileName))
                {
                    string[] values = line.Split(',');
                    List<string> columns = new List<string>();
                    List<DbParameter> parameter = new List<DbParameter>();
                    // Stops at the shorter of names and values. UploadifyRCode's leading comma
                    // leaves values[0] empty, so the first column name is always skipped for those
                    // files.
                    for (int i = 0; i < columnNames.Length && i < values.Length; i++)
                    {
                        if (values[i] == "") continue;
                        columns.Add(columnNames[i]);
                        // Parameter names keep the original index, such as @p1 and @p3, so skipped
                        // empty values leave gaps without misaligning the names.
                        parameter.Add(DbFactory.CreateDbParameter("@p" + i, values[i]));
                    }
                    // A line whose values are all empty, such as a blank line, is skipped rather
                    // than inserting an empty row.
                    if (columns.Count == 0) continue;
                    db.ExecuteBySql(new StringBuilder("INSERT INTO [" + tableName + "] ([" + string.Join("],[", columns) + "]) VALUES (" + string.Join(",", parameter.Select(p => p.ParameterName)) + ")"), parameter.ToArray(), tran);
                }
                db.Commit();
                return true;
            }
            catch (Exception)
            {
                db.Rollback();
                return false;
            }
        }
    }

    /// <summary>
    /// Builds a forest of CodeEntity nodes from code, parent and level rows. Root holds the top
    /// nodes, Index maps codes to nodes that may gain children, and Data lists the nodes added.
    /// </summary>
    public class CodeEntityExport
    {
        /// <summary>
        /// When false, a code whose parent is not indexed is dropped. When true, it becomes a root
        /// but is not added to Data.
        /// </summary>
        public bool isRoot = false;

        public CodeEntityExport()
        {
            Index = new Dictionary<string, CodeEntity>();
            Root = new List<CodeEntity>();
            Data = new List<CodeEntity>();
        }


        public List<CodeEntity> Data { get; set; }

        public Dictionary<string, CodeEntity> Index { get; set; }

        public List<CodeEntity> Root { get; set; }

        /// <summary>
        /// 添加一个码
        /// </summary>
        /// <param name="jcode"></param>
        /// <param name="parentjCode"></param>
        /// <param name="level"></param>
        /// <param name="flag">3:表示级别大于1的码均作为根节点处理</param>
        public void AddCode(string jcode, string parentjCode, int level, int flag = 2)
        {
            // && binds tighter than ||, so a code becomes a root when its parent is empty, or when
            // flag is 3 and level is above 1. A repeated root code makes Index.Add throw.
            if (string.IsNullOrEmpty(parentjCode) || flag == 3 && level > 1)
            {
                CodeEntity item = new CodeEntity(jcode, level);
                Index.Add(jcode, item);
                Root.Add(item);
                Data.Add(item);
            }
            else
            {
                // The parent must already be indexed, so callers must add parents before their
                // children.
                if (Index.ContainsKey(parentjCode))
                {
                    //非Root节点不加入Index索引中，否则会在父级查找时造成冲突
                    CodeEntity item = new CodeEntity(jcode, level);
                    Index[parentjCode].Children.Add(item);
                    // Children above level 1 are indexed so their own children can attach, while
                    // level-1 children are left out. The indexer overwrites an existing entry for
                    // the same code instead of throwing.
                    if (item.Level > 1)
                        Index[jcode] = item;
                    Data.Add(item);
                }
                else
                {
                    if (isRoot)
                    {
                        CodeEntity item = new CodeEntity(jcode, level);
                        Index.Add(jcode, item);
                        Root.Add(item);
                    }
                }
            }
        }
    }

    /// <summary>
    /// 单行码信息
    /// </summary>
    public class CodeEntity
    {
        public CodeEntity(string jcode, int level)
        {
            Children = new List<CodeEntity>();
            JCode = jcode;
            Level = level;
        }

        /// <summary>
        /// 追溯码
        /// </summary>
        public string JCode { get; set; }

        /// <summary>
        /// 追溯码级别：1.单品 2.小盒 3.大盒
        /// </summary>
        public int Level { get; set; }

        /// <summary>
        /// 子项集合
        /// </summary>
        public List<CodeEntity> Children { get; set; }

        /// <summary>
        /// 生成追溯码之间的层级关系
        /// </summary>
        /// <param name="e"></param>
        public void ToXML(Action<CodeEntity> e)
        {
            // Visits children before the node itself; for example, a box holding two items calls e
            // for item 1, then item 2, then the box.
            foreach (var ce in Children)
                ce.ToXML(e);

            e(this);
        }
    }

    public class tmpCodeInfo
    {
        public int Level { get; set; }
        public string JCode { get; set; }
        public string ParentJCode { get; set; }
    }

    public class ExcelToXml : Stock_CITIC_Code
    {
        /// <summary>
        /// 批次
        /// </summary>
        public string billNo { get; set; }
    }

    /// <summary>
    /// 任务报表DTO
    /// </summary>
    public class TaskDetailReportDto
    {
        public string TaskNo { get; set; }

        public string ProductName { get; set; }

        public string RCode { get; set; }

        public string Spec { get; set; }

        public string SourceCode { get; set; }

        public string BatchNo { get; set; }

        public string ProductOdd { get; set; }

        public string ProductOn { get; set; }

        /// <summary>
        /// Holds the "batch|date" text that ExportReportExcel parses from the first row only.
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// Overwritten by ExportReportExcel with the value parsed from the first row's Remark, as
        /// is SterDate.
        /// </summary>
        public string SterBatchNo { get; set; }

        public string SterDate { get; set; }

        public string OverdueDate { get; set; }

        public string JCode { get; set; }

        public string ParentJCode { get; set; }

        public string Status { get; set; }

        public DateTime? AddOn { get; set; }

        public DateTime? EditOn { get; set; }
    }

    /// <summary>
    /// 客户任务报表DTO
    /// </summary>
    public class TaskDetailReportDtoForRENRIZA
    {
        /// <summary>
        /// These property names must equal the result columns of usp_TaskReportData_RENRIZA and the
        /// export field list, since both mappings work by name.
        /// </summary>
        public string Customer_Code { get; set; }

        public string Peer_Number { get; set; }

        public string Product_Number { get; set; }
        public string Custom_Product_Number { get; set; }
        public string Batch_Number { get; set; }
        public string Serial_Number { get; set; }
        public string Spec { get; set; }
        public string ProductOn { get; set; }
        public string OverdueDate { get; set; }
        public string Order_Number { get; set; }
        public string Registration_Number { get; set; }
        public string Arrival_Date { get; set; }
        public string ysjl { get; set; }
        public string Label_Part_Number { get; set; }
        public string Specification_Version { get; set; }
        public string Order_No { get; set; }
        public string Invoice_No { get; set; }
        public string JCode { get; set; }
        public string ParentJCode { get; set; }
        public string Level { get; set; }
        public string Status { get; set; }

    }

    public class L4FileObject
    {
        public string FileName { get; set; }
        public string FileName2 { get; set; }
    }

}
