/*
 * These tests drive the file export, import, code-maintenance and remote-registration methods of
 * TRC_WorkTaskForSqlBll against a seeded database. They check the files it writes, the rows it
 * changes and the statuses it leaves. Most tests call SeedExport, which builds task W1 with two
 * boxes of ten singles plus one single of task W0 packed into BOX2; that is why 23 export codes
 * (11 + 11 + 1) recur in the assertions. Written XML is loaded back through Xml. Report output is
 * read from a captured web response. One test runs a local HttpListener that stands in for the
 * remote identifier node and decrypts what it receives.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Web;
using Mirara.Business;
using Mirara.DataAccess;
using Mirara.Utilities;
using Mirara.Entity;
using Xunit;
using static Mirara.Tests.WorkTaskTests;

namespace Mirara.Tests
{
    /// <summary>
    /// The export and import files of TRC_WorkTaskForSqlBll (.3 to .9).
    /// </summary>
    public class TaskFileTests : DbTest
    {
        /// <summary>
        /// Built from a fresh GUID in every instance, and xUnit creates a new instance for each
        /// test, so each test writes into its own folder and cannot see another test's files.
        /// </summary>
        private readonly string output = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "out", Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Loads the document fully before the using block closes the stream, so the file is not
        /// left open while the test goes on to write or delete files.
        /// </summary>
        private static XDocument Xml(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                return XDocument.Load(stream);
            }
        }

        /// <summary>
        /// Task W1 with two boxes of ten singles each (the spec PS1 holds ten), a single of task W0 packed into BOX2,
        /// and the file-name template.
        /// </summary>
        private static void SeedExport()
        {
            SeedTask("W0");
            SeedTask("W1", finishCount: 21);
            SeedCodes("TRC_TrackCode_Export", "W1", "BOX1", 10);
            SeedCodes("TRC_TrackCode_Export", "W1", "BOX2", 10);
            // MIX-1 belongs to W0 through TaskNo1 but hangs under BOX2 of W1, so W1's export must
            // also carry a foreign batch. The BatchNum1 on BOX1-1 must come out as its batchNum
            // attribute. The FormatFileName template sets the exported file names, and MoreFiles
            // is also set.
            Sql(@"INSERT INTO TRC_TrackCode_Export (JCode, [Level], ParentJCode, TaskNo, TaskNo1, PackFlag) VALUES ('MIX-1', 1, 'BOX2', 'W1', 'W0', 4);
                  UPDATE TRC_TrackCode_Export SET BatchNum1 = 3 WHERE JCode = 'BOX1-1';
                  INSERT INTO TRC_ParaSet (ParaCode, ParaValue) VALUES ('FormatFileName', '[产品]_[批次]'), ('MoreFiles', '1')");
        }

        [Fact]
        public void ExportWritesSplitRelationFilesWithMixedCodes()
        {
            SeedExport();
            string msg, files;

            // Export returns 1 on success. It puts the message in msg and the written file names,
            // joined by ';', in files. The empty fifth argument exports the whole task, while
            // "BOX2" further down limits the export to that box.
            Assert.True(new TRC_WorkTaskForSqlBll().Export("W1", output, "一线", "", out msg, out files) == 1, msg);

            Assert.Equal("任务W1导出成功", msg);
            // Two files are expected, one per box. The first holds BOX1 and its ten singles, which
            // is why 11 codes and the cascade "1:10" are checked.
            Assert.Equal(new[] { "阿莫西林_B-W1-2-1.xml", "阿莫西林_B-W1-2-2.xml" }, files.Split(';'));
            XDocument first = Xml(Path.Combine(output, "阿莫西林_B-W1-2-1.xml"));
            Assert.Equal(11, first.Descendants("Code").Count());
            Assert.Equal("1:10", first.Descendants("Relation").Single().Attribute("cascade").Value);
            Assert.Equal("3", first.Descendants("Code").Single(c => c.Attribute("curCode").Value == "BOX1-1").Attribute("batchNum").Value);
            // The second file has two batches. The first holds BOX2 and its ten singles. The
            // second is batch B-W0 with the single MIX-1, whose parentCode still points at BOX2.
            XElement[] batches = Xml(Path.Combine(output, "阿莫西林_B-W1-2-2.xml")).Descendants("Batch").ToArray();
            Assert.Equal(11, batches[0].Elements("Code").Count());
            Assert.Equal("B-W0", batches[1].Attribute("batchNo").Value);
            Assert.Equal("BOX2", batches[1].Elements("Code").Single().Attribute("parentCode").Value);
            // After a successful export the task status is 6. The other export tests check the
            // same value.
            Assert.Equal(6, new TRC_WorkTaskForSqlBll().GetWorkTaskByTaskNo("W1").Status);

            Setting("CustomizeRelationFormat", "HaoHaiUDI");
            Assert.True(new TRC_WorkTaskForSqlBll().Export("W1", output, "一线", "BOX2", out msg, out files) == 1, msg);
            // With the customized relation format set and the export limited to BOX2, 12 codes
            // carry an empty traceCode: BOX2, its ten singles and MIX-1.
            Assert.Equal(12, Xml(Path.Combine(output, files)).Descendants("Code").Count(c => c.Attribute("traceCode").Value == ""));
            // An unknown task number makes Export return 0 instead of throwing.
            Assert.Equal(0, new TRC_WorkTaskForSqlBll().Export("W9", output, "一线", "", out msg, out files));
            Sql("UPDATE TRC_WorkTask SET PackSpecNo = 'PS9' WHERE TaskNo = 'W1'");
            // Pointing W1 at a pack spec that does not exist also returns 0, and the message names
            // the missing package.
            Assert.Equal(0, new TRC_WorkTaskForSqlBll().Export("W1", output, "一线", "", out msg, out files));
            Assert.Contains("包装不存在", msg);
        }

        [Fact]
        public void ExportForBriletroYinNiWritesRelationFiles()
        {
            SeedExport();
            Setting("CustomizeRelationFormat", "HaoHaiUDI");
            string msg, files;

            // This export runs with the customized relation format on. It still splits into two
            // files, and together they hold all 23 codes, including the W0 single.
            Assert.True(new TRC_WorkTaskForSqlBll().ExportForBriletroYinNi("W1", output, "一线", out msg, out files) == 1, msg);

            string[] names = files.Split(';');
            Assert.Equal(2, names.Length);
            Assert.Equal(23, names.Sum(n => Xml(Path.Combine(output, n)).Descendants("Code").Count()));
            Assert.Equal(6, new TRC_WorkTaskForSqlBll().GetWorkTaskByTaskNo("W1").Status);
        }

        [Fact]
        public void ExportAllWritesWmsFileInBothForms()
        {
            SeedExport();
            // The company lives in the base database, reached through the named connection.
            // Linking every work line to it lets ExportALL fill the Relation's FactoryArea
            // attribute.
            Sql("INSERT INTO Base_Company (CompanyId, Code, FullName) VALUES ('co1', 'C01', '一厂')", "ConnectionString_Base");
            Sql("UPDATE TRC_WorkLine SET CompanyId = 'co1'");
            TRC_WorkTaskForSqlBll bll = new TRC_WorkTaskForSqlBll();
            // The code list is read once and passed to both ExportALL and ExportALLForSOLTERA, so
            // both file forms are built from the same 23 codes.
            List<TrackCodeExport> codes = bll.TrackCodeExportToCITIC("W1");
            string msg, files;

            Assert.True(bll.ExportALL("W1", output, "一线", codes, out msg, out files) == 1, msg);
            XDocument all = Xml(Path.Combine(output, files));
            // The single file name starts with WMS, the task number and the batch, separated by
            // '$'.
            Assert.StartsWith("WMS$W1$B-W1$", files);
            Assert.Equal("一厂", all.Descendants("Relation").Single().Attribute("FactoryArea").Value);
            // A box's Quant attribute holds its content, here ten singles.
            Assert.Equal("10", all.Descendants("Code").First(c => c.Attribute("curCode").Value == "BOX1").Attribute("Quant").Value);
            Assert.Equal(23, all.Descendants("Code").Count());

            Assert.True(bll.ExportALLForSOLTERA("W1", output, "一线", codes, out msg, out files) == 1, msg);
            Assert.Equal(23, Xml(Path.Combine(output, files.Split(';')[0])).Descendants("Code").Count());
        }
    
        [Fact]
        public void PesticideXmlFinishBreakdownAndLoweredCount()
        {
            SeedExport();
            // The product's Spec "500ml" is what the export must split into the STANDARDS number
            // and the STANDARDSUNIT unit. All W1 codes are set to Status 1 before the export.
            Sql("UPDATE TRC_Product SET AuthorizedNo = 'PD2026', PackUnit = '瓶', Spec = '500ml'; UPDATE TRC_TrackCode_Export SET Status = 1 WHERE TaskNo = 'W1'");
            TRC_WorkTaskForSqlBll bll = new TRC_WorkTaskForSqlBll();
            string msg;

            // The folder is passed with a trailing separator, and the file appears as W1.xml
            // inside it.
            Assert.True(bll.ExportTaskForPesticide("W1", output + "/", out msg) == 1, msg);
            XDocument xml = Xml(Path.Combine(output, "W1.xml"));
            Assert.Equal("500", xml.Root.Attribute("STANDARDS").Value);
            Assert.Equal("ml", xml.Root.Attribute("STANDARDSUNIT").Value);
            Assert.Equal(23, xml.Descendants("TRACECODE").Count());
            Assert.Equal(6, bll.GetWorkTaskByTaskNo("W1").Status);

            // Both boxes are set to PackFlag 2, then BOX2 alone is changed to 3, so the breakdown
            // below sees one box of each flag.
            Sql("UPDATE TRC_TrackCode_Export SET PackFlag = 2 WHERE JCode IN ('BOX1', 'BOX2'); UPDATE TRC_TrackCode_Export SET PackFlag = 3 WHERE JCode = 'BOX2'");
            List<TRC_WorkTask> counts = bll.ShowTaskNumberFinishInfo("W1", "B-W1");
            // ShowTaskNumberFinishInfo returns one TRC_WorkTask per count line, and only TaskCount
            // is compared here, in order. The fifth row is the one for the W0 batch.
            Assert.Equal(new int?[] { 21, 10, 11, 1, 1, 20, 0, 21, 0 }, counts.Select(c => c.TaskCount).ToArray());
            Assert.Equal("B-W0", counts[4].BatchNo);

            System.Data.Common.DbTransaction transaction;
            // TaskFinishCount lowers FinishCount by the given amount inside a transaction that it
            // hands back. The change takes effect only on Commit: after the Rollback the count is
            // still 21, and after the Commit it is 20.
            bll.TaskFinishCount("W1", 1, out transaction);
            transaction.Rollback();
            Assert.Equal(21, bll.GetWorkTaskByTaskNo("W1").FinishCount);
            bll.TaskFinishCount("W1", 1, out transaction);
            transaction.Commit();
            Assert.Equal(20, bll.GetWorkTaskByTaskNo("W1").FinishCount);
        }

        [Fact]
        public void L4FileIsReadUpToTheBulkCopyOfItsCodes()
        {
            SeedTask("W1");
            Sql("INSERT INTO TRC_Product_RCode (ProductID, TypeNo, RCode, [Level]) VALUES (1, 'T1', '0690001', 1), (1, 'T1', '1690001', 2)");
            XNamespace tl = "http://epcis.tracelink.com/ns", sh = "http://www.unece.org/cefact/namespaces/StandardBusinessDocumentHeader";
            // Builds one ObjectEvent for a packaging level, with the lot, product code and the
            // RCode that matches the seeded levels. The file then has a case-level event, an
            // item-level event with two EPCs, and an aggregation packing both items into the case.
            Func<string, string, XElement[], XElement> objectEvent = (level, rcode, epcs) => new XElement("ObjectEvent",
                new XElement("eventTime", "2026-12-01T08:00:00"), new XElement("eventTimeZoneOffset", "+08:00"),
                new XElement(tl + "packagingLevel", level), new XElement(tl + "lot", "B-W1"), new XElement(tl + "countryDrugCode", "T1"),
                new XElement(tl + "expiry", "2028-11-30"), new XElement(tl + "manufacturingDate", "2026-12-01"),
                new XElement(tl + "packagingItemCode", rcode), new XElement("epcList", epcs));
            XElement file = new XElement("EPCISDocument",
                new XElement(sh + "Sender", new XElement(sh + "Identifier", "S1")), new XElement(sh + "Receiver", new XElement(sh + "Identifier", "R1")),
                objectEvent("CA", "1690001", new[] { new XElement("epc", "urn:sgtin:1.C1") }),
                objectEvent("EA", "0690001", new[] { new XElement("epc", "urn:sgtin:1.E1"), new XElement("epc", "urn:sgtin:1.E2") }),
                new XElement("AggregationEvent", new XElement("parentID", "urn:sgtin:1.C1"), new XElement("eventTime", "2026-12-01T09:00:00"),
                    new XElement("eventTimeZoneOffset", "+08:00"), new XElement(tl + "packedStatus", "PARTIAL"),
                    new XElement("childEPCs", new XElement("epc", "urn:sgtin:1.E1"), new XElement("epc", "urn:sgtin:1.E2"))));
            TRC_WorkTaskForSqlBll bll = new TRC_WorkTaskForSqlBll();

            // UploadL4File saves the upload under L4FileUploadTemp with a new name that starts
            // with the original file name and '_'. It returns JSON whose data[0].FileName2 carries
            // that stored name for the later submit.
            string answer = bll.UploadL4File(new UploadedFile("C:\\l4\\ship.xml", System.Text.Encoding.UTF8.GetBytes(file.ToString())));
            string stored = Newtonsoft.Json.Linq.JObject.Parse(answer)["data"][0]["FileName2"].ToString();
            Assert.StartsWith("ship_", stored);
            Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "L4FileUploadTemp", stored)));

            // The codes go to SQL Server through SqlBulkCopy on a connection of their own, which this machine has not.
            Assert.Throws<ArgumentException>(() => bll.SubmitUploadL4File(new List<L4FileObject> { new L4FileObject { FileName = "ship.xml", FileName2 = stored } }));
            // Even though the submit throws, the stored upload has been removed from the temp
            // folder.
            Assert.False(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "L4FileUploadTemp", stored)));
            // The failed submit leaves a row in Base_SysLog with Status "-1".
            Assert.Equal("-1", new ProviderDatabase("ConnectionString_Base").FindTableBySql("SELECT Status FROM Base_SysLog").Rows[0][0]);
        }

        [Fact]
        public void ImportsTaskAndCodesFromCsv()
        {
            SeedTask("W0");
            // The product's level-1 RCode is the one the imported codes are expected to get.
            // DefaultExcelImportTaskLine sets the line that the new task is placed on.
            Sql("INSERT INTO TRC_Product_RCode (ProductID, TypeNo, RCode, [Level]) VALUES (1, 'T1', '0690001', 1); INSERT INTO TRC_ParaSet (ParaCode, ParaValue) VALUES ('DefaultExcelImportTaskLine', 'L1')");
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TaskUploadFiles");
            Directory.CreateDirectory(folder);
            // The first CSV line describes the task: batch, a count, an empty field, product
            // number, and a six-digit field from which the overdue date checked below is taken.
            // Each later line is one code.
            File.WriteAllLines(Path.Combine(folder, "req1.csv"), new[] { "B77,2,,P001,281100", "C-1", "C-2" });
            TRC_WorkTaskForSqlBll bll = new TRC_WorkTaskForSqlBll();

            bll.ImportTaskAndCodes("req1");

            // ImportTaskAndCodes creates a new task for batch B77. The test finds it by batch and
            // type, because its task number is generated.
            TRC_WorkTask task = bll.GetWorkTaskByBatchNo("B77", "T1").Single();
            Assert.Equal("2028-11-01", task.OverdueDate);
            Assert.Equal(new[] { "C-1", "C-2" }, Rows("SELECT JCode FROM TRC_TrackCode WHERE TaskNo = '" + task.TaskNo + "' AND RCode = '0690001' ORDER BY JCode").Rows.Cast<DataRow>().Select(r => r[0]).ToArray());
            Assert.Equal("L1", Rows("SELECT [LineNo] FROM TRC_WorkTask_Line WHERE TaskNo = '" + task.TaskNo + "'").Rows[0][0]);
            // A successful import removes its source CSV from TaskUploadFiles.
            Assert.False(File.Exists(Path.Combine(folder, "req1.csv")));
            File.WriteAllLines(Path.Combine(folder, "req2.csv"), new[] { "B78,1,,P999,281100", "C-3" });
            // An unknown product number makes the import throw, and the message names that
            // product.
            Assert.Contains("P999", Assert.Throws<Exception>(() => bll.ImportTaskAndCodes("req2")).Message);
        }

        [Fact]
        public void CodeFileWrittenAndImportedWithTransferLogs()
        {
            TRC_WorkTaskForSqlBll bll = new TRC_WorkTaskForSqlBll();
            // Sets up the web request context that UploadifyRCode and Server.MapPath below rely
            // on.
            WebRequest();
            string file = bll.UploadifyRCode(new List<TRC_TrackCode_Export>
            {
                new TRC_TrackCode_Export { JCode = "M-1", Level = 2, RCode = "R2", Status = 1, PackFlag = 2, TaskNo = "W5" },
                new TRC_TrackCode_Export { JCode = "M-1-1", Level = 1, RCode = "R1", ParentJCode = "M-1", Status = 2, PackFlag = 2, TaskNo = "W5" }
            }, "move.txt", "TRC_TrackCode_Export");
            // The file is written under a folder named for the current day, and its path comes
            // back in app-relative "~/" form.
            Assert.Equal("~/Resource/TrcExportFileImport/" + DateTime.Now.ToString("yyyyMMdd") + "/move.txt", file);

            // The transfer logs and the file path are both passed URL-encoded. The second log
            // entry has a count of 0.
            string logs = System.Web.HttpUtility.UrlEncode("[{\"TransType\":\"导入\",\"Count\":2,\"StartNo\":\"M-1\"},{\"TransType\":\"空\",\"Count\":0}]");
            Assert.Equal(1, bll.ImportTrackCodeNew(logs, System.Web.HttpUtility.UrlEncode(file)));

            // The imported child keeps its parent M-1, its task and its level.
            Assert.Equal("M-1", Rows("SELECT ParentJCode FROM TRC_TrackCode_Export WHERE JCode = 'M-1-1' AND TaskNo = 'W5' AND [Level] = 1").Rows[0][0]);
            // Only one log row exists afterwards, so the entry with count 0 is not written.
            Assert.Equal("导入", Rows("SELECT TransType FROM TRC_TrackCode_Trans_Log").Rows.Cast<DataRow>().Single()[0]);
            // The uploaded file is deleted once it has been imported.
            Assert.False(File.Exists(HttpContext.Current.Server.MapPath(file)));
        }

        [Fact]
        public void ReplacesCodesInBulkFromExcel()
        {
            SeedExport();
            Sql("INSERT INTO TRC_TrackCode (JCode, Status) VALUES ('NEW-1', 1), ('USED-1', 2)");
            // Builds an .xls workbook in memory with a header row and one data row. The old code
            // is in the second column and the new code in the third.
            Func<string, string, byte[]> sheet = (oldCode, newCode) =>
            {
                NPOI.HSSF.UserModel.HSSFWorkbook book = new NPOI.HSSF.UserModel.HSSFWorkbook();
                NPOI.SS.UserModel.ISheet rows = book.CreateSheet("codes");
                string[][] cells = { new[] { "行", "原码", "新码" }, new[] { "1", oldCode, newCode } };
                for (int r = 0; r < cells.Length; r++)
                {
                    NPOI.SS.UserModel.IRow row = rows.CreateRow(r);
                    for (int c = 0; c < 3; c++) row.CreateCell(c).SetCellValue(cells[r][c]);
                }
                using (MemoryStream stream = new MemoryStream()) { book.Write(stream); return stream.ToArray(); }
            };
            TRC_WorkTaskForSqlBll bll = new TRC_WorkTaskForSqlBll();

            // The new code USED-1 has Status 2, so the replacement is refused and one result
            // carries the message.
            Assert.Contains("不存在或已扫描", bll.BatchReplaceJCode(new UploadedFile("r.xls", sheet("BOX1", "USED-1"))).Single().Message);
            // An old code that is not in the export table is refused with its own message.
            Assert.Contains("不存在系统中", bll.BatchReplaceJCode(new UploadedFile("r.xls", sheet("NONE", "NEW-1"))).Single().Message);
            // A successful replacement returns null rather than an empty list.
            Assert.Null(bll.BatchReplaceJCode(new UploadedFile("r.xls", sheet("BOX1", "NEW-1"))));

            // BOX1's ten singles now point at NEW-1 as their parent.
            Assert.Equal(10, Rows("SELECT * FROM TRC_TrackCode_Export WHERE ParentJCode = 'NEW-1'").Rows.Count);
            // The replacement code is marked used, with Status 2. It is read as Int64 so that the
            // integer width of the column does not matter.
            Assert.Equal(2L, Convert.ToInt64(Rows("SELECT Status FROM TRC_TrackCode WHERE JCode = 'NEW-1'").Rows[0][0]));
        }

        [Fact]
        public void CancelsCodeStatesAndQueriesTaskCodes()
        {
            SeedExport();
            SeedCodes("TRC_TrackCode", "W1", "RAW", 1);
            // The three TRC_TrackCode_Import rows are there for GetJcodeCountByProduct: two rows
            // of R1 at level 1 have Status 0, and one has Status 1.
            Sql("UPDATE TRC_TrackCode_Export SET Status = 1, FlagDelete = 0; UPDATE TRC_TrackCode SET FlagDelete = 0; INSERT INTO TRC_TrackCode_Import (JCode, RCode, [Level], Status) VALUES ('I1', 'R1', 1, 0), ('I2', 'R1', 1, 0), ('I3', 'R1', 1, 1)");
            TRC_WorkTaskForSqlBll bll = new TRC_WorkTaskForSqlBll();

            // With no code given and the flag "0", the call only lists all 23 live codes of W1 and
            // writes no transfer log.
            Assert.Equal(23, bll.GetTaskCancleJcode("W1", "", "0").Rows.Count);
            Assert.Equal(0, Rows("SELECT * FROM TRC_TrackCode_Trans_Log").Rows.Count);
            // Given BOX1 and the flag "1", the call returns just that code and cancels its state.
            // The next listing then has 22 codes, and one log row with count 1 records the cancel.
            Assert.Equal("BOX1", bll.GetTaskCancleJcode("W1", "BOX1", "1").Rows.Cast<DataRow>().Single()["JCode"]);
            Assert.Equal(22, bll.GetTaskCancleJcode("W1", "", "0").Rows.Count);
            Assert.Equal(1, Convert.ToInt32(Rows("SELECT Count FROM TRC_TrackCode_Trans_Log WHERE TransType = '取消状态'").Rows[0][0]));

            // Counts R1 codes at level 1 with Status 0, which matches I1 and I2 but not I3.
            Assert.Equal(2, bll.GetJcodeCountByProduct("R1", "1", "0"));
            Assert.Equal(2, bll.GetMaxLevel("W1"));
            // The task is found for a code from TRC_TrackCode (RAW-1) as well as for one from the
            // export table (BOX2-3). An unknown code gives null.
            Assert.Equal("W1", bll.GetWorkTaskForJcode("RAW-1").TaskNo);
            Assert.Equal("W1", bll.GetWorkTaskForJcode("BOX2-3").TaskNo);
            Assert.Null(bll.GetWorkTaskForJcode("NONE"));
            Assert.Equal(new[] { "BOX1", "BOX2" }, bll.GetTaskJcode("W1", "2").Select(c => c.JCode).OrderBy(c => c).ToArray());
            Assert.Equal(23, bll.GetDataTableTaskJcode("W1").Rows.Count);
            // This listing reads TRC_TrackCode, where W1 has only the RAW codes seeded just above.
            Assert.Equal(2, bll.GetDataTableTaskTrackJcode("W1").Rows.Count);
        }

        [Fact]
        public void OutboundXmlFromTaskFromExcelAndFromOrder()
        {
            SeedExport();
            // BOX1 gets the append code LOG-1 so that the sheet import below can name the box by
            // that code. The product label makes the ExportInvR file name.
            Sql("UPDATE TRC_TrackCode_Export SET FlagDelete = 0; UPDATE TRC_TrackCode_Export SET AppendCode = 'LOG-1' WHERE JCode = 'BOX1'; UPDATE TRC_WorkTask SET lb_Product = '阿莫西林' WHERE TaskNo = 'W1'");
            TRC_WorkTaskForSqlBll bll = new TRC_WorkTaskForSqlBll();
            string inv = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "exportFile\\inv\\");

            // The returned file name is written into the inv folder, and it lists only the level-2
            // codes, the two boxes.
            Assert.Equal("阿莫西林B-W1.xml", bll.ExportInvR("W1", "", "", "", "", "", ""));
            Assert.Equal(new[] { "BOX1", "BOX2" }, Xml(Path.Combine(inv, "阿莫西林B-W1.xml")).Descendants("Data").Select(d => d.Attribute("Code").Value).ToArray());

            DataTable sheet = new DataTable();
            // The sheet has ten columns. Column 0 is the bill number and column 9 is the code. The
            // other values checked below are the date and the handler.
            for (int c = 0; c < 10; c++) sheet.Columns.Add("c" + c);
            sheet.Rows.Add("CK01", "", "2026-12-10", "", "", "Y", "", "", "王五", "LOG-1");
            sheet.Rows.Add("CK01", "", "2026-12-10", "", "", "Y", "", "", "王五", "BOX2");
            string msg;
            Assert.True(bll.ExportInvRToXML(sheet, "ck.xls", "/ftp/ck.xls", out msg), msg);
            XDocument bill = Xml(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "exportFile", "inv", "CK01", "CK01.xml"));
            // LOG-1 was resolved to BOX1 through its append code, so the bill lists both boxes.
            Assert.Equal(new[] { "BOX1", "BOX2" }, bill.Descendants("Data").Select(d => d.Attribute("Code").Value).ToArray());
            // A converted bill gets status 60 in WMS_Inv.
            Assert.Equal(60, Convert.ToInt32(Rows("SELECT Status FROM WMS_Inv WHERE InvNo = 'CK01'").Rows[0][0]));

            sheet.Rows[1][9] = "NONE";
            sheet.Rows[0][0] = sheet.Rows[1][0] = "CK02";
            // One unknown code fails the whole bill. The message names that code, the bill is
            // stored with status -1, and the conversion logs record 1 for the first sheet and 0
            // for this one.
            Assert.False(bll.ExportInvRToXML(sheet, "ck2.xls", "/ftp/ck2.xls", out msg));
            Assert.Contains("NONE", msg);
            Assert.Equal(-1, Convert.ToInt32(Rows("SELECT Status FROM WMS_Inv WHERE InvNo = 'CK02'").Rows[0][0]));
            Assert.Equal(new[] { 1, 0 }, Rows("SELECT Status FROM WMS_ConvertLogs ORDER BY ID").Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0])).ToArray());

            // With the mode "0", ExportInvS takes the codes from the task. It adds "_1" to the
            // file name and writes the date in slash form in oprDate.
            Assert.Equal("阿莫西林B-W1_1.xml", bll.ExportInvS("W1", "浙江", "杭州", "西湖", "经销商", "李四", "", "2026-12-10", "0", ""));
            XElement batch = Xml(Path.Combine(inv, "阿莫西林B-W1_1.xml")).Descendants("Batch").Single();
            Assert.Equal("2026/12/10", batch.Attribute("oprDate").Value);
            Assert.Equal(new[] { "BOX1", "BOX2" }, batch.Elements("Data").Select(d => d.Attribute("code").Value).Take(2).ToArray());

            // The outbound order CK09 lists only BOX1 for product T1 and batch B-W1.
            Sql(@"INSERT INTO WMS_Inv (InvNo, Status) VALUES ('CK09', 0); INSERT INTO WMS_InvDetail (ID, InvNo, ProductNo, BatchNo) VALUES (7, 'CK09', 'T1', 'B-W1');
                  INSERT INTO WMS_InvDetailObj (InvDetailID, InvNo, JCode, [Level]) VALUES (7, 'CK09', 'BOX1', 2)");
            // With the mode "1" and an order number, the file is named after the order. It carries
            // the unit code as toUnitcode and holds only the order's codes. The order is then set
            // to status 60.
            Assert.Equal("CK09_1.xml", bll.ExportInvS("W1", "浙江", "杭州", "西湖", "经销商", "李四", "", "2026-12-10", "1", "91330100", "CK09"));
            XElement order = Xml(Path.Combine(inv, "CK09_1.xml")).Descendants("Batch").Single();
            Assert.Equal("91330100", order.Attribute("toUnitcode").Value);
            Assert.Equal("BOX1", order.Element("Data").Attribute("code").Value);
            Assert.Equal(60, Convert.ToInt32(Rows("SELECT Status FROM WMS_Inv WHERE InvNo = 'CK09'").Rows[0][0]));
        }

        [Fact]
        public void ListsTasksWhoseResultFilesCameBack()
        {
            // Both tasks have status 1 and are otherwise alike. Only W2 has a result file, whose
            // name starts with its task number, in back/Task.
            SeedTask("W1", status: 1);
            SeedTask("W2", status: 1);
            Sql("INSERT INTO Base_DataScopePermission (ObjectId, ResourceId) VALUES ('d1', 'dep1')", "ConnectionString_Base");
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "back", "Task");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "W2_result.xml"), "<r/>");
            JqGridParam grid = new JqGridParam { page = 1, rows = 10, sidx = "TaskNo", sord = "asc" };

            // The folder name "back" is passed in, and the Task folder under it is scanned. Only
            // W2 comes back, together with the name of the file that was found.
            DataRow row = new TRC_WorkTaskForSqlBll().GetBackTaskList("", "", "back", ref grid).Rows.Cast<DataRow>().Single();

            Assert.Equal("W2", row["TaskNo"]);
            Assert.Equal("W2_result.xml", row["FileName"]);
        }

        [Fact]
        public void TaskReportsTcFileAndPackSpecConversions()
        {
            SeedExport();
            // The first part of Remark, before '|', and the order number are what the two reports
            // must show.
            Sql("UPDATE TRC_WorkTask SET Remark = 'S-9|2026-11-20', OrderNo = 'SO-1' WHERE TaskNo = 'W1'; UPDATE TRC_WorkLine SET CompanyId = 'co1'");
            Sql("INSERT INTO Base_Company (CompanyId, Code, FullName) VALUES ('co1', 'C01', '一厂')", "ConnectionString_Base");
            TRC_WorkTaskForSqlBll bll = new TRC_WorkTaskForSqlBll();
            // The reports are written to the captured response as markup, so the test searches for
            // cell text between '>' and '<'.
            StringWriter response = new StringWriter();
            WebRequest(response);
            bll.ExportReportExcel("W1");
            Assert.Contains(">S-9<", response.ToString());
            Assert.Contains(">BOX1-10<", response.ToString());
            WebRequest(response = new StringWriter());
            bll.ExportReportExcelForRENRIZA("W1");
            Assert.Contains(">SO-1<", response.ToString());
            // An unknown task throws with a message that there is no data, instead of writing an
            // empty report.
            Assert.Contains("无数据", Assert.Throws<Exception>(() => bll.ExportReportExcelForRENRIZA("W9")).Message);

            string msg, files;
            // ExportTC writes a '|'-separated text file named after the product and batch. The
            // 11th line is BOX1's: level, code, production date, company code, line, batch, a time
            // and expiry.
            Assert.True(bll.ExportTC("W1", "一线", "", "", "", "", "", "", output, "", out msg, out files) == 1, msg);
            string[] lines = File.ReadAllLines(Path.Combine(output, "阿莫西林B-W1.txt"));
            Assert.Equal(24, lines.Length);
            Assert.Equal("2|BOX1|2026-12-01|C01|L1||B-W1|2026-12-05 10:00:00|2028-11-30", lines[10]);
            Assert.Equal(6, bll.GetWorkTaskByTaskNo("W1").Status);

            // GetActualPackSpec is expected to turn "1:100:1000" with the value 10 into "10:100".
            Assert.Equal("10:100", bll.GetActualPackSpec("1:100:1000", 10));
            Sql("INSERT INTO TRC_PackSpec (PackSpecNo, LevelCount, PackageCascade) VALUES ('PS3', 3, '1:10:100'); INSERT INTO TRC_PackSpec_Detail (PackSpecNo, [Level], [Count]) VALUES ('PS3', 2, 10)");
            // PS1 converts to "1:10"; the test adds ":10" only to compare against the same shape.
            // For PS3, the level-2 count of 10 from TRC_PackSpec_Detail gives "1:1:10". An empty
            // spec number gives null.
            Assert.Equal("1:10:10", bll.ConvertPackSpecForJalbeRioUDI("PS1") + ":10");
            Assert.Equal("1:1:10", bll.ConvertPackSpecForJalbeRioUDI("PS3"));
            Assert.Null(bll.ConvertPackSpecForJalbeRioUDI(""));
        }

        [Fact]
        public void RegistersTaskCodesWithTheIdentifierNode()
        {
            SeedTask("W1");
            SeedCodes("TRC_TrackCode_Export", "W1", "BOX1", 2);
            // The node's public key is stored as a parameter, and the listener keeps the private
            // half. A 1024-bit key makes every encrypted block 128 bytes long.
            System.Security.Cryptography.RSACryptoServiceProvider rsa = new System.Security.Cryptography.RSACryptoServiceProvider(1024);
            System.Net.HttpListener listener = new System.Net.HttpListener();
            // The upper bound of Next is exclusive, so the port lies between 20000 and 39999.
            int port = new Random().Next(20000, 40000);
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/node/");
            listener.Start();
            Sql(string.Format(@"INSERT INTO TRC_ParaSet (ParaCode, ParaValue) VALUES ('ErJiJieDian_Url', 'http://127.0.0.1:{0}/node/'), ('ErJiJieDian_PubKey', '{1}'),
                ('ErJiJieDian_User', 'ent'), ('ErJiJieDian_Pwd', 'pw'), ('ErJiJieDian_EntPreCode', '88.1'), ('ErJiJieDian_AppKey', 'k1')", port, rsa.ToXmlString(false)));
            List<string> calls = new List<string>();
            string registered = null;
            System.Threading.Tasks.Task node = System.Threading.Tasks.Task.Run(() =>
            {
                // Serves exactly three requests, one for each call the upload is expected to make.
                // Each one is recorded as its method name with the token and app key headers.
                for (int i = 0; i < 3; i++)
                {
                    System.Net.HttpListenerContext call = listener.GetContext();
                    string method = call.Request.Headers["methodName"], body = new StreamReader(call.Request.InputStream).ReadToEnd(), answer = "{}";
                    calls.Add(method + "/" + call.Request.Headers["token"] + "/" + call.Request.Headers["appKey"]);
                    // A token is returned only when the login body carries the configured user
                    // name, so the later calls show whether that token was passed on.
                    if (method == "getToken" && body.Contains("\"userName\":\"ent\"")) answer = "{\"data\":{\"token\":\"tk-1\"}}";
                    if (method == "identityRegisterBatch")
                    {
                        byte[] sealedBytes = Convert.FromBase64String(body);
                        MemoryStream plain = new MemoryStream();
                        // The body is Base64 of the payload encrypted in consecutive 128-byte
                        // blocks. Each block is decrypted with PKCS#1 v1.5 padding (false means no
                        // OAEP), and the parts are joined back into the UTF-8 JSON.
                        for (int at = 0; at < sealedBytes.Length; at += 128)
                        {
                            byte[] part = rsa.Decrypt(sealedBytes.Skip(at).Take(128).ToArray(), false);
                            plain.Write(part, 0, part.Length);
                        }
                        registered = System.Text.Encoding.UTF8.GetString(plain.ToArray());
                        answer = "{\"resultStatus\":200}";
                    }
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(answer);
                    call.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    call.Response.Close();
                }
            });

            Assert.Equal(1, new TRC_WorkTaskForSqlBll().ErJiJieDian_Upload("W1"));

            // Waits at most ten seconds for the node, so a missing call cannot hang the test.
            node.Wait(10000);
            listener.Stop();
            // getToken goes out without a token or app key. Template registration and the batch
            // registration both carry the token "tk-1" and the app key "k1".
            Assert.Equal(new[] { "getToken//", "templateRegister/tk-1/k1", "identityRegisterBatch/tk-1/k1" }, calls);
            // Each handle is the enterprise prefix, '/', and the code.
            Assert.Contains("\"handle\":\"88.1/BOX1-2\"", registered);
            // All three W1 codes, the box and its two singles, are marked as uploaded.
            Assert.Equal(3, Rows("SELECT * FROM TRC_TrackCode_Export WHERE Remark = '已上传二级节点'").Rows.Count);
        }
    }
}
