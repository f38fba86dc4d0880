/*
 * Reads an EPCIS XML file into track-code records and attaches them to a production task, creating
 * the task when no task matches the batch and product. It works out the packaging ratio from
 * parent-child counts and bulk-copies the converted codes into Trc_TrackCode_Export inside one
 * transaction. AnalyseL4File drives the import. It first collects every code from ObjectEvent
 * elements, then reads AggregationEvent elements to set parent links and pack flags, so every code
 * an aggregation names must already appear in an object event. The other methods look up tasks and
 * codes, run a cancel-state stored procedure with a log row, zip chosen export files for download,
 * and return a compressed file as Base64.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Mirara.DataAccess;
using Mirara.Entity;
using Mirara.Repository;
using Mirara.Utilities;
using E9_TrcModule = Mirara.ServerforDN.E9_TrcModule;

namespace Mirara.Business {
    public partial class
        TRC_WorkTaskForSqlBll : RepositoryFactory<TRC_WorkTask>
    {
        #region EPCIS文件解析
        /// <summary>
        /// Returns the task number the codes were attached to. Nothing is written to the database
        /// until every code has been parsed and the duplicate checks have passed, so a file
        /// rejected by any exception thrown before the bulk copy leaves no rows behind.
        /// </summary>
        private string AnalyseL4File(string realFile, string requestId)
        {
            // The account of the current user is stamped into AddBy and EditBy on both the task
            // and every export row.
            var userNo = ManageProvider.Provider.Current().Account;
            var document = XElement.Load(realFile);
            XNamespace tracelinkNs = "http://epcis.tracelink.com/ns";
                

            XNamespace sbdhNs = "http://www.unece.org/cefact/namespaces/StandardBusinessDocumentHeader";
            string senderId = null;
            string receiverId = null;
          
            // First() throws when the file has no Sender element, and the cast throws if the
            // element's first child node is text rather than an element.
            var senderElements = document.Descendants(sbdhNs + "Sender").First();
            senderId = ((XElement)senderElements.DescendantNodes().First()).Value;

            var receiverElements = document.Descendants(sbdhNs + "Receiver").First();
            receiverId = ((XElement)receiverElements.DescendantNodes().First()).Value;

            // These four values are shared across the whole file: each object event that carries
            // the matching element overwrites them. The default dates remain in place when no
            // event supplies an expiry or manufacturing date.
            string batchNo=null;
            string productMainCode= null;
            DateTime produceOn = DateTime.MinValue;
            DateTime validityEndDate = DateTime.MaxValue;

            // Kept between events. If an event's packagingLevel is not PL, CA or EA, the code
            // takes the level of the previous event, which starts at 1.
            int currentLevel = 1;

            //缓存 用于编码件数据的插入
            Dictionary<string, TRC_Product_RCode> dicRCodes=new Dictionary<string, TRC_Product_RCode>();
            // dicJCodes is keyed by the raw EPC value. srcAndDesJCodes maps that same raw value to
            // the converted code that is actually stored and checked in the export table.
            Dictionary<string,E9_TrcModule.TRC_TrackCode> dicJCodes=new Dictionary<string, E9_TrcModule.TRC_TrackCode>();
            Dictionary<string, string> srcAndDesJCodes = new Dictionary<string, string>();


            // The name has no namespace, so only ObjectEvent elements outside any namespace are
            // matched.
            var objectEvents =
                document.Descendants("ObjectEvent").ToList();
            //解析ObjectEvent数据
            foreach (var objectEvent in objectEvents)
            {
                var timeElement = objectEvent.Element("eventTime");
                var timeZoneOffset = objectEvent.Element("eventTimeZoneOffset").Value;
                // The offset must be at least six characters long, for example "+08:00", which
                // yields 8 and 0. A shorter value throws ArgumentOutOfRangeException.
                var symbol = Convert.ToInt32(timeZoneOffset.Substring(1, 2));
                var time = Convert.ToInt32(timeZoneOffset.Substring(4, 2));
                var eventTime = Convert.ToDateTime(timeElement.Value);

                // packagingLevel is required. If it is missing, .Value throws
                // NullReferenceException.
                var epcisElementLevel = objectEvent.Element(tracelinkNs + "packagingLevel");
                switch (epcisElementLevel.Value)
                {
                    case "PL":
                        currentLevel = (int)PackTypeEnum.PL;
                        break;
                    case "CA":
                        currentLevel = (int)PackTypeEnum.CA;
                        break;
                    case "EA":
                        currentLevel = (int)PackTypeEnum.EA;
                        break;
                }


                // filterValue is optional, and whether it is present decides which conversion
                // branch each EPC of this event goes through.
                var filterValueElement = objectEvent.Element(tracelinkNs + "filterValue");
                string filterValue = null;
                if (filterValueElement != null)
                {
                    filterValue = filterValueElement.Value;
                }


                //厂商代码
                var companyPrefixElement = objectEvent.Descendants(tracelinkNs + "companyPrefix").FirstOrDefault();
                // companyPrefix is used only by the filterValue branch of the conversion and may
                // remain null.
                string companyPrefix = null;
                if (companyPrefixElement != null)
                {
                    companyPrefix = companyPrefixElement.Value;
                }

                var batchElements = objectEvent.Descendants(tracelinkNs + "lot");
                if (batchElements != null && batchElements.Count() > 0)
                {
                    batchNo = batchElements.First().Value;
                }

                var productCodeElements = objectEvent.Descendants(tracelinkNs + "countryDrugCode");
                if (productCodeElements != null && productCodeElements.Count() > 0)
                {
                    productMainCode = productCodeElements.First().Value;
                }

                var validityEndDateElements = objectEvent.Descendants(tracelinkNs + "expiry");
                if (validityEndDateElements != null && validityEndDateElements.Count() > 0)
                {
                    validityEndDate = Convert.ToDateTime(validityEndDateElements.First().Value);
                }

                var produceOnElements = objectEvent.Descendants(tracelinkNs + "manufacturingDate");
                if (produceOnElements != null && produceOnElements.Count() > 0)
                {
                    produceOn = Convert.ToDateTime(produceOnElements.First().Value);
                }

                string currentRCode = null;
                //解析当前事件的资源码与层级信息
                var rCodeElements = objectEvent.Descendants(tracelinkNs + "packagingItemCode");
                // Each packagingItemCode is looked up in the coding system's export, and the
                // import stops if nothing is found. Only the first entry seen for each key is
                // cached, so later events cannot replace a resource code.
                if (rCodeElements != null && rCodeElements.Count() > 0)
                {
                    currentRCode = rCodeElements.First().Value;
                    //查询赋码导出的资源码信息
                    var tprBll=new TRC_Product_RCodeBll();
                    var tprModel=tprBll.GetRCodesByRCode(rCodeElements.First().Value);
                    if (tprModel==null||tprModel.Count==0)
                    {
                        throw new Exception($"没有从赋码系统提取到{rCodeElements.First().Value}对应的资源码信息，请到系统中维护，否则后续执行数据会缺失");
                    }
                    foreach (var rCode in tprModel)
                    {
                        if (!dicRCodes.ContainsKey(rCode.Key))
                        {
                            dicRCodes[rCode.Key] = rCode.Value;
                        }
                    }
                }


                // An event with no packagingItemCode borrows the first cached resource code at its
                // own level. This works only if an earlier event already loaded one, so the order
                // of events decides the result.
                if (string.IsNullOrEmpty(currentRCode) && dicRCodes.Values.Count(a => a.Level == currentLevel)>0)
                {
                    currentRCode = dicRCodes.First(k => k.Value.Level == currentLevel).Key;
                }

                //L4事件码,插入到数据库中
                var epcs = objectEvent.Descendants("epc");
                // Reset for every event, so at most the first five EPCs of each object event are
                // checked against the export table.
                int checkedCount = 0;
                foreach (var epcElement in epcs)
                {
                    var epcTrackCode = new E9_TrcModule.TRC_TrackCode()
                    {
                        JCode = epcElement.Value,
                        Level=currentLevel,
                        RCode=currentRCode,
                        AddOn=eventTime
                    };
                    // A repeated EPC replaces the earlier record and keeps the level, resource
                    // code and time of the last event that listed it.
                    dicJCodes[epcTrackCode.JCode] = epcTrackCode;

                    //条码转换
                    var srcEpcCode = epcTrackCode.JCode.Substring(epcTrackCode.JCode.LastIndexOf('.') + 1);
                    // srcEpcCode is the text after the last dot. With a filter value, the first
                    // filterValue.Length characters are dropped and the rest is placed after "00",
                    // the filter value and the company prefix. For example, filter "0", prefix
                    // "123" and serial "0456" give "000123456", which is then passed to
                    // GetCodeWithEndValidateBit.
                    if (!string.IsNullOrEmpty(filterValue))
                    {
                        srcAndDesJCodes[epcTrackCode.JCode] = GetCodeWithEndValidateBit(
                               "00" + filterValue + companyPrefix + srcEpcCode.Substring(filterValue.Length));
                    }
                    else
                    {
                        // Example: resource code "R1", serial "1001" and batch "B7" give
                        // "01R1211001", then "17", a six-digit expiry, and "10B7". It uses the
                        // batch and expiry known so far, not any values found in later events.
                        srcAndDesJCodes[epcTrackCode.JCode] = "01" + currentRCode + "21" + srcEpcCode +
                               "17" + (validityEndDate.ToString("yyMMdd")) + "10" + batchNo;
                    }


                    //21是SN后续要添加
                    if (checkedCount < 5)
                    {
                        // The lookup uses the converted code, because that is the value stored in
                        // the JCode column of the export table.
                        var sql =
                            "Select count(*) from Trc_TrackCode_Export with(nolock) where JCode=@JCode";
                        var dtCount = Convert.ToInt32(Database.FindTableBySql(sql,
                            new DbParameter[] { DbFactory.CreateDbParameter("@JCode", srcAndDesJCodes[epcTrackCode.JCode]) }).Rows[0][0]);
                        if (dtCount > 0)
                        {
                            // A match rejects the whole file before any database write has taken
                            // place.
                            throw new Exception("文件中的码" + epcTrackCode.JCode + "已经解析过，文件不能重复导入！");
                        }
                        checkedCount++;
                    }

                }
                
            }

            //处理聚合事件
            var aggregationEvents =
                document.Descendants("AggregationEvent").ToList();
            // This runs only after every object event has been read, so all codes are already
            // present in dicJCodes.
            foreach (var aggregationEvent in aggregationEvents)
            {
                var parentElements = aggregationEvent.Elements("parentID").First();
                var time = aggregationEvent.Element("eventTime").Value;
                var timeZoneOffset = aggregationEvent.Element("eventTimeZoneOffset").Value;
                var symbol = Convert.ToInt32(timeZoneOffset.Substring(1, 2));
                var intTime = Convert.ToInt32(timeZoneOffset.Substring(4, 2));
                var eventTime = Convert.ToDateTime(time);

                

                // packedStatus is required. FULL gives 2, PARTIAL gives 3, and any other value
                // keeps the default of 2.
                var packedStatus = aggregationEvent.Element(tracelinkNs + "packedStatus").Value;
                //IFPD包装类型解析
                var parentJcode = parentElements.Value;
                int packFlag = 2;
                switch (packedStatus)
                {
                    case "FULL":
                        packFlag = 2;
                        break;
                    case "PARTIAL":
                        packFlag = 3;break;

                }

                // The indexer throws KeyNotFoundException if the parent EPC never appeared in an
                // object event. The child lookups below work the same way.
                dicJCodes[parentJcode].PackFlag=packFlag;
                // EditOn is stored as formatted text. Codes that take part in no aggregation keep
                // EditOn unset.
                dicJCodes[parentJcode].EditOn = eventTime.ToString("yyyy-MM-dd HH:mm:ss");

                //子码
                var childEpcs = aggregationEvent.Descendants("epc");

                foreach (var childEpc in childEpcs)
                {
                    dicJCodes[childEpc.Value].ParentJCode =parentJcode;
                    dicJCodes[childEpc.Value].EditOn = eventTime.ToString("yyyy-MM-dd HH:mm:ss");
                }



            }


            //业务流程处理
            string taskNo = null;//生产任务!!!
            TRC_WorkTask workTask = null;

            #region 处理生产任务，如果不做生产，则自动创建一个此批次
            // The search uses the batch and product code from the last event that carried them.
            // When no task exists, a new one is built here but saved only after the export rows
            // have been written.
            var tasks = GetWorkTaskByBatchNo(batchNo,productMainCode);
            bool isNewTask = false;
            if (tasks == null || tasks.Count == 0)
            { 
                //生成生产任务
                //查询药品信息

                var bllProduct=new TRC_ProductBll();
                var lstProducts=  bllProduct.GetProductToTypeNo(productMainCode);

                if (lstProducts==null||lstProducts.Count==0)
                {
                    // Without a product record for the product code, no task can be created, so
                    // the import stops.
                    throw new Exception("没有找到药品编号为"+productMainCode+"的信息，请维护此编码对应的产品信息");
                }
                var productModel = lstProducts[0];

                Common commonClass = new Common();
                taskNo = commonClass.GetAuto("WorkTask");
                // Provisional counts. After the import, the SQL at the end resets both counts from
                // the export table.
                var levelOneCount=dicJCodes.Values.Count(k => k.Level==1);
                
                //生成一个生产任务，产品信任码导入入库
                workTask = new TRC_WorkTask
                {
                    TaskNo = taskNo,
                    BatchNo = batchNo,
                    ProductOn = produceOn,
                   
                    OverdueDate = validityEndDate.ToString("yyyy-MM-dd HH:mm:ss"),
                    ProductId = productModel.ID.ToString(),

                    Status = 4, //已领取
                    FinishCount = levelOneCount,
                    TaskCount = levelOneCount,
                    AddBy = userNo,
                    AddOn = DateTime.Now,
                    EditBy = userNo,
                    FlagDelete = 0,
                    Remark = "EPCIS文件导入自动生成任务"

                };

                isNewTask = true;

            }
            else
            {
                // When several tasks match, the first one returned is used.
                workTask = tasks[0];
            }

            #endregion

            #region 处理包装比例

            // Max throws InvalidOperationException when the file contained no epc elements at all.
            var maxLevel = dicJCodes.Values.Max(k => k.Level);
            var calLevel = maxLevel;

            //包装关系
            if (string.IsNullOrEmpty(workTask.PackSpecNo))
            {
                // The packaging ratio is worked out only for a task that has none yet, and only
                // from a top-level code marked FULL.
                if (dicJCodes.Values.Count(k => k.Level == calLevel && k.PackFlag==2) > 0)
                {
                    //计算包装比例thisCal
                    var sb = new StringBuilder("1:");
                    int package = 1;
                    // For each level from the top down to 2, the code counts the children of the
                    // first FULL code at that level and multiplies the count into the running
                    // product. Example: a pallet with 4 cases, each holding 10 units, gives
                    // "1:4:40". First throws if some lower level has no FULL code.
                    while (calLevel > 1)
                    {
                        var oneTopCode = dicJCodes.Values.First(k => k.Level == calLevel && k.PackFlag==2);
                        int oneCount = dicJCodes.Values.Count(k => k.ParentJCode == oneTopCode.JCode);


                        package = oneCount * package;
                        sb.Append(string.Format("{0}:", package));
                        calLevel--;
                    }

                    //删除最后一个冒号
                    sb.Remove(sb.Length - 1, 1);
                    //计算包装比例
                    var calPackSpec = sb.ToString();


                    // The computed ratio string must match a packaging spec already set up in the
                    // system, otherwise the import stops.
                    var packSpecModel = new TRC_PackSpecBll().GetPackSpecModelByCaseCade(calPackSpec);

                    if (packSpecModel == null || string.IsNullOrEmpty(packSpecModel.PackSpecNo))
                    {
                        throw new Exception("系统中没有维护包装比例：" + calPackSpec + "，需先维护");
                    }
                    else
                    {
                        //维护包装比例
                        workTask.PackSpecNo = packSpecModel.PackSpecNo;
                        // A task that already has an ID is updated at once. A new task carries the
                        // value into its later insert.
                        if (workTask.ID != null)
                        {
                            Database.Update(workTask);
                        }
                    }
                }
                else
                {
                    // Without a FULL top-level code, the first pack rule of the product is used
                    // instead. If the product has none, PackSpecNo stays empty.
                    var sbCmd = new StringBuilder("SELECT TOP 1 PackRoleNo From TRC_Product_PackSpec where ProductID=@ProductID ");
                    var packRoles = Database.FindTableBySql(sbCmd.ToString(),
                        new DbParameter[] { DbFactory.CreateDbParameter("@ProductID", workTask.ProductId) });
                    if (packRoles != null && packRoles.Rows.Count > 0)
                    {
                        workTask.PackSpecNo = packRoles.Rows[0][0].ToString();
                    }
                }
            }
            

            #endregion
            //寻找所有的父子关系，提取父节点资源码层级，取子节点映射实现每级的资源码产品
          
            var dicRCodeByLevel = new Dictionary<int, string>();
            // Maps each level to a resource code, and a later entry for the same level replaces an
            // earlier one. Level.Value throws if a cached code has no level.
            foreach (var rcode in dicRCodes)
            {
                dicRCodeByLevel[rcode.Value.Level.Value] = rcode.Key;
            }


            #region 更新数据


            foreach (var tc in dicJCodes.Values)
            {
                tc.TaskNo = workTask.TaskNo;

                tc.FlagDelete = 0;
                tc.Fuzzy = 0;
                // Level-1 codes are always marked 2, whatever any aggregation set.
                if (tc.Level == 1)
                {
                    tc.PackFlag = 2;
                }
                // This fills in a resource code for codes whose event had none and for which no
                // same-level code had been cached yet.
                if (string.IsNullOrEmpty(tc.RCode) && dicRCodeByLevel.ContainsKey(tc.Level))
                {
                    tc.RCode = dicRCodeByLevel[tc.Level];
                }
            }


            #endregion

            #region 将追溯数据插入到目标表中

            // Selecting no rows gives an empty table with the export table's columns. SqlBulkCopy
            // without column mappings matches columns by position, so the rows line up with the
            // destination.
            var exportTab = Database.FindTableBySql("select top 0 * from Trc_TrackCode_Export with(nolock)");
            var requestTime = DateTime.Now;

            foreach (var tc in dicJCodes.Values)
            {
                var row = exportTab.NewRow();
                row["JCode"] = srcAndDesJCodes[tc.JCode];
                // Non-empty parents are written as their converted codes. Both maps are filled for
                // the same EPC in one step, so the lookup finds every parent that exists in
                // dicJCodes.
                row["ParentJCode"] = string.IsNullOrEmpty(tc.ParentJCode) ? tc.ParentJCode : srcAndDesJCodes[tc.ParentJCode];
                row["Level"] = tc.Level;
                row["PackFlag"] = tc.PackFlag;
                row["TaskNo"] = tc.TaskNo;
                // Top-level codes get status 1 and all lower levels get 2.
                row["Status"] = tc.Level == maxLevel ? 1 : 2;
                row["RCode"] = tc.RCode;

                // The ID of the first cached resource code with the same RCode, or DBNull when
                // none matches.
                row["RID"] = (object)dicRCodes.Values.FirstOrDefault(k => k.RCode == tc.RCode)?.ID ?? DBNull.Value;
                row["FlagDelete"] = 0;
                //序列号，从JCode中截取得到，如果Jcode中包含ssc需要截取第一位

                var sn = tc.JCode.Substring(tc.JCode.LastIndexOf('.') + 1);
                // For SSCC codes the first character of the part after the last dot is dropped.
                // For example, "1234567890" becomes "234567890".
                if (tc.JCode.IndexOf(":sscc:")>-1)
                {
                    sn = sn.Substring(1);
                }
                row["SN"] = sn;
                row["AddBy"] = userNo;
                row["EditBy"] = userNo;
                row["AddOn"] = tc.AddOn;
                row["EditOn"] = tc.EditOn;
                exportTab.Rows.Add(row);
            }


            // The export rows are written before a new task is inserted. If the bulk copy throws,
            // the new task is never saved.
            BatchAddCodesToExportTable(exportTab,requestId);
            #endregion

            if (isNewTask)
            {
                var line = new TRC_WorkTask_Line()
                {
                    TaskNo = workTask.TaskNo,
                    LineNo = "WMS-Line"
                };
                // Any existing line rows for this task number are deleted first, so the task ends
                // up with the single "WMS-Line" row.
                Database.Insert(workTask);
                Database.Delete<TRC_WorkTask_Line>("taskno",workTask.TaskNo);
                Database.Insert(line);
                WriteLog("", OperationType.Insert, "1", "EPCIS文件导入自动生成生产任务:" + workTask.TaskNo);
            }

            // Both counts are set to the number of level-1 export rows for the task. This includes
            // rows from earlier files imported into the same task.
            var ssql =string.Format("DECLARE @taskCount INT;\r\nSET @taskCount=(SELECT count(*) FROM Trc_TrackCode_Export WITH(nolock) WHERE TaskNo='{0}' AND [Level]=1)\r\nupdate t set t.TaskCount=@taskCount,t.FinishCount=@taskCount from Trc_WorkTask t where t.TaskNo='{0}';",workTask.TaskNo);
            Database.ExecuteBySql(new StringBuilder(ssql));
            return workTask.TaskNo;
        }


        #endregion
         
         

        #region 追溯码状态取消

        /// <summary>
        /// Opens a new connection from the ConnectionString_Track setting. The caller owns it and
        /// must dispose of it.
        /// </summary>
        private System.Data.SqlClient.SqlConnection GetConnection()
        {
            string connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["ConnectionString_Track"].ToString();
            System.Data.SqlClient.SqlConnection connection = new System.Data.SqlClient.SqlConnection(connectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Copies every row of dt into TRC_TrackCode_Export in one transaction and one batch, with
        /// a 900-second timeout, and returns the row count. An empty table commits nothing and
        /// returns 0.
        /// </summary>
        public int BatchAddCodesToExportTable(DataTable dt, string requestId2)
        {
            System.Data.SqlClient.SqlConnection conn = GetConnection();
            System.Data.SqlClient.SqlTransaction tx = conn.BeginTransaction();
            try
            {
                if (dt.Rows.Count > 0)
                {
                    System.Data.SqlClient.SqlBulkCopy sqlBC = new System.Data.SqlClient.SqlBulkCopy(conn, System.Data.SqlClient.SqlBulkCopyOptions.Default, tx);
                    sqlBC.BulkCopyTimeout = 900;
                    sqlBC.DestinationTableName = "TRC_TrackCode_Export";
                    sqlBC.BatchSize = dt.Rows.Count;
                    sqlBC.WriteToServer(dt);
                }
                tx.Commit();
            }
            catch(Exception e)
            {
                // The transaction is rolled back and the error passed up to the caller. The
                // finally block disposes of the connection on both paths.
                tx.Rollback();

                throw e;
            }
            finally
            {
                conn.Dispose();
            }
            
            return dt.Rows.Count;
        }
        #endregion

        #region 查询
        /// <summary>
        /// Counts rows in TRC_TrackCode_Import, adding a filter only for each argument that is not
        /// empty. The count is read back through the TaskCount property of TRC_WorkTask, which
        /// matches the column alias.
        /// </summary>
        public int GetJcodeCountByProduct(string Rcode, string Level, string Status)
        {
            StringBuilder Sbsql = new StringBuilder();
            List<DbParameter> paramets = new List<DbParameter>();
            Sbsql.Append(@"select count(1) TaskCount from [TRC_TrackCode_Import] where 1=1 ");
            if (!string.IsNullOrEmpty(Rcode))
            {
                Sbsql.Append(" AND RCode = @Rcode");
                paramets.Add(DbFactory.CreateDbParameter("@Rcode", Rcode));
            }
            if (!string.IsNullOrEmpty(Level))
            {
                Sbsql.Append(" AND Level = @Level");
                paramets.Add(DbFactory.CreateDbParameter("@Level", Level));
            }
            if (!string.IsNullOrEmpty(Status))
            {
                Sbsql.Append(" AND Status = @Status");
                paramets.Add(DbFactory.CreateDbParameter("@Status", Status));
            }
            return Database.FindListBySql<TRC_WorkTask>(Sbsql.ToString(), paramets.ToArray())[0].TaskCount.Value;
        }


        /// <summary>
        /// Returns the level count of the packaging spec linked to the task. An empty TaskNo adds
        /// no filter, and indexing [0] throws when no row comes back.
        /// </summary>
        public int GetMaxLevel(string TaskNo)
        {
            StringBuilder Sbsql = new StringBuilder();
            List<DbParameter> paramets = new List<DbParameter>();
            Sbsql.Append(@"select levelCount from TRC_PackSpec  p join TRC_worktask w  on w.PackSpecNo=p.PackSpecNo where 1=1 ");
            if (!string.IsNullOrEmpty(TaskNo))
            {
                Sbsql.Append(" AND w.TaskNo = @TaskNo");
                paramets.Add(DbFactory.CreateDbParameter("@TaskNo", TaskNo));
            }

            return Database.FindListBySql<TRC_PackSpec>(Sbsql.ToString(), paramets.ToArray())[0].LevelCount.Value;
        }

        /// <summary>
        /// Searches TRC_TrackCode first and falls back to TRC_TrackCode_Export, reusing the same
        /// parameter list. It returns null when neither table links the code to a task that is not
        /// deleted.
        /// </summary>
        public TRC_WorkTask GetWorkTaskForJcode(string Jcode)
        {
            StringBuilder Sbsql = new StringBuilder();
            List<DbParameter> paramets = new List<DbParameter>();
            Sbsql.Append(@"SELECT distinct  w.TaskNo,W.[Status] FROM    Trc_WorkTask AS w with(nolock) inner join TRC_TrackCode b with(nolock) on w.TaskNo = b.TaskNo where w.FlagDelete=0 ");
            Sbsql.Append(" AND b.Jcode = @Jcode");
            paramets.Add(DbFactory.CreateDbParameter("@Jcode", Jcode));
            var expList = Database.FindListBySql<TRC_WorkTask>(Sbsql.ToString(), paramets.ToArray());
            if (expList.Count == 0)
            {
                Sbsql.Clear();
                Sbsql.Append(@"SELECT distinct  w.TaskNo,W.[Status] FROM    Trc_WorkTask AS w with(nolock) inner join TRC_TrackCode_Export b with(nolock) on w.TaskNo = b.TaskNo where w.FlagDelete=0 ");
                Sbsql.Append(" AND b.Jcode = @Jcode");
                expList = Database.FindListBySql<TRC_WorkTask>(Sbsql.ToString(), paramets.ToArray());
            }
            if (expList.Count == 0)
            {
                return null;
            }

            return expList[0];
        }

        #endregion

        #region 取消
        /// <summary>
        /// Runs usp_TrackCode_CancleState with an empty batch number. Type "1" also writes a log
        /// row that records how many rows came back. Any exception rolls back and returns null, so
        /// callers must treat null as failure.
        /// </summary>
        public DataTable GetTaskCancleJcode(string TaskNo, string Jcode, string TypeNo)
        {

            var database = Database;
            var tx = database.BeginTrans();
            try
            {

                var parameter = new List<DbParameter>();
                parameter.Add(DbFactory.CreateDbParameter("@TaskNo", TaskNo));
                parameter.Add(DbFactory.CreateDbParameter("@jCode", Jcode));
                parameter.Add(DbFactory.CreateDbParameter("@BatchNo", ""));
                parameter.Add(DbFactory.CreateDbParameter("@Type", TypeNo));
                var dt = Database.FindTableByProc("[usp_TrackCode_CancleState]", parameter.ToArray());
                if (TypeNo == "1")//取消状态 记录数
                {
                    var model = new TRC_TrackCode_Trans_Log();

                    model.TransType = "取消状态";
                    // The time-based string only gives the log entry a batch label. It is not the
                    // batch number of any product.
                    model.BatchNo = DateTime.Now.ToString("yyyyMMddhhmmssfff");
                    model.Count = dt.Rows.Count;
                    model.AddBy = ManageProvider.Provider.Current().UserId;
                    model.AddOn = DateTime.Now;
                    model.Remark = "状态取消";
                    database.Insert(model, tx);
                }
                database.Commit();
                return dt;
            }
            catch (Exception e)
            {
                database.Rollback();
                return null;
            }
        }

        /// <summary>
        /// 追溯码文件打包下载
        /// </summary>
        /// <param name="FilePath"></param>
        /// <param name="FileName"></param>
        public void DownFiles(string FilePath, string FileName, out string path, out string destFileName)
        {
            // FileName is a comma-separated list. Each call copies into a fresh folder named after
            // the current time to the second, zips that folder and deletes it. path receives the
            // physical location of the zip file.
            var FilesName = FileName.Split(',').ToList();
            destFileName = DateTime.Now.ToString("yyyyMMddHHmmss");
            string txtpath = AppDomain.CurrentDomain.BaseDirectory
              + "\\files\\exp\\exportTask\\Down\\" + destFileName;
            Directory.CreateDirectory(txtpath);
            foreach (string fileName in FilesName)
            {

                // Skips empty names and names that contain any directory part, so a copy can only
                // read from directly inside FilePath.
                if (string.IsNullOrEmpty(fileName) || Path.GetFileName(fileName) != fileName) continue;
                // Names that do not exist under FilePath are skipped quietly, and the zip holds
                // only the files that were found.
                if (!File.Exists(System.Web.HttpContext.Current.Server.MapPath(FilePath + fileName))) continue;
                if (!string.IsNullOrEmpty(fileName))
                    System.IO.File.Copy(System.Web.HttpContext.Current.Server.MapPath(FilePath + fileName),
                        txtpath + "\\" + fileName, true);
            }
            // The folder and zip are given to the helpers as app-relative "~" paths, unlike the
            // physical path used to create the folder.
            string zipFolder = "~\\files\\exp\\exportTask\\Down\\" + destFileName;
            string zipFile = "~\\files\\exp\\exportTask\\Down\\" + destFileName + ".zip";
            GZipHelper.ZipFile(zipFolder, zipFile);
            DirFileHelper.DeleteDirectory(zipFolder);
            path = System.Web.HttpContext.Current.Server.MapPath(zipFile);
        }

        /// <summary>
        /// Returns the task's export rows that are not deleted, limited to one level when maxLevel
        /// is given. It returns null on any error instead of throwing.
        /// </summary>
        public List<TRC_TrackCode_Export> GetTaskJcode(string TaskNo,string maxLevel="")
        {
            try
            {
                StringBuilder Sbsql = new StringBuilder();
                List<DbParameter> paramets = new List<DbParameter>();
                Sbsql.Append(@" select * from trc_TrackCode_Export with(nolock) WHERE FlagDelete=0 AND TaskNo = @TaskNo");
                paramets.Add(DbFactory.CreateDbParameter("@TaskNo", TaskNo));
                if (!string.IsNullOrEmpty(maxLevel))
                {
                    Sbsql.Append(" AND [level] = @maxLevel");
                    paramets.Add(DbFactory.CreateDbParameter("@maxLevel",maxLevel));
                }
                var TrackCode = Database.FindListBySql<TRC_TrackCode_Export>(Sbsql.ToString(), paramets.ToArray());

                return TrackCode;
            }
            catch (Exception e)
            {
                return null;
            }
        }
        /// <summary>
        /// 追溯数据表
        /// </summary>
        /// <param name="TaskNo"></param>
        /// <returns></returns>
        public DataTable GetDataTableTaskJcode(string TaskNo)
        {
            // Same query as GetTaskJcode without the level filter, returned as a DataTable. It
            // returns null on any error.
            try
            {
                StringBuilder Sbsql = new StringBuilder();
                List<DbParameter> paramets = new List<DbParameter>();
                Sbsql.Append(@" select * from trc_TrackCode_Export with(nolock) WHERE FlagDelete=0 AND TaskNo = @TaskNo");
                paramets.Add(DbFactory.CreateDbParameter("@TaskNo", TaskNo));
           
                var TrackCode = Database.FindTableBySql(Sbsql.ToString(), paramets.ToArray());

                return TrackCode;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// 追踪数据表
        /// </summary>
        /// <param name="TaskNo"></param>
        /// <returns></returns>
        public DataTable GetDataTableTaskTrackJcode(string TaskNo)
        {
            // Reads trc_TrackCode rather than the export table, returning the task's rows that are
            // not deleted, or null on error.
            try
            {
                StringBuilder Sbsql = new StringBuilder();
                List<DbParameter> paramets = new List<DbParameter>();
                Sbsql.Append(
                    @" select * from trc_TrackCode with(nolock) WHERE FlagDelete=0 AND TaskNo = @TaskNo");
                paramets.Add(DbFactory.CreateDbParameter("@TaskNo", TaskNo));
               

                var TrackCode = Database.FindTableBySql(Sbsql.ToString(), paramets.ToArray());

                return TrackCode;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        #region supperMarket

        

        /// <summary>
        /// Reads the whole file into memory, passes the bytes to Compress and returns the result as
        /// Base64. Casting the length to int limits this to files under 2 GB.
        /// </summary>
        public string ConvertGzBase(string path)
        {
            string Gzbase64;
            FileStream pFileStream = System.IO.File.OpenRead(path);
            int pFileLength = (int)pFileStream.Length; //获取下载文件的大小 
            byte[] pReadByte = new byte[pFileLength]; //创建一个临时byte数组 
            pFileStream.Read(pReadByte, 0, pFileLength); //将下载文件写入到临时byte数组 
            pFileStream.Close();
            byte[] GzR = Compress(pReadByte);
            Gzbase64 = System.Convert.ToBase64String(GzR);
            return Gzbase64;
        }
        #endregion
        #endregion

    }
}
