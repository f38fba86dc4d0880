/*
 * Exports one production task's code relationships as one or more XML files, then marks the task
 * as exported, reporting the result as 1 or 0 with msg and files. Export first loads the task, its
 * one matching product, its pack spec, its work line and the file-name template, and returns 0
 * with a message as soon as any of these is missing. It then builds a single XmlDocument whose
 * Batch element collects one Code element per exported code. When splitting is enabled, it saves
 * and clears that Batch each time a top-level code arrives after more than the task's tracking
 * count of codes. Codes from TrackCode_Export_Mixed go into a second Batch that is saved only in
 * the last file, and every file is then renamed to carry the total file count. Only after the
 * files are on disk does a transaction change the task status and add a log entry; the
 * config-driven extra exports in the finally block reuse the same code list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Xml;

using Mirara.DataAccess;
using Mirara.Entity;
using Mirara.ServerforDN.E9_TrcModule;
using Mirara.Utilities;
using Mirara.Repository;
using Mirara.Resource.Areas.AreaWorkTaskForSql;


namespace Mirara.Business
{
    /// <summary>
    /// 生产任务管理Sql
    /// </summary>
    public partial class TRC_WorkTaskForSqlBll : RepositoryFactory<TRC_WorkTask>
    {
        /// <summary>
        /// 标准模式导出追溯模式.xml
        /// </summary>
        /// <param name="TaskNo"></param>
        /// <param name="outputPath"></param>
        /// <param name="LineName"></param>
        /// <param name="SelectCodes"></param>
        /// <param name="msg"></param>
        /// <param name="files"></param>
        /// <returns></returns>
        public int Export(string TaskNo, string outputPath, string LineName, string SelectCodes, out string msg, out string files)
        {
            
            string guidStr = Guid.NewGuid().ToString();
            TRC_WorkTask TaskInfo = new TRC_WorkTask();
            
            #region 多文件模式参数
            files = "";
            msg = "";
            #endregion

            // GetWorkTask is called with TaskNo as its second argument and only the first row is
            // used. An empty result ends the export with 0 before anything is written.
            List<Trc_WorkTaskLie> ls = GetWorkTask("", TaskNo);
            if (ls.Count > 0)
                TaskInfo = ls[0];
            else
            {
                msg = "该任务【" + TaskNo + "】信息不完善,不能导出关联关系,请仔细检查任务关联信息是否丢失";
                return 0;
            }

            #region 参数
            int lastIsPallet = 0;
            string tasknoStr = TaskInfo.TaskNo;
            string PackageSpec = "";
            if (string.IsNullOrEmpty(TaskInfo.WorkGroup))
                TaskInfo.WorkGroup = "默认生产车间";


            // The task's TypeNo must match exactly one product; zero or several matches both end
            // the export.
            List<TRC_Product> proList = trcProduct.GetProductToTypeNo(TaskInfo.TypeNo);
            TRC_Product proInfo = new TRC_Product();
            if (proList.Count == 1)
                proInfo = proList[0];
            else
            {
                msg = "任务【" + TaskInfo.TaskNo + "】对应的产品不存在";
                return 0;
            }
            // The first pack spec for the task's PackSpecNo supplies LevelCount, LastIsPallet and
            // PackageCascade, which drive the level checks and the cascade attribute below.
            TRC_PackSpec PackSpec = trcpackspec.GetPackSpecList(TaskInfo.PackSpecNo).FirstOrDefault();
            if (PackSpec == null)
            {
                msg = "该任务【" + TaskInfo.TaskNo + "】下的包装不存在，不能导出关联关系";
                return 0;
            }

            List<TRC_WorkLine> worklineList = trcworkline.GetWorkLineToTask(tasknoStr);
            TRC_WorkLine trcWorkLine = new TRC_WorkLine();
            if (worklineList.Count == 0)
            {
                msg = "该任务【" + TaskInfo.TaskNo + "】下的生产线不存在，不能导出关联关系";
                return 0;
            }
            
            // The list is fetched again here, and its first work line supplies the department,
            // LineName and LineNo written into every Batch element.
            trcWorkLine=trcworkline.GetWorkLineToTask(tasknoStr)[0];

            // The FormatFileName value is the template the output file names are built from, so
            // without it the export stops.
            TRC_ParaSet trcParaSet_FileName = trcparaset.GetParaSetInfo("",
            "FormatFileName");
            if (trcParaSet_FileName == null)
            {
                msg = "请设置导出文件格式";
                return 0;
            }
            // MoreFiles may be null; below, null or "1" allows the output to be split into several
            // files.
            TRC_ParaSet trcParaSet_MoreFiles = trcparaset.GetParaSetInfo("",
                "MoreFiles"); 
            // PackageSpec was just set to "", so this block always runs: packageSpec comes from
            // the product, and lastIsPallet from the pack spec, with null read as 0.
            if (string.IsNullOrEmpty(PackageSpec))
            {
                PackageSpec = proInfo.PackageSpec;
                lastIsPallet = PackSpec.LastIsPallet ?? 0;
                // In pallet mode the cascade is rebuilt one level shorter. Its first element is
                // dropped, and each later ratio is integer-divided by the Count of the detail at
                // level LevelCount - 1. For example, "1:10:200" with a detail Count of 10 gives
                // "1:20".
                if (lastIsPallet > 0)
                {
                    var pspecdetail = trcpackspec.GetPackSpecDetailList(PackSpec.PackSpecNo)
                        .Where(x => x.Level == PackSpec.LevelCount - 1)
                        .FirstOrDefault();
                    string[] arrCascade = PackSpec.PackageCascade.Split(':');
                    string newCascadeRule = string.Empty;
                    for (int idx = 1; idx < arrCascade.Length; idx++)
                    {
                        newCascadeRule = newCascadeRule + (Convert.ToInt32(arrCascade[idx]) / pspecdetail.Count) + ":";
                    }
                    PackSpec.PackageCascade = newCascadeRule.TrimEnd(':');
                }
            }
            int BarCodeCount = 0; //跟踪数量
            // BarCodeCount is the per-file threshold: once more codes than this have been counted,
            // the next code at the top counted level starts a new file.
            BarCodeCount = GetPackSpecCountByTaskNo(tasknoStr); //跟踪数量
            int PackSpecCount = 0; //包装层级
            // PackSpecCount is the number of packing levels; a one-level spec adds drugType A to
            // the Relation and changes how mixed codes are written.
            PackSpecCount = (int)PackSpec.LevelCount;
            bool isSingleLevel = PackSpecCount == 1;
            #endregion

            // Each bracketed placeholder is replaced with the matching product, task or line
            // value. The production-date placeholder reads ProductOn.Value, so it needs ProductOn
            // to be set whenever the template uses it.
            string saveDir = trcParaSet_FileName.ParaValue;
            if (saveDir.Contains("[产品]")) saveDir = saveDir.Replace("[产品]", proInfo.ProductName);
            if (saveDir.Contains("[产品编号]")) saveDir = saveDir.Replace("[产品编号]", proInfo.ProductNo);
            if (saveDir.Contains("[子类编码]")) saveDir = saveDir.Replace("[子类编码]", proInfo.TypeNo);
            if (saveDir.Contains("[批次]")) saveDir = saveDir.Replace("[批次]", TaskInfo.BatchNo);
            if (saveDir.Contains("[任务号]")) saveDir = saveDir.Replace("[任务号]", TaskInfo.TaskNo);
            if (saveDir.Contains("[包装规格]")) saveDir = saveDir.Replace("[包装规格]", proInfo.PackageSpec);
            if (saveDir.Contains("[规格]")) saveDir = saveDir.Replace("[规格]", proInfo.Spec);
            if (saveDir.Contains("[生产线]")) saveDir = saveDir.Replace("[生产线]", LineName);
            if (saveDir.Contains("[生产日期]")) saveDir = saveDir.Replace("[生产日期]", TaskInfo.ProductOn.Value.ToString("yyyyMMdd"));
            string fileName = saveDir;

            #region 获取非法字符
            // These characters are removed after substitution, so they are also stripped from
            // substituted values such as a batch number. Because "/", "\\" and ":" are removed,
            // the name cannot point into another directory.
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
            #endregion

            if (!Directory.Exists(outputPath)) Directory.CreateDirectory(outputPath);
            // This combined path is only a prefix; each saved part appends "--0--", a running
            // number and ".xml".
            string path_have_filename = Path.Combine(outputPath, fileName);

            List<string> lstForOut = new List<string>();
            #region 获取组文件
            XmlDocument xmlDoc = new XmlDocument();
            //创建类型声明节点
            XmlNode node = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
            xmlDoc.AppendChild(node);

            // The root element carries the schema reference attributes and an empty License
            // attribute.
            XmlElement xmlDocument = xmlDoc.CreateElement("Document");
            xmlDocument.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
            xmlDocument.SetAttribute("xsi:noNamespaceSchemaLocation", "关联关系XML Schema-1.4.xsd");
            xmlDocument.SetAttribute("License", "");
            xmlDoc.AppendChild(xmlDocument);
            XmlElement xmlEvents = xmlDoc.CreateElement("Events");
            xmlEvents.SetAttribute("version", "3.0");
            // Events is attached before its Event is built; XmlNode children are live, so nodes
            // appended to them later still appear in every saved file.
            xmlDocument.AppendChild(xmlEvents);

            XmlElement xmlEvent = xmlDoc.CreateElement("Event");
            xmlEvent.SetAttribute("name", "RelationCreate");

            XmlElement xmlRelation = xmlDoc.CreateElement("Relation");
            xmlRelation.SetAttribute("productCode", proInfo.ProductNo);
            xmlRelation.SetAttribute("subTypeNo", proInfo.TypeNo);
            xmlRelation.SetAttribute("cascade", PackSpec.PackageCascade);
            //UDI的包装规则特殊处理
            string IsHUAXIUDIUpload = ConfigHelper.AppSettings("IsHUAXIUDIUpload");
            // When IsHUAXIUDIUpload is true, the cascade comes from ConvertPackSpecForJalbeRioUDI
            // instead, falling back to the pack spec's cascade when that call returns null.
            if (!string.IsNullOrEmpty(IsHUAXIUDIUpload) && Convert.ToBoolean(IsHUAXIUDIUpload))
            {
                string huaxiudi_cascade = ConvertPackSpecForJalbeRioUDI(TaskInfo.PackSpecNo) ?? PackSpec.PackageCascade;
                xmlRelation.SetAttribute("cascade", huaxiudi_cascade);
            }
            xmlRelation.SetAttribute("packageSpec", PackageSpec);
            xmlRelation.SetAttribute("comment", string.IsNullOrEmpty(TaskInfo.Remark) ? "默认备注" : TaskInfo.Remark);
            if (isSingleLevel) xmlRelation.SetAttribute("drugType", "A");
            // A sub-batch number is appended in brackets: BatchNo "B01" with SubBatchNo "S2"
            // becomes "B01(分装批号S2)".
            string trcBatchNo = string.IsNullOrEmpty(TaskInfo.SubBatchNo)
                ? TaskInfo.BatchNo : string.Format("{0}(分装批号{1})", TaskInfo.BatchNo, TaskInfo.SubBatchNo);
            XmlElement batchElementNode = xmlDoc.CreateElement("Batch");
            batchElementNode.SetAttribute("batchNo", trcBatchNo);
            // string.Format writes a null date as an empty string, so a missing ProductOn or
            // OverdueDate yields an empty attribute here rather than an error.
            batchElementNode.SetAttribute("madeDate", string.Format("{0:yyyy-MM-dd}", TaskInfo.ProductOn));
            batchElementNode.SetAttribute("validateDate", string.Format("{0:yyyy-MM-dd}", TaskInfo.OverdueDate));

            Base_DepartmentBll base_departmentbll = new Base_DepartmentBll();
            // In the first file, workshop is the full name of the work line's department.
            Base_Department base_department = base_departmentbll.GetDepartmentId(trcWorkLine.DepartmentId);
            batchElementNode.SetAttribute("workshop", base_department.FullName);
            /*工作中心*/
            batchElementNode.SetAttribute("lineName", trcWorkLine.LineName);
            /*工作中心主持人*/
            batchElementNode.SetAttribute("lineManager", trcWorkLine.LineNo);

            xmlRelation.AppendChild(batchElementNode);
            xmlEvent.AppendChild(xmlRelation);
            xmlEvents.AppendChild(xmlEvent);

            // Count counts codes in the current file; FileCount numbers the files and starts at 1.
            int Count = 0;
            int FileCount = 1;
            string IsCustomize = ConfigHelper.AppSettings("CustomizeRelationFormat");
            bool isHaoHaiUDI = false;
            // The HaoHaiUDI format is chosen when CustomizeRelationFormat equals that enum
            // member's name; it adds traceCode and RFIDcode attributes to each Code.
            if (!string.IsNullOrEmpty(IsCustomize) && IsCustomize == Enum.GetName(typeof(RelationFormatEnum), RelationFormatEnum.HaoHaiUDI))
            {
                isHaoHaiUDI = true;
            }
            // The codes come from TrackCodeExportToCITIC, called with SelectCodes; the same list
            // is passed to the extra exports in the finally block.
            List<TrackCodeExport> trc_tracecodelist = TrackCodeExportToCITIC(TaskInfo.TaskNo, SelectCodes);
            // bytCount stays 1 in this method, so the batchNum checks below depend only on each
            // code's own numbers.
            int bytCount = 1;
            //获取数量层数
            foreach (var exportCode in trc_tracecodelist)
            {
                try
                {
                    int Level = exportCode.Level;

                    #region 是否是托盘模式
                    // In pallet mode, codes at the pallet level are skipped and not counted.
                    if (lastIsPallet > 0)
                    {
                        if (Level == PackSpecCount) continue;
                    }
                    Count = Count + 1;  //条码计数作用
                    #endregion

                    #region
                    // A new file starts only when splitting is allowed, the spec has more than one
                    // level, more than BarCodeCount codes have been counted, and the current code
                    // sits at the top exported level (one below the pallet in pallet mode).
                    // Example: with BarCodeCount 100 and three levels without a pallet, a level-3
                    // code counted as the 101st closes the current file.
                    if ((trcParaSet_MoreFiles == null ||
                         trcParaSet_MoreFiles.ParaValue == "1" ||
                         trcParaSet_MoreFiles == null) &&
                        (Level > 0 && (Count > BarCodeCount) &&
                         (Level == (lastIsPallet > 0 ? PackSpecCount - 1 : PackSpecCount)) &&
                         (PackSpecCount > 1)))
                    {
                        // Count restarts at 1 because the current code becomes the first code of
                        // the new file.
                        Count = 1;
                        string partFile = string.Format("{0}--0--{1}.xml", path_have_filename, FileCount);
                        lstForOut.Add(partFile);
                        // RemoveAll drops both the Batch's codes and its attributes, so the
                        // attributes are set again. The node keeps its place under Relation and is
                        // reused for the next file.
                        xmlDoc.Save(partFile);
                        batchElementNode.RemoveAll();
                        batchElementNode.SetAttribute("batchNo", trcBatchNo);
                        batchElementNode.SetAttribute("madeDate", string.Format("{0:yyyy-MM-dd}", TaskInfo.ProductOn));
                        batchElementNode.SetAttribute("validateDate", string.Format("{0:yyyy-MM-dd}", TaskInfo.OverdueDate));
                        // From the second file on, workshop comes from the task's WorkGroup rather
                        // than the department, and a TaskNo attribute is added.
                        batchElementNode.SetAttribute("workshop", TaskInfo.WorkGroup);
                        /*工作中心*/
                        batchElementNode.SetAttribute("lineName", trcWorkLine.LineName);
                        /*工作中心主持人*/
                        batchElementNode.SetAttribute("lineManager", trcWorkLine.LineNo);
                        //追溯的任务
                        batchElementNode.SetAttribute("TaskNo", TaskInfo.TaskNo);

                        FileCount = FileCount + 1;
                    }


                    XmlElement xmlSellPackage = xmlDoc.CreateElement("Code");
                    xmlSellPackage.SetAttribute("curCode", exportCode.JCode);

                    if (isHaoHaiUDI)//加一个UDI码属性
                    {
                        // Both attributes are always present in this format. They are filled only
                        // for level-1 codes with an AppendCode, which is split on '|' into the
                        // trace code and the RFID code; RFIDcode stays empty when there is no
                        // second part.
                        xmlSellPackage.SetAttribute("traceCode", "");
                        xmlSellPackage.SetAttribute("RFIDcode", "");
                        if (!string.IsNullOrEmpty(exportCode.AppendCode) && exportCode.Level == 1)
                        {
                            string[] arryAppendCode = exportCode.AppendCode.Split('|');
                            xmlSellPackage.SetAttribute("traceCode", arryAppendCode[0]);
                            xmlSellPackage.SetAttribute("RFIDcode", arryAppendCode.Length > 1 ? arryAppendCode[1] : "");
                        }
                    }

                    xmlSellPackage.SetAttribute("packLayer", Level.ToString());

                    // In pallet mode, codes one level below the pallet get no parentCode; every
                    // other code gets one when ParentJCode is non-empty.
                    bool isHaveBandLayer = lastIsPallet > 0 && (Level == PackSpecCount || Level == PackSpecCount - 1);
                    //当存在包装层级是追溯码
                    if (!isHaveBandLayer)
                    {
                        string parentCode = exportCode.ParentJCode;
                        if (!string.IsNullOrEmpty(parentCode))
                            xmlSellPackage.SetAttribute("parentCode", parentCode);
                    }

                    xmlSellPackage.SetAttribute("flag", exportCode.PackFlag.ToString());

                    if (bytCount > 0)
                    {
                        // batchNum is written only when BatchNum1 is positive.
                        int BatchNum1 = exportCode.BatchNum1;
                        if (BatchNum1 > 0) xmlSellPackage.SetAttribute("batchNum", BatchNum1.ToString());
                    }

                    batchElementNode.AppendChild(xmlSellPackage);
                    #endregion
                }
                catch (Exception ex)
                {
                    // An exception while building a Code returns 0 with its message. Files saved
                    // by earlier splits stay on disk, and the task status is not changed.
                    msg = ex.Message;
                    return 0;
                }
            }

            #region 归档组文件---无箱托模式
            Count = 0;
            // Mixed codes go under their own Batch, built from the task named by the first mixed
            // code's TaskNo1. If that lookup finds no task, the mixed codes are left out of the
            // export.
            var trc_trackcodelist_mixed = TrackCode_Export_Mixed(TaskNo);
            if (trc_trackcodelist_mixed!=null &&trc_trackcodelist_mixed.Count>0)
            {
                List<TRC_WorkTask> tasklist = GetWorkTask(trc_trackcodelist_mixed[0].TaskNo1, "","");
                if (tasklist.Count > 0)
                {
                    var task = tasklist[0];
                    XmlElement task_batchElementNode = xmlDoc.CreateElement("Batch");
                    string task_trcBatchNo = string.IsNullOrEmpty(task.SubBatchNo)
                    ? task.BatchNo : string.Format("{0}(分装批号{1})", task.BatchNo, task.SubBatchNo);
                    task_batchElementNode.SetAttribute("batchNo", task_trcBatchNo);
                    task_batchElementNode.SetAttribute("madeDate", string.Format("{0:yyyy-MM-dd}", task.ProductOn));
                    task_batchElementNode.SetAttribute("validateDate", string.Format("{0:yyyy-MM-dd}", Convert.ToDateTime(task.OverdueDate)));
                    task_batchElementNode.SetAttribute("workshop", task.WorkGroup);
                    /*工作中心*/
                    task_batchElementNode.SetAttribute("lineName", trcWorkLine.LineName);
                    /*工作中心主持人*/
                    task_batchElementNode.SetAttribute("lineManager", trcWorkLine.LineNo);
                    //追溯的任务
                    task_batchElementNode.SetAttribute("TaskNo", task.TaskNo);

                    // This Batch sits under the same Relation, after the main Batch, so it only
                    // appears in the last file. Its line name and manager still come from this
                    // task's work line.
                    xmlRelation.AppendChild(task_batchElementNode);

                    foreach (var exportCode in trc_trackcodelist_mixed)
                    {
                        int Level = exportCode.Level;

                        XmlElement xmlSellPackage = xmlDoc.CreateElement("Code");
                        xmlSellPackage.SetAttribute("curCode", exportCode.JCode);

                        if (isHaoHaiUDI)//加一个UDI码属性
                        {
                            // A mixed code without an AppendCode gets empty values.
                            string[] arryAppendCode = (exportCode.AppendCode ?? "").Split('|');
                            xmlSellPackage.SetAttribute("traceCode", arryAppendCode[0]);
                            xmlSellPackage.SetAttribute("RFIDcode", arryAppendCode.Length > 1 ? arryAppendCode[1] : "");
                        }

                        xmlSellPackage.SetAttribute("packLayer", Level.ToString());

                        // Unlike the main loop, pallet-level codes are not skipped here, so in
                        // pallet mode both the pallet level and the level below it omit
                        // parentCode.
                        bool isHaveBandLayer = lastIsPallet > 0 && (Level == PackSpecCount || Level == PackSpecCount - 1);
                        //当存在包装层级是追溯码
                        if (!isHaveBandLayer)
                        {
                            string parentCode = exportCode.ParentJCode;
                            if (!string.IsNullOrEmpty(parentCode))
                                xmlSellPackage.SetAttribute("parentCode", parentCode);
                        }
                        // For single-level specs the mixed code is flagged "1" and may carry
                        // BatchNum2. When BatchNum1 is positive, an extra Code with the same
                        // curCode, the code's PackFlag and BatchNum1 is appended to the main
                        // Batch, not the mixed one.
                        if (isSingleLevel)
                        {
                            xmlSellPackage.SetAttribute("flag", "1");
                            int BatchNum1 = 0, BatchNum2 = 0;
                            if (bytCount > 0)
                            {
                                BatchNum1 = exportCode.BatchNum1;
                                BatchNum2 = exportCode.BatchNum2;
                                if (BatchNum1 > 0)
                                {
                                    XmlElement xmlSellPackage1 = xmlDoc.CreateElement("Code");
                                    xmlSellPackage1.SetAttribute("curCode", exportCode.JCode);
                                    xmlSellPackage1.SetAttribute("packLayer", Level.ToString());
                                    xmlSellPackage1.SetAttribute("flag", exportCode.PackFlag.ToString());
                                    xmlSellPackage1.SetAttribute("batchNum", BatchNum1.ToString());
                                    batchElementNode.AppendChild(xmlSellPackage1);
                                }
                                if (BatchNum2 > 0) xmlSellPackage.SetAttribute("batchNum", BatchNum2.ToString());
                            }

                        }
                        else
                        {
                            xmlSellPackage.SetAttribute("flag", exportCode.PackFlag.ToString());
                        }

                        // Mixed codes are never counted toward BarCodeCount, so they never cause a
                        // split.
                        task_batchElementNode.AppendChild(xmlSellPackage);                      
                    }
                }               
            }
            #endregion

            // The last part is always saved, even when no split happened, so lstForOut holds at
            // least one file.
            string lastFile = string.Format("{0}--0--{1}.xml", path_have_filename, FileCount);
            lstForOut.Add(lastFile);
            xmlDoc.Save(lastFile);

            #region 重命名文件名称
            string files2 = "";
            foreach (string file in lstForOut)
            {
                string old_name = file;
                // Replacing "-0-" inserts the total file count: with three files, "name--0--2.xml"
                // becomes "name-3-2.xml". An existing file with the new name is deleted first so
                // that File.Move does not fail.
                string new_name = old_name.Replace("-0-", lstForOut.Count.ToString());
                if (File.Exists(new_name)) File.Delete(new_name);
                File.Move(file, new_name);
                FileInfo fi = new FileInfo(new_name);
                // files receives bare file names without their directory, separated by ";".
                files2 += fi.Name + ";";
            }
            // Drops the trailing ";"; lstForOut is never empty here, so there is always one to
            // remove.
            files2 = files2.Remove(files2.Length - 1);
            files = files2;
            #endregion

            #endregion


            #region 执行操作
            IDatabase db = Database;
            // The status change and the log entry share this transaction, so neither is kept
            // without the other.
            DbTransaction trans = db.BeginTrans();
            try
            {
                // The status change to 6 (exported) and the log entry are committed together. If
                // either fails, both are rolled back and the method reports the error.
                ChangeWorkTaskStute(TaskInfo.TaskNo, "6", db, trans); //6：导出
                taskLog.AddWorkTaskLog(TaskInfo.TaskNo, lang.TRC_WorkTaskForSqlBll_状态, lang.TRC_WorkTaskForSqlBll_导出任务, trans, "");
                db.Commit();
            }
            catch (System.Exception ex)
            {
                db.Rollback();
                msg = ex.Message;
                return 0;
            }
            finally
            {
                //导出RFID格式模式
                string IsRalationFileToWMS = ConfigHelper.AppSettings("IsRalationFileToWMS");
                // This finally block runs after a rollback as well as after a commit, and the
                // messages and paths from both extra exports are discarded. bool.Parse requires
                // IsRalationFileToWMS to hold boolean text.
                if (!string.IsNullOrEmpty(IsRalationFileToWMS) && bool.Parse(IsRalationFileToWMS))
                {
                    string errorMsg = "";
                    string filePaths = "";
                    ExportALL(TaskNo, outputPath, LineName, trc_tracecodelist, out errorMsg, out filePaths);
                }
                //特定项目的特殊处理
                string strCurrentItem = ConfigHelper.AppSettings("CurrentItem");
                // Only the CurrentItem value "KFTQ" triggers ExportALLForSOLTERA, which gets the
                // same code list as the main export.
                if (strCurrentItem == "KFTQ")
                {
                    string errorMsg="";
                    string filePaths="";
                    ExportALLForSOLTERA(TaskNo, outputPath, LineName, trc_tracecodelist, out errorMsg, out filePaths);
                }
            }
            #endregion
            // Success returns 1 with the formatted message for the task number; every failure path
            // above returns 0 with msg set.
            msg = string.Format(lang.TRC_WorkTaskForSqlBll_任务导出成功, tasknoStr);

            return 1;
        }
    }
}
