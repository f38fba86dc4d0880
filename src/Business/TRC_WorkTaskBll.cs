/*
 * Business logic for work-task rows. It covers paged and filtered reads, deletion, status changes
 * and merging finish counts. It also exports a task's trace codes into one or more XML files,
 * hangs parentless codes under partly filled parent packages, gzips files to Base64, creates or
 * updates tasks from an incoming work order, and does raw reads and inserts keyed by
 * comma-separated task numbers. Most writes go through this.Database inside a DbTransaction from
 * BeginTrans that ends in Commit or Rollback, and ChangeWorkTaskStatus and DeleteTask accept a
 * caller's transaction so several steps can share one. TaskAction dispatches on the target status,
 * may call TrackCode_FillNoRead or BackTaskAction, and then runs usp_WorkTask_Action and logs
 * unless an earlier step threw. TaskFinishCount and InsertNtData hand their open transaction back
 * and leave the commit to the caller.
 */
using E9.OP;
using ZENLENIA.Track.Service;
using Mirara.DataAccess;
using Mirara.Entity;
using Mirara.Repository;
using AreaWorkTaskForSql = Mirara.Resource.Areas.AreaWorkTaskForSql;
using Mirara.ServerforDN.E9_TrcModule;
using Mirara.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

namespace Mirara.Business
{
    /// <summary>
    /// 描 述：查询数据
    /// </summary>
    public class TRC_WorkTaskBll : RepositoryFactory<TRC_WorkTask>
    {
        /// <summary>
        /// Shared log writer used by the status methods, ExportTask and TaskAction; DeleteTask
        /// builds its own TRC_WorkTaskLogBll instead.
        /// </summary>
        private TRC_WorkTaskLogBll taskLog = new TRC_WorkTaskLogBll();

