using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Mirara.Business;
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
        private readonly string output = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "out", Guid.NewGuid().ToString("N"));

        private static DataTable Rows(string sql)
        {
            return new TRC_WorkTaskForSqlBll().Database.FindTableBySql(sql);
        }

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
            Sql(@"INSERT INTO TRC_TrackCode_Export (JCode, [Level], ParentJCode, TaskNo, TaskNo1, PackFlag) VALUES ('MIX-1', 1, 'BOX2', 'W1', 'W0', 4);
                  UPDATE TRC_TrackCode_Export SET BatchNum1 = 3 WHERE JCode = 'BOX1-1';
                  INSERT INTO TRC_ParaSet (ParaCode, ParaValue) VALUES ('FormatFileName', '[产品]_[批次]'), ('MoreFiles', '1')");
        }

        [Fact]
        public void ExportWritesSplitRelationFilesWithMixedCodes()
        {
            SeedExport();
            string msg, files;

            Assert.True(new TRC_WorkTaskForSqlBll().Export("W1", output, "一线", "", out msg, out files) == 1, msg);

            Assert.Equal("任务W1导出成功", msg);
            Assert.Equal(new[] { "阿莫西林_B-W1-2-1.xml", "阿莫西林_B-W1-2-2.xml" }, files.Split(';'));
            XDocument first = Xml(Path.Combine(output, "阿莫西林_B-W1-2-1.xml"));
            Assert.Equal(11, first.Descendants("Code").Count());
            Assert.Equal("1:10", first.Descendants("Relation").Single().Attribute("cascade").Value);
            Assert.Equal("3", first.Descendants("Code").Single(c => c.Attribute("curCode").Value == "BOX1-1").Attribute("batchNum").Value);
            XElement[] batches = Xml(Path.Combine(output, "阿莫西林_B-W1-2-2.xml")).Descendants("Batch").ToArray();
            Assert.Equal(11, batches[0].Elements("Code").Count());
            Assert.Equal("B-W0", batches[1].Attribute("batchNo").Value);
            Assert.Equal("BOX2", batches[1].Elements("Code").Single().Attribute("parentCode").Value);
            Assert.Equal(6, new TRC_WorkTaskForSqlBll().GetWorkTaskByTaskNo("W1").Status);

            Assert.True(new TRC_WorkTaskForSqlBll().Export("W1", output, "一线", "BOX2", out msg, out files) == 1, msg);
            Assert.Equal(12, Xml(Path.Combine(output, files)).Descendants("Code").Count());
            Assert.Equal(0, new TRC_WorkTaskForSqlBll().Export("W9", output, "一线", "", out msg, out files));
        }

        [Fact]
        public void ExportForBriletroYinNiWritesRelationFiles()
        {
            SeedExport();
            string msg, files;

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
            Sql("INSERT INTO Base_Company (CompanyId, Code, FullName) VALUES ('co1', 'C01', '一厂')", "ConnectionString_Base");
            Sql("UPDATE TRC_WorkLine SET CompanyId = 'co1'");
            TRC_WorkTaskForSqlBll bll = new TRC_WorkTaskForSqlBll();
            List<TrackCodeExport> codes = bll.TrackCodeExportToCITIC("W1");
            string msg, files;

            Assert.True(bll.ExportALL("W1", output, "一线", codes, out msg, out files) == 1, msg);
            XDocument all = Xml(Path.Combine(output, files));
            Assert.StartsWith("WMS$W1$B-W1$", files);
            Assert.Equal("一厂", all.Descendants("Relation").Single().Attribute("FactoryArea").Value);
            Assert.Equal("10", all.Descendants("Code").First(c => c.Attribute("curCode").Value == "BOX1").Attribute("Quant").Value);
            Assert.Equal(23, all.Descendants("Code").Count());

            Assert.True(bll.ExportALLForSOLTERA("W1", output, "一线", codes, out msg, out files) == 1, msg);
            Assert.Equal(23, Xml(Path.Combine(output, files.Split(';')[0])).Descendants("Code").Count());
        }
    }
}
