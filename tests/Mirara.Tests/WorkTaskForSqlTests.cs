/*
 * Tests TRC_WorkTaskForSqlBll, TRC_TaskOrderBll and TRC_UserCountingBll. The data comes from
 * WorkTaskTests.SeedTask and SeedCodes, brought in by the static import. The tests cover paging
 * with filters and department data scope, reading tasks by number, ID and batch, and code grids
 * and KPI views. They also cover auditing, extension values, status changes inside and outside a
 * caller's transaction, merging, and code maintenance through procedures. The signed-in user in
 * these tests belongs to department d1, and the task logs record u1 as AddBy. Each test reseeds
 * what it needs, and the local Task helper rereads a task after each change.
 */
using System;
using System.Data;
using System.Linq;
using Mirara.Business;
using Mirara.DataAccess;
using Mirara.Entity;
using Mirara.Utilities;
using Xunit;
using static Mirara.Tests.WorkTaskTests;

namespace Mirara.Tests
{
    /// <summary>
    /// The task records of TRC_WorkTaskForSqlBll, task orders and operator counts.
    /// </summary>
    public class WorkTaskForSqlTests : DbTest
    {
        /// <summary>
        /// Hides the inherited Grid with a 20-row first page sorted ascending, by TaskNo unless
        /// another column is given.
        /// </summary>
        private static new JqGridParam Grid(string sidx = "TaskNo")
        {
            return new JqGridParam { page = 1, rows = 20, sidx = sidx, sord = "asc" };
        }

        /// <summary>
        /// Rereads the task from the database, so assertions see the stored state after each call.
        /// It returns null for an unknown task number.
        /// </summary>
        private static TRC_WorkTask Task(string taskNo)
        {
            return new TRC_WorkTaskForSqlBll().GetWorkTaskByTaskNo(taskNo);
        }

        [Fact]
        public void PagesTasksWithFiltersAndDataPermission()
        {
            SeedTask("W1");
            SeedTask("W2", status: 4);
            Sql("UPDATE TRC_WorkTask SET ProductOdd = 'PO-77' WHERE TaskNo = 'W2'");
            TRC_WorkTaskForSqlBll bll = new TRC_WorkTaskForSqlBll();

            // The signed-in user (department d1) may see no line's department yet.
            JqGridParam grid = Grid();
            // Without a data scope row for d1, even the task on dep1's line L1 is filtered out.
            Assert.Equal(0, bll.GetPageList("", "", "", "", "", ref grid).Rows.Count);
            Sql("INSERT INTO Base_DataScopePermission (ObjectId, ResourceId) VALUES ('d1', 'dep1')", "ConnectionString_Base");

            grid = Grid();
            // After the scope row is added both tasks are visible, and grid.records receives the
            // total count.
            DataTable all = bll.GetPageList("", "", "", "", "", ref grid);
            Assert.Equal(2, grid.records);
            // ProductName is composed from the type number, name, spec and package spec, with the
            // spacing shown.
            Assert.Equal("T1 阿莫西林 0.25g   10粒", all.Rows[0]["ProductName"]);
            Assert.Equal("2028-11-30", all.Rows[0]["OverdueDate"]);
            grid = Grid();
            // "77" matches inside the ProductOdd set above. MoreStatus carries inner quotes so
            // that it reads as the two statuses 3 and 4, and W2 is in status 4.
            Assert.Equal("W2", bll.GetPageList("", "77", "", "", "", ref grid, MoreStatus: "3','4").Rows.Cast<DataRow>().Single()["TaskNo"]);
            grid = Grid();
            // SeedTask takes the AddOn day from the last character of the task number, so W1 is
            // added on day 11 and W2 on day 12. The one-day range, line L1 and the task list leave
            // only W1.
            Assert.Equal("W1", bll.GetPageList("", "", "", "", "", ref grid, new[] { "W1" }, LineNo: "L1", StrDate: "2026-12-11", EndDate: "2026-12-11").Rows.Cast<DataRow>().Single()["TaskNo"]);
            grid = Grid();
            Assert.Equal(0, bll.GetPageList("", "", "", "", "", ref grid, DepartmentId: "dep2").Rows.Count);
            // Fills in the source code, contact C1 and company co1, so the call below can set
            // every filter at once.
            Sql("UPDATE TRC_Product SET SourceCode = 'SRC-9'; INSERT INTO Trc_Contact (ContactNo) VALUES ('C1'); UPDATE TRC_WorkLine SET CompanyId = 'co1'");
            grid = Grid();
            // With every positional filter set, W1 still matches alone. "RC-9" is a fragment of
            // the source code SRC-9, and the date pairs bracket the production and overdue dates.
            Assert.Equal(1, bll.GetPageList("B-W1", "", "", "T1", "W9", ref grid, null, "", "", "", "2026-11-30", "2026-12-01", "2028-11-01", "2028-12-31", "co1", "", "RC-9", "", "C1").Rows.Count);
        }

