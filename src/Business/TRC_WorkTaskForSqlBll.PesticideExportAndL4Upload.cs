/*
 * Produces and receives trace-code files for work tasks. ExportTaskForPesticide checks the task's
 * product, writes the task's exported codes to an XML file, then moves the task to status 6 and
 * logs it. TrackCodeExportToCITIC and TrackCode_Export_Mixed read codes through stored procedures;
 * the first rebuilds the parent–child tree and flattens it with Hierarchical.
 * ShowTaskNumberFinishInfo gathers a task's count figures in one union query, and TaskFinishCount
 * lowers a finished count inside a transaction it hands back. L4 files go through two calls in
 * order: UploadL4File stores each upload under a generated name in a temp folder, and
 * SubmitUploadL4File later processes those names and deletes the files.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using Mirara.DataAccess;
using Mirara.Entity;
using Mirara.Repository;
using Mirara.Utilities;
using Newtonsoft.Json;
using System.IO;
using Mirara.Resource.Areas.AreaWorkTaskForSql;

namespace Mirara.Business
{
    public partial class TRC_WorkTaskForSqlBll: RepositoryFactory<TRC_WorkTask>
    {
        /// <summary>
        /// Returns 1 after writing the file and updating the task. Returns 0 with msg set when a
        /// check fails, and in that case nothing is written.
        /// </summary>
        public int ExportTaskForPesticide(string TaskNo ,string filePath, out  string msg )
        {
            // Not found gives an empty task, whose product is then not found either.
            var workTask = this.Repository().FindEntity("TaskNo", TaskNo);
            var product = this.Database.FindEntity<TRC_Product>("TypeNo", workTask.TypeNo);
                    #region 校验
            // A missing product also lands here through the null-conditional, so this check covers
            // both an absent product and one without a TypeNo.
            if (product?.TypeNo == null)
            {
                msg = "任务【" + workTask.TaskNo + "】对应的产品不存在";
                return 0;
            }
            if (product?.AuthorizedNo == null)
            {
                msg = "任务【" + workTask.TaskNo + "】的生产许可证号不存在";
                return 0;
            }
            if (product?.Spec == null)
            {
                msg = "任务【" + workTask.TaskNo + "】的制剂规格不存在";
                return 0;
            }
            #endregion
            // The document is a declaration followed by a single PRODUCTDATA root. That root holds
            // one TRACECODES element, which gets one TRACECODE per exported code.
            XmlDocument myXmlDoc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = myXmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            myXmlDoc.AppendChild(xmldecl);

            // Spec is split into its first number and the rest: "500ml" gives STANDARDS "500" and
            // STANDARDSUNIT "ml", and "12.5g/L" gives "12.5" and "g/L". Replace removes every
            // occurrence of that number, not only the first.
            var Standards = System.Text.RegularExpressions.Regex.Match(product.Spec,@"(\d+(\.\d+)?)").Value;
            var StandardsUnit = product.Spec.Replace(Standards, "");
            XmlElement productNode = myXmlDoc.CreateElement("PRODUCTDATA");
            productNode.SetAttribute("CERTIFICATECODE", product?.ProductNo);
            productNode.SetAttribute("PRODUCERCODE", product?.AuthorizedNo);
            productNode.SetAttribute("PRODUCER", "");
            productNode.SetAttribute("BATCHNO", workTask?.BatchNo);
            // ProductOn is reduced to an eight-digit yyyyMMdd day, so the time of day is dropped.
            productNode.SetAttribute("PRODUCEDATE", Convert.ToDateTime(workTask.ProductOn).ToString("yyyyMMdd"));
            productNode.SetAttribute("STANDARDS", Standards);
            productNode.SetAttribute("STANDARDSUNIT", StandardsUnit);
            productNode.SetAttribute("QCPERSON",  "");
            productNode.SetAttribute("QCDATE", "");
            productNode.SetAttribute("QCRESULT", "合格");
            productNode.SetAttribute("CODESOURCE", "0");
            productNode.SetAttribute("QRSAMPLE", "http://q.icama.cn/q/#{tracecode}");
            myXmlDoc.AppendChild(productNode);

            XmlElement datas = myXmlDoc.CreateElement("TRACECODES");
            productNode.AppendChild(datas);

            #region 2.导出
            // Only codes with Status 1 or 2 are exported. Each row's level and parent code become
            // the LEVEL and PACKCODE attributes, so the file keeps the packing tree as flat
            // entries.
            string exportSql = "Select JCode,[Level],ParentJCode,TaskNo from TRC_TrackCode_Export with(nolock) " +
            "Where TaskNo = @TaskNo and [Status] in(1,2)";
            List<DbParameter> exportParams = new List<DbParameter>();
            exportParams.Add(DbFactory.CreateDbParameter("@TaskNo", workTask.TaskNo ?? string.Empty));
            List<TRC_TrackCode_Export> listJcodeExport = this.Database.FindListBySql<TRC_TrackCode_Export>(exportSql, exportParams.ToArray());
            foreach (TRC_TrackCode_Export exportCode in listJcodeExport)
            {
                XmlElement dataNode = myXmlDoc.CreateElement("TRACECODE");
                dataNode.SetAttribute("VALUE", exportCode?.JCode);
                // PACKUNIT comes from the product, so every code in the file carries the same unit
                // whatever its level.
                dataNode.SetAttribute("PACKUNIT", product.PackUnit);
                dataNode.SetAttribute("LEVEL", Convert.ToString(exportCode?.Level));
                dataNode.SetAttribute("PACKCODE", exportCode?.ParentJCode);
                datas.AppendChild(dataNode);
            }
            #endregion
            var taskNo = TaskNo + ".xml";

            if(!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }
            // The path is plain concatenation, so filePath must end with a directory separator.
            // Without it, folder "out" and task T1 give "outT1.xml" beside the folder that was
            // just created.
            myXmlDoc.Save(filePath + taskNo);
            //3.修改任务状态为提取制证
            ChangeWorkTaskStute(workTask.TaskNo, "6", null);
            //4.写日志
            taskLog.AddWorkTaskLog(workTask.TaskNo, lang.TRC_WorkTaskForSqlBll_状态, lang.TRC_WorkTaskForSqlBll_导出任务, null, "");
            msg = string.Format(lang.TRC_WorkTaskForSqlBll_任务导出成功, TaskNo);
            return 1;
        }

        /// <summary>
        /// Codes come from usp_TrackCode_Export_CITIC, run as the current user with the optional
        /// filter, and are returned flattened so each parent precedes its descendants. Any
        /// exception is swallowed and the list gathered so far is returned; that list is empty if
        /// the failure came before the flattening step.
        /// </summary>
        public List<TrackCodeExport> TrackCodeExportToCITIC(string TaskNo,string filterValues = "")
        {
            List<TrackCodeExport> listJcode = new List<TrackCodeExport>();

            DataTable dtTC = new DataTable();
            try
            {
                List<DbParameter> proc_params = new List<DbParameter>();
                proc_params.Add(DbFactory.CreateDbParameter("@taskNo", TaskNo));
                proc_params.Add(DbFactory.CreateDbParameter("@user", ManageProvider.Provider.Current().UserId));
                proc_params.Add(DbFactory.CreateDbParameter("@filterValue", filterValues));
                var ds = this.Database.FindDataSetByProc("usp_TrackCode_Export_CITIC", proc_params.ToArray());
                if (ds.Tables.Count > 0)
                {
                    dtTC = ds.Tables[0];
                }

                // Rows are linked in one pass. A row with no parent is a root, and a row whose
                // parent code was already seen is attached to that parent. A row whose parent
                // appears later, or not at all, ends up in neither place and so is left out of the
                // result.
                Dictionary<string, TrackCodeExport> idDict = new Dictionary<string, TrackCodeExport>();
                List<TrackCodeExport> root = new List<TrackCodeExport>();
                foreach (DataRow dr in dtTC.Rows)
                {
                    var node = new TrackCodeExport().LoadFrom(dr);
                    // A repeated JCode replaces the earlier entry in the lookup, so later children
                    // attach to the newest node with that code.
                    idDict[node.JCode] = node;
                    if (string.IsNullOrEmpty(node.ParentJCode)) root.Add(node);
                    else if (idDict.ContainsKey(node.ParentJCode)) idDict[node.ParentJCode].AddChild(node);
                }

                root.ForEach(t => Hierarchical(t, listJcode));
            }
            catch(Exception)
            {
            }
            return listJcode;
        }

        /// <summary>
        /// Pre-order walk: a node is added before its children, and children keep the order in
        /// which they were attached. For example, box B with bottles b1 and b2 yields B, b1, b2.
        /// </summary>
        private void Hierarchical(TrackCodeExport root, List<TrackCodeExport> output)
        {
            output.Add(root);
            root.Children.ForEach(c => Hierarchical(c, output));
        }

        /// <summary>
        /// Returns the rows of usp_TrackCode_Export_Mixed mapped into TRC_TrackCode objects. A
        /// failure in the procedure or the mapping is swallowed and yields an empty list.
        /// </summary>
        public List<Mirara.ServerforDN.E9_TrcModule.TRC_TrackCode> TrackCode_Export_Mixed(string TaskNo)
        {
            IDatabase db = this.Database;
            // This transaction is opened here and ended once the codes are read.
            DbTransaction isOpenTran = db.BeginTrans();

            DataTable dt = new DataTable();
            List<Mirara.ServerforDN.E9_TrcModule.TRC_TrackCode> list = new List<Mirara.ServerforDN.E9_TrcModule.TRC_TrackCode>();
            try
            {
                List<DbParameter> proc_params = new List<DbParameter>();
                proc_params.Add(DbFactory.CreateDbParameter("@taskNo", TaskNo));

                var ds = this.Database.FindDataSetByProc("usp_TrackCode_Export_Mixed", proc_params.ToArray());
                if (ds.Tables.Count > 0)
                {
                    dt = ds.Tables[0];
                }
                list = E9.OP.DataProvider.LoadData<Mirara.ServerforDN.E9_TrcModule.TRC_TrackCode>(dt);
            }
            catch (Exception)
            {

            }
            // Commit runs even after a swallowed exception, since the catch block does not return.
            db.Commit();
            return list;
        }

        /// <summary>
        /// Subtracts FinishCount from the task's stored FinishCount and saves it inside a
        /// transaction opened here; a passed count of 5 on a stored 20 leaves 15. The transaction
        /// is not committed here. It is handed back through isOpenTran and the caller owns it, so
        /// the caller must commit or roll back after any further work.
        /// </summary>
        public void TaskFinishCount(string TaskNo,int FinishCount,out
            DbTransaction isOpenTran)
        {
            IDatabase db = this.Database;
            isOpenTran = db.BeginTrans();

            var workTask = this.Database.FindEntity<TRC_WorkTask>("TaskNo", TaskNo);
            workTask.FinishCount = workTask.FinishCount - FinishCount;
            db.Update<TRC_WorkTask>(workTask, isOpenTran);
        }
        /// <summary>
        /// 任务完成数量详细信息
        /// </summary>
        /// <returns></returns>
        public List<TRC_WorkTask> ShowTaskNumberFinishInfo(string TaskNo,string BatchNo)
        {
            // BatchNo1 stays "--" unless the task's exported codes include some taken from another
            // task. In that case it holds that task's batch number, and if several other tasks
            // appear, the last row read wins.
            string BatchNo1 = "--";//批号
            List<DbParameter> taskParams = new List<DbParameter>();
            taskParams.Add(DbFactory.CreateDbParameter("@TaskNo", TaskNo ?? string.Empty));
            DataTable dt3 = this.Database.FindTableBySql("SELECT DISTINCT TaskNo1 from TRC_TrackCode_Export WHERE TaskNo=@TaskNo", taskParams.ToArray());
            for (int j = 0; j < dt3.Rows.Count; j++)
            {
                string TaskNo1 = dt3.Rows[j]["TaskNo1"].ToString();
                if(TaskNo1!= TaskNo)
                {
                    List<DbParameter> batchParams = new List<DbParameter>();
                    batchParams.Add(DbFactory.CreateDbParameter("@TaskNo1", TaskNo1));
                    DataTable dt4 = this.Database.FindTableBySql("SELECT BatchNo from trc_worktask WHERE TaskNo=@TaskNo1", batchParams.ToArray());
                    BatchNo1 = dt4.Rows[0]["BatchNo"].ToString();
                }
            }
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            parameter.Add(DbFactory.CreateDbParameter("@TaskNo", TaskNo ?? string.Empty));
            parameter.Add(DbFactory.CreateDbParameter("@BatchNo", BatchNo ?? string.Empty));
            parameter.Add(DbFactory.CreateDbParameter("@BatchNo1", BatchNo1));
            // Rows come back in query order and map to TRC_WorkTask items with TaskCount and
            // BatchNo. The order is total, full packs, partial boxes, mixed-in codes, previous
            // batch, this batch, bulk, one row per source task merged in as bulk, batch total,
            // then the E4 unqualified count. The merged-bulk part has a variable number of rows,
            // so anything read by position after it must allow for that shift. The two sum rows
            // give NULL rather than 0 when nothing matches.
            strSql.Append(@"
                            select COUNT(1) TaskCount,'' BatchNo from TRC_TrackCode_Export where TaskNo = @TaskNo and Level=1 and PackFlag!=1      --总数量        
                              union all 
                            select sum(dbo.GetBoxRealSize(JCode)) TaskCount,'' BatchNo from TRC_TrackCode_Export where TaskNo = @TaskNo and   PackFlag=2 and ParentJCode is null      --整包装数量            
                              union all  
                            select sum(dbo.GetBoxRealSize(JCode)) TaskCount,'' BatchNo from TRC_TrackCode_Export where TaskNo = @TaskNo and  PackFlag=3 and ParentJCode is null       --零箱数量          
                             union all 
                            select  COUNT(1) TaskCount,'' BatchNo from TRC_TrackCode_Export where TaskNo = @TaskNo  and Level=1  and taskNo!=TaskNo1        --拼箱数量           
                             union all  
                             select COUNT(1) TaskCount,@BatchNo1 BatchNo from TRC_TrackCode_Export where TaskNo = @TaskNo and Level=1  and taskNo!=TaskNo1--上一批次数量  本批次数量是  拼箱数量-上一批次数量得出的    
                             union all  
                            select COUNT(1) TaskCount,'' BatchNo from TRC_TrackCode_Export where TaskNo = @TaskNo and Level=1  and taskNo=TaskNo1 --本批次数量 
                             union all 
                            select COUNT(1) TaskCount,'' BatchNo from TRC_TrackCode where TaskNo = @TaskNo and Level=1 and PackFlag=1      --散装   
                            union all 
                            SELECT COUNT(1) as TaskCount, isnull((select top 1 BatchNo from TRC_WorkTask where taskno=TRC_TrackCode_Export.TaskNo),'--') BatchNo  from TRC_TrackCode_Export where TaskNo1=@TaskNo AND TaskNo!=TaskNo1 AND Level=1 AND PackFlag=4 GROUP BY TaskNo--散装拼入批次
                            union all 
                            select count(1),'' BatchNo from uv_ExportTrackCode  where Level=1 and   BatchNo = @BatchNo  --批次数量
                            union all  
                            select ISNULL(E4, 0) TaskCount,'' BatchNo from trc_worktask where  TaskNo = @TaskNo  --不合格数量");
            return this.Database.FindListBySql<TRC_WorkTask>(strSql.ToString(), parameter.ToArray());
        }

        /// <summary>
        /// 上传L4文件
        /// </summary>
        /// <param name="Filedata"></param>
        /// <returns></returns>
        public string UploadL4File(HttpPostedFileBase Filedata)
        {
            // Saves the upload under a new name in L4FileUploadTemp below the application base
            // folder. Returns JSON naming the original file (FileName) and the stored one
            // (FileName2); SubmitUploadL4File later finds the file by FileName2.
            string fileName = string.Empty;//文件名
            int rowCount = 1;
            int DNCount = 0;
            DataTable dtExcelL4 = new DataTable();//L4文件列表
            // The client name is cut after the last backslash and its extension is dropped, then a
            // dashless GUID and ".xml" are added. For example, "C:\data\codes.txt" is stored as
            // "codes_<32 hex digits>.xml", whatever its real type.
            int lastIndex = Filedata.FileName.LastIndexOf('\\') + 1;
            fileName = Filedata.FileName.Substring(lastIndex, Filedata.FileName.Length - lastIndex);
            int dotIndex = fileName.LastIndexOf('.');
            string tempFileName = dotIndex >= 0 ? fileName.Substring(0, dotIndex) : fileName;
            string uploadFileName = Path.GetFileName(tempFileName) + "_" + Guid.NewGuid().ToString().Replace("-", "") + ".xml";
            var uploadPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "L4FileUploadTemp");
            if (!Directory.Exists(uploadPath))
            {
                Directory.CreateDirectory(uploadPath);
            }
            var fileFullPath = Path.Combine(uploadPath, uploadFileName);
            Filedata.SaveAs(fileFullPath);

            string excelCode = string.Empty;
            try
            {
                dtExcelL4.Columns.Add("FileName");
                dtExcelL4.Columns.Add("FileName2");//上传到服务器的文件名
                DataRow newDr = dtExcelL4.NewRow();
                newDr["FileName"] = fileName;
                newDr["FileName2"] = uploadFileName;
                dtExcelL4.Rows.Add(newDr);
                // success and Msg carry the fixed values 0 and 1 from DNCount and rowCount, and
                // ExcelCode is empty.
                var model = new { success = DNCount, Msg = rowCount, data = dtExcelL4, ExcelCode = excelCode };
                return model.ToJson();

            }
            catch (Exception ex)
            {
                WriteLog("", OperationType.Extract, "-1", "打开追溯码文件时提示：" + ex.Message);
                return ex.ToString();
            }
        }

        /// <summary>
        /// All files in one call share a single uploadId passed to AnalyseL4File, and each result
        /// is logged with the task number it returns. The first failing file is logged and
        /// rethrown, which stops the remaining files. The finally block still deletes the temp file
        /// of every listed file, processed or not, and ignores deletion errors. A null or empty
        /// list does nothing.
        /// </summary>
        public void SubmitUploadL4File(List<L4FileObject> files)
        {
            var uploadPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "L4FileUploadTemp");
            string uploadId = System.Guid.NewGuid().ToString();
            if (files != null && files.Count > 0)
            {
                try
                {
                    foreach (var f in files)
                    {
                        try
                        {
                            var fileFullPath = GetUploadFilePath(uploadPath, f.FileName2);

                            var taskNo = AnalyseL4File(fileFullPath, uploadId);
                            WriteLog("", OperationType.Extract, "1", "成功导入L4文件：" + f.FileName + "  [任务为：" + taskNo + "]");
                        }
                        catch (Exception ex)
                        {
                            WriteLog("", OperationType.Extract, "-1", "导入L4文件" + f.FileName + "错误：" + ex.Message);
                            throw ex;
                        }
                    }
                }
                finally
                {
                    //清除临时文件
                    foreach (var f in files)
                    {
                        try
                        {
                            var fileFullPath = GetUploadFilePath(uploadPath, f.FileName2);
                            if (System.IO.File.Exists(fileFullPath))
                            {
                                System.IO.File.Delete(fileFullPath);
                            }
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves fileName inside uploadPath and throws if the result leaves that folder; for
        /// example, "..\web.config" resolves to the parent folder and is rejected. The base gets
        /// exactly one trailing separator, so a sibling folder such as L4FileUploadTempX cannot
        /// pass the case-insensitive prefix check. A null name resolves to the folder itself, which
        /// fails the check too.
        /// </summary>
        private static string GetUploadFilePath(string uploadPath, string fileName)
        {
            string basePath = Path.GetFullPath(uploadPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(uploadPath, fileName ?? string.Empty));
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ApplicationException("无效文件名：" + fileName);
            }
            return fullPath;
        }
        
        #region ECC200校验码生成

        /// <summary>
        /// 追溯码编码
        /// </summary>
        /// <param name="codeWithoutValidateBit"></param>
        /// <returns></returns>
        private string GetCodeWithEndValidateBit(string codeWithoutValidateBit)
        {
            // Appends one check digit computed from the last 17 characters, so the input must hold
            // at least 17 digits. A 17-digit body gives an 18-digit code.
            string validatingCode = SSCCEncry(codeWithoutValidateBit, codeWithoutValidateBit.Length);
            return codeWithoutValidateBit + validatingCode;
        }

        /// <summary>
        /// SSCC编码
        /// </summary>
        /// <param name="s"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        private string SSCCEncry(string s, int length)
        {
            // Only the rightmost 17 characters are used; shorter or empty input throws.
            if (string.IsNullOrEmpty(s) || s.Length < 17) throw new ApplicationException("无效SSCC 码");
            s = s.Substring(s.Length - 17);
            int i = 0;
            int j = 0;
            // Walking from the right, digits in odd positions are summed into i and weighted 3,
            // and the others are summed into j. The check digit is what brings 3i + j up to a
            // multiple of 10. For 00000000000000001, i is 1 and j is 0, so (3i + j) % 10 is 3 and
            // the digit is 7. A sum already ending in 0 gives 0 through the outer % 10.
            for (int c = 1; c <= 17; c++)
            {
                if (c % 2 == 0)
                {
                    j = j + (s[17 - c] - '0');
                }
                else i = i + (s[17 - c] - '0');
            }
            return ((10 - (3 * i + j) % 10) % 10).ToString();
        }


        #endregion
    }

}