        /// <summary>
        /// 获取工作任务分页列表
        /// </summary>
        /// <param name="BatchNo">批号</param>
        /// <param name="TaskNo">任务号</param>
        /// <param name="Status">状态</param>
        /// <param name="TypeNo">品名</param>
        /// <param name="jqgridparam">分页</param>
        /// <returns>返回分页列表</returns>
        public DataTable GetPageList(string BatchNo, string TaskNo, string Status, string TypeNo, string NoTaskNo, ref JqGridParam jqgridparam)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            #region SQl
            // The base query keeps only rows with FlagDelete=0 and uses inner joins, so a task
            // with no product, pack spec, line link or work line is left out, and a task linked to
            // several lines yields one row per line.
            strSql.Append(@"SELECT  w.id,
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
									w.[status],
									workLine.LineName,
									workLine.[LineNo],
									w.ProductOn,
									w.OverdueDate,
									w.Lb_Product,w.Lb_ProductOn,w.lb_Overdue,w.Remark,
									w.AddOn,
									w.FlagDelete
                            FROM    Trc_WorkTask AS w
                                    inner join Trc_Product pro on w.ProductId = pro.ID
                                    inner join TRC_PackSpec spec on w.PackSpecNo = spec.PackSpecNo
								    inner join TRC_WorkTask_Line taskLine on taskLine.TaskNo = w.taskNo
								    inner join TRC_WorkLine workLine on taskLine.[LineNo] = workLine.[LineNo]
                                    where w.FlagDelete=0");
            // Each filter is added only when its argument is non-empty and is bound as a
            // parameter; an empty argument leaves that column unfiltered.
            if (!string.IsNullOrEmpty(BatchNo))
            {
                strSql.Append(" AND ( w.BatchNo = @BatchNo )");
                parameter.Add(DbFactory.CreateDbParameter("@BatchNo", BatchNo));
            }
            if (!string.IsNullOrEmpty(TaskNo))
            {
                strSql.Append(" AND w.TaskNo = @TaskNo");
                parameter.Add(DbFactory.CreateDbParameter("@TaskNo", TaskNo));
            }

            if (!string.IsNullOrEmpty(Status))
            {
                strSql.Append(" AND w.Status = @Status");
                parameter.Add(DbFactory.CreateDbParameter("@Status", Status));
            }
            if (!string.IsNullOrEmpty(TypeNo))
            {
                strSql.Append(" AND pro.TypeNo = @TypeNo");
                parameter.Add(DbFactory.CreateDbParameter("@TypeNo", TypeNo));
            }
            // NoTaskNo works the other way round: it drops the one task with that number from the
            // result.
            if (!string.IsNullOrEmpty(NoTaskNo))
            {
                strSql.Append(" AND w.TaskNo != @NoTaskNo");
                parameter.Add(DbFactory.CreateDbParameter("@NoTaskNo", NoTaskNo));
            }
            #endregion
            // jqgridparam is passed by ref, so the paged query can change the paging object the
            // caller holds.
            return this.Repository().FindTablePageBySql(strSql.ToString(), parameter.ToArray(), ref jqgridparam);

        }
        /// <summary>
        /// 操作工作任务编辑页面跳转
        /// </summary>
        public void SubmitTaskForm()
        {

        }
        /// <summary>
        /// 根据生产批号以及任务号获取工作任务
        /// </summary>
        /// <param name="BatchNo">生产批号</param>
        /// <param name="TaskNo">任务号</param>
        /// <returns>返回列表</returns>
        public List<Trc_WorkTaskLie> GetWorkTask(string BatchNo, string TaskNo)
        {
            StringBuilder strSql = new StringBuilder();
            List<DbParameter> parameter = new List<DbParameter>();
            #region SQl
            strSql.Append(@"SELECT  w.id,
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
									w.OverdueDate,
									w.Lb_Product,w.Lb_ProductOn,w.lb_Overdue,w.Remark,
									w.AddOn,
									w.FlagDelete
                            FROM    Trc_WorkTask AS w
                                    inner join Trc_Product pro on w.ProductId = pro.ID
                                    inner join TRC_PackSpec spec on w.PackSpecNo = spec.PackSpecNo
								    inner join TRC_WorkTask_Line taskLine on taskLine.TaskNo = w.taskNo
								    inner join TRC_WorkLine workLine on taskLine.[LineNo] = workLine.[LineNo]
                                    where 1=1 ");

            // The filter is TaskNo alone, with no FlagDelete condition, so a flagged task is
            // returned as well, and a task linked to several lines gives several items.
            strSql.Append(" AND w.TaskNo = @TaskNo");
            parameter.Add(DbFactory.CreateDbParameter("@TaskNo", TaskNo));
            #endregion
            return this.Database.FindListBySql<Trc_WorkTaskLie>(strSql.ToString(), parameter.ToArray());
        }
        /// <summary>
        /// 删除任务
        /// </summary>
        /// <param name="TaskNo">任务号</param>
        /// <param name="isOpenTrans">事务，为空时新开事务</param>
        /// <returns>返回值大于0表示成功</returns>
        public int DeleteTask(string TaskNo, DbTransaction isOpenTrans = null)
        {
           IDatabase idatabase = this.Database;
            // When the caller supplies a transaction, both deletes and the log entry join it;
            // otherwise a new one is begun here. Either way, Commit is called at the end of this
            // method.
            if (isOpenTrans == null)
            {
                isOpenTrans = idatabase.BeginTrans();
            }
            TRC_WorkTaskLogBll workTaskLog = new TRC_WorkTaskLogBll();
            try
            {
                StringBuilder strSql = new StringBuilder();
                List<DbParameter> parameter = new List<DbParameter>();
                #region SQl
                // The task row is deleted before its line links. Both deletes run in the same
                // transaction, so a failure in either undoes both.
                strSql.Append(@"delete from Trc_WorkTask where 1=1 ");
                strSql.Append(" AND ( TaskNo = @TaskNo )");
                parameter.Add(DbFactory.CreateDbParameter("@TaskNo", TaskNo));
                this.Repository().ExecuteBySql(strSql, parameter.ToArray(), isOpenTrans);

                strSql = new StringBuilder();
                parameter = new List<DbParameter>();

                strSql.Append(@"delete from TRC_WorkTask_Line where 1=1 ");
                strSql.Append(" AND ( TaskNo = @TaskNo )");
                parameter.Add(DbFactory.CreateDbParameter("@TaskNo", TaskNo));
                this.Repository().ExecuteBySql(strSql, parameter.ToArray(), isOpenTrans);
                #endregion
                // The log entry is written inside the transaction, so it is rolled back together
                // with the deletes.
                workTaskLog.AddWorkTaskLog(TaskNo, AreaWorkTaskForSql.lang.TRC_WorkTaskForSqlBll_删除, AreaWorkTaskForSql.lang.TRC_WorkTaskForSqlBll_删除任务, isOpenTrans);
                // After Commit, the system log records the current user's id followed by the task
                // number.
                idatabase.Commit();
                //代表是XX用户删除任务
                Base_SysLogBll.Instance.WriteLog("", OperationType.delete, "-1", ManageProvider.Provider.Current().UserId + "删除任务" + TaskNo, "");
                return 1;
            }
            catch (Exception)
            {
                // Any failure is rolled back and reported only as 0. The exception does not reach
                // the caller, so MergerJcode's catch never sees a failure from here.
                idatabase.Rollback();
                return 0;
            }
        }
        /// <summary>
        /// 改变任务状态
        /// </summary>
        /// <param name="TaskNo">任务号</param>
        /// <param name="state">任务状态</param>
        /// <returns>返回值大于0表示成功</returns>
        public int ChangeWorkTaskStute(string TaskNo, string state)
        {
            IDatabase idatabase = this.Database;
            #region 操作
            // Looks up the task by TaskNo and sets Status from state via int.Parse, so non-numeric
            // text throws before anything is written. It then logs the raw state string, updates
            // and calls Commit; the update's return value is the result.
            TRC_WorkTask model = this.Database.FindEntity<TRC_WorkTask>("TaskNo", TaskNo);
            model.Status = int.Parse(state);
            //保存审核日志
            taskLog.AddWorkTaskLog(TaskNo, state.ToString(), "");
            int result= idatabase.Update(model);
            #endregion
            idatabase.Commit();
            return result;
        }

        /// <summary>
        /// 改变任务状态
        /// </summary>
        /// <param name="TaskNo">任务号</param>
        /// <param name="state">任务状态</param>
        public void ChangeWorkTaskStatus(string TaskNo, string state, IDatabase  database, DbTransaction isOpenTrans)
        {
            #region 操作
            // The task is read through this.Database but written through the database and
            // transaction passed in. Nothing is committed here, so the caller must Commit or
            // Rollback, as BackTaskAction and ExportTask do.
            TRC_WorkTask model = this.Database.FindEntity<TRC_WorkTask>("TaskNo", TaskNo);
            model.Status = int.Parse(state);
            //保存审核日志
            taskLog.AddWorkTaskLog(TaskNo, state.ToString(), "", isOpenTrans);
            database.Update(model,isOpenTrans);
            #endregion
        }
        /// <summary>
        /// 把这个任务的唛码移动到另一个主任务上去
        /// </summary>
        /// <param name="TaskNo">任务号</param>
        /// <param name="MergerTaskNo">另一个任务号</param>
        public void MergerJcode(string TaskNo, string MergerTaskNo)
        {
            IDatabase idatabase = this.Database;
            // One transaction covers both the finish-count update and the delete of the merged
            // task.
            DbTransaction isOpenTrans = idatabase.BeginTrans();
            try
            {
                #region 把其中一个任务的生产数量合并到另一个任务
                StringBuilder strSql = new StringBuilder();
                List<DbParameter> parameter = new List<DbParameter>();
                #region SQl
                strSql.Append("select * from TRC_WorkTask WHERE FlagDelete=0");
                strSql.Append(" AND TaskNo = @MergerTaskNo");
                parameter.Add(DbFactory.CreateDbParameter("@MergerTaskNo", MergerTaskNo));
                // Index 0 throws if the merged task does not exist or is flagged deleted. The
                // catch then rolls back, nothing changes, and the error goes to the caller.
                List<TRC_WorkTask> modelTaskMerger = this.Database.FindListBySql<TRC_WorkTask>(strSql.ToString(), parameter.ToArray());
                int? MergerFinishCount = modelTaskMerger[0].FinishCount;
                //把合并的数据加到另一个任务去
                TRC_WorkTask model = this.Database.FindEntity<TRC_WorkTask>("TaskNo", TaskNo);
                // FinishCount is nullable: 40 + 25 gives 65, but if either side is null the sum
                // stays null.
                model.FinishCount = model.FinishCount + MergerFinishCount;
                #region 操作
                // The update joins isOpenTrans. The merged task is then deleted with the same
                // transaction, and the Commit inside DeleteTask is the only commit on this path.
                idatabase.Update(model, isOpenTrans);
                #endregion
                #endregion
                //合并后的工作任务删除
                DeleteTask(MergerTaskNo, isOpenTrans);
                #endregion
            }
            catch (Exception)
            {
                // Rolls back and rethrows so the caller sees the failure; failures inside
                // DeleteTask are handled there and do not arrive here.
                idatabase.Rollback();
                throw;
            }

        }
        /// <summary>
        /// 退回任务到录入状态
        /// </summary>
        /// <param name="TaskNo">任务号</param>
        public void BackTaskAction(string TaskNo)
        {
            IDatabase idatabase = this.Database;
            // Opens the transaction handed to ChangeWorkTaskStatus, which writes the status and
            // its log entry but leaves the commit to this method.
            DbTransaction isOpenTrans = idatabase.BeginTrans();
            try
            {
                // Status 3 is the status this method moves a task back to. Errors are rolled back
                // and passed on to the caller.
                ChangeWorkTaskStatus(TaskNo, "3", idatabase, isOpenTrans);
                idatabase.Commit();
            }
            catch (Exception)
            {
                idatabase.Rollback();
                throw;
            }
        }
        /// <summary>
        /// 导出xml更改任务状态
        /// </summary>
        /// <param name="task">任务</param>
        public int ExportTask(TRC_WorkTask task, List<TRC_TrackCode> exportList, TRC_Product product, string cascade,string LineName,string LineNo,out string msg,out string files)
        {
            // The out parameters are set first so every return path leaves them defined; files
            // stays empty when the method returns 0.
            files = "";
            msg = "";
            // level fixes the pack layer at which a new file may start; because it is 3, the level
            // > 1 test further down always holds.
            int level = 3;
            string path = string.Empty;

            // current counts every item written, of any layer. Once it passes maxJcode, the next
            // item whose Level equals level starts a new file.
            int maxJcode = 10;//每个包最多的    
            // The base name joins product name, package spec, spec, batch and task number with
            // '-'. The placeholder replacements below change it only if one of those values itself
            // contains a bracketed token.
            string fileFormat = product.ProductName + "-" + product.PackageSpec + "-" + product.Spec + "-" + task.BatchNo + "-" + task.TaskNo;
            if (fileFormat.Contains("[产品]")) fileFormat = fileFormat.Replace("[产品]", product.ProductName);
            if (fileFormat.Contains("[批次]")) fileFormat = fileFormat.Replace("[批次]", task.BatchNo);
            if (fileFormat.Contains("[任务号]")) fileFormat = fileFormat.Replace("[任务号]", task.TaskNo);
            if (fileFormat.Contains("[包装规格]")) fileFormat = fileFormat.Replace("[包装规格]", product.PackageSpec);
            if (fileFormat.Contains("[规格]")) fileFormat = fileFormat.Replace("[规格]", product.Spec);
            if (fileFormat.Contains("[生产线]")) fileFormat = fileFormat.Replace("[生产线]", task.ChargeBy);

            // Characters such as %, /, \, :, <, >, + and _ are stripped so the name can serve as a
            // file name; for example, 'A/B_1' becomes 'AB1'.
            string file = fileFormat;
            file = file.Replace("%", "");
            file = file.Replace("/", "");
            file = file.Replace("|", "");
            file = file.Replace("\\", "");
            file = file.Replace("!", "");
            file = file.Replace("~", "");
            file = file.Replace("@", "");
            file = file.Replace("#", "");
            file = file.Replace("$", "");
            file = file.Replace("%", "");
            file = file.Replace("^", "");
            file = file.Replace("&", "");
            file = file.Replace("*", "");
            file = file.Replace("<", "");
            file = file.Replace(">", "");
            file = file.Replace(":", "");
            file = file.Replace("+", "");
            file = file.Replace("_", "");
           
            // Files go under exportFile in the application base directory, which is created on
            // first use.
            path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "exportFile\\");
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            string result = Path.Combine(path, file);
            List<string> fileNameList = new List<string>();
            // One XmlDocument is reused for every file: the header elements are built once, and
            // only the Code children of Batch change between saves.
            XmlDocument doc = new XmlDocument();
            XmlDeclaration dec = doc.CreateXmlDeclaration("1.0", "UTF-8", "yes");
            doc.AppendChild(dec);
            XmlElement documentElem = doc.CreateElement("Document");
            documentElem.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
            documentElem.SetAttribute("xsi:noNamespaceSchemaLocation", "关联关系XML Schema-1.4.xsd");
            //追溯系统提入信息
            documentElem.SetAttribute("License", "");
            doc.AppendChild(documentElem);
            XmlElement eventsElem = doc.CreateElement("Events");
            eventsElem.SetAttribute("version", "");
            documentElem.AppendChild(eventsElem);
            XmlElement eventElem = doc.CreateElement("Event");
            eventElem.SetAttribute("name", "RelationCreate");
            #region 公用部分
            XmlElement productElem = doc.CreateElement("Relation");

            productElem.SetAttribute("productCode", product.ProductNo);
            productElem.SetAttribute("subTypeNo", product.TypeNo);
            productElem.SetAttribute("cascade", cascade);
            productElem.SetAttribute("packageSpec", product.PackageSpec);
            // An empty Remark is replaced with a fixed default comment.
            productElem.SetAttribute("comment", string.IsNullOrEmpty(task.Remark)?"默认备注": task.Remark);
            productElem.SetAttribute("drugType", "A"); //这是固定写死的

            // With a SubBatchNo, the batch text combines both numbers in a fixed format; otherwise
            // BatchNo alone is used.
            string batch = string.IsNullOrEmpty(task.SubBatchNo) ? task.BatchNo : string.Format("{0}(分装批号{1})", task.BatchNo, task.SubBatchNo);
            XmlElement batchElem = doc.CreateElement("Batch");
            batchElem.SetAttribute("batchNo", batch);
            batchElem.SetAttribute("madeDate", string.Format("{0:yyyy-MM-dd}", task.ProductOn));//正式版批生产记录中查
            batchElem.SetAttribute("validateDate", string.Format("{0:yyyy-MM-dd}", task.OverdueDate));
            batchElem.SetAttribute("workshop", task.WorkGroup);
            batchElem.SetAttribute("lineName", LineName);
            batchElem.SetAttribute("lineManager", LineNo);
            
            // licence is fixed at 1, so the extra task and product attributes below are always
            // written.
            int licence = 1; //不用打开
            if (licence == 1)
            {

                batchElem.SetAttribute("TaskNo", task.TaskNo);
                productElem.SetAttribute("productName", product.ProductName);
                productElem.SetAttribute("productID", product.ID.ToString());
                productElem.SetAttribute("productNo", product.ProductNo);
                productElem.SetAttribute("TaskCount", task.TaskCount.ToString());
                productElem.SetAttribute("ProductOn", string.Format("{0:yyyy-MM-dd}", task.ProductOn));
                productElem.SetAttribute("OverdueDate", string.Format("{0:yyyy-MM-dd}", task.OverdueDate));
                productElem.SetAttribute("Workline", LineNo);
            }

            productElem.AppendChild(batchElem);
            eventElem.AppendChild(productElem);
            eventsElem.AppendChild(eventElem);

            int divCount = maxJcode;
            #endregion
            int current = 0;
            int fileNumber = 1;
            // batchNumFlag stays 1, so whether batchNum is written depends only on BatchNum1.
            var batchNumFlag = 1;

            foreach (var item in exportList)
            {
                try
                {
                    #region 当前数据
                    var curLevel = item.Level;
                    #endregion
                    current++;
                    #region 换包
                    // Trace with maxJcode 10: items 1 to 10 go to the first file whatever their
                    // layer. If item 11 is a layer-3 code, it triggers a save as
                    // '<name>--0--1.xml'; if not, the split waits for the next layer-3 item.
                    if (curLevel > 0 && current > divCount && curLevel == level)//只是在第3层换包
                    {
                        if (level > 1)//任务规格级别大于1时自动换包
                        {
                            // current restarts at 1 because the item that triggered the split is
                            // the first one written to the new file.
                            current = 1;
                            var tempFile = string.Format("{0}--0--{1}.xml", result, fileNumber);//先是创建出来                            
                            fileNameList.Add(tempFile);
                            doc.Save(tempFile);
                            // RemoveAll clears the Batch element's attributes as well as its Code
                            // children, so the batch attributes must be set again before new codes
                            // are appended.
                            batchElem.RemoveAll();//删除里面所有的
                            //把批次的数据加进去
                            batchElem.SetAttribute("batchNo", batch);
                            batchElem.SetAttribute("madeDate", string.Format("{0:yyyy-MM-dd}", task.ProductOn));
                            batchElem.SetAttribute("validateDate", string.Format("{0:yyyy-MM-dd}", task.OverdueDate));
                            batchElem.SetAttribute("workshop", task.WorkGroup);
                            batchElem.SetAttribute("lineName", LineName);
                            batchElem.SetAttribute("lineManager", LineNo);
                            batchElem.SetAttribute("TaskNo", task.TaskNo);
                            fileNumber++;
                        }
                    }
                    #endregion
                    XmlElement codeElem = doc.CreateElement("Code");
                    #region 创建 Code
                    codeElem.SetAttribute("curCode", item.JCode);
                    codeElem.SetAttribute("packLayer", curLevel.ToString());
                    var parentJCode = item.ParentJCode;
                    // parentCode is written only for codes that have a parent.
                    if (!string.IsNullOrEmpty(parentJCode))
                        codeElem.SetAttribute("parentCode", parentJCode);
                    codeElem.SetAttribute("flag", item.PackFlag.ToString());

                    if (batchNumFlag > 0)
                    {
                        var batchNum = item.BatchNum1;
                        // batchNum is added only when it is positive.
                        if (batchNum > 0)
                            codeElem.SetAttribute("batchNum", batchNum.ToString());
                    }
                    #endregion
                    batchElem.AppendChild(codeElem);
                }
                catch (Exception ex)
                {
                    // A failure on any item stops the export with 0 and the message; files already
                    // saved keep their '--0--' names and the task status is not changed.
                    msg = ex.Message;
                    return 0;
                }
            }
            // The remaining codes are saved as the last file. fileNameList therefore always holds
            // at least this one name, so trimming the final ';' below always has a character to
            // remove.
            string lastXmlFile = string.Format("{0}--0--{1}.xml", result, fileNumber);//先是创建出来
            fileNameList.Add(lastXmlFile);
            doc.Save(lastXmlFile);
            #region 重命名导出文件
            var xmlFileName = "";
            for (int i = 0; i < fileNameList.Count; i++)
            {
                var valuePath = fileNameList[i];
                // Replace swaps '-0-' for the file count, turning '<name>--0--1.xml' into
                // '<name>-3-1.xml' when three files were written. It acts on every '-0-' in the
                // path, including any inside the built name.
                var _valuePath = valuePath.Replace("-0-", fileNameList.Count.ToString());
                // An older file with the target name is deleted first, because File.Move throws
                // when the destination exists.
                if (File.Exists(_valuePath))
                {
                    File.Delete(_valuePath);
                }
                File.Move(valuePath, _valuePath);
                var fileInfo = new FileInfo(_valuePath);
                // files receives only the file names joined by ';', for example
                // 'a-2-1.xml;a-2-2.xml'.
                xmlFileName += fileInfo.Name + ";";
            }
            xmlFileName = xmlFileName.Remove(xmlFileName.Length - 1);
            files = xmlFileName;
            #endregion
            IDatabase idatabase = this.Database;
            // The status change to 6 and its log entry share one transaction. A failure here is
            // rolled back, but the method still returns 1.
            DbTransaction isOpenTrans = idatabase.BeginTrans();
            try
            {
            ChangeWorkTaskStatus(task.TaskNo, "6", idatabase, isOpenTrans);
            //保存审核日志
            taskLog.AddWorkTaskLog(task.TaskNo, AreaWorkTaskForSql.lang.TRC_WorkTaskForSqlBll_状态, AreaWorkTaskForSql.lang.TRC_WorkTaskForSqlBll_导出任务, isOpenTrans);
                idatabase.Commit();
            }
            catch (Exception)
            {
                idatabase.Rollback();
            }
            return 1;
        }

