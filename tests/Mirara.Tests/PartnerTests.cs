/*
 * Runs the partner-side business classes against seeded rows in the main and base databases.
 * Contacts are found by category, name and GLN, exported to a column template, imported back from
 * a workbook built from that template, and loaded from a comma-separated text file. Packing links
 * between codes are then grouped, moved and cancelled. Agents are bound to contacts and shown with
 * names looked up in the base database. Production lines are listed, tied to tasks, given speeds
 * and built into trees, and raw scans and upload requests are paged and have their statuses
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Mirara.Business;
using Mirara.Entity;
using Mirara.Utilities;
using NPOI.SS.UserModel;
using Xunit;

namespace Mirara.Tests
{
    /// <summary>
    /// Partners (contacts), agents, production lines, raw-material scans and upload requests.
    /// </summary>
    public class PartnerTests : DbTest
    {

        [Fact]
        public void ContactsFoundExportedImportedAndPackingChanged()
        {
            // C1 is a brand owner with RunTimeInv 5; BOX1 already holds S1, while S2 and S3 are
            // loose.
            Sql(@"INSERT INTO Trc_Contact (ContactNo, ContactName, FullName, Category, GLN, SGLN, LicenseExp) VALUES ('C1', '甲药业', '甲药业有限公司', 1, '0690000000001.1', '0690000000001', '2027-12-31'), ('C2', '乙医院', '乙医院', 2, NULL, NULL, NULL);
                  INSERT INTO Trc_BrandOwner (BrandOwnerNo, RunTimeInv) VALUES ('C1', 5);
                  INSERT INTO TRC_TrackCode_Export (JCode, [Level], ParentJCode) VALUES ('BOX1', 2, NULL), ('S1', 1, 'BOX1'), ('S2', 1, NULL), ('S3', 1, NULL)");
            Trc_ContactBll bll = new Trc_ContactBll();

            JqGridParam grid = Grid();
            // Category 1 with the keyword 甲 finds C1 alone, carrying the brand owner's RunTimeInv.
            Assert.Equal(5L, Convert.ToInt64(bll.GetPageList("甲", "1", "", ref grid).Rows.Cast<DataRow>().Single()["RunTimeInv"]));
            Assert.Equal(2, bll.GetList("1,2").Rows.Count);
            // Both categories, narrowed by the name 医院, leave only C2.
            Assert.Equal("C2", bll.GetList2("1,2", "医院").Rows.Cast<DataRow>().Single()["ContactNo"]);
            Assert.Equal("甲药业有限公司", bll.GetFormList("C1").Rows[0]["FullName"]);
            Assert.Equal(2, bll.GetListP("C").Rows.Count);
            // C1 is matched by its SGLN and GLN pair.
            Assert.Equal("C1", bll.GetContactByGLN("0690000000001", "0690000000001.1").ContactNo);
            Assert.Equal("乙医院", bll.GetContactsByCategory("2").Single().ContactName);

            DataTable data, detail;
            string columns, name;
            bll.GetExcellTemperature(out data, out detail, out columns, out name);
            // The template's column list is pipe-separated and has one entry per data column, with
            // GLN and SGLN at positions 3 and 4.
            Assert.Equal(columns.Split('|').Length, data.Columns.Count);
            Assert.Equal("GLN|SGLN", data.Columns[3].ColumnName + "|" + data.Columns[4].ColumnName);
            Assert.Equal("2027-12-31", data.Rows[0]["LicenseExp"]);

            IWorkbook book = new NPOI.HSSF.UserModel.HSSFWorkbook();
            ISheet sheet = book.CreateSheet("c");
            // The first row repeats the template headings; C3 is a full new contact, and C1 is a
            // short row of five cells that renames an existing one.
            string[][] cells = { columns.Split('|'), new[] { "C3", "丙公司全称", "丙公司", "G3", "S3", "浙江", "杭州", "文一路", "310000", "", "中国", "0571", "王", "", "a@b.c", "" },
                new[] { "C1", "甲药业新名", "甲药业", "G1", "S1" } };
            for (int r = 0; r < cells.Length; r++)
            {
                IRow row = sheet.CreateRow(r);
                for (int c = 0; c < cells[r].Length; c++) row.CreateCell(c).SetCellValue(cells[r][c]);
            }
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "contacts.xls");
            using (FileStream stream = File.Create(file)) book.Write(stream);
            // Two data rows: C3 is added and C1 is updated.
            Assert.Equal("导入成功，总数量：2，导入新增：1，导入更新：1", bll.ImportExcelContact(file));
            Assert.Equal("杭州", bll.GetFormList("C3").Rows[0]["Add_City"]);
            Assert.Equal("甲药业新名", bll.GetFormList("C1").Rows[0]["FullName"]);
            // Importing the same file again counts both rows as updates, since both now exist.
            Assert.Equal("导入成功，总数量：2，导入新增：0，导入更新：2", bll.ImportExcelContact(file));

            string text = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "agents.txt");
            // Three lines, one of them blank: C4 is new, C1 is already stored, and the blank line
            // counts only toward the total.
            File.WriteAllText(text, "丁公司全称,丁公司,C4\r\n\r\n甲全称,甲,C1\r\n", Encoding.UTF8);
            Assert.Equal("文件总数：3,成功上传：1,重复上传：1", bll.ExpTextAgent(text));
            // A contact made from the text file is stored with category 10.
            Assert.Equal(10, bll.Repository().FindEntity("C4").Category);

            // After grouping, BOX1 holds S1, S2 and S3; Replace and Cancel then report 4 and 3
            // rows, and the final query finds no code left with a parent.
            Assert.Equal(3, bll.Group("BOX1", "S2,S3"));
            Assert.Equal(4, bll.Replace("BOX1", "BOX9"));
            Assert.Equal(3, bll.Cancel("BOX9"));
            Assert.Empty(Rows("SELECT * FROM TRC_TrackCode_Export WHERE ParentJCode IS NOT NULL").Rows);
        }

        [Fact]
        public void AgentsFoundImportedAndBoundToContacts()
        {
            Sql(@"INSERT INTO Trc_Agent (ID, AgnetNo, Name, Province, City) VALUES (1, 'A1', '华东代理', '33', '3301');
                  INSERT INTO Trc_Contact (ID, ContactNo, ContactName) VALUES (7, 'C1', '甲药业'), (8, 'C2', '乙医院')");
            Sql("INSERT INTO Base_ProvinceCity (Code, FullName) VALUES ('33', '浙江省'), ('3301', '杭州市')", "ConnectionString_Base");
            Trc_AgentBll bll = new Trc_AgentBll();

            // The empty id in the list is skipped, so one link is made.
            Assert.Equal(1, bll.BatchAddAgentContact("1", new[] { "7", "" }));
            // Binding C2 after C7's contact leaves the page showing only C2, as the contact column
            // below shows.
            Assert.Equal(1, bll.BatchAddAgentContact("1", new[] { "8" }));
            JqGridParam grid = Grid("ID");
            DataRow row = bll.GetPageList("华东", ref grid).Rows.Cast<DataRow>().Single();
            // Province codes are shown as full names from Base_ProvinceCity on the base
            // connection, and the contact column joins number and name with a space.
            Assert.Equal("浙江省", row["Province"]);
            Assert.Equal("C2 乙医院", row["ContactNo"]);
            Assert.Equal("A1", bll.GetAgentInfo("A1").Single().AgnetNo);
            Assert.Single(bll.GetAgentList("东"));
            Assert.Equal("华东代理", bll.GetAgnetInfo("A1").Name);

            bll.AddAgent(new Trc_Agent { AgnetNo = "A9", Name = "不存" });
            Assert.Null(bll.GetAgnetInfo("A9").AgnetNo);

            string text = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "agent-list.txt");
            File.WriteAllText(text, "西南代理,备注,A2\r\n\r\n华北代理,,A3\r\n", Encoding.UTF8);
            // Three lines, one of them blank: both agents are added, none are repeats, and the
            // second field becomes the memo.
            Assert.Equal("文件总数：3,成功上传：2,重复上传：0", bll.ExpTextAgent(text, "E1"));
            Assert.Equal("备注", bll.GetAgnetInfo("A2").Memo);
        }

        [Fact]
        public void LinesTheirTasksProductsSpeedsAndTrees()
        {
            // L1 and L2 hang under L0; only L2 belongs to dep2, and only dep1 has a data-scope
            // row.
            Sql(@"INSERT INTO TRC_WorkLine ([LineNo], LineName, LineManager, ParentLineNo, State, FlagDelete, CompanyId, DepartmentId) VALUES
                      ('L0', '车间', 'm1', '0', 1, 0, 'co1', 'dep1'), ('L1', '一线', 'm1', 'L0', 1, 0, 'co1', 'dep1'), ('L2', '二线', NULL, 'L0', 1, 0, 'co1', 'dep2');
                  INSERT INTO TRC_Product (ID, TypeNo, ProductName, SourceCode) VALUES (1, 'T1', '阿莫西林', 'ERP1');
                  INSERT INTO TRC_WorkTask (TaskNo, BatchNo, TypeNo) VALUES ('W1', 'B1', 'T1'); INSERT INTO TRC_WorkTask_Line (TaskNo, [LineNo]) VALUES ('W1', 'L1')");
            Sql(@"INSERT INTO Base_User (UserId, Account, RealName) VALUES ('m1', 'li', '李经理');
                  INSERT INTO Base_DataScopePermission (ObjectId, ResourceId) VALUES ('d1', 'dep1');
                  INSERT INTO Base_Company (CompanyId, Code, FullName) VALUES ('co1', 'C01', '一厂')", "ConnectionString_Base");
            TRC_WorkLineBll bll = new TRC_WorkLineBll();

            JqGridParam grid = Grid("LineNo");
            DataTable lines = bll.GetPageList("", "", "", "", ref grid);
            // With no company or department given, L0 and L1 come back and L2 does not; naming co1
            // and dep2 below brings back L2.
            Assert.Equal(new[] { "L0", "L1" }, lines.Rows.Cast<DataRow>().Select(r => r["LineNo"]).ToArray());
            Assert.Equal("李经理", lines.Rows[0]["managename"]);
            grid = Grid("LineNo");
            Assert.Equal("L2", bll.GetPageList("二", "co1", "dep2", "", ref grid).Rows.Cast<DataRow>().Single()["LineNo"]);

            Assert.Equal("一线", bll.GetWorkLineToTask("W1").Single().LineName);
            Assert.Equal("dep1", bll.GetWorkLineByLineNo("L1").DepartmentId);
            Assert.Equal("L1", bll.GetWorkLineInfo("W1").Single().LineNo);
            // The line named in the second argument is left out of the list.
            Assert.Equal(new[] { "L0", "L2" }, bll.GetList("", "L1").Rows.Cast<DataRow>().Select(r => r[0]).ToArray());

            bll.SetProdSpeed("T1", "L1", 120);
            // The second speed for the same product and line replaces the first, and a pair that
            // was never set reads as 0.
            bll.SetProdSpeed("T1", "L1", 150);
            Assert.Equal(150, bll.GetProdSpeed("T1", "L1"));
            Assert.Equal(0, bll.GetProdSpeed("T1", "L2"));
            // The last argument names the view to read, and ERP1 matches the product's SourceCode.
            Assert.Equal("ERP1", bll.GetPageLineProList("L1", "T1", "ERP1", "uv_Trc_LineProduct").Rows.Cast<DataRow>().Single()["ERP产品编码"]);

            List<TreeJsonEntity> taskTree = bll.TreeJson("SELECT w.BatchNo, w.TaskNo, l.[LineNo] FROM TRC_WorkTask w JOIN TRC_WorkTask_Line l ON l.TaskNo = w.TaskNo");
            // The node for task W1 takes batch B1 as its parent.
            Assert.Equal("B1", taskTree.Single(t => t.id == "W1").parentId);
            Assert.Equal("C01", bll.GetCompanyNoByComID("co1"));
            // A null company id gives an empty string.
            Assert.Equal("", bll.GetCompanyNoByComID(null));
        }

        [Fact]
        public void RawScansAndUploadRequests()
        {
            Sql(@"INSERT INTO Trc_RawScan (RawNo, AddOn, AddBy) VALUES ('R1', '2026-12-10 08:00:00', 'u1'), ('R2', '2026-12-12 08:00:00', 'u1');
                  INSERT INTO TRC_Product (TypeNo, ProductName, ContactNo) VALUES ('T1', '阿莫西林', 'C1'); INSERT INTO Trc_Contact (ContactNo, ContactName) VALUES ('C1', '甲药业');
                  INSERT INTO TRC_WorkTask (TaskNo, BatchNo, Status) VALUES ('W1', 'B1', 4);
                  INSERT INTO TRC_TrackCode_Export (JCode, [Level], TaskNo) VALUES ('S1', 1, 'W1'), ('S2', 1, 'W1');
                  INSERT INTO Trc_TDUpload (ID, JobNo, BatchNo, ProductNo, Status) VALUES (1, 'J1', 'B1', 'T1', 0);
                  INSERT INTO Trc_UDIInteraction (ID, JobNo, BatchNo, ProductNo, Status) VALUES (1, 'U1', 'W1', 'T1', 0)");
            Sql(@"INSERT INTO Base_DataDictionary (DataDictionaryId, Code) VALUES ('d9', 'RawNoType');
                  INSERT INTO Base_DataDictionaryDetail (DataDictionaryDetailId, DataDictionaryId, Code, FullName) VALUES ('x1', 'd9', 'R1', '胶囊壳')", "ConnectionString_Base");

            Trc_RawScanBll scans = new Trc_RawScanBll();
            JqGridParam grid = Grid("AddOn");
            // RawNoName comes from the base database's RawNoType dictionary, where R1 is listed.
            Assert.Equal("胶囊壳", scans.GetPageList("R1", "2026-12-01", "2026-12-31", "", ref grid).Rows.Cast<DataRow>().Single()["RawNoName"]);
            // The unpaged list puts the later scan, R2, first.
            Assert.Equal(new[] { "R2", "R1" }, scans.GetPageListNoPage("", "2026-12-01", "2026-12-31").Rows.Cast<DataRow>().Select(r => r["RawNo"]).ToArray());

            Trc_TDUploadBll uploads = new Trc_TDUploadBll();
            // Moving request 1 to status 2 also stores the token tk, which the page then shows.
            Assert.Equal(1, uploads.UpdateApplyByStatus("1", "2", "tk"));
            grid = Grid("ID");
            DataRow td = uploads.GetPageList("J1", "C1", "", ref grid).Rows.Cast<DataRow>().Single();
            // ExportCount is 2, the two codes exported under task W1, whose batch B1 the request
            // carries.
            Assert.Equal(2L, Convert.ToInt64(td["ExportCount"]));
            Assert.Equal("tk", td["UploadToken"]);

            Trc_UDIInteractionBll udi = new Trc_UDIInteractionBll();
            Assert.Equal(1, udi.UpdateApplyByStatus("1", "3"));
            grid = Grid("ID");
            Assert.Equal(3L, Convert.ToInt64(udi.GetPageList("B1", "C1", "", ref grid).Rows.Cast<DataRow>().Single()["Status"]));
        }
    }
}
