/*
 * Both methods export a production task's packaging code hierarchy from the caller's list into one
 * or more XML relation files, then mark the task exported. Each first loads the task, its single
 * product, its packaging spec, its line and the file name template, and returns 0 with a message
 * at the first missing piece. It then builds the document header and appends one Code element per
 * row of exportListBak. When MoreFiles allows, it saves and clears the rows once a row threshold
 * is passed, and after the loop it adds a Batch for codes of a mixed task. Finally it saves the
 * last part, renames every part to include the total part count, and returns the names joined by
 * semicolons before changing the task status in a transaction. ExportALL nests rows in a Batch
 * with curCode/parentCode attributes, while ExportALLForSOLTERA writes JCode/ParentJCode/BoxNo
 * rows directly under Relation and uses a date-stamped file name.
 */
using Mirara.DataAccess;
using Mirara.Entity;
using Mirara.Repository;
using Mirara.ServerforDN.E9_TrcModule;
using Mirara.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml;

namespace Mirara.Business
{
    public partial class TRC_WorkTaskForSqlBll : RepositoryFactory<TRC_WorkTask>
    {
        /// <summary>
        /// 导出任务
        /// </summary>
        /// <param name="TaskNo">任务编号</param>
        /// <param name="outputPath">导出路径</param>
        /// <param name="exportListBak">数据集合</param>
        /// <returns></returns>
        public int ExportALL(string TaskNo, string outputPath, string LineName, List<TrackCodeExport> exportListBak, out string msg, out string files)
        {
            // The method returns 1 on success and 0 on failure with msg set; files starts empty
            // and is filled only after every part is saved and renamed, so it stays empty on each
            // early return.
            TRC_WorkTask taskinfo = new TRC_WorkTask();
            files = "";
            msg = "";
            // Only the first task row is used; an empty result ends the export before any file or
            // folder is touched.
            List<Trc_WorkTaskLie> taskinfolist = this.GetWorkTask("", TaskNo);
            if (taskinfolist.Count > 0)
            {
                taskinfo = taskinfolist[0];
            }
            else
            {
                msg = "该任务【" + TaskNo + "】信息不完善,不能导出关联关系,请仔细检查任务关联信息是否丢失";
                return 0;
            }

            int lastIsPallet = 0;
            string TaskNumber = taskinfo.TaskNo;
            string _packageSpec = "";

            // A blank WorkGroup is replaced only on the in-memory task, so the Batch workshop
            // attribute always has a value; the status update at the end goes by TaskNo and does
            // not write this back.
            if (string.IsNullOrEmpty(taskinfo.WorkGroup))
                taskinfo.WorkGroup = "默认生产车间";

            List<TRC_Product> productList = trcProduct.GetProductToTypeNo(taskinfo.TypeNo);
            TRC_Product product = new TRC_Product();

            // Exactly one product must match the task's TypeNo; zero or several matches both end
            // with the same "product does not exist" message.
            if (productList.Count == 1)
                product = productList[0];
            else
            {
                msg = "任务【" + taskinfo.TaskNo + "】对应的产品不存在";
                return 0;
            }

            // Only the first packaging spec for the task's PackSpecNo is used; it supplies
            // LevelCount, LastIsPallet and PackageCascade below.
            TRC_PackSpec packspecentity = this.trcpackspec.GetPackSpecList(taskinfo.PackSpecNo).FirstOrDefault();
            if (packspecentity == null)
            {
                msg = "该任务【" + taskinfo.TaskNo + "】下的包装不存在，不能导出关联关系";
                return 0;
            }
            List<TRC_WorkLine> worklineListTemp = this.trcworkline.GetWorkLineToTask(TaskNumber);
            TRC_WorkLine workline = new TRC_WorkLine();
            // The first line linked to the task supplies LineNo and LineName for every Batch
            // element, including the one for the mixed task.
            if (worklineListTemp.Count == 0)
            {
                msg = "该任务【" + taskinfo.TaskNo + "】下的生产线不存在，不能导出关联关系";
                return 0;
            }
            else
            {
                workline = trcworkline.GetWorkLineToTask(TaskNumber)[0];
            }
            // The FormatFileName value is the name template filled in below; without it there is
            // no name to build, so the export stops.
            TRC_ParaSet ParaSetTemp = trcparaset.GetParaSetInfo("", "FormatFileName");
            if (ParaSetTemp == null)
            {
                msg = "请设置导出文件格式";
                return 0;
            }
            // MoreFiles may be absent; a null result or the value "1" turns on splitting in the
            // loop, and any other value keeps every row in one file.
            TRC_ParaSet ParaSetMoreFile = trcparaset.GetParaSetInfo("", "MoreFiles");
            // _packageSpec is still empty here, so this block always runs: the spec comes from the
            // product and LastIsPallet is read with null counted as 0. A positive lastIsPallet
            // makes top-level codes use their AppendCode.
            if (string.IsNullOrEmpty(_packageSpec))
            {
                _packageSpec = product.PackageSpec;
                lastIsPallet = packspecentity.LastIsPallet == null ? 0 : packspecentity.LastIsPallet.Value;
            }
            int MaxRowNumber = 0;//默认值
            // MaxRowNumber only offsets the split threshold: a part can be closed once more than
            // MaxRowNumber + 600000 rows have been added since the last split.
            MaxRowNumber = GetPackSpecCountByTaskNo(TaskNumber);


            int layerCount = 0;
            // LevelCount must be set, because reading Value of a null nullable throws
            // InvalidOperationException and no try block covers this line.
            layerCount = packspecentity.LevelCount.Value;

            // layerCount is the number of the outermost packaging level; rows at that level are
            // the top packs, and a count of 1 means unit codes only.
            bool isSingleCode = layerCount == 1;

            //获取文件名
            string temp = ParaSetTemp.ParaValue;
            // Each placeholder is replaced by its field, e.g. "[产品编号]-[批次]" with ProductNo "P01"
            // and BatchNo "B7" gives "P01-B7". "[规格]" is not a substring of "[包装规格]", so the two
            // do not clash. [生产日期] needs ProductOn to have a value.
            if (temp.Contains("[产品]"))
                temp = temp.Replace("[产品]", product.ProductName);
            if (temp.Contains("[产品编号]"))
                temp = temp.Replace("[产品编号]", product.ProductNo);
            if (temp.Contains("[子类编码]"))
                temp = temp.Replace("[子类编码]", product.TypeNo);
            if (temp.Contains("[批次]"))
                temp = temp.Replace("[批次]", taskinfo.BatchNo);
            if (temp.Contains("[任务号]"))
                temp = temp.Replace("[任务号]", taskinfo.TaskNo);
            if (temp.Contains("[包装规格]"))
                temp = temp.Replace("[包装规格]", product.PackageSpec);
            if (temp.Contains("[规格]"))
                temp = temp.Replace("[规格]", product.Spec);
            if (temp.Contains("[生产线]"))
                temp = temp.Replace("[生产线]", LineName);
            if (temp.Contains("[生产日期]"))
                temp = temp.Replace("[生产日期]", taskinfo.ProductOn.Value.ToString("yyyyMMdd"));

            // Characters in this set are deleted, not replaced, so "P01_B7:2" becomes "P01B72";
            // dropping "$" keeps the template part from adding extra "$" separators to the name
            // built below.
            string safeName = temp;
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
            // The folder is created first because XmlDocument.Save fails when the target directory
            // does not exist.
            if (!Directory.Exists(outputPath))
                Directory.CreateDirectory(outputPath);

            // filepath_xml is a prefix without an extension; each saved part appends "--0--", its
            // sequence number and ".xml", and "-0-" is later replaced with the total part count.
            string filepath_xml = Path.Combine(outputPath, "WMS$" + taskinfo.TaskNo + "$" + taskinfo.BatchNo + "$" + safeName); //"WMS$T23109884$687683$0012$0248$1596007071"

            List<string> listfiles = new List<string>();
            //创建文档对象
            XmlDocument document = new XmlDocument();
            //添加并保存xml声明
            XmlDeclaration dec = document.CreateXmlDeclaration("1.0", "UTF-8", "yes");
            //把生成xml声明追加到xml文档
            document.AppendChild(dec);
            //创建根节点
            XmlElement documentNode = document.CreateElement("Document");
            // The root carries the schema reference attributes, and License is written as an empty
            // attribute.
            documentNode.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
            documentNode.SetAttribute("xsi:noNamespaceSchemaLocation", "关联关系XML Schema-1.4.xsd");
            documentNode.SetAttribute("License", "");

            document.AppendChild(documentNode);

            XmlElement events = document.CreateElement("Events");
            events.SetAttribute("version", "3.0");
            documentNode.AppendChild(events);

            // One Event holds one Relation, which carries the task-level attributes and the Batch
            // elements that hold the Code rows.
            XmlElement elem = document.CreateElement("Event");

            elem.SetAttribute("name", "RelationCreate");
            XmlElement RelationNode = document.CreateElement("Relation");

            // The factory name is found through the task's line and that line's company, in the
            // database named by the DB_BaseName setting; no row gives null, and the default text
            // is written instead.
            object LocalFactoryArea = base.Database.FindMaxBySql("select top 1 FullName from " + ConfigHelper.AppSettings("DB_BaseName") + ".dbo.Base_Company where CompanyId=(select CompanyId from TRC_WorkLine where [LineNo]=(select [LineNo] from TRC_WorkTask_Line where TaskNo=@TaskNo))", new DbParameter[] { new SqlParameter("@TaskNo", TaskNumber ?? "") });

            // Prefixing "" turns a null SAPProductCode into an empty string, so the parameter
            // always has a value; an unmatched ID leaves erpProductCode null and the attribute
            // reads 未关联.
            object erpProductCode = this.Database.FindMaxBySql("SELECT TOP 1 ProductNo from TRC_Materiel_SAP where [ID] =@ID", new DbParameter[] { new SqlParameter("@ID", "" + taskinfo.SAPProductCode) });
            RelationNode.SetAttribute("FactoryArea", LocalFactoryArea == null ? "默认工厂" : LocalFactoryArea.ToString());
            RelationNode.SetAttribute("productCode", product.ProductNo);
            RelationNode.SetAttribute("productName", product.ProductName);
            RelationNode.SetAttribute("SAPProductCode", erpProductCode == null ? "未关联" : erpProductCode.ToString());
            RelationNode.SetAttribute("ProductOdd", taskinfo.ProductOdd);
            RelationNode.SetAttribute("taskNo", TaskNumber);
            RelationNode.SetAttribute("batchNo", taskinfo.BatchNo);
            // Quant is the task's FinishCount, not the number of rows in exportListBak.
            RelationNode.SetAttribute("Quant", taskinfo.FinishCount.ToString());
            RelationNode.SetAttribute("subTypeNo", product.TypeNo);
            RelationNode.SetAttribute("LineNo", workline.LineNo);
            RelationNode.SetAttribute("cascade", packspecentity.PackageCascade);
            RelationNode.SetAttribute("packageSpec", _packageSpec);
            RelationNode.SetAttribute("comment", string.IsNullOrEmpty(taskinfo.Remark) ? "默认备注" : taskinfo.Remark);            
            

            if (isSingleCode) //无中包强制指定virtual规格
                RelationNode.SetAttribute("drugType", "A");           

            // With a sub-batch the label joins both values, e.g. BatchNo "B7" and SubBatchNo "S2"
            // give "B7(分装批号S2)"; without one it is the plain BatchNo. The same label is written
            // again after every split.
            string batchNo = string.IsNullOrEmpty(taskinfo.SubBatchNo) ? taskinfo.BatchNo : string.Format("{0}(分装批号{1})",taskinfo.BatchNo, taskinfo.SubBatchNo);
            XmlElement batchNode = document.CreateElement("Batch");
            batchNode.SetAttribute("batchNo", batchNo);
            batchNode.SetAttribute("madeDate", string.Format("{0:yyyy-MM-dd}", taskinfo.ProductOn));
            batchNode.SetAttribute("validateDate", string.Format("{0:yyyy-MM-dd}", taskinfo.OverdueDate));
            batchNode.SetAttribute("workshop", taskinfo.WorkGroup);
            batchNode.SetAttribute("lineName", workline.LineName);
            batchNode.SetAttribute("lineManager", workline.LineNo);
            // batchNode parents every Code row from the loop and stays attached to Relation across
            // splits, so clearing it is enough to start the next part.
            RelationNode.AppendChild(batchNode);
            elem.AppendChild(RelationNode);
            events.AppendChild(elem);

            //追加相关标签并保存xml
            int pageindex = 0;
            // FileIndex numbers parts from 1 and advances only after a split save, so the final
            // save after the loop takes the next number; pageindex counts rows added since the
            // last split.
            int FileIndex = 1;
            int circleNum = 1;
            // Rows are written in the caller's order; nothing here sorts them or groups children
            // under parents.
            foreach (TrackCodeExport exportDto in exportListBak)
            {
                // Any exception while building a row returns 0 with its message; parts already
                // saved by a split stay on disk under their "--0--" names and are not listed in
                // files.
                try
                {
                    int _level = exportDto.Level;
                    pageindex++;
                    if (ParaSetMoreFile == null || ParaSetMoreFile.ParaValue == "1")
                    {
                        // The check runs before the current row is added, so the saved part holds
                        // the earlier rows and this top-level row opens the next one. With
                        // MaxRowNumber 10, the first top-level row reached at pageindex 600011 or
                        // later triggers it; single-level packaging never splits.
                        if (_level > 0 && pageindex > MaxRowNumber + 600000 && _level == layerCount && layerCount > 1)
                        {
                            // pageindex restarts at 1 because the current row already counts
                            // toward the new part.
                            pageindex = 1;
                            string _path = filepath_xml + "--0--" + FileIndex + ".xml";
                            listfiles.Add(_path);
                            // The whole document is saved, Relation attributes included, so each
                            // part carries the task header.
                            document.Save(_path);
                            //删除之前所有节点
                            batchNode.RemoveAll();
                            batchNode.SetAttribute("batchNo", batchNo);
                            batchNode.SetAttribute("madeDate", string.Format("{0:yyyy-MM-dd}", taskinfo.ProductOn));
                            batchNode.SetAttribute("validateDate", string.Format("{0:yyyy-MM-dd}", taskinfo.OverdueDate));
                            batchNode.SetAttribute("workshop", taskinfo.WorkGroup);
                            batchNode.SetAttribute("lineName", workline.LineName);
                            batchNode.SetAttribute("lineManager", workline.LineNo);
                            batchNode.SetAttribute("TaskNo", taskinfo.TaskNo);
                            FileIndex++;
                        }
                    }                  

                    XmlElement code = document.CreateElement("Code");
                    // With a positive lastIsPallet the top-level row is identified by AppendCode
                    // instead of JCode; the parentCode branch below follows the same switch so the
                    // links still match.
                    if (lastIsPallet > 0)
                    {
                        if(_level == layerCount)
                            code.SetAttribute("curCode", exportDto.AppendCode);
                        else
                            code.SetAttribute("curCode", exportDto.JCode);
                    }
                    else
                    {
                        code.SetAttribute("curCode", exportDto.JCode);
                    }

                    List<TrackCodeExport> childCodeList = new List<TrackCodeExport>();
                    // Only levels above 1 have children; such a row's Quant is the count of
                    // entries BulidTreeByRecursive returns for it, and a level-1 row always has
                    // Quant 1.
                    if (_level > 1)
                    {
                        childCodeList = this.BulidTreeByRecursive(exportDto, new List<TrackCodeExport>());
                    }
                    code.SetAttribute("Quant", _level == 1 ? "1" : childCodeList.Count.ToString());
                    code.SetAttribute("packLayer", _level.ToString());
                    string ParentJcode = exportDto.ParentJCode;
                    // Rows without ParentJCode get no parentCode attribute, which is how top-level
                    // rows appear.
                    if (!string.IsNullOrEmpty(ParentJcode))
                    {
                        if (lastIsPallet > 0)
                        {
                            // A row one level below the top points to a parent whose curCode was
                            // written as AppendCode, so the parent is found in exportListBak by
                            // JCode and its AppendCode is used. A parent absent from the list
                            // leaves topExport null, and the resulting exception is caught below
                            // and returns 0.
                            if (_level == layerCount - 1)
                            {
                                TrackCodeExport topExport = exportListBak.Where(x => x.JCode == ParentJcode).FirstOrDefault();
                                code.SetAttribute("parentCode", topExport.AppendCode);
                            }
                            else
                            {
                                code.SetAttribute("parentCode", ParentJcode);
                            }
                        }
                        else
                        {
                            code.SetAttribute("parentCode", ParentJcode);
                        }

                    }
                    code.SetAttribute("flag", exportDto.PackFlag.ToString());


                    // batchNum is written only when BatchNum1 is positive; zero or a negative
                    // value leaves the attribute off.
                    if (circleNum > 0)
                    {
                        int _batchNum = exportDto.BatchNum1;
                        if (_batchNum > 0)
                            code.SetAttribute("batchNum", _batchNum.ToString());
                    }
                    batchNode.AppendChild(code);
                }
                catch (Exception ex)
                {
                    msg = ex.Message;
                    return 0;
                }
            }

            pageindex = 0;

            // Mixed-task codes are added after the loop, so they land only in the last part, under
            // their own Batch beside the main one.
            List<TRC_TrackCode> mixedCodes = this.TrackCode_Export_Mixed(TaskNo);
            circleNum = 1;
            if (mixedCodes != null && mixedCodes.Count > 0)
            {
                // The mixed Batch takes batch, dates, workshop and TaskNo from the task of the
                // first mixed code, while its line attributes come from this task's line; if that
                // task is not found, the mixed codes are left out.
                List<TRC_WorkTask> mixedTasks = this.GetWorkTask(mixedCodes[0].TaskNo1, "", "");
                if (mixedTasks.Count > 0)
                {
                    TRC_WorkTask mixedTask = mixedTasks[0];
                    XmlElement taskNode = document.CreateElement("Batch");
                    string subBatchNo = string.IsNullOrEmpty(mixedTask.SubBatchNo) ? mixedTask.BatchNo : string.Format("{0}(分装批号{1})",mixedTask.BatchNo, mixedTask.SubBatchNo);
                    taskNode.SetAttribute("batchNo", subBatchNo);
                    taskNode.SetAttribute("madeDate", string.Format("{0:yyyy-MM-dd}", mixedTask.ProductOn));
                    taskNode.SetAttribute("validateDate", string.Format("{0:yyyy-MM-dd}", Convert.ToDateTime(mixedTask.OverdueDate)));
                    taskNode.SetAttribute("workshop", mixedTask.WorkGroup);
                    taskNode.SetAttribute("lineName", workline.LineName);
                    taskNode.SetAttribute("lineManager", workline.LineNo);
                    taskNode.SetAttribute("TaskNo", mixedTask.TaskNo);
                    RelationNode.AppendChild(taskNode);
                    foreach (TRC_TrackCode item in mixedCodes)
                    {
                        int _level = item.Level;
                        XmlElement codeElement = document.CreateElement("Code");
                        codeElement.SetAttribute("curCode", item.JCode);
                        codeElement.SetAttribute("packLayer", _level.ToString());
                        string ParentJcode = item.ParentJCode;
                        if (!string.IsNullOrEmpty(ParentJcode))
                            codeElement.SetAttribute("parentCode", ParentJcode);
                        codeElement.SetAttribute("flag", item.PackFlag.ToString());
                        // For single-level packaging each mixed code gets flag "1" in place of its
                        // PackFlag.
                        if (isSingleCode)
                        {
                            codeElement.SetAttribute("flag", "1");
                            if (circleNum > 0)
                            {
                                int batchNum1 = 0;
                                int batchNum2 = 0;
                                batchNum1 = item.BatchNum1;
                                batchNum2 = item.BatchNum2;
                                // A positive BatchNum1 adds a second Code for the same JCode to
                                // the main Batch with batchNum set to BatchNum2, while the mixed
                                // Code gets BatchNum1 only when BatchNum2 is positive. E.g.
                                // BatchNum1 3 and BatchNum2 5 put batchNum 5 in the main Batch and
                                // 3 in the mixed one.
                                if (batchNum1 > 0)
                                {
                                    XmlElement secondCodeElement = document.CreateElement("Code");
                                    secondCodeElement.SetAttribute("curCode", item.JCode);
                                    secondCodeElement.SetAttribute("packLayer", _level.ToString());
                                    secondCodeElement.SetAttribute("flag", item.PackFlag.ToString());
                                    secondCodeElement.SetAttribute("batchNum", batchNum2.ToString());
                                    batchNode.AppendChild(secondCodeElement);
                                }
                                if (batchNum2 > 0)
                                    codeElement.SetAttribute("batchNum", batchNum1.ToString());
                            }
                        }
                        else
                            codeElement.SetAttribute("flag", item.PackFlag.ToString());
                        taskNode.AppendChild(codeElement);
                    }
                }
            }

            // The last part is always saved, so listfiles has at least one entry even when
            // exportListBak is empty.
            string _pathxml = filepath_xml + "--0--" + FileIndex + ".xml";
            listfiles.Add(_pathxml);
            document.Save(_pathxml);

            string fileString = "";

            // Renaming waits until every part is saved, since only then is the total known; with
            // two parts "X--0--1.xml" becomes "X-2-1.xml" and "X--0--2.xml" becomes "X-2-2.xml".
            // An existing file at the target is deleted first because File.Move fails when the
            // destination exists.
            foreach (string item in listfiles)
            {
                string file = item.Replace("-0-", listfiles.Count.ToString());
                if (File.Exists(file))
                    File.Delete(file);
                File.Move(item, file);
                FileInfo file1 = new FileInfo(file);
                fileString += file1.Name + ";";
            }
            // Each name is followed by ";", so dropping the last character leaves a list such as
            // "X-2-1.xml;X-2-2.xml".
            fileString = fileString.Remove(fileString.Length - 1);
            files = fileString;
            IDatabase db = this.Database;
            DbTransaction trans = db.BeginTrans();
            // Status "6" and its log entry are committed together. A failure there is rolled back
            // and its message returned with 0, after the files are written.
            try
            {
                this.ChangeWorkTaskStute(taskinfo.TaskNo, "6", db, trans);
                taskLog.AddWorkTaskLog(taskinfo.TaskNo, Mirara.Resource.Areas.AreaWorkTaskForSql.lang.TRC_WorkTaskForSqlBll_状态, Mirara.Resource.Areas.AreaWorkTaskForSql.lang.TRC_WorkTaskForSqlBll_导出任务, trans, "");
                db.Commit();
            }
            catch (Exception ex)
            {
                db.Rollback();
                msg = ex.Message;
                return 0;
            }
            // The success message is the resource format string filled with the task number.
            msg = string.Format(Mirara.Resource.Areas.AreaWorkTaskForSql.lang.TRC_WorkTaskForSqlBll_任务导出成功, TaskNumber);
            return 1;
        }

