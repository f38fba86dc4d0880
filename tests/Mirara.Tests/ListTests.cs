/*
 * Checks that the list readers of several business classes return the rows inserted through their
 * own repositories. Three template kinds give full pick lists. The other readers give paged lists
 * that filter by a key, a keyword, a grid filter, a status or a date range. Each paged call takes
 * a JqGridParam by ref and writes its records field, so a fresh grid is built before every call.
 * The vendor test also checks that the manager's name is looked up in the separate base database.
 */
using System;
using System.Data;
using System.Linq;
using Mirara.Business;
using Mirara.Entity;
using Mirara.Repository;
using Mirara.Utilities;
using Xunit;

namespace Mirara.Tests
{
    /// <summary>
    /// The pick lists and the paged lists of templates, vendors, reports, logs and materials.
    /// </summary>
    public class ListTests : DbTest
    {

        [Fact]
        public void TemplatePickListsHoldEveryTemplate()
        {
            // One export template, two apply templates and one upload template, so each GetList
            // below can be told apart by its row count.
            new TRC_ExportTemplateBll().Repository().Insert(new TRC_ExportTemplate { SenderCompany = "甲厂" });
            new TRC_ApplyTemplateBll().Repository().Insert(new TRC_ApplyTemplate { Name = "申请", Size = 3 });
            new TRC_ApplyTemplateBll().Repository().Insert(new TRC_ApplyTemplate { Name = "再申请", Size = 4 });
            new TRC_UploadDrugTemplateBll().Repository().Insert(new TRC_UploadDrugTemplate { From = "A", To = "B" });

            Assert.Equal("甲厂", Assert.Single(new TRC_ExportTemplateBll().GetList().Rows.Cast<DataRow>())["SenderCompany"]);
            Assert.Equal(2, new TRC_ApplyTemplateBll().GetList().Rows.Count);
            Assert.Equal("B", Assert.Single(new TRC_UploadDrugTemplateBll().GetList().Rows.Cast<DataRow>())["To"]);
        }

        [Fact]
        public void PagesVendorsWithManagerNameFromBaseDatabase()
        {
            // The manager's real name lives in Base_User on the base connection; vendor V1 points
            // at it through Contact, while V2 points at an id with no user.
            Sql("INSERT INTO Base_User (UserId, Account, RealName) VALUES ('m1', 'li', '李经理')", "ConnectionString_Base");
            TRC_PackageVendorBll bll = new TRC_PackageVendorBll();
            bll.Repository().Insert(new TRC_PackageVendor { Code = "V1", Name = "纸箱厂", Contact = "m1" });
            bll.Repository().Insert(new TRC_PackageVendor { Code = "V2", Name = "标签厂", Contact = "nobody" });

            JqGridParam grid = Grid("Code");
            DataRow[] rows = bll.GetPageList("", "", ref grid).Rows.Cast<DataRow>().ToArray();
            Assert.Equal(2, grid.records);
            // Rows come back in Code order, so rows[0] is V1 with the joined name, and rows[1] is
            // V2, whose unmatched contact leaves managename as DBNull instead of dropping the row.
            Assert.Equal("李经理", rows[0]["managename"]);
            Assert.Equal(DBNull.Value, rows[1]["managename"]);

            grid = Grid("Code");
            // The keyword 标签 matches only the name of V2.
            Assert.Equal("V2", Assert.Single(bll.GetPageList("标签", "", ref grid).Rows.Cast<DataRow>())["Code"]);
        }

        [Fact]
        public void PagesDetailRowsOfOneReport()
        {
            TRC_CustomReport_DetailBll bll = new TRC_CustomReport_DetailBll();
            bll.Repository().Insert(new TRC_CustomReport_Detail { ReportID = 1, Content = "a", Sort = 1 });
            bll.Repository().Insert(new TRC_CustomReport_Detail { ReportID = 1, Content = "b", Sort = 2 });
            bll.Repository().Insert(new TRC_CustomReport_Detail { ReportID = 2, Content = "c", Sort = 1 });
            // Report 1 has two details, a at Sort 1 and b at Sort 2; with one row per page in
            // ascending Sort, page 2 holds only b, and records is 2 because the row of report 2 is
            // left out.
            JqGridParam grid = new JqGridParam { page = 2, rows = 1, sidx = "Sort", sord = "asc" };
            Assert.Equal("b", Assert.Single(bll.GetPageList("1", "", ref grid).Rows.Cast<DataRow>())["Content"]);
            Assert.Equal(2, grid.records);
        }