        [Fact]
        public void ReadsTasksInEveryForm()
        {
            SeedTask("W1");
            // A second line row for W1 is why GetWorkTask("", "W1") returns two items: one per
            // line.
            Sql("INSERT INTO TRC_WorkTask_Line (TaskNo, [LineNo]) VALUES ('W1', 'L2')");
            TRC_WorkTaskForSqlBll bll = new TRC_WorkTaskForSqlBll();

            Assert.Equal(2, bll.GetWorkTask("", "W1").Count);
            Assert.Equal("2028-11-30", bll.GetWorkTask("", "W1")[0].OverdueDate);
            // GetWorkTasko formats ProductName as name and package spec joined by an underscore.
            Assert.Equal("阿莫西林_10粒", bll.GetWorkTasko("W1")[0].ProductName);
            int id = bll.GetWorkTask("W1").Single().ID.Value;
            Assert.Equal("W1", bll.GetWorkTask("", Id: id.ToString()).Single().TaskNo);
            Assert.Equal("W1", bll.GetWorkTaskByBatchNo("B-W1", "T1").Single().TaskNo);
            Assert.Null(bll.GetWorkTaskByTaskNo("W9"));
            // One task carries number W1.
            Assert.Equal(1, bll.CheckTaskCount("W1"));
        }

        [Fact]
        public void CodeGridsKpiViewsAndRemoveReport()
        {
            // The export table gets BOX1 and BOX2 with two singles each. The plain table gets
            // LOOSE and one single with PackFlag 1, and that single is then detached from its
            // parent.
            SeedTask("W1");
            SeedCodes("TRC_TrackCode_Export", "W1", "BOX1", 2);
            SeedCodes("TRC_TrackCode_Export", "W1", "BOX2", 2);
            SeedCodes("TRC_TrackCode", "W1", "LOOSE", 1, packFlag: 1);
            Sql("UPDATE TRC_TrackCode SET ParentJCode = NULL WHERE JCode = 'LOOSE-1'; INSERT INTO Trc_RemoveReport (TaskNo, JCode) VALUES ('W1', 'X1')");
            TRC_WorkTaskForSqlBll bll = new TRC_WorkTaskForSqlBll();

            JqGridParam grid = Grid("JCode");
            // With the -1 arguments and a range covering the EditOn day, the test expects BOX2 as
            // the only row.
            DataTable boxes = bll.GetTaskPageCodes("2", "W1", -1, new DateTime(2026, 12, 1), new DateTime(2026, 12, 31), -1, ref grid);
            Assert.Equal("BOX2", boxes.Rows.Cast<DataRow>().Single()["JCode"]);
            grid = Grid("JCode");
            // A range after the EditOn day returns no codes.
            Assert.Equal(0, bll.GetTaskPageCodes("", "W1", -1, new DateTime(2027, 1, 1), new DateTime(2027, 1, 2), -1, ref grid).Rows.Count);
            Sql("UPDATE TRC_TrackCode_Export SET VerNo = '1' WHERE JCode = 'BOX1'");
            grid = Grid("JCode");
            // The last argument selects by VerNo, so once BOX1 is stamped '1' it alone comes back.
            Assert.Equal("BOX1", bll.GetTaskPageCodes("", "W1", -1, new DateTime(2026, 12, 1), new DateTime(2026, 12, 31), 1, ref grid).Rows.Cast<DataRow>().Single()["JCode"]);
            grid = Grid("JCode");
            // The loose-code grid returns both the LOOSE box and its detached single, in JCode
            // order.
            Assert.Equal(new[] { "LOOSE", "LOOSE-1" }, bll.GetSanzhuangCodes("", "W1", ref grid).Rows.Cast<DataRow>().Select(r => r["JCode"]).ToArray());

            grid = Grid("任务号");
            // The view name is an argument, and the sort column is a view column with a Chinese
            // name. The box count of 2 equals BOX1 and BOX2.
            Assert.Equal(2L, bll.GetPageListKPI("W1", "阿莫", "", "一线", "", "", "", "", "uv_Trc_WorkBox_KPI", ref grid).Rows[0]["箱数"]);
            grid = Grid("任务号");
            // Four, the number of singles under the two boxes.
            Assert.Equal(4L, bll.GetPageListKPI("", "", "B-W1", "", "", "", "", "", "uv_Trc_WorkBoxProSum_KPI", ref grid).Rows[0]["数量"]);
            grid = Grid("校验时间");
            // Six rows for the single day, the same count as all the export codes seeded with that
            // EditOn.
            Assert.Equal(6, bll.GetPageListKPI("W1", "", "", "", "", "", "2026-12-05", "2026-12-05", "v_Trc_CheckRecord_Report", ref grid).Rows.Count);
            // A name that is not one of the report views is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => bll.GetPageListKPI("", "", "", "", "", "", "", "", "TRC_Users", ref grid));
            grid = Grid("ID");
            Assert.Equal("X1", bll.GetRemoveReportPageList("W1", ref grid).Rows[0]["JCode"]);
        }