        /// <summary>
        /// 导出任务
        /// </summary>
        /// <param name="TaskNo">任务编号</param>
        /// <param name="outputPath">导出路径</param>
        /// <param name="exportListBak">数据集合</param>
        /// <returns></returns>
        public int ExportALLForSOLTERA(string TaskNo, string outputPath, string LineName, List<TrackCodeExport> exportListBak, out string msg, out string files)
        {
            // The checks, lookups and early returns up to the file name match ExportALL; the
            // differences are the file prefix and the layout of the Relation and Code elements.
            TRC_WorkTask taskinfo = new TRC_WorkTask();
            files = "";
            msg = "";
            List<Trc_WorkTaskLie> taskinfolist = this.GetWorkTask("", TaskNo);
            if (taskinfolist.Count > 0)
            {
                taskinfo = taskinfolist[0];
            }
            else
            {
                msg = "该任务【" + TaskNo + "】信息不完善,不能导出关联关系,请仔细检查任务关联信息是否丢失";
                return 0;
            }

            int lastIsPallet = 0;
            string TaskNumber = taskinfo.TaskNo;
            string _packageSpec = "";

            if (string.IsNullOrEmpty(taskinfo.WorkGroup))
                taskinfo.WorkGroup = "默认生产车间";

            List<TRC_Product> productList = trcProduct.GetProductToTypeNo(taskinfo.TypeNo);
            TRC_Product product = new TRC_Product();

            if (productList.Count == 1)
                product = productList[0];
            else
            {
                msg = "任务【" + taskinfo.TaskNo + "】对应的产品不存在";
                return 0;
            }

            // The packaging spec again supplies LevelCount, LastIsPallet and PackageCascade, which
            // drive the code switch and the split rule below.
            TRC_PackSpec packspecentity = this.trcpackspec.GetPackSpecList(taskinfo.PackSpecNo).FirstOrDefault();
            if (packspecentity == null)
            {
                msg = "该任务【" + taskinfo.TaskNo + "】下的包装不存在，不能导出关联关系";
                return 0;
            }
            List<TRC_WorkLine> worklineListTemp = this.trcworkline.GetWorkLineToTask(TaskNumber);
            TRC_WorkLine workline = new TRC_WorkLine();
            if (worklineListTemp.Count == 0)
            {
                msg = "该任务【" + taskinfo.TaskNo + "】下的生产线不存在，不能导出关联关系";
                return 0;
            }
            else
            {
                workline = trcworkline.GetWorkLineToTask(TaskNumber)[0];
            }
            TRC_ParaSet ParaSetTemp = trcparaset.GetParaSetInfo("", "FormatFileName");
            if (ParaSetTemp == null)
            {
                msg = "请设置导出文件格式";
                return 0;
            }
            // As in ExportALL, a missing MoreFiles setting or the value "1" enables splitting.
            TRC_ParaSet ParaSetMoreFile = trcparaset.GetParaSetInfo("", "MoreFiles");
            if (string.IsNullOrEmpty(_packageSpec))
            {
                _packageSpec = product.PackageSpec;
                lastIsPallet = packspecentity.LastIsPallet == null ? 0 : packspecentity.LastIsPallet.Value;
            }
            int MaxRowNumber = 0;//默认值
            // MaxRowNumber is used only in the split threshold, MaxRowNumber + 600000 rows since
            // the last split.
            MaxRowNumber = GetPackSpecCountByTaskNo(TaskNumber);


            int layerCount = 0;
            // LevelCount must be set here too; a null throws before any file is written.
            layerCount = packspecentity.LevelCount.Value;

            bool isSingleCode = layerCount == 1;

            //获取文件名
            string temp = ParaSetTemp.ParaValue;
            if (temp.Contains("[产品]"))
                temp = temp.Replace("[产品]", product.ProductName);
            if (temp.Contains("[产品编号]"))
                temp = temp.Replace("[产品编号]", product.ProductNo);
            if (temp.Contains("[子类编码]"))
                temp = temp.Replace("[子类编码]", product.TypeNo);
            if (temp.Contains("[批次]"))
                temp = temp.Replace("[批次]", taskinfo.BatchNo);
            if (temp.Contains("[任务号]"))
                temp = temp.Replace("[任务号]", taskinfo.TaskNo);
            if (temp.Contains("[包装规格]"))
                temp = temp.Replace("[包装规格]", product.PackageSpec);
            if (temp.Contains("[规格]"))
                temp = temp.Replace("[规格]", product.Spec);
            if (temp.Contains("[生产线]"))
                temp = temp.Replace("[生产线]", LineName);
            if (temp.Contains("[生产日期]"))
                temp = temp.Replace("[生产日期]", taskinfo.ProductOn.Value.ToString("yyyyMMdd"));

            string safeName = temp;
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

            // The prefix is "kfdata_kf", the task number, "_" and today's date as yyyy-MM-dd, so
            // two exports of one task on the same day produce the same names and the rename step
            // deletes the older files.
            string filepath_xml = Path.Combine(outputPath, "kfdata_kf" + taskinfo.TaskNo + "_" + System.DateTime.Now.ToString("yyyy-MM-dd"));

            List<string> listfiles = new List<string>();
            //创建文档对象
            XmlDocument document = new XmlDocument();
            //添加并保存xml声明
            XmlDeclaration dec = document.CreateXmlDeclaration("1.0", "UTF-8", "yes");
            //把生成xml声明追加到xml文档
            document.AppendChild(dec);
            //创建根节点
            XmlElement documentNode = document.CreateElement("Document");
            // Relation sits directly under Document, with no schema attributes and no Events or
            // Event wrapper.
            document.AppendChild(documentNode);

            XmlElement RelationNode = document.CreateElement("Relation");

            object LocalFactoryArea = base.Database.FindMaxBySql("select top 1 FullName from " + ConfigHelper.AppSettings("DB_BaseName") + ".dbo.Base_Company where CompanyId=(select CompanyId from TRC_WorkLine where [LineNo]=(select [LineNo] from TRC_WorkTask_Line where TaskNo=@TaskNo))", new DbParameter[] { new SqlParameter("@TaskNo", TaskNumber ?? "") });

            object erpProductCode = this.Database.FindMaxBySql("SELECT TOP 1 ProductNo from TRC_Materiel_SAP where [ID] =@ID", new DbParameter[] { new SqlParameter("@ID", "" + taskinfo.SAPProductCode) });
            // TaskNo is written with a "KF" prefix, so task "T1" appears as "KFT1"; the counts and
            // dates come straight from the task.
            RelationNode.SetAttribute("TaskNo", "KF" + TaskNumber);
            RelationNode.SetAttribute("TaskCount", taskinfo.TaskCount.ToString());
            RelationNode.SetAttribute("FinishCount", taskinfo.FinishCount.ToString());
            RelationNode.SetAttribute("BatchNo", taskinfo.BatchNo);
            RelationNode.SetAttribute("ProductOn", string.Format("{0:yyyy-MM-dd}", taskinfo.ProductOn));
            RelationNode.SetAttribute("OverdueDate", string.Format("{0:yyyy-MM-dd}", taskinfo.OverdueDate));
            RelationNode.SetAttribute("ProductNo", product.ProductNo.ToString());
            RelationNode.SetAttribute("TypeNo", product.TypeNo);
            RelationNode.SetAttribute("PackageCascade", packspecentity.PackageCascade);
            if (isSingleCode) //无中包强制指定virtual规格
                RelationNode.SetAttribute("drugType", "A");
            string batchNo = string.IsNullOrEmpty(taskinfo.SubBatchNo) ? taskinfo.BatchNo : string.Format("{0}(分装批号{1})", taskinfo.BatchNo, taskinfo.SubBatchNo);
            // batchNode is never attached to the document in this layout; codes go under Relation.
            XmlElement batchNode = document.CreateElement("Batch");
            batchNode.SetAttribute("batchNo", batchNo);
            batchNode.SetAttribute("madeDate", string.Format("{0:yyyy-MM-dd}", taskinfo.ProductOn));
            batchNode.SetAttribute("validateDate", string.Format("{0:yyyy-MM-dd}", taskinfo.OverdueDate));
            batchNode.SetAttribute("workshop", taskinfo.WorkGroup);
            batchNode.SetAttribute("lineName", workline.LineName);
            batchNode.SetAttribute("lineManager", workline.LineNo);

            // Relation is attached before the loop so every split save includes it with its
            // attributes.
            documentNode.AppendChild(RelationNode);
            //追加相关标签并保存xml
            int pageindex = 0;
            int FileIndex = 1;
            int circleNum = 1;
            foreach (TrackCodeExport exportDto in exportListBak)
            {
                try
                {
                    int _level = exportDto.Level;
                    pageindex++;
                    if (ParaSetMoreFile == null || ParaSetMoreFile.ParaValue == "1")
                    {
                        // Splitting follows the same rule as ExportALL. The Code rows sit under
                        // Relation, so they are removed there once a file is saved.
                        if (_level > 0 && pageindex > MaxRowNumber + 600000 && _level == layerCount && layerCount > 1)
                        {
                            pageindex = 1;
                            string _path = filepath_xml + "--0--" + FileIndex + ".xml";
                            listfiles.Add(_path);
                            document.Save(_path);
                            //删除之前所有节点
                            foreach (XmlNode saved in RelationNode.SelectNodes("Code").Cast<XmlNode>().ToList())
                                RelationNode.RemoveChild(saved);
                            batchNode.RemoveAll();
                            batchNode.SetAttribute("batchNo", batchNo);
                            batchNode.SetAttribute("madeDate", string.Format("{0:yyyy-MM-dd}", taskinfo.ProductOn));
                            batchNode.SetAttribute("validateDate", string.Format("{0:yyyy-MM-dd}", taskinfo.OverdueDate));
                            batchNode.SetAttribute("workshop", taskinfo.WorkGroup);
                            batchNode.SetAttribute("lineName", workline.LineName);
                            batchNode.SetAttribute("lineManager", workline.LineNo);
                            batchNode.SetAttribute("TaskNo", taskinfo.TaskNo);
                            // FileIndex advances only after a save, so the part saved after the
                            // loop takes the next number.
                            FileIndex++;
                        }
                    }

                    XmlElement code = document.CreateElement("Code");
                    // As with curCode in ExportALL, a top-level row's JCode attribute holds its
                    // AppendCode when lastIsPallet is positive.
                    if (lastIsPallet > 0)
                    {
                        if (_level == layerCount)
                            code.SetAttribute("JCode", exportDto.AppendCode);
                        else
                            code.SetAttribute("JCode", exportDto.JCode);
                    }
                    else
                    {
                        code.SetAttribute("JCode", exportDto.JCode);
                    }

                    List<TrackCodeExport> childCodeList = new List<TrackCodeExport>();
                    // There is no Quant here; Level alone carries the packaging level.
                    code.SetAttribute("Level", _level.ToString());
                    string ParentJcode = exportDto.ParentJCode;
                    if (!string.IsNullOrEmpty(ParentJcode))
                    {
                        // The parent switch mirrors the JCode one: a row just below the top refers
                        // to its parent's AppendCode, found in exportListBak by JCode.
                        if (lastIsPallet > 0)
                        {
                            if (_level == layerCount - 1)
                            {
                                TrackCodeExport topExport = exportListBak.Where(x => x.JCode == ParentJcode).FirstOrDefault();
                                code.SetAttribute("ParentJCode", topExport.AppendCode);
                            }
                            else
                            {
                                code.SetAttribute("ParentJCode", ParentJcode);
                            }
                        }
                        else
                        {
                            code.SetAttribute("ParentJCode", ParentJcode);
                        }

                    }
                    // BoxNo is copied from the row as given.
                    code.SetAttribute("BoxNo", exportDto.BoxNo);
                    // Each main row goes straight under Relation, which is why the split above
                    // removes Code children of Relation.
                    RelationNode.AppendChild(code);
                }
                catch (Exception ex)
                {
                    // A failing row returns 0 with its message, and parts saved by earlier splits
                    // stay on disk unrenamed.
                    msg = ex.Message;
                    return 0;
                }
            }

            pageindex = 0;

            // Mixed codes keep ExportALL's attribute names curCode, packLayer, parentCode and
            // flag, inside a Batch under Relation, unlike the main rows.
            List<TRC_TrackCode> mixedCodes = this.TrackCode_Export_Mixed(TaskNo);
            circleNum = 1;
            if (mixedCodes != null && mixedCodes.Count > 0)
            {
                List<TRC_WorkTask> mixedTasks = this.GetWorkTask(mixedCodes[0].TaskNo1, "", "");
                if (mixedTasks.Count > 0)
                {
                    TRC_WorkTask mixedTask = mixedTasks[0];
                    XmlElement taskNode = document.CreateElement("Batch");
                    string subBatchNo = string.IsNullOrEmpty(mixedTask.SubBatchNo) ? mixedTask.BatchNo : string.Format("{0}(分装批号{1})", mixedTask.BatchNo, mixedTask.SubBatchNo);
                    taskNode.SetAttribute("batchNo", subBatchNo);
                    taskNode.SetAttribute("madeDate", string.Format("{0:yyyy-MM-dd}", mixedTask.ProductOn));
                    taskNode.SetAttribute("validateDate", string.Format("{0:yyyy-MM-dd}", Convert.ToDateTime(mixedTask.OverdueDate)));
                    taskNode.SetAttribute("workshop", mixedTask.WorkGroup);
                    taskNode.SetAttribute("lineName", workline.LineName);
                    taskNode.SetAttribute("lineManager", workline.LineNo);
                    taskNode.SetAttribute("TaskNo", mixedTask.TaskNo);
                    RelationNode.AppendChild(taskNode);
                    foreach (TRC_TrackCode item in mixedCodes)
                    {
                        int _level = item.Level;
                        XmlElement codeElement = document.CreateElement("Code");
                        codeElement.SetAttribute("curCode", item.JCode);
                        codeElement.SetAttribute("packLayer", _level.ToString());
                        string ParentJcode = item.ParentJCode;
                        if (!string.IsNullOrEmpty(ParentJcode))
                            codeElement.SetAttribute("parentCode", ParentJcode);
                        codeElement.SetAttribute("flag", item.PackFlag.ToString());
                        if (isSingleCode)
                        {
                            codeElement.SetAttribute("flag", "1");
                            if (circleNum > 0)
                            {
                                int batchNum1 = 0;
                                int batchNum2 = 0;
                                batchNum1 = item.BatchNum1;
                                batchNum2 = item.BatchNum2;
                                if (batchNum1 > 0)
                                {
                                    XmlElement secondCodeElement = document.CreateElement("Code");
                                    secondCodeElement.SetAttribute("curCode", item.JCode);
                                    secondCodeElement.SetAttribute("packLayer", _level.ToString());
                                    secondCodeElement.SetAttribute("flag", item.PackFlag.ToString());
                                    secondCodeElement.SetAttribute("batchNum", batchNum2.ToString());
                                    // Here the extra Code for a positive BatchNum1 goes directly
                                    // under Relation.
                                    RelationNode.AppendChild(secondCodeElement);
                                }
                                if (batchNum2 > 0)
                                    codeElement.SetAttribute("batchNum", batchNum1.ToString());
                            }
                        }
                        else
                            codeElement.SetAttribute("flag", item.PackFlag.ToString());
                        taskNode.AppendChild(codeElement);
                    }
                }
            }

            // A single part saved as prefix + "--0--1.xml" ends as prefix + "-1-1.xml" after the
            // rename below.
            string _pathxml = filepath_xml + "--0--" + FileIndex + ".xml";
            listfiles.Add(_pathxml);
            document.Save(_pathxml);

            string fileString = "";

            foreach (string item in listfiles)
            {
                // The total part count replaces "-0-" in every name, as in ExportALL, and an
                // existing target file is deleted before the move.
                string file = item.Replace("-0-", listfiles.Count.ToString());
                if (File.Exists(file))
                    File.Delete(file);
                File.Move(item, file);
                FileInfo file1 = new FileInfo(file);
                fileString += file1.Name + ";";
            }
            // Dropping the final ";" leaves the part names separated by semicolons.
            fileString = fileString.Remove(fileString.Length - 1);
            files = fileString;
            IDatabase db = this.Database;
            DbTransaction trans = db.BeginTrans();
            // As in ExportALL, a rollback here is reported with 0.
            try
            {
                this.ChangeWorkTaskStute(taskinfo.TaskNo, "6", db, trans);
                taskLog.AddWorkTaskLog(taskinfo.TaskNo, Mirara.Resource.Areas.AreaWorkTaskForSql.lang.TRC_WorkTaskForSqlBll_状态, Mirara.Resource.Areas.AreaWorkTaskForSql.lang.TRC_WorkTaskForSqlBll_导出任务, trans, "");
                db.Commit();
            }
            catch (Exception ex)
            {
                db.Rollback();
                msg = ex.Message;
                return 0;
            }
            // Success returns 1 with the formatted message; files already holds the renamed part
            // names.
            msg = string.Format(Mirara.Resource.Areas.AreaWorkTaskForSql.lang.TRC_WorkTaskForSqlBll_任务导出成功, TaskNumber);
            return 1;
        }
    }
}