        [Fact]
        public void PagesTheLogsOfOneRequestOrJob()
        {
            new Trc_ApplySN_LogBll().Repository().Insert(new Trc_ApplySN_Log { ApplyNo = "A1", Action = "申请", Status = 1 });
            new Trc_ApplySN_LogBll().Repository().Insert(new Trc_ApplySN_Log { ApplyNo = "A1", Action = "下载", Status = 0 });
            new Trc_ApplySN_LogBll().Repository().Insert(new Trc_ApplySN_Log { ApplyNo = "A2", Action = "申请", Status = 1 });
            new Trc_TDUpload_LogBll().Repository().Insert(new Trc_TDUpload_Log { JobNo = "J1", Msg = "上传" });
            new Trc_TDUpload_LogBll().Repository().Insert(new Trc_TDUpload_Log { JobNo = "J2", Msg = "上传" });
            new Trc_UDIInteraction_LogBll().Repository().Insert(new Trc_UDIInteraction_Log { JobNo = "U1", Msg = "交互" });

            JqGridParam grid = Grid();
            // Only the two logs of A1 count; the A2 row is filtered out by the request number.
            Assert.Equal(2, new Trc_ApplySN_LogBll().GetLogList("A1", "", ref grid).Rows.Count);
            grid = Grid();
            // The grid filter is a JSON array of name, operation and value; Status equal to 0
            // narrows A1's logs to the failed download step.
            DataTable failed = new Trc_ApplySN_LogBll().GetLogList("A1", "[{\"ParamName\":\"Status\",\"Operation\":\"Equal\",\"ParamValue\":\"0\"}]", ref grid);
            Assert.Equal("下载", Assert.Single(failed.Rows.Cast<DataRow>())["Action"]);
            grid = Grid();
            Assert.Equal("J2", Assert.Single(new Trc_TDUpload_LogBll().GetLogList("J2", "", ref grid).Rows.Cast<DataRow>())["JobNo"]);
            grid = Grid();
            // An empty job number applies no job filter, so the one stored UDI log comes back.
            Assert.Equal(1, new Trc_UDIInteraction_LogBll().GetLogList("", "", ref grid).Rows.Count);
        }

        [Fact]
        public void PagesConversionLogsByStatusAndDateRange()
        {
            WMS_ConvertLogsBll bll = new WMS_ConvertLogsBll();
            bll.Repository().Insert(new WMS_ConvertLogs { FileName = "a.xls", Status = 1, TaskTime = new DateTime(2024, 1, 5, 23, 30, 0) });
            bll.Repository().Insert(new WMS_ConvertLogs { FileName = "b.xls", Status = 0, TaskTime = new DateTime(2024, 1, 6, 8, 0, 0) });
            bll.Repository().Insert(new WMS_ConvertLogs { FileName = "c.xls", Status = 1, TaskTime = new DateTime(2024, 1, 7, 8, 0, 0) });

            JqGridParam grid = Grid();
            // A status of -1 applies no status filter, and all three files are counted.
            Assert.Equal(3, bll.GetPageList("-1", "", "", ref grid).Rows.Count);
            grid = Grid();
            // Both ends take in whole days: a at 23:30 on the 5th and b at 08:00 on the 6th are
            // inside, while c on the 7th is out.
            Assert.Equal(new[] { "a.xls", "b.xls" }, bll.GetPageList("", "2024-01-05", "2024-01-06", ref grid).Rows.Cast<DataRow>().Select(r => (string)r["FileName"]));
            grid = Grid();
            // Status 1 from the 6th with a null end date: a is before the start and b has status
            // 0, which leaves only c.
            Assert.Equal("c.xls", Assert.Single(bll.GetPageList("1", "2024-01-06", null, ref grid).Rows.Cast<DataRow>())["FileName"]);
        }

        [Fact]
        public void ListsTheMaterialsOfOneProduct()
        {
            new RepositoryFactory<TRC_Materiel_SAP>().Repository().Insert(new TRC_Materiel_SAP { ProductNo = "M1", ProductName = "瓶" });
            new RepositoryFactory<TRC_Materiel_SAP>().Repository().Insert(new TRC_Materiel_SAP { ProductNo = "M2", ProductName = "盖" });
            TRC_MaterielProductBll bll = new TRC_MaterielProductBll();
            bll.Repository().Insert(new TRC_MaterielProduct { MaterielID = 2, ProductID = 5 });
            bll.Repository().Insert(new TRC_MaterielProduct { MaterielID = 1, ProductID = 6 });
            // The test relies on the materials taking ids 1 and 2 in insert order, so product 5,
            // linked to material 2, yields 盖; an empty product id lists both links.
            Assert.Equal("盖", Assert.Single(bll.GetList("5").Rows.Cast<DataRow>())["ProductName"]);
            Assert.Equal(2, bll.GetList("").Rows.Count);
        }
    }
}