        [Fact]
        public void AuditsTaskAndKeepsItsExtensionValues()
        {
            SeedTask("W1");
            // The task's WorkLineNo is what the audit turns into a TRC_WorkTask_Line row for L2.
            Sql("UPDATE TRC_WorkTask SET WorkLineNo = 'L2' WHERE TaskNo = 'W1'");
            TRC_WorkTaskForSqlBll bll = new TRC_WorkTaskForSqlBll();

            Assert.Equal(1, bll.SaveAuditTask("W1", "质检员"));
            Assert.Equal(1, Task("W1").Status);
            Assert.Equal("质检员", Task("W1").AuditBy);
            Assert.Equal(1, Rows("SELECT * FROM TRC_WorkTask_Line WHERE [LineNo] = 'L2'").Rows.Count);
            // An unknown task number audits nothing and returns 0.
            Assert.Equal(0, bll.SaveAuditTask("W9", "质检员"));
            bll.WriteLog("W1", OperationType.Update, "1", "审核");
            // WriteLog stores the task number as ObjectId in the Base database's Base_SysLog
            // table.
            Assert.Equal("W1", new ProviderDatabase("ConnectionString_Base").FindTableBySql("SELECT ObjectId FROM Base_SysLog WHERE Remark = '审核'").Rows.Cast<DataRow>().Single()[0]);

            bll.SaveTaskExtendValues(new Trc_WorkTaskExtend { TaskNo = "W1", Mapings = "[{\"Name\":\"班长\",\"Value\":\"O'Neil\",\"IsDisplay\":true},{\"Name\":\"温度\",\"Value\":\"20\"}]" });
            // The second save replaces the whole set. The second entry from the first save is
            // gone, and the one value left is the newest.
            bll.SaveTaskExtendValues(new Trc_WorkTaskExtend { TaskNo = "W1", Mapings = "[{\"Name\":\"班长\",\"Value\":\"李四\",\"IsDisplay\":true}]" });
            Trc_WorkTaskExtendObj value = bll.GetTaskExtendValues("W1").DBValues.Single();
            Assert.Equal("李四", value.Value);
            Assert.True(value.IsDisplay);
        }