        /// <summary>
        /// 工作任务任务完成数
        /// </summary>
        /// <param name="TaskNo">任务号</param>
        /// <param name="FinishCount">完成数</param>
        /// <param name="isOpenTran">开启的事务</param>
        public void TaskFinishCount(string TaskNo, int FinishCount, out DbTransaction isOpenTran)
        {
            IDatabase idatabase = this.Database;
            // Begins a transaction and hands it out through isOpenTran without committing; the
            // caller must Commit or Rollback it.
            DbTransaction isOpenTrans = idatabase.BeginTrans();
            isOpenTran = isOpenTrans;
            #region change
            TRC_WorkTask model = this.Database.FindEntity<TRC_WorkTask>("TaskNo", TaskNo);
            // Subtracts the given amount: a task at 100 with FinishCount 30 passed in ends at 70,
            // and a null stored count stays null.
            model.FinishCount = model.FinishCount - FinishCount;
            #region 操作
            idatabase.Update(model, isOpenTrans);
            #endregion
            #endregion

        }
        /// <summary>
        /// 根据唛码获取编码类型
        /// </summary>
        /// <param name="Jcode">唛码</param>
        /// <param name="ProductNo">产品编号</param>
        /// <returns>编码类型，找不到时为空</returns>
        public string GetJcodeToTableName(string Jcode, string ProductNo)
        {
            TRC_ProductBll productBll = new TRC_ProductBll();
            List<TRC_Product_RCode> rcodes = productBll.GetProductDetilList(ProductNo);
            string JcodeType = string.Empty;
            foreach (var item in rcodes)
            {
                // Jcode must be at least 10 characters or Substring throws. The test checks
                // whether characters 2 to 9 start with the RCode, and the first match in list
                // order wins; for example, Jcode 'AB12345678' with RCode '1234' returns 'AB1234'.
                if (Jcode.Substring(2, 8).IndexOf(item.RCode) == 0)
                {
                    JcodeType = Jcode.Substring(0, 2) + item.RCode;
                    break;
                }
            }
            // With no match, the initial string.Empty is returned.
            return JcodeType;
        }

