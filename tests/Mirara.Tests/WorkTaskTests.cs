/*
 * Tests TRC_WorkTaskBll and the Common helpers: numbering, grid columns, zipped downloads, page
 * scripts, status actions, exporting, SAP orders and data exchange. SeedTask and SeedCodes are
 * internal static so WorkTaskForSqlTests can reuse them. SeedTask guards the shared product, pack
 * spec and line rows with NOT EXISTS, so calling it for several tasks adds only the task and its
 * line row each time. Reads go through TRC_WorkTaskForSqlBll in the local Task helper, so each
 * assertion sees the stored state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Mirara.Business;
using Mirara.Entity;
using Mirara.Utilities;
using ZENLENIA.Track.Service;
using Xunit;
using TrackCode = Mirara.ServerforDN.E9_TrcModule.TRC_TrackCode;

namespace Mirara.Tests
{
    /// <summary>
    /// Production tasks through TRC_WorkTaskBll, and the Common helpers.
    /// </summary>
    public class WorkTaskTests : DbTest
    {
        /// <summary>
        /// A product (ID 1, type T1), the pack spec PS1 (1:10: ten singles a box), line L1 of department dep1, and
        /// a task of that product on that line.
        /// </summary>
        internal static void SeedTask(string taskNo, int status = 0, int finishCount = 0)
        {
            // PS1 has two levels with cascade "1:10", and its detail row sets a count of 10 for
            // level 1. The detail guard checks the whole table rather than PS1 alone.
            Sql(@"INSERT INTO TRC_Product (ID, TypeNo, ProductNo, ProductName, Spec, PackageSpec, ContactNo, Status, FlagDelete) SELECT 1, 'T1', 'P001', '阿莫西林', '0.25g', '10粒', 'C1', 0, 0
                  WHERE NOT EXISTS (SELECT 1 FROM TRC_Product WHERE ID = 1);
                  INSERT INTO TRC_PackSpec (PackSpecNo, LevelCount, PackageCascade, LastIsPallet, Status, FlagDelete) SELECT 'PS1', 2, '1:10', 0, 0, 0
                  WHERE NOT EXISTS (SELECT 1 FROM TRC_PackSpec WHERE PackSpecNo = 'PS1');
                  INSERT INTO TRC_PackSpec_Detail (PackSpecNo, [Level], [Count]) SELECT 'PS1', 1, 10 WHERE NOT EXISTS (SELECT 1 FROM TRC_PackSpec_Detail);
                  INSERT INTO TRC_WorkLine ([LineNo], LineName, DepartmentId) SELECT 'L1', '一线', 'dep1' WHERE NOT EXISTS (SELECT 1 FROM TRC_WorkLine);");
            // Every task has 100 planned, batch "B-" plus its number, and line L1. AddOn's day is
            // 1 followed by the last character of the number, so W0 gets day 10 and W2 gets day
            // 12.
            Sql(string.Format(@"INSERT INTO TRC_WorkTask (TaskNo, ProductId, TypeNo, PackSpecNo, BatchNo, Status, FlagDelete, FinishCount, TaskCount, ProductOn, OverdueDate, AddOn, Source)
                  VALUES ('{0}', '1', 'T1', 'PS1', 'B-{0}', {1}, 0, {2}, 100, '2026-12-01', '2028-11-30', '2026-12-1{3} 08:00:00', 0);
                  INSERT INTO TRC_WorkTask_Line (TaskNo, [LineNo]) VALUES ('{0}', 'L1');", taskNo, status, finishCount, taskNo.Last()));
        }

        /// <summary>
        /// Codes of a task in TRC_TrackCode_Export (or TRC_TrackCode): a box and its singles.
        /// </summary>
        internal static void SeedCodes(string table, string taskNo, string box, int singles, int packFlag = 0)
        {
            // The box is level 2. TaskNo and TaskNo1 both hold the task, and every code gets the
            // same EditOn. For example, box BOX1 with 2 singles adds BOX1, BOX1-1 and BOX1-2.
            Sql(string.Format("INSERT INTO {0} (JCode, [Level], TaskNo, TaskNo1, PackFlag, EditOn) VALUES ('{1}', 2, '{2}', '{2}', {3}, '2026-12-05 10:00:00')", table, box, taskNo, packFlag));
            for (int i = 1; i <= singles; i++)
            {
                Sql(string.Format("INSERT INTO {0} (JCode, [Level], ParentJCode, TaskNo, TaskNo1, PackFlag, EditOn) VALUES ('{1}-{2}', 1, '{1}', '{3}', '{3}', {4}, '2026-12-05 10:00:00')", table, box, i, taskNo, packFlag));
            }
        }

        private static TRC_WorkTask Task(string taskNo)
        {
            return new TRC_WorkTaskForSqlBll().GetWorkTaskByTaskNo(taskNo);
        }

        [Fact]
        public void GetAutoCountsEachKeyForTheDay()
        {
            // Numbers are the day as yyyyMMdd plus a four-digit counter kept per key. Inv
            // therefore starts at 0001 even after WorkTask reaches 0002.
            string day = DateTime.Now.ToString("yyyyMMdd");
            Assert.Equal(day + "0001", new Common().GetAuto("WorkTask"));
            Assert.Equal(day + "0002", new Common().GetAuto("WorkTask"));
            Assert.Equal(day + "0001", new Common().GetAuto("Inv"));
        }

        [Fact]
        public void ExportColumnsAndZippedDownload()
        {
            JqGridColumn column = Common.GetJqGridColumnList(new[] { "TaskNo" }, new[] { "任务号" }, new[] { 80 }).Single();
            Assert.Equal("任务号", column.label);
            Assert.Equal(80, column.width);

            string folder = "/files/";
            Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + folder);
            File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + folder + "INV1.xml", "<a/>");
            // The zip is made, then handed to the web response, which a test has not.
            Assert.Throws<InvalidOperationException>(() => Common.BatDownload(new[] { "INV1", "INV2" }, folder, "batch", "{0}.xml"));
            using (ZipArchive zip = ZipFile.OpenRead(AppDomain.CurrentDomain.BaseDirectory + folder + "batch.zip"))
            {
                Assert.Equal("INV1.xml", zip.Entries.Single().Name);
            }
            // The zip is removed so a rerun starts without it.
            File.Delete(AppDomain.CurrentDomain.BaseDirectory + folder + "batch.zip");
        }

        [Fact]
        public void ExtJsPathOnlyWhenTableRowAndFileExist()
        {
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "task.js"), "");
            Sql("INSERT INTO Base_ExtJS (JSIndex, JSPath) VALUES ('Trc_WorkTask_Index', '/task.js'), ('Trc_WorkTask_Form', '/none.js')", "ConnectionString_Base");
            // The lookup key is area, controller and action joined by underscores. The stored path
            // comes back without its leading slash when the file exists.
            Assert.Equal("task.js", new Common().GetExtJS("Trc", "WorkTask", "Index"));
            // A row whose file does not exist yields "". Once the table is dropped, even the valid
            // key yields "".
            Assert.Equal("", new Common().GetExtJS("Trc", "WorkTask", "Form"));
            Sql("DROP TABLE Base_ExtJS", "ConnectionString_Base");
            Assert.Equal("", new Common().GetExtJS("Trc", "WorkTask", "Index"));
        }

        [Fact]
        public void PagesReadsAndSearchesTasks()
        {
            SeedTask("W1");
            // W2 is in status 4 with 20 finished and owns BOX1 with three singles. One single gets
            // PackFlag 4, and E1 is set to 7.
            SeedTask("W2", status: 4, finishCount: 20);
            SeedCodes("TRC_TrackCode_Export", "W2", "BOX1", 3);
            Sql("UPDATE TRC_TrackCode_Export SET PackFlag = 4 WHERE JCode = 'BOX1-1'; UPDATE TRC_WorkTask SET E1 = '7' WHERE TaskNo = 'W2'");
            TRC_WorkTaskBll bll = new TRC_WorkTaskBll();

            JqGridParam grid = new JqGridParam { page = 1, rows = 10, sidx = "TaskNo", sord = "asc" };
            // The third argument filters by status, so only W2 counts. LineName is joined through
            // the task's line.
            DataTable page = bll.GetPageList("", "", "4", "", "", ref grid);
            Assert.Equal(1, grid.records);
            Assert.Equal("一线", page.Rows[0]["LineName"]);
            grid = new JqGridParam { page = 1, rows = 10, sidx = "TaskNo", sord = "asc" };
            // The fifth argument leaves W1 out, so W2 heads a list sorted by TaskNo.
            Assert.Equal("W2", bll.GetPageList("", "", "", "T1", "W1", ref grid).Rows[0]["TaskNo"]);

            Assert.Equal("1:10", bll.GetWorkTask("", "W1").Single().PackageCascade);
            Assert.Equal("W2", bll.GetWorkTasksByParam(new TRC_WorkTask { BatchNo = "B-W2" }).Single().TaskNo);
            // An empty parameter entity filters nothing and returns both tasks.
            Assert.Equal(2, bll.GetWorkTasksByParam(new TRC_WorkTask()).Count);

            List<TRC_WorkTask> counts = bll.ShowTaskNumberFinishInfo("W2");
            // Seven counts come back. The 1 matches the single code with PackFlag 4, and the 7
            // matches the E1 value set above.
            Assert.Equal(new int?[] { 3, 0, 0, 1, 0, 7, null }, counts.Select(c => c.TaskCount).ToArray());
        }

        [Fact]
        public void DeletesChangesRollsBackMergesAndLowersTasks()
        {
            SeedTask("W1", finishCount: 100);
            SeedTask("W2", finishCount: 30);
            SeedTask("W3");
            TRC_WorkTaskBll bll = new TRC_WorkTaskBll();

            // This overload takes the task number and new status and returns 1 for the updated
            // task.
            Assert.Equal(1, bll.ChangeWorkTaskStute("W1", "2"));
            Assert.Equal(2, Task("W1").Status);
            bll.BackTaskAction("W1");
            Assert.Equal(3, Task("W1").Status);

            // Merging by task number adds 100 + 30 = 130 to W1 and removes W2 entirely, so a
            // second merge throws.
            bll.MergerJcode("W1", "W2");
            Assert.Equal(130, Task("W1").FinishCount);
            Assert.Null(Task("W2"));
            Assert.ThrowsAny<Exception>(() => bll.MergerJcode("W1", "W2"));

            System.Data.Common.DbTransaction transaction;
            // The decrement runs in a transaction handed back through the out parameter. Rolling
            // back keeps 130, and committing gives 130 - 5 = 125.
            bll.TaskFinishCount("W1", 5, out transaction);
            transaction.Rollback();
            Assert.Equal(130, Task("W1").FinishCount);
            bll.TaskFinishCount("W1", 5, out transaction);
            transaction.Commit();
            Assert.Equal(125, Task("W1").FinishCount);

            Assert.Equal(1, bll.DeleteTask("W3"));
            Assert.Null(Task("W3"));
            // Deleting a task also deletes its line rows.
            Assert.Equal(0, new TRC_WorkTaskForSqlBll().Database.FindCountBySql("SELECT COUNT(*) FROM TRC_WorkTask_Line WHERE TaskNo = 'W3'"));
            Assert.Equal(4, new TRC_WorkTaskLogBll().Repository().FindListBySql("SELECT * FROM TRC_WorkTaskLog").Count(l => l.AddBy == "u1"));
        }

        [Fact]
        public void TaskActionSetsStatusThroughTheProcedure()
        {
            SeedTask("W1", status: 1);
            TRC_WorkTaskBll bll = new TRC_WorkTaskBll();
            // Each action sets the task's status to the enum's value. The last argument becomes
            // EditBy, and completion sets EndOn.
            foreach (TaskStatus status in new[] { TaskStatus.暂停, TaskStatus.已打印, TaskStatus.完成 })
            {
                Assert.True(bll.TaskAction("W1", 0, status, "line1").Result);
                Assert.Equal((int)status, Task("W1").Status);
            }
            Assert.Equal("line1", Task("W1").EditBy);
            Assert.NotNull(Task("W1").EndOn);

            // The return action lands in status 3, as BackTaskAction does.
            Assert.True(bll.TaskAction("W1", 0, TaskStatus.退回, "line1").Result);
            Assert.Equal(3, Task("W1").Status);
            Assert.Equal(2, new TRC_WorkTaskLogBll().Repository().FindListBySql("SELECT * FROM TRC_WorkTaskLog").Count(l => l.ActionDescription == TaskStatus.退回.ToString() || l.ActionType == "3"));
        }

        [Fact]
        public void ExportedActionFillsUnreadCodesIntoShortParents()
        {
            SeedTask("W1", status: 4);
            // PS1 puts ten singles in a box. BOX1 holds 7 and BOX2 holds 9, and five loose level-1
            // codes have no parent.
            SeedCodes("TRC_TrackCode", "W1", "BOX1", 7);
            SeedCodes("TRC_TrackCode", "W1", "BOX2", 9);
            for (int i = 1; i <= 5; i++)
            {
                Sql("INSERT INTO TRC_TrackCode (JCode, [Level], TaskNo) VALUES ('LOOSE" + i + "', 1, 'W1')");
            }

            // Exporting fills short boxes in order. BOX1 takes LOOSE1 to LOOSE3 to reach 10, BOX2
            // takes LOOSE4, LOOSE5 stays loose, and Fuzzy marks a filled code. The task ends in
            // status 6.
            Assert.True(new TRC_WorkTaskBll().TaskAction("W1", 0, TaskStatus.已导出, "line1").Result);

            DataTable codes = new TRC_WorkTaskForSqlBll().Database.FindTableBySql("SELECT JCode, ParentJCode, Fuzzy FROM TRC_TrackCode WHERE JCode LIKE 'LOOSE%' ORDER BY JCode");
            Assert.Equal(new[] { "BOX1", "BOX1", "BOX1", "BOX2", "" }, codes.Rows.Cast<DataRow>().Select(r => r["ParentJCode"].ToString()).ToArray());
            Assert.Equal(1, Convert.ToInt32(codes.Rows[0]["Fuzzy"]));
            Assert.Equal(6, Task("W1").Status);
        }

        [Fact]
        public void ExportTaskWritesSplitRelationFilesAndMarksTaskExported()
        {
            SeedTask("W1");
            TRC_WorkTask task = Task("W1");
            List<TrackCode> codes = new List<TrackCode>();
            // Two level-3 boxes each get nine singles with BatchNum1 2.
            for (int box = 1; box <= 2; box++)
            {
                codes.Add(new TrackCode { JCode = "BOX" + box, Level = 3, PackFlag = 0 });
                for (int i = 1; i <= 9; i++) codes.Add(new TrackCode { JCode = "BOX" + box + "-" + i, Level = 1, ParentJCode = "BOX" + box, PackFlag = 0, BatchNum1 = 2 });
            }
            TRC_Product product = new TRC_ProductBll().Repository().FindEntity(1);
            string msg, files;

            // ExportTask returns 1 and passes the written file names back joined by ';'. Here
            // there are two files, one per box.
            Assert.Equal(1, new TRC_WorkTaskBll().ExportTask(task, codes, product, "1:10", "一线", "L1", out msg, out files));

            string[] names = files.Split(';');
            Assert.Equal(2, names.Length);
            Assert.EndsWith("-2-1.xml", names[0]);
            XDocument first = XDocument.Load(File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "exportFile\\", names[0])));
            // Ten Code elements: the box and its nine singles.
            Assert.Equal(10, first.Descendants("Code").Count());
            Assert.Equal("B-W1", first.Descendants("Batch").Single().Attribute("batchNo").Value);
            Assert.Equal("2", first.Descendants("Code").Last().Attribute("batchNum").Value);
            Assert.Equal("阿莫西林", first.Descendants("Relation").Single().Attribute("productName").Value);
            XElement second = XDocument.Load(File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "exportFile\\", names[1]))).Descendants("Batch").Single();
            // The line name and line code passed to ExportTask appear as Batch attributes.
            Assert.Equal("一线:L1", second.Attribute("lineName").Value + ":" + second.Attribute("lineManager").Value);
            Assert.Equal(6, Task("W1").Status);
        }

        [Fact]
        public void SapOrderCreatesThenUpdatesItsTask()
        {
            SeedTask("W0");
            // Material SAP-1 (ID 5) maps to product 1, so a SAP order for it yields a T1 task.
            Sql("INSERT INTO TRC_Materiel_SAP (ID, ProductNo, ProductName) VALUES (5, 'SAP-1', '阿莫西林'); INSERT INTO TRC_MaterielProduct (MaterielID, ProductID) VALUES (5, 1)");
            TRC_WorkTaskBll bll = new TRC_WorkTaskBll();
            TRC_WorkTaskBll.SAPTask order = new TRC_WorkTaskBll.SAPTask { Processorder_No = "PO-1", Material_No = "SAP-1", Gmp_batch = "B9", Ciquantity = 2.5m, Production_Line = "L1", Produce_date = new DateTime(2026, 12, 1) };

            JsonMessage created = bll.NewSapTask(order);
            Assert.True(created.Success, created.Message);
            TRC_WorkTask task = bll.GetWorkTasksByParam(new TRC_WorkTask { BatchNo = "B9" }).Single();
            Assert.Equal(DateTime.Now.ToString("yyyyMMdd") + "0001", task.TaskNo);
            // Ciquantity 2.5 is stored as a TaskCount of 2. The task number comes from the day's
            // WorkTask counter.
            Assert.Equal(2, task.TaskCount);
            Assert.Equal("T1", task.TypeNo);

            order.Gmp_batch = "B10";
            // The same process order with a new batch updates the existing task instead of adding
            // one.
            Assert.True(bll.NewSapTask(order).Success);
            Assert.Equal(task.TaskNo, bll.GetWorkTasksByParam(new TRC_WorkTask { BatchNo = "B10" }).Single().TaskNo);

            Sql("UPDATE TRC_WorkTask SET Status = 1 WHERE TaskNo = '" + task.TaskNo + "'");
            // Once the task is in status 1, the same order is refused. An unknown material is
            // refused as well.
            Assert.False(bll.NewSapTask(order).Success);
            Assert.False(bll.NewSapTask(new TRC_WorkTaskBll.SAPTask { Processorder_No = "PO-2", Material_No = "NONE" }).Success);
        }

        [Fact]
        public void NtExchangeAndHelpers()
        {
            SeedTask("W1");
            SeedTask("W2");
            SeedCodes("TRC_TrackCode_Export", "W1", "BOX1", 1);
            TRC_WorkTaskBll bll = new TRC_WorkTaskBll();
            // Stores one extension value for W1, which GetNTWorkTaskExtend reads back.
            bll.InsertNtData(new List<Trc_WorkTask_Extend> { new Trc_WorkTask_Extend { TaskNo = "W1", ExtendName = "线长", ExtendValue = "张三", IsDisplay = true } }, null, true);

            // The filter is a list of quoted task numbers. Without it every task comes back.
            Assert.Equal(new[] { "W1", "W2" }, bll.GetNTWorkTasks("'W1', 'W2'").Select(t => t.TaskNo).ToArray());
            Assert.Equal(2, bll.GetNTWorkTasks().Count);
            // Two codes for W1: BOX1 and its one single.
            Assert.Equal(2, bll.GetNTTrackCodes("W1").Count);
            Assert.Equal("张三", bll.GetNTWorkTaskExtend("W1").Single().ExtendValue);

            Sql("INSERT INTO TRC_Product_RCode (TypeNo, RCode, FlagDelete) VALUES ('T1', '12345', 0)");
            Sql("INSERT INTO TRC_ParaSet (ParaCode, ParaValue) VALUES ('IsShowAllProductDetailWithoutCode', '1')");
            // With the parameter row set, the result is the code's first two characters followed
            // by the registered RCode. Here that is "81" plus "12345".
            Assert.Equal("8112345", bll.GetJcodeToTableName("811234567890", "T1"));

            // The test expects the copied TaskNo to come back as "", while BatchNo is copied as
            // given.
            TRC_WorkTask copy = (TRC_WorkTask)TRC_WorkTaskBll.PropertyCopy(new TRC_WorkTask { TaskNo = "empty", BatchNo = "B1" }, new TRC_WorkTask());
            Assert.Equal("", copy.TaskNo);
            Assert.Equal("B1", copy.BatchNo);

            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gz.txt");
            File.WriteAllText(path, "追溯码");
            // ConvertGzBase returns the file's contents gzip-compressed and Base64-encoded.
            // Decoding and decompressing restores the text.
            using (GZipStream gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(bll.ConvertGzBase(path))), CompressionMode.Decompress))
            using (StreamReader reader = new StreamReader(gzip))
            {
                Assert.Equal("追溯码", reader.ReadToEnd());
            }
            File.WriteAllText(path, "");
            // An empty file is converted without an exception.
            new TRC_WorkTaskForSqlBll().ConvertGzBase(path);
            File.WriteAllText(path, "");
        }
    }
}