        [Fact]
        public void DeletesChangesRollsBackAndMergesTasks()
        {
            SeedTask("W1", status: 4, finishCount: 10);
            SeedTask("W2", finishCount: 5);
            SeedTask("W3");
            SeedCodes("TRC_TrackCode_Export", "W2", "BOX1", 1);
            TRC_WorkTaskForSqlBll bll = new TRC_WorkTaskForSqlBll();

            // BackTaskAction moves the task to status 3 and resets FinishCount to 0. An unknown
            // task throws.
            bll.BackTaskAction("W1");
            Assert.Equal(3, Task("W1").Status);
            Assert.Equal(0, Task("W1").FinishCount);
            Assert.ThrowsAny<Exception>(() => bll.BackTaskAction("W9"));

            Assert.Equal(1, bll.ChangeWorkTaskStute("W1", "3", "暂停说明"));
            bll.ChangeWorkTaskStuteNew("W1", "5");
            Assert.Equal(5, Task("W1").Status);
            IDatabase database = bll.Database;
            System.Data.Common.DbTransaction transaction = database.BeginTrans();
            // This overload runs inside the caller's transaction, so rolling that transaction back
            // leaves status 5 in place.
            bll.ChangeWorkTaskStute("W1", "6", database, transaction);
            database.Rollback();
            Assert.Equal(5, Task("W1").Status);

            System.Data.Common.DbTransaction merge;
            // This merge takes task IDs. W1's count becomes 0 + 5 = 5, W2 is only flagged deleted,
            // and W2's two export codes move to W1. An unknown ID throws.
            bll.MergerJcode(Task("W1").ID.ToString(), Task("W2").ID.ToString(), out merge);
            Assert.Equal(5, Task("W1").FinishCount);
            Assert.Equal(1, Task("W2").FlagDelete);
            Assert.Equal(2, Rows("SELECT * FROM TRC_TrackCode_Export WHERE TaskNo = 'W1'").Rows.Count);
            Assert.ThrowsAny<Exception>(() => bll.MergerJcode(Task("W1").ID.ToString(), "999", out merge));

            Assert.Equal(1, bll.DeleteTask("W3"));
            Assert.Null(Task("W3"));
            // Three log rows by u1 across W1 and W3, written by the calls above.
            Assert.Equal(3, new TRC_WorkTaskLogBll().Repository().FindListBySql("SELECT * FROM TRC_WorkTaskLog WHERE TaskNo IN ('W1', 'W3') AND AddBy = 'u1'").Count);
        }