        /// <summary>
        /// 属性拷贝
        /// </summary>
        /// <param name="obj1">源对象</param>
        /// <param name="obj2">目标对象</param>
        /// <returns>目标对象</returns>
        public static object PropertyCopy(object obj1, object obj2)
        {
            Type classInfo1 = obj1.GetType();
            Type classInfo2 = obj2.GetType();
            // Every public instance property of obj1 is copied to the property of the same name on
            // obj2, if obj2 has one; a type mismatch or a missing setter makes SetValue throw.
            PropertyInfo[] pr1 = classInfo1.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            if (pr1 != null)
            {
                foreach (var item in pr1)
                {
                    string name = item.Name;
                    PropertyInfo pr2 = classInfo2.GetProperty(name);
                    if (pr2 != null)
                    {
                        object value = item.GetValue(obj1, null);
                        // The literal string "empty" is turned into an empty string before
                        // copying; all other values pass through unchanged.
                        if (value as string == "empty")
                            value = "";
                        pr2.SetValue(obj2, value, null);
                    }
                }
            }
            return obj2;
        }
        /// <summary>
        /// 显示任务数量完成情况
        /// </summary>
        /// <param name="TaskNo">任务号</param>
        public List<TRC_WorkTask> ShowTaskNumberFinishInfo(string TaskNo)
        {
            IDatabase idatabase = this.Database;
            DbTransaction isOpenTrans = idatabase.BeginTrans();
            try
            {
                #region 查询任务完成数量
                StringBuilder strSql = new StringBuilder();
                List<DbParameter> parameter = new List<DbParameter>();
                #region SQl
                // The UNION ALL yields single-value rows read into TaskCount, in this order: the
                // level-1 export count with PackFlag not 1, the counts for PackFlag 2, 3 and 4,
                // PackFlag 4 where taskNo differs from TaskNo1, then E1 and E4 from the task row.
                // If the task row is missing, the last two rows are absent.
                strSql.Append(@" select COUNT(*) TaskCount from TRC_TrackCode_Export
                                  where   TaskNo = @MergerTaskNo and Level=1 and PackFlag!=1
                                  union all
                                  select COUNT(*) TaskCount from TRC_TrackCode_Export
	                              where TaskNo = @MergerTaskNo and Level=1 and PackFlag=2
                                  union all
	                              select COUNT(*) TaskCount from TRC_TrackCode_Export
                                  where  TaskNo = @MergerTaskNo and Level=1 and PackFlag=3
                                  union all
                                  select COUNT(*) TaskCount from TRC_TrackCode_Export
                                  where  TaskNo = @MergerTaskNo and Level=1 and PackFlag=4
                                  union all
                                  select COUNT(*) TaskCount from TRC_TrackCode_Export 
                                  where  TaskNo = @MergerTaskNo and Level=1 and PackFlag=4 and taskNo!=TaskNo1
                                  union all
                                  select E1 TaskCount from trc_worktask
                                  where   TaskNo = @MergerTaskNo
                                  union all
	                              select E4 TaskCount from trc_worktask
                                  where    TaskNo = @MergerTaskNo ");
                parameter.Add(DbFactory.CreateDbParameter("@MergerTaskNo", TaskNo));
                List<TRC_WorkTask> model = this.Database.FindListBySql<TRC_WorkTask>(strSql.ToString(), parameter.ToArray());
                // The transaction only wraps a read, and Commit closes it. On any error the method
                // returns null instead of a list.
                idatabase.Commit();
                return model;
                #endregion
                #endregion
            }
            catch (Exception)
            {
                idatabase.Rollback();
                return null;
            }
        }
        /// <summary>
        /// 任务状态操作
        /// </summary>
        /// <param name="taskNo">任务号</param>
        /// <param name="noCount">数量</param>
        /// <param name="setstatus">要设置的状态</param>
        /// <param name="actor">操作人</param>
        /// <returns>操作结果</returns>
        public E9.Model.CommandResult TaskAction(string taskNo, int noCount, ZENLENIA.Track.Service.TaskStatus setstatus, string actor)
        {
            E9.Model.CommandResult result = new E9.Model.CommandResult();
            try
            {
                #region 按钮操作

                #region 点击 导出 到保存
                // The switch does extra work for only two statuses; the 暂停, 完成 and 已打印 cases add
                // nothing beyond the common steps below.
                switch (setstatus)
                {

                    case ZENLENIA.Track.Service.TaskStatus.暂停:
                        break;

                    case ZENLENIA.Track.Service.TaskStatus.完成:
                        break;

                    case ZENLENIA.Track.Service.TaskStatus.已打印:
                        break;

                    case ZENLENIA.Track.Service.TaskStatus.已导出:
                        //不能操作数据库
                        TrackCode_FillNoRead(taskNo, 1);
                        TrackCode_FillNoRead(taskNo, 1);
                        break;
                    case ZENLENIA.Track.Service.TaskStatus.退回:
                        // BackTaskAction commits status 3 in its own transaction and rethrows on
                        // failure, which skips the procedure call and the log below.
                        BackTaskAction(taskNo);
                        break;
                }
                #endregion
                // After the switch, usp_WorkTask_Action gets the task number, the status as its
                // integer value and the actor. It runs outside any transaction begun in this
                // method.
                List<DbParameter> dbParameter = new List<DbParameter>();
                dbParameter.Add(DbFactory.CreateDbParameter("@TaskNo", taskNo));
                dbParameter.Add(DbFactory.CreateDbParameter("@status", (int)setstatus));
                dbParameter.Add(DbFactory.CreateDbParameter("@user", actor));
                this.Database.ExecuteByProc("usp_WorkTask_Action", dbParameter.ToArray());

                #endregion
                // The status log uses the enum member's name as its text.
                taskLog.AddWorkTaskLog(taskNo, AreaWorkTaskForSql.lang.TRC_WorkTaskForSqlBll_状态, setstatus.ToString());
                result.Result = true;
            }
            catch (Exception ex)
            {
                // Any exception becomes Result false with the exception's message; nothing is
                // rethrown.
                result.Result = false;
                result.Message = ex.Message;
            }
            return result;
        }
        /// <summary>
        /// 对应任务和级别没追溯码填写
        /// </summary>
        /// <param name="taskNo">任务号</param>
        /// <param name="level">级别</param>
        public void TrackCode_FillNoRead(string taskNo, int level)
        {
            // packCount is the Count from the pack spec detail row for this task's pack spec at
            // the given level, or 0 when there is none. level is an int, so formatting it into the
            // SQL yields only digits.
            string strSql = string.Format(
@"  select  Count
  from trc_packspec_Detail p join trc_worktask w on p.PackSpecNo=w.PackSpecNo
where w.TaskNo=@TaskNo and p.Level={0};", level);

            DataTable packCountTable = this.Database.FindTableBySql(strSql, new DbParameter[] { DbFactory.CreateDbParameter("@TaskNo", taskNo) });
            int packCount = packCountTable.Rows.Count > 0 ? packCountTable.Rows[0].ReadInt(0) : 0;

            Dictionary<string, int> partialParents = new Dictionary<string, int>();
            // Each parent with fewer than packCount children at this level is listed with its free
            // slots, cc = packCount - children; packCount 10 and 7 children give cc 3. With
            // packCount 0, the HAVING clause matches nothing and no codes are changed.
            DataTable partialParentTable = this.Database.FindTableBySql(string.Format(
@"  select ParentJCode,{1}- Count(*) as cc
  from trc_trackCode
  where TaskNo=@TaskNo  and  Level={0}  and ParentJCode is not null
  group by ParentJCode
  having count(*)<{1}  ", level, packCount), new DbParameter[] { DbFactory.CreateDbParameter("@TaskNo", taskNo) });//子码数量未满包装规格的父码
            foreach (DataRow row in partialParentTable.Rows)
            {
                // ParentJCode values are unique after GROUP BY, so Add never meets a duplicate
                // key.
                partialParents.Add(row.ReadString("ParentJCode"), row.ReadInt("cc"));
            }


            //所有无父码的唛码清单
            Queue<string> queue = new Queue<string>();
            // Parentless codes at this level are queued in the order the query returns them.
            DataSet dataset = this.Database.FindDataSetBySql(string.Format(
@"  select JCode  from trc_trackCode
  where TaskNo=@TaskNo and  Level={0} and parentJCode is null ", level), new DbParameter[] { DbFactory.CreateDbParameter("@TaskNo", taskNo) });
            foreach (DataRow row in dataset.Tables[0].Rows)
            {
                queue.Enqueue(row.ReadString("JCode"));
            }

            // Each assigned code gets the parent and Fuzzy=1. Every update runs on its own, with
            // no transaction around the loop.
            string sqlFormat = "update trc_trackCode set ParentJCode=@ParentJCode, Fuzzy=1 where JCode in ({0})";
            // Parents are filled in dictionary enumeration order. Example: cc 3 for P1 and cc 5
            // for P2 with 4 queued codes puts 3 under P1 and 1 under P2, then stops when the queue
            // is empty.
            foreach (var pair in partialParents)
            {
                if (queue.Count == 0)
                {
                    break;
                }
                string strJCode = "";
                List<DbParameter> parameter = new List<DbParameter>();
                parameter.Add(DbFactory.CreateDbParameter("@ParentJCode", pair.Key));
                // Parameter names restart at @JCode0 for each parent, since each update has its
                // own parameter list. cc is at least 1 and the queue was checked non-empty, so
                // each update lists at least one code.
                for (int i = 0; i < pair.Value; i++)
                {
                    if (queue.Count == 0)
                    {
                        break;
                    }
                    strJCode += string.Format("@JCode{0},", i);
                    parameter.Add(DbFactory.CreateDbParameter("@JCode" + i, queue.Dequeue()));
                }

                strJCode = strJCode.TrimEnd(',');

                strSql = string.Format(sqlFormat, strJCode);
                this.Database.ExecuteBySql(new StringBuilder(strSql), parameter.ToArray());
            }

        }

        #region 生成压缩的base64
        /// <summary>
        /// GzBase64压缩转换
        /// </summary>
        /// <param name="path">文件路径</param>
        /// <returns>压缩后的base64字符串</returns>
        public string ConvertGzBase(string path)
        {
            string base64 = null;
            // Reads the file into a buffer sized by its length, gzips it with Compress and returns
            // the Base64 text of the compressed bytes. The length is cast to int, so the file must
            // fit in an int-sized array.
            FileStream fs = System.IO.File.OpenRead(path);
            int filelength = 0;
            filelength = (int)fs.Length; //获得文件长度   
            Byte[] image = new Byte[filelength]; //建立一个字节数组   
            fs.Read(image, 0, filelength); //按字节流读取
            fs.Close();
            byte[] gzBase64 = Compress(image);
            base64 = System.Convert.ToBase64String(gzBase64);//将 8 位无符号整数数组的子集转换为它的等效字符串表示形式，该形式的底为 64。   
            return base64;
        }
        /// <summary>
        /// 压缩
        /// </summary>
        /// <param name="bytes">原始数据</param>
        /// <returns>压缩后的数据</returns>
        public byte[] Compress(byte[] bytes)
        {
            using (var ms = new MemoryStream())
            {
                // The GZipStream is closed before ToArray so its remaining data and the gzip
                // footer land in ms; MemoryStream.ToArray still works after the stream is closed.
                var gzip = new System.IO.Compression.GZipStream(ms, CompressionMode.Compress);
                gzip.Write(bytes, 0, bytes.Length);
                gzip.Close();
                return ms.ToArray();
            }
        }
        #endregion


        #region SAP相关
        /// <summary>
        /// Input record for NewSapTask: Processorder_No is the key for finding an existing task,
        /// Material_No selects the product mapping, and Ciquantity becomes TaskCount.
        /// </summary>
        public class SAPTask
        {
            /// <summary>
            /// 工单号
            /// </summary>
            public string Processorder_No { get; set; }
            /// <summary>
            /// 生产日期
            /// </summary>
            public DateTime? Produce_date { get; set; }
            /// <summary>
            /// 保质期至
            /// </summary>
            public string Shelelife { get; set; }
            /// <summary>
            /// SAP产品编码
            /// </summary>
            public string Material_No { get; set; }
            /// <summary>
            /// 批次
            /// </summary>
            public string Gmp_batch { get; set; }
            /// <summary>
            /// 预计产量
            /// </summary>
            public decimal? Ciquantity { get; set; }
            /// <summary>
            /// 生产线
            /// </summary>
            public string Production_Line { get; set; }
        }
        /// <summary>
        /// sap生成任务
        /// </summary>
        /// <param name="sapTask">SAP工单</param>
        /// <returns>处理结果</returns>
        public JsonMessage NewSapTask(TRC_WorkTaskBll.SAPTask sapTask)
        {
            IDatabase idatabase = this.Database;
            // All lookups and writes share one transaction. Every return path commits or rolls it
            // back, and the catch turns any exception into a failed JsonMessage after logging it.
            DbTransaction isOpenTrans = idatabase.BeginTrans();
            try
            {
                #region 判断数据合法性
                if (string.IsNullOrEmpty(sapTask.Processorder_No))
                {
                    throw new Exception("工单号不能为空");
                }

                var sapProduct = this.Database.FindEntity<TRC_Materiel_SAP>("ProductNo", sapTask.Material_No);
                // An empty ProductNo on the returned entity is treated as not found.
                if (string.IsNullOrEmpty(sapProduct.ProductNo))
                {
                    throw new Exception("生产系统中此SAP产品" + sapTask.Material_No + "不存在");
                }
                // The material is mapped to a product through TRC_MaterielProduct, and an empty
                // ProductID string is treated as no mapping.
                var materielProduct = this.Database.FindEntity<TRC_MaterielProduct>("MaterielID", sapProduct.ID);
                if (string.IsNullOrEmpty(materielProduct.ProductID.ToString()))
                {
                    throw new Exception("生产系统中此SAP产品" + sapTask.Material_No + "未关联药监产品");
                }
                var taskProduct = this.Database.FindEntity<TRC_Product>("ID", materielProduct.ProductID);
                TRC_WorkTask workTask = new TRC_WorkTask();
                workTask.ProductId = materielProduct.ProductID.ToString();
                workTask.TypeNo = taskProduct.TypeNo;
                workTask.ProductOn = sapTask.Produce_date;
                workTask.OverdueDate = sapTask.Shelelife;
                workTask.BatchNo = sapTask.Gmp_batch;
                // Convert.ToInt32 rounds to the nearest even integer, so 12.5 gives 12 and 13.5
                // gives 14; a null quantity gives 0.
                workTask.TaskCount = Convert.ToInt32(sapTask.Ciquantity);
                workTask.SAPProductCode = sapProduct.ID.ToString();

                var modType = 1; //0修改  1新增
                string Desc = "工单" + sapTask.Processorder_No + "的任务新增成功";
                // An existing task is found by ProductOdd equal to the order number; a non-empty
                // ProductOdd means this order already has a task.
                var findTask = this.Repository().FindEntity("ProductOdd", sapTask.Processorder_No);
                if (!string.IsNullOrEmpty(findTask.ProductOdd))
                {
                    // A task with Status above 0 is left untouched: the transaction is rolled back
                    // and a failure with code -1 is returned.
                    if (findTask.Status > 0)
                    {
                        Desc = "工单号" + findTask.ProductOdd + "的任务已开始生产，无法更新";
                        //有任务开始生产
                        Base_SysLogBll.Instance.WriteLog(workTask.TaskNo, OperationType.other, "-1", Desc, "", true);
                        idatabase.Rollback();
                        return new JsonMessage { Success = false, Code = "-1", Message = Desc };
                    }
                    else
                    {
                        workTask.ID = findTask.ID;
                        workTask.TaskNo = findTask.TaskNo;
                        workTask.EditOn = DateTime.Now;
                        // Only the fields set on workTask above, plus ID, TaskNo and EditOn, are
                        // supplied. Update's return value becomes modType and decides Success.
                        modType = this.Repository().Update(workTask, isOpenTrans);

                        // The task's line link is re-pointed to Production_Line within the same
                        // transaction.
                        idatabase.ExecuteBySql(new StringBuilder("Update TRC_WorkTask_Line Set [LineNo] = @LineNo Where TaskNo = @TaskNo"), new DbParameter[] { DbFactory.CreateDbParameter("@LineNo", sapTask.Production_Line), DbFactory.CreateDbParameter("@TaskNo", findTask.TaskNo) }, isOpenTrans);
                    }
                    Base_SysLogBll.Instance.WriteLog(workTask.TaskNo, OperationType.other, "1", "任务" + findTask.TaskNo + "更新成功", "", true);
                    idatabase.Commit();
                    return new JsonMessage { Success = modType > 0, Code = modType.ToString(), Message = modType > 0 ? "任务" + findTask.TaskNo + "更新成功" : "任务" + findTask.TaskNo + "更新失败" };
                }
                else
                {
                    // A new task starts with Status 0 and FlagDelete 0 and takes its TaskNo from
                    // Common().GetAuto, which has to happen before the line link is built.
                    workTask.ProductOdd = sapTask.Processorder_No;
                    workTask.Status = 0;
                    workTask.TaskNo = new Common().GetAuto("WorkTask");
                    workTask.FlagDelete = 0;
                    workTask.Create();
                    //保存生产线信息并建立数据关系
                    if (!string.IsNullOrEmpty(sapTask.Production_Line))
                    {
                        // The link row is inserted only if Production_Line exists in Trc_WorkLine.
                        // An unknown line leaves the task without a link, so GetPageList's inner
                        // join will not list it.
                        var lineExists = this.Database.FindCountBySql("Select * From Trc_WorkLine Where [LineNo] = @LineNo", new DbParameter[] { DbFactory.CreateDbParameter("@LineNo", sapTask.Production_Line) }) > 0;
                        if (lineExists)
                        {
                            TRC_WorkTask_Line worktaskLine = new TRC_WorkTask_Line()
                            {
                                LineNo = sapTask.Production_Line,
                                TaskNo = workTask.TaskNo
                            };
                            this.Database.Insert(worktaskLine, isOpenTrans);
                        }
                    }

                    modType = this.Repository().Insert(workTask, isOpenTrans);
                    #endregion
                    idatabase.Commit();
                    idatabase.Dispose();
                    //记录新增任务日志
                    Base_SysLogBll.Instance.WriteLog(workTask.TaskNo, OperationType.create, "1", Desc, "", true);
                    return new JsonMessage { Success = modType > 0, Code = "1", Message = Desc };
                }
            }
            catch (Exception ex)
            {
                // The rollback covers any validation throw or database error; the order number is
                // logged and repeated in the returned message.
                idatabase.Rollback();
                Base_SysLogBll.Instance.WriteLog(sapTask.Processorder_No, OperationType.error, "-1", "通过工单新建任务失败，" + ex.Message, "", true);
                return new JsonMessage { Success = false, Code = "-1", Message = "工单" + sapTask.Processorder_No + "新建失败 " + ex.Message };
            }
        }
        #endregion

        #region NT接口

        /// <summary>
        /// 把逗号分隔的任务号拆成参数
        /// </summary>
        /// <param name="taskNos">任务号列表</param>
        /// <param name="parameter">参数集合</param>
        /// <returns>参数名列表</returns>
        private static string BuildTaskNoParameters(string taskNos, List<DbParameter> parameter)
        {
            // Each comma-separated item becomes its own parameter, stripped of spaces and single
            // quotes. "'T01', T02" yields '@TaskNo0,@TaskNo1' with values T01 and T02, which keeps
            // the values out of the SQL text.
            List<string> names = new List<string>();
            foreach (var taskNo in taskNos.Split(','))
            {
                var name = "@TaskNo" + names.Count;
                names.Add(name);
                parameter.Add(DbFactory.CreateDbParameter(name, taskNo.Trim().Trim('\'')));
            }
            return string.Join(",", names);
        }

        /// <summary>
        /// 获取NT贯标数据
        /// </summary>
        /// <param name="taskNos">任务号列表</param>
        /// <returns>工作任务列表</returns>
        public List<TRC_WorkTask> GetNTWorkTasks(string taskNos= null)
        {
            // With taskNos null or empty, no filter is added and every TRC_WorkTask row is
            // returned.
            var strSql = $"select * from TRC_WorkTask where 1 = 1";
            List<DbParameter> parameter = new List<DbParameter>();
            if (!string.IsNullOrEmpty(taskNos))
                strSql += $" and taskNo in (" + BuildTaskNoParameters(taskNos, parameter) + ")";
            var datas = this.Database.FindListBySql<TRC_WorkTask>(strSql, parameter.ToArray());
            return datas;
        }

        /// <summary>
        /// 设置NT贯标数据
        /// </summary>
        /// <param name="workTasks">数据列表</param>
        /// <param name="transaction">事务</param>
        /// <param name="commitFlag">是否提交</param>
        /// <returns>使用的事务</returns>
        public DbTransaction InsertNtData<T>(List<T> workTasks, DbTransaction transaction = null, bool commitFlag = false)
        {
            // A new transaction is begun only when none is passed, and it is committed only when
            // commitFlag is true. It is returned either way, so the caller can add more inserts
            // and commit later.
            if (transaction == null)
                transaction = this.Database.BeginTrans();
            this.Database.Insert(workTasks, transaction);
            if (commitFlag)
                transaction.Commit();
            return transaction;
        }

        /// <summary>
        /// 获取NT追溯码数据
        /// </summary>
        /// <param name="taskNos">任务号列表</param>
        /// <returns>追溯码列表</returns>
        public List<TRC_TrackCode_Export> GetNTTrackCodes(string taskNos)
        {
            // Same pattern as GetNTWorkTasks: an empty taskNos returns the whole
            // TRC_TrackCode_export table.
            var strSql = $"select * from TRC_TrackCode_export where 1 = 1";
            List<DbParameter> parameter = new List<DbParameter>();
            if (!string.IsNullOrEmpty(taskNos))
                strSql += $" and taskNo in (" + BuildTaskNoParameters(taskNos, parameter) + ")";
            var datas = this.Database.FindListBySql<TRC_TrackCode_Export>(strSql, parameter.ToArray());
            return datas;
        }

        /// <summary>
        /// 获取NT任务扩展数据
        /// </summary>
        /// <param name="taskNos">任务号列表</param>
        /// <returns>任务扩展列表</returns>
        public List<Trc_WorkTask_Extend> GetNTWorkTaskExtend(string taskNos)
        {
            // Returns every extension row when taskNos is empty, otherwise only the rows for the
            // listed tasks.
            var strSql = $"select * from TRC_WorkTask_Extend where 1 = 1";
            List<DbParameter> parameter = new List<DbParameter>();
            if (!string.IsNullOrEmpty(taskNos))
                strSql += $" and taskNo in (" + BuildTaskNoParameters(taskNos, parameter) + ")";
            var datas = this.Database.FindListBySql<Trc_WorkTask_Extend>(strSql, parameter.ToArray());
            return datas;
        }

        /// <summary>
        /// 获取工作任务
        /// </summary>
        /// <param name="paramObj">查询条件</param>
        /// <returns>工作任务列表</returns>
        public List<TRC_WorkTask> GetWorkTasksByParam(TRC_WorkTask paramObj)
        {
            List<DbParameter> parameter = new List<DbParameter>();
            var strSql = new StringBuilder();
            // AppendLine puts each condition on its own line. With neither TaskNo nor BatchNo set,
            // all tasks are returned, including flagged ones.
            strSql.AppendLine("select * from TRC_WorkTask where 1 = 1 ");
            if (!string.IsNullOrEmpty(paramObj.TaskNo))
            {
                strSql.AppendLine($"and TaskNo = @TaskNo");
                parameter.Add(DbFactory.CreateDbParameter("@TaskNo", paramObj.TaskNo));
            }
            if (!string.IsNullOrEmpty(paramObj.BatchNo))
            {
                strSql.AppendLine($"and BatchNo = @BatchNo");
                parameter.Add(DbFactory.CreateDbParameter("@BatchNo", paramObj.BatchNo));
            }
            var datas = this.Database.FindListBySql<TRC_WorkTask>(strSql.ToString(), parameter.ToArray());
            return datas;
        }
        #endregion
    }
}
