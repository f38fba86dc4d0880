/*
 * Builds a packing-relation XML export for one work task and returns 1 on success, or 0 with a
 * message in msg. It first loads the task, its single product, its pack spec, its work line and
 * the FormatFileName setting, and stops early if any of them is missing. It then fills a file-name
 * template and builds a Document/Events/Event/Relation/Batch tree in one XmlDocument. Code
 * elements are appended for each track code, and the document may be saved into several numbered
 * files as it goes, with mixed-product codes added before the last save. The files are then
 * renamed to carry the total file count, the task status is set to "6" in a transaction, and
 * optional extra exports run. Two BulidTreeByRecursive overloads walk a code hierarchy depth-first
 * and collect its level-1 nodes.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Web;
using System.Data.Common;
using Mirara.Repository;
using Mirara.DataAccess;
using Mirara.Entity;
using Mirara.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;

using System.Xml;
using System.IO;
using Mirara.Resource.Areas.AreaWorkTaskForSql;

using Mirara.ServerforDN.E9_TrcModule;

namespace Mirara.Business
{
    /// <summary>
    /// 任务单
    /// </summary>
    public partial class TRC_WorkTaskForSqlBll : RepositoryFactory<TRC_WorkTask>
    {
        /// <summary>
        /// 导出任务的关联关系XML文件
        /// </summary>
        /// <param name="TaskNo"></param>
        /// <param name="outputPath"></param>
        /// <param name="LineName"></param>
        /// <param name="msg"></param>
        /// <param name="files"></param>
        /// <returns></returns>
        public int ExportForBriletroYinNi(string TaskNo, string outputPath, string LineName, out string msg, out string files)
        {
            TRC_WorkTask task = new TRC_WorkTask();
            files = "";
            msg = "";
            // Only the first matching task is used. An empty result returns 0 with files still "",
            // before any file is written.
            List<Trc_WorkTaskLie> tasks = GetWorkTask("", TaskNo);
            if (tasks.Count > 0)
                task = tasks[0];
            else
            {
                msg = "该任务【" + TaskNo + "】信息不完善,不能导出关联关系,请仔细检查任务关联信息是否丢失";
                return 0;
            }
            // A value above 0 turns on the pallet (mixed-group) handling below: top-level codes
            // are skipped, and the top two levels get no parentCode.
            int lastIsPallet = 0;
            var taskNo = task.TaskNo;
            string packageSpec = "";
            // The default workshop is written onto the task object itself, so every Batch element
            // later gets it in its workshop attribute.
            if (string.IsNullOrEmpty(task.WorkGroup))
                task.WorkGroup = "默认生产车间";
            var products = trcProduct.GetProductToTypeNo(task.TypeNo);
            TRC_Product curProduct = new TRC_Product();
            // Exactly one product must match the type number; zero or several matches both fail
            // with the same message.
            if (products.Count == 1)
                curProduct = products[0];
            else
            {
                msg = "任务【" + task.TaskNo + "】对应的产品不存在";
                return 0;
            }
            // Only the first pack spec returned for the task's PackSpecNo is used.
            var PackSpec = trcpackspec.GetPackSpecList(task.PackSpecNo).FirstOrDefault();
            if (PackSpec == null)
            {
                msg = "该任务【" + task.TaskNo + "】下的包装不存在，不能导出关联关系";
                return 0;
            }
            List<TRC_WorkLine> wl = trcworkline.GetWorkLineToTask(taskNo);
            TRC_WorkLine workline = new TRC_WorkLine();
            if (wl.Count == 0)
            {
                msg = "该任务【" + task.TaskNo + "】下的生产线不存在，不能导出关联关系";
                return 0;
            }
            // The line list is queried a second time here; its first entry supplies LineName and
            // LineNo to every Batch element, including the mixed one.
            workline = trcworkline.GetWorkLineToTask(taskNo)[0];
            //关联关系导出方法2
            TRC_ParaSet ParaSetFormat = trcparaset.GetParaSetInfo("", "FormatFileName");
            // Without a FormatFileName setting there is no file-name template, so the export
            // stops. The MoreFiles setting read next may be null, which the split logic treats as
            // enabled.
            if (ParaSetFormat == null)
            {
                msg = "请设置导出文件格式";
                return 0;

            }
            //是否一次性导出多个XML文件
            TRC_ParaSet ParaSetOneExport = trcparaset.GetParaSetInfo("", "MoreFiles");
        
            // packageSpec is still empty at this point, so this block always runs. It sets the packageSpec
            // text and the pallet flag.
            if (string.IsNullOrEmpty(packageSpec))
            {
                packageSpec = curProduct.PackageSpec;
                // A null LastIsPallet counts as 0, which switches the pallet handling off.
                lastIsPallet = PackSpec.LastIsPallet == null ? 0 : (int)PackSpec.LastIsPallet;
                if (lastIsPallet > 0)
                {
                    // Takes the detail row one level below the top (Level == LevelCount - 1); its
                    // Count divides the cascade entries in the loop below.
                    var details = trcpackspec.GetPackSpecDetailList(PackSpec.PackSpecNo).Where(x => x.Level == (PackSpec.LevelCount - 1)).FirstOrDefault();
                    //28:2:1
                    string[] list = PackSpec.PackageCascade.Split(':');
                    var tempCascade = string.Empty;
                    for (int i = 1; i < list.Length; i++)
                    {
                        // Drops the first cascade entry and integer-divides each of the rest by
                        // details.Count. For example, "10:20:40" with Count 4 becomes "5:10".
                        tempCascade += (Convert.ToInt32(list[i]) / details.Count) + ":";
                    }
                    // Overwrites PackageCascade only on this in-memory PackSpec; the adjusted text
                    // becomes the Relation cascade attribute.
                    PackSpec.PackageCascade = tempCascade.TrimEnd(':');
                }
            }
            var packspecCount = 0;
            //查询任务号下关联的包装数量，修改为分次导入时，最后一次的中间件不会被导出
            packspecCount = GetPackSpecCountByTaskNo(taskNo);
            int maxCount = 0;
            // maxCount is the number of the outermost pack level. A value of 1 marks a
            // single-level pack, which changes drugType, flag and batchNum handling.
            maxCount = (int)PackSpec.LevelCount;
            bool isSingleLevel = (maxCount == 1);
            //定义规则
            string _fileName = ParaSetFormat.ParaValue;
            if (_fileName.Contains("[产品]"))
                _fileName = _fileName.Replace("[产品]", curProduct.ProductName);
            if (_fileName.Contains("[产品编号]"))
                _fileName = _fileName.Replace("[产品编号]", curProduct.ProductNo);
            if (_fileName.Contains("[子类编码]"))
                _fileName = _fileName.Replace("[子类编码]", curProduct.TypeNo);
            if (_fileName.Contains("[批次]"))
                _fileName = _fileName.Replace("[批次]", task.BatchNo);
            if (_fileName.Contains("[任务号]"))
                _fileName = _fileName.Replace("[任务号]", task.TaskNo);
            if (_fileName.Contains("[包装规格]"))
                _fileName = _fileName.Replace("[包装规格]", curProduct.PackageSpec);
            if (_fileName.Contains("[规格]"))
                _fileName = _fileName.Replace("[规格]", curProduct.Spec);
            if (_fileName.Contains("[生产线]"))
                _fileName = _fileName.Replace("[生产线]", LineName);
            // ProductOn.Value is read only when the template holds this placeholder.
            if (_fileName.Contains("[生产日期]"))
                _fileName = _fileName.Replace("[生产日期]", task.ProductOn.Value.ToString("yyyyMMdd"));
            // Strips characters listed below from the filled name, including '_'. '-' and '.' are
            // kept, so "A_B:C" becomes "ABC".
            var safeName = _fileName;
            safeName = safeName.Replace("%", "");
            safeName = safeName.Replace("/", "");
            safeName = safeName.Replace("|", "");
            safeName = safeName.Replace("\\", "");
            safeName = safeName.Replace("!", "");
            safeName = safeName.Replace("~", "");
            safeName = safeName.Replace("@", "");
            safeName = safeName.Replace("#", "");
            safeName = safeName.Replace("$", "");
            safeName = safeName.Replace("%", "");
            safeName = safeName.Replace("^", "");
            safeName = safeName.Replace("&", "");
            safeName = safeName.Replace("*", "");
            safeName = safeName.Replace("<", "");
            safeName = safeName.Replace(">", "");
            safeName = safeName.Replace(":", "");
            safeName = safeName.Replace("+", "");
            safeName = safeName.Replace("_", "");
            if (!Directory.Exists(outputPath))
                Directory.CreateDirectory(outputPath);
            // Base path without an extension; "--0--N.xml" is appended when each file is saved.
            string fileWithoutExtension = Path.Combine(outputPath, safeName);
            //定义一个集合用来装路径所有的xml文件
            List<string> lslist = new List<string>();

            // A single XmlDocument is reused for every split file. Only the main Batch element is
            // emptied between saves, while the Relation attributes stay the same.
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
            xmlDoc.AppendChild(xmldecl);
            XmlElement root = xmlDoc.CreateElement("Document");
            root.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
            root.SetAttribute("xsi:noNamespaceSchemaLocation", "关联关系XML Schema-1.4.xsd");
            root.SetAttribute("License", "");
            xmlDoc.AppendChild(root);
            XmlElement eventsElement = xmlDoc.CreateElement("Events");
            eventsElement.SetAttribute("version", "3.0");
            root.AppendChild(eventsElement);
            XmlElement eventElement = xmlDoc.CreateElement("Event");
            eventElement.SetAttribute("name", "RelationCreate");
            XmlElement relationElement = xmlDoc.CreateElement("Relation");
            relationElement.SetAttribute("productCode", curProduct.ProductNo);
            relationElement.SetAttribute("subTypeNo", curProduct.TypeNo);
            relationElement.SetAttribute("cascade", PackSpec.PackageCascade);

            #region UDI上传时替换包装级联
            // When IsHUAXIUDIUpload parses as true, the cascade attribute is replaced by the
            // converted pack-spec text. A null result falls back to the cascade set above.
            string _IsHUAXIUDIUpload = ConfigHelper.AppSettings("IsHUAXIUDIUpload");
            if (!string.IsNullOrEmpty(_IsHUAXIUDIUpload) && Convert.ToBoolean(_IsHUAXIUDIUpload))
            {
                string _cascadeStr = ConvertPackSpecForJalbeRioUDI(task.PackSpecNo) ?? PackSpec.PackageCascade;
                relationElement.SetAttribute("cascade", _cascadeStr);
            }
            #endregion


            relationElement.SetAttribute("packageSpec", packageSpec);
            relationElement.SetAttribute("comment", string.IsNullOrEmpty(task.Remark) ? "默认备注" : task.Remark);
            // drugType "A" is written only for single-level packs; other packs omit the attribute.
            if (isSingleLevel)
                relationElement.SetAttribute("drugType", "A");
            // With BatchNo "B01" and SubBatchNo "S2", this gives "B01(分装批号S2)"; an empty
            // SubBatchNo gives just "B01".
            var trcBatchNo = string.IsNullOrEmpty(task.SubBatchNo) ? task.BatchNo : string.Format("{0}(分装批号{1})", task.BatchNo, task.SubBatchNo);
            XmlElement batchElement = xmlDoc.CreateElement("Batch");
            batchElement.SetAttribute("batchNo", trcBatchNo);//批次批号
            // A null ProductOn or OverdueDate gives an empty attribute through string.Format.
            batchElement.SetAttribute("madeDate", string.Format("{0:yyyy-MM-dd}", task.ProductOn));
            batchElement.SetAttribute("validateDate", string.Format("{0:yyyy-MM-dd}", task.OverdueDate));
            batchElement.SetAttribute("workshop", task.WorkGroup);//生产车间
            batchElement.SetAttribute("lineName", workline.LineName);//生产线名称
            batchElement.SetAttribute("lineManager", workline.LineNo);//生产线编码
            relationElement.AppendChild(batchElement);
            eventElement.AppendChild(relationElement);
            eventsElement.AppendChild(eventElement);
            // Counts the codes added to the current file since its last split, excluding any
            // skipped top-level pallet codes.
            int count = 0;
            bool isHaoHaiUDI = false;//是否自定义格式文件
            string _CustomizeRelationFormat = ConfigHelper.AppSettings("CustomizeRelationFormat");
            // HaoHaiUDI mode is on only when the CustomizeRelationFormat setting equals the enum
            // member's name exactly.
            if (!string.IsNullOrEmpty(_CustomizeRelationFormat) && _CustomizeRelationFormat == System.Enum.GetName(typeof(RelationFormatEnum), RelationFormatEnum.HaoHaiUDI))
            {
                isHaoHaiUDI = true;
            }
            // The same trackList is also passed to the optional exports in the finally block.
            List<TrackCodeExport> trackList = TrackCodeExportToCITIC(task.TaskNo, "");
            // Starts at 1 and increases with each split; the final save uses the current value, so
            // N split saves produce N+1 files.
            int fileIndex = 1;
            // count1 is never changed, so the count1 > 0 guards below always pass.
            int count1 = 1;
            foreach (var code in trackList)
            {
                try
                {
                    int level = code.Level;
                    if (lastIsPallet > 0)//混合组策略
                    {
                        // Under the pallet strategy, outermost-level codes are left out and do not
                        // advance count.
                        if (level == maxCount)//非最终大包装层实时代码不需要上传
                        {
                            continue;
                        }
                    }
                    count++;
                    // Splitting is on when MoreFiles is "1" or not set at all.
                    if ((ParaSetOneExport != null && ParaSetOneExport.ParaValue == "1") || ParaSetOneExport == null)//分次导出 
                    {
                        // A split happens only for multi-level packs, once count passes
                        // packspecCount, and only on a code at the split level (maxCount - 1 under
                        // the pallet strategy, otherwise maxCount). The file is saved before that
                        // code is appended, so the code opens the next file. After count resets to
                        // 1, it counts this code.
                        if ((level > 0 && count > packspecCount) && level == (lastIsPallet > 0 ? maxCount - 1 : maxCount) && (maxCount > 1))
                        {
                            count = 1;
                            string _Tempfilename = string.Format("{0}--0--{1}.xml", fileWithoutExtension, fileIndex);
                            lslist.Add(_Tempfilename);
                            xmlDoc.Save(_Tempfilename);
                            //remove元素
                            batchElement.RemoveAll();
                            // RemoveAll on the Batch element also removes its attributes, so they
                            // are written again here. TaskNo appears only in files after the first
                            // split.
                            batchElement.SetAttribute("batchNo", trcBatchNo);//批次批号
                            batchElement.SetAttribute("madeDate", string.Format("{0:yyyy-MM-dd}", task.ProductOn));
                            batchElement.SetAttribute("validateDate", string.Format("{0:yyyy-MM-dd}", task.OverdueDate));
                            batchElement.SetAttribute("workshop", task.WorkGroup);//生产车间
                            batchElement.SetAttribute("lineName", workline.LineName);//生产线名称
                            batchElement.SetAttribute("lineManager", workline.LineNo);//生产线编码
                            batchElement.SetAttribute("TaskNo", task.TaskNo);//增加任务号作为备注

                            fileIndex++;
                        }
                    }
                    XmlElement codeElement = xmlDoc.CreateElement("Code");
                    codeElement.SetAttribute("curCode", code.JCode);
                    if (isHaoHaiUDI)
                    {
                        codeElement.SetAttribute("traceCode", "");
                        codeElement.SetAttribute("RFIDcode", "");
                        // Only level-1 codes with an AppendCode fill these attributes. "T1|R9"
                        // gives traceCode "T1" and RFIDcode "R9", while "T1" alone leaves RFIDcode
                        // empty.
                        if (!(string.IsNullOrEmpty(code.AppendCode)) && code.Level == 1)
                        {
                            string[] arrayCode = code.AppendCode.Split('|');
                            codeElement.SetAttribute("traceCode", arrayCode[0]);
                            codeElement.SetAttribute("RFIDcode", arrayCode.Length > 1 ? arrayCode[1] : "");
                        }
                    }
                    codeElement.SetAttribute("packLayer", level.ToString());
                    // Because top-level codes were skipped above, this mainly drops parentCode for
                    // level maxCount - 1 under the pallet strategy.
                    bool flagWithParent = (lastIsPallet > 0 && (level == maxCount || level == maxCount - 1));//混合组策略情况下最后一级产品统一与二级产品关联
                    if (!flagWithParent)
                    {
                        string parentCode = code.ParentJCode;
                        if (!string.IsNullOrEmpty(parentCode))
                            codeElement.SetAttribute("parentCode", parentCode);
                    }
                    codeElement.SetAttribute("flag", code.PackFlag.ToString());
                    if (count1 > 0)
                    {
                        // batchNum is written only when BatchNum1 is positive.
                        int batchNum = code.BatchNum1;
                        if (batchNum > 0)
                            codeElement.SetAttribute("batchNum", batchNum.ToString());
                    }
                    batchElement.AppendChild(codeElement);

                }
                catch (Exception e)
                {
                    // Any error while building a code ends the export with 0. Files already saved
                    // keep their "--0--" names, and files stays "".
                    msg = e.Message;
                    return 0;
                }
            }
            // Mixed-product codes go into a second Batch element beside the main one, after all
            // splits, so they appear only in the last file.
            List<TRC_TrackCode> mixedCodes = TrackCode_Export_Mixed(TaskNo);

            if (mixedCodes != null && mixedCodes.Count > 0)
            {
                //组装混合产品数据
                List<TRC_WorkTask> mixedTasks = GetWorkTask(mixedCodes[0].TaskNo1, "", "");
                // Task data comes from the first mixed code's TaskNo1. If no such task exists, all
                // mixed codes are left out.
                if (mixedTasks.Count > 0)
                {
                    TRC_WorkTask mixedTask = mixedTasks[0];
                    XmlElement mixedBatchElement = xmlDoc.CreateElement("Batch");
                    var mixedBatchNo = string.IsNullOrEmpty(mixedTask.SubBatchNo) ? mixedTask.BatchNo : string.Format("{0}(分装批号{1})", mixedTask.BatchNo, mixedTask.SubBatchNo);
                    mixedBatchElement.SetAttribute("batchNo", mixedBatchNo);//批次批号
                    mixedBatchElement.SetAttribute("madeDate", string.Format("{0:yyyy-MM-dd}", mixedTask.ProductOn));
                    // Unlike the main batch, a null OverdueDate here goes through
                    // Convert.ToDateTime and becomes DateTime.MinValue, which formats as
                    // "0001-01-01".
                    mixedBatchElement.SetAttribute("validateDate", string.Format("{0:yyyy-MM-dd}", Convert.ToDateTime(mixedTask.OverdueDate)));
                    mixedBatchElement.SetAttribute("workshop", mixedTask.WorkGroup);//生产车间
                    mixedBatchElement.SetAttribute("lineName", workline.LineName);//生产线名称
                    mixedBatchElement.SetAttribute("lineManager", workline.LineNo);//生产线编码
                    mixedBatchElement.SetAttribute("TaskNo", mixedTask.TaskNo);//增加任务号作为备注
                    relationElement.AppendChild(mixedBatchElement);
                    foreach (var code in mixedCodes)
                    {
                        int level = code.Level;
                        XmlElement mixedCodeElement = xmlDoc.CreateElement("Code");
                        mixedCodeElement.SetAttribute("curCode", code.JCode);
                        // Unlike the main loop, this applies at every level, and a null AppendCode
                        // gives an empty traceCode and RFIDcode.
                        if (isHaoHaiUDI)
                        {
                            string[] arrayCode = (code.AppendCode ?? "").Split('|');
                            mixedCodeElement.SetAttribute("traceCode", arrayCode[0]);
                            mixedCodeElement.SetAttribute("RFIDcode", arrayCode.Length > 1 ? arrayCode[1] : "");
                        }
                        mixedCodeElement.SetAttribute("packLayer", level.ToString());
                        bool flagWithParent = (lastIsPallet > 0 && (level == maxCount || level == maxCount - 1));//混合组策略情况下最后一级产品统一与二级产品关联
                        if (!flagWithParent)
                        {
                            string parentCode = code.ParentJCode;
                            if (!string.IsNullOrEmpty(parentCode))
                                mixedCodeElement.SetAttribute("parentCode", parentCode);
                        }
                        mixedCodeElement.SetAttribute("flag", code.PackFlag.ToString());
                        // For single-level packs, flag is forced to "1". When BatchNum1 > 0, an
                        // extra Code with the same curCode and batchNum = BatchNum2 is added to
                        // the main Batch. The mixed Code gets batchNum = BatchNum1 only when
                        // BatchNum2 > 0, so BatchNum1 3 and BatchNum2 4 give 4 and 3 respectively.
                        if (isSingleLevel)
                        {
                            mixedCodeElement.SetAttribute("flag", "1");
                            int batchNum1 = 0;
                            int batchNum2 = 0;
                            if (count1 > 0)
                            {
                                batchNum1 = code.BatchNum1;
                                batchNum2 = code.BatchNum2;
                                if (batchNum1 > 0)
                                {

                                    XmlElement secondCodeElement = xmlDoc.CreateElement("Code");
                                    secondCodeElement.SetAttribute("curCode", code.JCode);
                                    secondCodeElement.SetAttribute("packLayer", level.ToString());
                                    secondCodeElement.SetAttribute("flag", code.PackFlag.ToString());
                                    secondCodeElement.SetAttribute("batchNum", batchNum2.ToString());
                                    batchElement.AppendChild(secondCodeElement);
                                }
                                if (batchNum2 > 0)
                                    mixedCodeElement.SetAttribute("batchNum", batchNum1.ToString());

                            }

                        }
                        else
                        {
                            // For multi-level packs, the flag stays the pack flag already set.
                            mixedCodeElement.SetAttribute("flag", code.PackFlag.ToString());
                        }
                        mixedBatchElement.AppendChild(mixedCodeElement);
                    }
                }
            }
            // The last file is always saved here, even when no codes were added, so lslist has at
            // least one entry.
            string _filename = string.Format("{0}--0--{1}.xml", fileWithoutExtension, fileIndex);
            lslist.Add(_filename);
            xmlDoc.Save(_filename);
            string fileNames = "";
            foreach (var item in lslist)
            {
                // Replaces "-0-" with the total file count across the whole path, folder part
                // included. With 3 files, "X--0--1.xml" becomes "X-3-1.xml".
                string _newfilename = item.Replace("-0-", lslist.Count.ToString());
                // An existing file with the target name is deleted first so that File.Move does
                // not fail on it.
                if (File.Exists(_newfilename))
                    File.Delete(_newfilename);
                System.IO.File.Move(item, _newfilename);
                FileInfo fileInfo = new FileInfo(_newfilename);
                // Collects bare file names, without folders, separated by ';'.
                fileNames = fileNames + fileInfo.Name + ";";
            }
            // lslist always has at least the final file, so fileNames is never empty here. This
            // strips only the trailing ';'.
            fileNames = fileNames.Remove(fileNames.Length - 1);
            files = fileNames;


            var database = Database;
            // The status change to "6" and the log entry commit together or not at all. Any error
            // is rolled back and returned.
            var dbtran = database.BeginTrans();
            try
            {
                //修改任务单状态和写任务单日志
                ChangeWorkTaskStute(task.TaskNo, "6", database, dbtran);
                // The log entry uses the same transaction as the status change to "6", so both are
                // committed together.
                taskLog.AddWorkTaskLog(task.TaskNo, lang.TRC_WorkTaskForSqlBll_状态, lang.TRC_WorkTaskForSqlBll_导出任务, dbtran, "");
                database.Commit();
            }
            catch (Exception ex)
            {
                // Only the database work is undone. The exported files stay renamed on disk, files
                // is already filled, and the method still returns 0.
                database.Rollback();
                msg = ex.Message;
                return 0;
            }
            finally
            {
               
                // These exports run in finally, so they run whether or not the status update
                // succeeded. Their messages and file lists are discarded.
                string _IsRalationFileToWMS = ConfigHelper.AppSettings("IsRalationFileToWMS");
                if (!string.IsNullOrEmpty(_IsRalationFileToWMS) && Boolean.Parse(_IsRalationFileToWMS))
                {
                    //生成二级文件
                    string exportAllMsg = "";
                    string exportAllFiles = "";
                    // The extra export reuses trackList from above and runs only when
                    // IsRalationFileToWMS parses as true.
                    ExportALL(TaskNo, outputPath, LineName, trackList, out exportAllMsg, out exportAllFiles);
                }
                //按项目配置生成条码文件
                string _CurrentItem = ConfigHelper.AppSettings("CurrentItem");
                // This export runs only when the CurrentItem setting matches "SOLTERA" exactly,
                // case included.
                if (_CurrentItem == "SOLTERA")
                {
                    string _msg = "";
                    string _file = "";
                    ExportALLForSOLTERA(TaskNo, outputPath, LineName, trackList, out _msg, out _file);
                }


            }
            // This is reached only after a successful commit and the finally block; the message is
            // built from the task number.
            msg = string.Format(lang.TRC_WorkTaskForSqlBll_任务导出成功, taskNo);
            return 1;
        }


        #region  转换国标代码中转箱数据关系关系
        /// <summary>
        /// 转换国标代码中转箱数据关系关系
        /// </summary>
        /// <param name="export"></param>
        /// <param name="resps"></param>
        /// <returns></returns>
        public List<TrackCodeExport> BulidTreeByRecursive(TrackCodeExport export, List<TrackCodeExport> resps)
        {
            // Walks export.Children depth-first. Each level-1 node is copied and added to resps in
            // visit order, and any other level is searched further down. The copies share the
            // original Children list. The same resps list is returned, so callers can pass in a
            // list that already holds entries.
            var _tmpNodes = export.Children;

            for (int i = 0; i < _tmpNodes.Count; i++)
            {

                TrackCodeExport node = new TrackCodeExport();
                node.JCode = _tmpNodes[i].JCode;
                node.ParentJCode = _tmpNodes[i].ParentJCode;
                node.Level = _tmpNodes[i].Level;
                node.Children =_tmpNodes[i].Children;
                if (node.Level==1)
                {
                    resps.Add(node);
                }
                else
                {
                    BulidTreeByRecursive( node,   resps);
                }
            }
            return resps;
        }
        #endregion

        #region  转换国标代码中转箱数据关系关系
        /// <summary>
        /// 转换国标代码中转箱数据关系关系
        /// </summary>
        /// <param name="treeNodes"></param>
        /// <param name="resps"></param>
        /// <param name="pID"></param>
        /// <returns></returns>
        public List<TrackCodeExport> BulidTreeByRecursive(List<TrackCodeExport> treeNodes, List<TrackCodeExport> resps, string pID)
        {
            // Finds the nodes whose ParentJCode equals pID and recurses with each non-level-1
            // node's JCode, collecting level-1 nodes into resps. For pallet P → box B (level 2) →
            // items I1 and I2 (level 1), passing "P" yields I1 and I2. The copies carry no
            // Children.
            var _tmpNodes = treeNodes.Where(c => c.ParentJCode == pID).ToList();
            for (int i = 0; i < _tmpNodes.Count; i++)
            {

                TrackCodeExport node = new TrackCodeExport();
                node.JCode = _tmpNodes[i].JCode;
                node.ParentJCode = _tmpNodes[i].ParentJCode;
                node.Level = _tmpNodes[i].Level;
                if (node.Level == 1)
                {
                    resps.Add(node);
                }
                else
                {
                    BulidTreeByRecursive(treeNodes, resps, node.JCode);
                }
            }
            return resps;
        }
        #endregion
    }
}