        [Fact]
        public void CodeMaintenanceThroughProcedures()
        {
            SeedTask("W1");
            SeedCodes("TRC_TrackCode_Export", "W1", "BOX1", 2);
            // The plain table gets LOOSE with two singles, all with PackFlag 1.
            SeedCodes("TRC_TrackCode", "W1", "LOOSE", 2, packFlag: 1);
            TRC_WorkTaskForSqlBll bll = new TRC_WorkTaskForSqlBll();

            // The replace returns a text result. Replacing box BOX1 with BOX9 reparents both
            // singles to BOX9.
            Assert.Equal("替换成功", bll.ReplaceJcode("W1", "P001", "BOX1", "BOX9"));
            Assert.Equal(2, Rows("SELECT * FROM TRC_TrackCode_Export WHERE ParentJCode = 'BOX9'").Rows.Count);
            // BOX1 no longer exists after the first replace, and the second attempt reports that.
            Assert.Equal("原码不存在", bll.ReplaceJcode("W1", "P001", "BOX1", "BOX8"));
            // BOX1-2 already exists, so it cannot become the new code.
            Assert.Equal("新码已使用", bll.ReplaceJcode("W1", "P001", "BOX1-1", "BOX1-2"));
            // Under an unknown task the replace does not succeed.
            Assert.NotEqual("替换成功", bll.ReplaceJcode("W9", "P001", "BOX1-1", "BOX1-3"));

            // Releasing BOX9 returns "2", the number of singles that had it as parent, and leaves
            // no parented export codes.
            Assert.Equal("2", bll.RelieveJcode("BOX9", "1"));
            Assert.Equal(0, Rows("SELECT * FROM TRC_TrackCode_Export WHERE ParentJCode IS NOT NULL").Rows.Count);

            // A comma-separated list clears PackFlag on the two singles only. In JCode order,
            // LOOSE keeps 1 and the singles get 0.
            Assert.Equal(1, bll.CancelBulk("LOOSE-1,LOOSE-2", false));
            Assert.Equal(new[] { 1, 0, 0 }, Rows("SELECT PackFlag FROM TRC_TrackCode ORDER BY JCode").Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0])).ToArray());
            // With the flag true the argument is a task number, and every code of that task is
            // cleared. The transfer log records the cancellation.
            Assert.Equal(1, bll.CancelBulk("W1", true));
            Assert.Equal(0, Rows("SELECT * FROM TRC_TrackCode WHERE PackFlag = 1").Rows.Count);
            Assert.Equal("LOOSE-1", Rows("SELECT StartNo FROM TRC_TrackCode_Trans_Log WHERE TransType = '取消散装'").Rows[0][0]);

            Assert.Equal(1, bll.UploadDataToERP("W1"));
            // The ERP row's Quantity is 2.
            Assert.Equal(2, Convert.ToInt32(Rows("SELECT Quantity FROM Trc_ERP_SendInvInfo WHERE TaskNo = 'W1'").Rows[0][0]));
        }

        [Fact]
        public void TaskOrdersPagedReadAddedAndExtended()
        {
            Sql("INSERT INTO TRC_Materiel_SAP (ProductNo, ProductName, Spec) VALUES ('SKU1', '物料名', '1g')");
            TRC_TaskOrderBll bll = new TRC_TaskOrderBll();
            // O1 uses a SAP material SKU and O2 uses the product type T1. The two page calls show
            // the product name coming from the material table or from TRC_Product, depending on
            // the SKU.
            Assert.Equal(1, bll.Insert(new TRC_TaskOrder { ID = 9, OrderNo = "O1", SKU = "SKU1", BatchNo = "B1", CompanyCode = "C01", Status = 3, ProductOn = new DateTime(2026, 12, 1) }));
            bll.Insert(new TRC_TaskOrder { OrderNo = "O2", SKU = "T1", BatchNo = "B2" });
            WorkTaskTests.SeedTask("W1");

            JqGridParam grid = Grid("OrderNo");
            // A one-day range, a "C0" fragment of company code C01 and status 0 leave O1 alone,
            // even though O1 was inserted with Status 3.
            DataTable page = bll.GetPageList("", "", "", "2026-12-01", "2026-12-01", "", "", 0, "C0", ref grid);
            Assert.Equal("物料名", page.Rows.Cast<DataRow>().Single()["productname"]);
            grid = Grid("OrderNo");
            Assert.Equal("阿莫西林", bll.GetPageList("B2", "", "T1", "", "", "", "", null, "", ref grid).Rows[0]["productname"]);
            Assert.Equal("1g", bll.GetTaskOrderByOrderNo("O1").Rows[0]["Spec"]);

            bll.SaveOrderExtendValues(new Trc_WorkTaskExtend { TaskNo = "O1", Mapings = "[{\"Name\":\"客户\",\"Value\":\"甲\",\"IsDisplay\":false}]" });
            Trc_WorkTaskExtendObj value = bll.GetOrderExtendValues("O1").DBValues.Single();
            Assert.Equal("甲", value.Value);
            // IsDisplay false is stored and read back as false.
            Assert.False(value.IsDisplay);
        }

        [Fact]
        public void OperatorCountsAndEnabledUsers()
        {
            SeedTask("W1");
            // op2 is disabled. The two plan-complete log entries give the operator list a latest
            // date to report.
            Sql(@"INSERT INTO TRC_Users (UserCode, UserName, Enabled) VALUES ('op1', '王五', 1), ('op2', '赵六', 0);
                  INSERT INTO TRC_UserCounting (TaskNo, UserCode, AMount) VALUES ('W1', 'op1', 40), ('W1', 'op2', 60);
                  INSERT INTO TRC_WorkTaskLog (TaskNo, ActionDescription, AddOn) VALUES ('W1', '计划完工', '2026-12-03'), ('W1', '计划完工', '2026-12-04')");
            TRC_UserCountingBll bll = new TRC_UserCountingBll();

            JqGridParam grid = Grid("UserCode");
            DataRow row = bll.GetPageList("op1", "W1", ref grid).Rows.Cast<DataRow>().Single();
            Assert.Equal("王五", row["username"]);
            // Eaddon holds the later of the two log dates.
            Assert.Equal("2026-12-04", row["Eaddon"].ToString());
            // The list form takes comma-separated user codes and returns the disabled operator as
            // well.
            Assert.Equal(2, bll.GetPageListAll("op1,op2", "W1").Rows.Count);
            grid = Grid("UserCode");
            Assert.Equal("王五", bll.GetUserPageList("王", ref grid).Rows.Cast<DataRow>().Single()["UserName"]);
            grid = Grid("UserCode");
            // With no name filter only the enabled user is listed.
            Assert.Equal(1, bll.GetUserPageList("", ref grid).Rows.Count);
        }
    }
}
