/*
 * Runs check orders from submission through audit and export, and print checks through audit, over
 * the codes SeedCodes lays out. A check order is submitted as a JSON list of taken codes, each
 * with an optional replacement, and one bad entry rejects the whole list. Audit then rewrites
 * status and pack flags in TRC_TrackCode_Export and TRC_TrackCode and logs removals, which the
 * tests read back with Rows. The APP_Lookup rows give the display names the state-change query
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Mirara.Business;
using Mirara.Entity;
using Mirara.Utilities;
using Xunit;

namespace Mirara.Tests
{
    /// <summary>
    /// Check orders (codes taken out of production and replaced) and print checks.
    /// </summary>
    public class QualityTests : DbTest
    {

        /// <summary>
        /// Task W1 on line L1 packed BOX1 (level 2) with S1 and S2; printed codes N1 (level 1, free) and N2 (level 2);
        /// the display names of states and flags.
        /// </summary>
        private static void SeedCodes()
        {
            // BOX1 and its two singles are packed (Status 2, PackFlag 2). N3 exists only in
            // TRC_TrackCode_Actived, waiting to be moved.
            Sql(@"INSERT INTO TRC_Product (ID, TypeNo, ProductName, PackageSpec) VALUES (1, 'T1', '阿莫西林', '10粒');
                  INSERT INTO TRC_WorkTask (TaskNo, ProductId, TypeNo, BatchNo) VALUES ('W1', '1', 'T1', 'B1');
                  INSERT INTO TRC_WorkLine ([LineNo], LineName) VALUES ('L1', '一线'); INSERT INTO TRC_WorkTask_Line (TaskNo, [LineNo]) VALUES ('W1', 'L1');
                  INSERT INTO TRC_TrackCode_Export (JCode, [Level], ParentJCode, RID, TaskNo, PackFlag, Status) VALUES
                      ('BOX1', 2, NULL, 2, 'W1', 2, 2), ('S1', 1, 'BOX1', 1, 'W1', 2, 2), ('S2', 1, 'BOX1', 1, 'W1', 2, 2);
                  INSERT INTO TRC_TrackCode (JCode, [Level], RID, Status, PackFlag) VALUES ('N1', 1, 1, 1, 0), ('N2', 2, 2, 1, 0);
                  INSERT INTO TRC_TrackCode_Actived (JCode, [Level], RID, Status) VALUES ('N3', 1, 1, 1);
                  INSERT INTO APP_Lookup (LookupID, Code, Value) VALUES ('TrackCode_Status', '2', '已包装'), ('TrackCode_Status', '3', '已取检'),
                      ('TrackCode_Flag', '2', '整箱'), ('TrackCode_Flag', '3', '零箱')");
        }

        /// <summary>
        /// Submits a type 1 order whose AddOn falls inside the range the page query uses. The reply
        /// is the accepted count, a comma and a message.
        /// </summary>
        private static string Submit(string checkNo, string details)
        {
            return new TRC_CheckOrderBll().SubmitChForm(new TRC_CheckOrder { CheckNo = checkNo, CheckType = "1", AddOn = new DateTime(2026, 12, 10), CheckDetil = details });
        }

        [Fact]
        public void SubmitsAuditsAndFindsCheckOrders()
        {
            SeedCodes();
            TRC_CheckOrderBll bll = new TRC_CheckOrderBll();

            // N2 is level 2 and S1 is level 1, so the replacement is refused.
            Assert.Equal("0,替换码(N2)必须是生产中已打印状态的追溯码级别与被替换码相同且未被添加到其它取检单", Submit("CK1", "[{\"JCode\":\"S1\",\"JCode_New\":\"N2\"}]"));
            // X9 is unknown, and the valid S2 before it is not saved either: the detail table
            // stays empty.
            Assert.Equal("0,取件码（X9）不存在", Submit("CK1", "[{\"JCode\":\"S2\"},{\"JCode\":\"X9\"}]"));
            Assert.Empty(Rows("SELECT * FROM TRC_CheckOrder_Detail").Rows);
            // Two codes are taken; the entry with a blank JCode is skipped.
            Assert.Equal("2,取检成功", Submit("CK1", "[{\"JCode\":\"S1\",\"JCode_New\":\"N1\"},{\"JCode\":\"S2\"},{\"JCode\":\"\"}]"));
            // N1 now belongs to CK1, so it fails. N3 passes, and checking it moves it from the
            // active table into TRC_TrackCode.
            Assert.False(bll.CheckNewJCode("N1", 1, 1));
            Assert.True(bll.CheckNewJCode("N3", 1, 1));
            Assert.Equal("N3", Rows("SELECT JCode FROM TRC_TrackCode WHERE JCode = 'N3'").Rows[0][0]);
            Sql("INSERT INTO TRC_TrackCode_Actived (JCode, [Level]) VALUES ('N4', 1), ('N5', 1)");
            // The list is passed quoted. After N4 and N5 are moved, the active table is left
            // empty.
            bll.TransferCodeFromActiveTable("'N4','N5'", "");
            Assert.Equal(2, Rows("SELECT * FROM TRC_TrackCode WHERE JCode IN ('N4', 'N5')").Rows.Count);
            Assert.Empty(Rows("SELECT * FROM TRC_TrackCode_Actived").Rows);

            JqGridParam grid = Grid();
            DataRow order = bll.GetPageList("1", "L1", "2026-12-09", "2026-12-10", ref grid).Rows.Cast<DataRow>().Single();
            Assert.Equal("一线", order["LineName"]);
            Assert.Equal("B1", order["BatchNo"]);
            grid = Grid();
            Assert.Equal("CK1", bll.GetPageList("", "", "", "", ref grid, "S2").Rows.Cast<DataRow>().Single()["CheckNo"]);
            Sql("INSERT INTO TRC_TrackCode (JCode, [Level], ParentJCode) VALUES ('INNER', 1, 'S2')");
            grid = Grid();
            // INNER sits under S2 in TRC_TrackCode, and searching for it still finds CK1 through
            // that parent.
            Assert.Equal("CK1", bll.GetPageList("", "", "", "", ref grid, "INNER").Rows.Cast<DataRow>().Single()["CheckNo"]);
            grid = Grid();
            Assert.Equal(2, new TRC_CheckOrder_DetailBll().GetPageList("CK1", ref grid).Rows.Count);

            // Audit drops S1 from the export table and adds its replacement N1 as packed. It marks
            // S2 taken (Status 3) and makes BOX1 a partial box (PackFlag 3). N1 also reaches
            // Status 2 in TRC_TrackCode, and one removal row is logged per taken code.
            Assert.Equal("审核成功", bll.CheckOrderAudit("CK1"));
            Assert.Equal(1, new TRC_CheckOrderBll().Repository().FindEntity("CK1").Status);
            Assert.Equal("S2:3:2|N1:2:2|BOX1:2:3", string.Join("|", Rows("SELECT JCode, Status, PackFlag FROM TRC_TrackCode_Export ORDER BY [Level], JCode DESC").Rows.Cast<DataRow>().Select(r => r[0] + ":" + r[1] + ":" + r[2])));
            Assert.Equal(2, Convert.ToInt32(Rows("SELECT Status FROM TRC_TrackCode WHERE JCode = 'N1'").Rows[0][0]));
            Assert.Equal(2, Rows("SELECT * FROM Trc_RemoveReport WHERE Reason = '取检CK1'").Rows.Count);
            Sql("INSERT INTO TRC_TrackCode_Export (JCode, [Level], ParentJCode, RID, TaskNo, PackFlag, Status) VALUES ('PAL1', 3, NULL, 3, 'W1', 2, 2), ('BOX2', 2, 'PAL1', 2, 'W1', 2, 2), ('S7', 1, 'BOX2', 1, 'W1', 2, 2)");
            // Taking pallet PAL1 counts as one code, yet audit walks down through BOX2 to S7 and
            // marks it taken.
            Assert.Equal("1,取检成功", Submit("CK3", "[{\"JCode\":\"PAL1\"}]"));
            Assert.Equal("审核成功", bll.CheckOrderAudit("CK3"));
            Assert.Equal(3, Convert.ToInt32(Rows("SELECT Status FROM TRC_TrackCode_Export WHERE JCode = 'S7'").Rows[0][0]));

            // Changes come back as lookup names: BOX1 goes from 整箱 to 零箱, and S2 goes from 已包装 to
            // 已取检 and is flagged as the checked code.
            DataRow[] changes = bll.GetCheckCodeStateChanges("S2").Rows.Cast<DataRow>().OrderBy(r => r["JCode"]).ToArray();
            Assert.Equal("BOX1:整箱:零箱", changes[0]["JCode"] + ":" + changes[0]["OldPackFlag"] + ":" + changes[0]["NewPackFlag"]);
            Assert.Equal("S2:已包装:已取检:1", changes[1]["JCode"] + ":" + changes[1]["OldStatus"] + ":" + changes[1]["NewStatus"] + ":" + changes[1]["IsCheckedCode"]);
            grid = Grid();
            Assert.True(Convert.ToInt64(new TRC_CheckOrder_DetailBll().GetPageList("CK1", ref grid).Rows.Cast<DataRow>().Single(r => (string)r["JCode"] == "S2")["isscanincode"]) > 0);

            // CK0 exists with type 88, yet audit reports it as missing.
            Sql("INSERT INTO TRC_CheckOrder (CheckNo, CheckType) VALUES ('CK0', '88')");
            Assert.Equal("取检单数据不存在", bll.CheckOrderAudit("CK0"));
        }

        [Fact]
        public void ReplacementReportGoesToTheWebResponse()
        {
            SeedCodes();
            Submit("CK1", "[{\"JCode\":\"S1\",\"JCode_New\":\"N1\"}]");
            StringWriter response = new StringWriter();
            // Routes the web response into the StringWriter so the export's output can be read.
            WebRequest(response);

            // Besides writing to the response, the export saves an .xls named after the order
            // under exportFile\taskReportExportExcel. Row 0 holds the headers; each later row
            // holds a sequence number, the old code and the new code.
            new TRC_CheckOrderBll().ExportReportExcelForALi("CK1");

            Assert.Contains("N1", response.ToString());
            using (FileStream stream = File.OpenRead(AppDomain.CurrentDomain.BaseDirectory + @"\exportFile\taskReportExportExcel\CK1阿里替换报表Excel文件.xls"))
            {
                NPOI.SS.UserModel.ISheet sheet = new NPOI.HSSF.UserModel.HSSFWorkbook(stream).GetSheetAt(0);
                Assert.Equal("新追溯码", sheet.GetRow(0).GetCell(2).StringCellValue);
                Assert.Equal("1|S1|N1", string.Join("|", sheet.GetRow(1).Cells.Select(c => c.StringCellValue)));
            }
            // Exporting sets the order's Status to 2.
            Assert.Equal("2", Rows("SELECT Status FROM TRC_CheckOrder WHERE CheckNo = 'CK1'").Rows[0][0].ToString());
        }

        [Fact]
        public void PrintChecksPagedAndApproved()
        {
            SeedCodes();
            // P-1 sits in P-BOX, and both are printed (Status 1, PackFlag 2). The print check
            // lists P-1 and S1, and S1 exists only in TRC_TrackCode_Export.
            Sql(@"INSERT INTO TRC_TrackCode (JCode, [Level], Status, PackFlag, TaskNo) VALUES ('P-BOX', 2, 1, 2, 'W1');
                  INSERT INTO TRC_TrackCode (JCode, [Level], ParentJCode, Status, PackFlag, TaskNo) VALUES ('P-1', 1, 'P-BOX', 1, 2, 'W1');
                  INSERT INTO TRC_PrintCheck (CheckNo, Status, AddOn) VALUES ('PC1', 0, '2026-12-10 09:00:00');
                  INSERT INTO TRC_PrintCheck_Detail (CheckNo, JCode) VALUES ('PC1', 'P-1'), ('PC1', 'S1')");
            TRC_PrintCheckBll bll = new TRC_PrintCheckBll();

            JqGridParam grid = Grid();
            Assert.Equal("PC1", bll.GetPageList("", "2026-12-09", "2026-12-10", ref grid).Rows.Cast<DataRow>().Single()["CheckNo"]);
            grid = Grid();
            Assert.Equal(2, new TRC_PrintCheck_DetailBll().GetPageList("PC1", ref grid).Rows.Count);

            Assert.Equal("审核成功", bll.CheckOrderAudit("PC1"));
            // Ordered by level: P-1 becomes Status 3, and P-BOX keeps Status 1 but becomes
            // PackFlag 3.
            Assert.Equal("3:2|1:3", string.Join("|", Rows("SELECT Status, PackFlag FROM TRC_TrackCode WHERE JCode LIKE 'P-%' ORDER BY [Level]").Rows.Cast<DataRow>().Select(r => r[0] + ":" + r[1])));
            Assert.Equal(1, Convert.ToInt32(Rows("SELECT Status FROM TRC_PrintCheck").Rows[0][0]));
            grid = Grid();
            // After audit every detail row, S1 included, reports isscanincode above zero.
            Assert.All(new TRC_PrintCheck_DetailBll().GetPageList("PC1", ref grid).Rows.Cast<DataRow>(), r => Assert.True(Convert.ToInt64(r["isscanincode"]) > 0));
        }
    }
}
