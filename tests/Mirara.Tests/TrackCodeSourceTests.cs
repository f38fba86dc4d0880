/*
 * These tests drive TrackCodeSource through opening and importing code files in four forms, making
 * and exporting codes from seeds, and reading SN files. Each test checks the rows and files that
 * result. The seed test runs once per storage setting, so the same assertions hold on both paths.
 * The open methods return JSON with the transfer logs and a file path, and the test passes these
 * back URL-encoded to the matching import.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using Mirara.Business;
using Mirara.Entity;
using Mirara.Utilities;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Mirara.Tests
{
    /// <summary>
    /// Every code operation of TrackCodeSource on the "SqlServer" path (TrackCodeDBType in the test's config); making,
    /// counting and exporting codes on the engine path too.
    /// </summary>
    public class TrackCodeSourceTests : DbTest
    {

        /// <summary>
        /// Product 1 has the level-1 RCode 690001. The seed and SN tests look that code up.
        /// </summary>
        private static void SeedProduct()
        {
            Sql(@"INSERT INTO TRC_Product (ID, TypeNo, ProductNo, ProductName, Status) VALUES (1, 'T1', 'T1', '阿莫西林', 0);
                  INSERT INTO TRC_Product_RCode (ID, ProductID, TypeNo, RCode, [Level]) VALUES (1, 1, 'T1', '690001', 1)");
        }

        [Fact]
        public void OpensAndImportsCodeFilesInEachForm()
        {
            WebRequest();
            TrackCodeSource source = new TrackCodeSource();
            // Two lines of the code file: a level-2 code and its level-1 child under it, both for
            // task W5. The prefix M- is replaced by each form's name, so each form imports its own
            // pair.
            string lines = ",M-1,2,,R2,,1,0,,,0,2,,,,,,,W5,,,,,System,,,,,,,,\r\n,M-1-1,1,,R1,M-1,2,0,,,0,2,,,,,,,W5,,,,,System,,,,,,,,\r\n";
            string[] forms = { "plain", "active", "outin", "zoo" };
            foreach (string form in forms)
            {
                HttpPostedFileBase file = new UploadedFile("C:\\\\codes\\\\" + form + ".txt", Encoding.UTF8.GetBytes(lines.Replace("M-", form + "-")));
                // The "zoo" form is opened with the plain opener and differs only in how it is
                // imported.
                string opened = form == "active" ? source.OpenTrackCodeNewActive(file) : form == "outin" ? source.OpenTrackCodeNewOutIn(file) : source.OpenTrackCodeNew(file);
                JObject answer = JObject.Parse(opened);
                Assert.Equal(2, (int)answer["success"]);
                Assert.Equal(form + "-1-1", (string)answer["lsLog"][0]["EndNo"]);
                string logs = HttpUtility.UrlEncode(answer["lsLog"].ToString()), path = HttpUtility.UrlEncode((string)answer["filepath"]);
                int imported = form == "plain" ? source.ImportTrackCodeNew(logs, path, "0") : form == "active" ? source.ImportTrackCodeNewActive(logs, path, "0")
                    : form == "outin" ? source.ImportTrackCodeNewOutIn(logs, path, "0") : source.ImportTrackCodeZoo(path, false, "");
                Assert.Equal(1, imported);
                Assert.Equal(form + "-1", Rows("SELECT ParentJCode FROM TRC_TrackCode_Export WHERE JCode = '" + form + "-1-1'").Rows[0][0]);
            }
            // Three of the four imports write a log row of this type; the "zoo" import adds none.
            Assert.Equal(3, Rows("SELECT * FROM TRC_TrackCode_Trans_Log WHERE TransType = '导入追溯码'").Rows.Count);

            JqGridParam grid = new JqGridParam { page = 1, rows = 20, sidx = "JCode", sord = "asc" };
            // One level-2 row exists per form, four in all.
            Assert.Equal(4, source.GetPageList("TRC_TrackCode_Export#JCode#=:Level:2", "", ref grid).Rows.Count);
        }

        [Theory]
        [InlineData("SqlServer")]
        [InlineData("Engine")]
        public void MakesCodesFromSeedsAndExportsThemForPrinting(string trackCodeDBType)
        {
            SeedProduct();
            TrackCodeSource source = new TrackCodeSource { SetSource = trackCodeDBType };
            TRC_Product_RCode rcode = new TRC_Product_RCodeBll().GetRCodeEntyByRCode("690001");
            TRC_SeedBll seeds = new TRC_SeedBll();
            Mirara.DataAccess.IDatabase database = seeds.Database;
            System.Data.Common.DbTransaction transaction = database.BeginTrans();

            // The seed 99 yields three codes that start one above it. Each is padded to four
            // digits between the leading "A" and the trailing entity, giving A0100 to A0102, and
            // the stored seed moves to 102. The append seed 0 with length 3 gives L001 and L002.
            Assert.Equal(3, source.ProductionTrackCode(new TRC_Seed { BatchNo = "690001", LevelNo = 1, Seed = "99", Leading = "A", Trailing = "&nbsp;", Length = 4 }, 3, rcode, transaction));
            Assert.Equal(2, source.ProductionAppendCode(new TRC_Seed { BatchNo = "690001", LevelNo = 1, Seed = "0", Leading = "L", Length = 3 }, 2, rcode, transaction));
            database.Commit();
            Assert.Equal(new[] { "A0100", "A0101", "A0102" }, Rows("SELECT JCode FROM TRC_TrackCode_Import ORDER BY JCode").Rows.Cast<DataRow>().Select(r => r[0]).ToArray());
            Assert.Equal(new[] { "L001", "L002" }, Rows("SELECT AppendCode FROM TRC_AppendCode ORDER BY AppendCode").Rows.Cast<DataRow>().Select(r => r[0]).ToArray());
            Assert.Equal("102", seeds.GetSeedBytypeNo("690001", "1").Seed);
            Sql("UPDATE TRC_TrackCode_Import SET Status = NULL WHERE JCode = 'A0102'");
            // The count is still 3 after A0102's Status is set to NULL, so a NULL status is
            // counted.
            Assert.Equal("3", source.GetJcodeCount("1", "690001", "1", ""));

            // Codes made in a rolled-back transaction are not kept, so the count stays 3.
            transaction = database.BeginTrans();
            source.ProductionTrackCode(new TRC_Seed { BatchNo = "690001", LevelNo = 1, Seed = "500" }, 5, rcode, transaction);
            database.Rollback();
            Assert.Equal("3", source.GetJcodeCount("1", "690001", "1", ""));

            // Exporting two codes for printing writes them to a file at an app-relative path. It
            // sets them to Status 1 with the print batch, leaves one code countable, and logs 2 as
            // the action count.
            string path = source.TrackCodeExport(new TRC_TrackCode_Trans_Log { BatchNo = "PB7", RID = 1, Count = 2, AddBy = "u1" });
            Assert.Equal(new[] { "A0100", "A0101" }, File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.TrimStart('~', '/'))));
            Assert.Equal(2, Rows("SELECT * FROM TRC_TrackCode WHERE PrintBatchNo = 'PB7' AND Status = 1").Rows.Count);
            Assert.Equal("1", source.GetJcodeCount("1", "690001", "1", ""));
            Assert.Equal(2, Convert.ToInt32(Rows("SELECT ActionCount FROM TRC_TrackCode_Trans_Log WHERE TransType = '导出印刷'").Rows[0][0]));
        }

        [Fact]
        public void OpensAnSnFileOfAProductCode()
        {
            SeedProduct();
            WebRequest();
            // The header line ends with the RCode, and every later line is one code to import.
            string file = "H1,H2,H3,690001\n0169000121SN0001\n0169000121SN0002\n";

            Assert.Equal("导入成功", new TrackCodeSource().OpenTrackCodeSN(new UploadedFile("sn.txt", Encoding.UTF8.GetBytes(file)), "T1", "690001"));
            Assert.Equal(2, Rows("SELECT * FROM TRC_TrackCode_Import WHERE RCode = '690001'").Rows.Count);
        }
    }
}
