/*
 * Exercises the product business layer against seeded tables: grids, pickers and lookups, Excel
 * export and import round trips, a staged download moved by batch, line and SAP material links,
 * repository updates, and product codes with pack specs. Tests seed rows with Sql, call
 * TRC_ProductBll or a sibling Bll, then check the returned tables or re-read rows with Rows. Paged
 * calls take a JqGridParam by ref and write the total into records, so a fresh Grid is built for
 * each query. Workbook writes string-only sheets for the import methods to read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Mirara.Business;
using Mirara.Entity;
using Mirara.Utilities;
using NPOI.SS.UserModel;
using Xunit;

namespace Mirara.Tests
{
    /// <summary>
    /// Products, their codes, pack specs and SAP materials.
    /// </summary>
    public class ProductTests : DbTest
    {
        /// <summary>
        /// First page of 20 rows, ascending by sidx. Paged calls write records back into it, so
        /// each query gets a new one rather than one that already carries a count.
        /// </summary>
        private static new JqGridParam Grid(string sidx = "id")
        {
            return new JqGridParam { page = 1, rows = 20, sidx = sidx, sord = "asc" };
        }

        /// <summary>
        /// Two drugs (ID 1 T1 of brand C1, ID 2 T2) and a serialized product (ID 3 NDC1, PhysicDetailType 999), each with
        /// codes; line L1 makes T1.
        /// </summary>
        private static void SeedProducts()
        {
            // T2 has no contact, ComeFrom 1 and AddBy admin. Only T1 and NDC1 get codes, and task
            // W1 holds the product ID as the text '1'.
            Sql(@"INSERT INTO Trc_Contact (ContactNo, ContactName) VALUES ('C1', '甲药业');
                  INSERT INTO TRC_Product (ID, TypeNo, ProductNo, ProductName, Spec, AuthorizedNo, ProdType, PackageSpec, ContactNo, Status, FlagDelete, PhysicDetailType, ComeFrom, ValidityTerm, SourceCode, AddBy)
                  VALUES (1, 'T1', 'P001', '阿莫西林', '0.25g', '国药准字H1', '胶囊', '10粒', 'C1', 0, 0, 1, 0, 730, 'SRC1', 'u1'),
                         (2, 'T2', 'P002', '布洛芬', '0.2g', '国药准字H2', '片剂', '20片', NULL, 0, 0, 1, 1, 365, 'SRC2', 'admin'),
                         (3, 'NDC1', 'NDC1', '序列化药', '1ml', 'A', 'B', 'C', 'C1', 0, 0, 999, 0, 100, 'S3', NULL);
                  INSERT INTO TRC_Product_RCode (ProductID, TypeNo, RCode, [Level], Version, FlagDelete, PkgRatio) VALUES (1, 'T1', '690001', 1, '26', 0, '1:10'), (1, 'T1', '690002', 2, '26', 0, '1:10'), (3, 'NDC1', '0301', 1, '1', 0, NULL);
                  INSERT INTO TRC_WorkLine ([LineNo], LineName) VALUES ('L1', '一线');
                  INSERT INTO TRC_Line_Product ([LineNo], ProductID, TypeNo, ProdSpeed) VALUES ('L1', 1, 'T1', 120);
                  INSERT INTO TRC_WorkTask (TaskNo, ProductId, TypeNo, FlagDelete) VALUES ('W1', '1', 'T1', 0)");
            // Users live behind ConnectionString_Base, so this row is written there; it lets the
            // product grid show account zhang for AddBy u1.
            Sql("INSERT INTO Base_User (UserId, Account, RealName) VALUES ('u1', 'zhang', '张三')", "ConnectionString_Base");
        }

        [Fact]
        public void ProductGridsPickersAndLookups()
        {
            SeedProducts();
            Sql("INSERT INTO Trc_Product_PackSet (MainProductId, ProductId, [Count]) VALUES (1, 2, 5); INSERT INTO TRC_Product_ExtendInfo (ProductID, TypeNo, PackageSpec) VALUES (1, 'T1', '10粒/板')");
            TRC_ProductBll bll = new TRC_ProductBll();

            JqGridParam grid = Grid();
            // With blank filters only two of the three products count, since NDC1, the
            // PhysicDetailType 999 product, appears only when 999 is the fifth argument. Row 0 is
            // T1: AddBy shown as account zhang, contact as name-number, usecount 1.
            DataTable page = bll.GetPageList("", "", "", "", "", "", ref grid);
            Assert.Equal(2, grid.records);
            Assert.Equal("zhang", page.Rows[0]["addby"]);
            Assert.Equal("甲药业-C1", page.Rows[0]["ContactName"]);
            Assert.Equal(1L, Convert.ToInt64(page.Rows[0]["usecount"]));
            grid = Grid();
            Assert.Equal("NDC1", bll.GetPageList("序列", "C1", "", "", "999", "", ref grid).Rows.Cast<DataRow>().Single()["typeno"]);
            grid = Grid();
            // The last argument is a JSON filter list of ParamName, Operation and ParamValue;
            // p.typeno Equal T2 keeps only T2.
            Assert.Equal("T2", bll.GetPageList("", "", "", "", "", "[{\"ParamName\":\"p.typeno\",\"Operation\":\"Equal\",\"ParamValue\":\"T2\"}]", ref grid).Rows.Cast<DataRow>().Single()["typeno"]);
            grid = Grid();
            // The line grid takes prodspeed from TRC_Line_Product: keyword 阿莫 on L1 gives T1 at
            // 120.
            Assert.Equal(120L, Convert.ToInt64(bll.GetPageListLine("阿莫", "", "", "", "L1", ref grid).Rows.Cast<DataRow>().Single()["prodspeed"]));
            grid = Grid();
            // Without a line it returns all three products, NDC1 included, unlike GetPageList.
            Assert.Equal(3, bll.GetPageListLine("", "", "", "", "", ref grid).Rows.Count);
            grid = Grid();
            Assert.Equal("T1", bll.GetPageListLine2("L1", "", "", ref grid).Rows.Cast<DataRow>().Single()["typeno"]);

            Assert.Equal(new[] { "T2" }, bll.GetList("布", "1").Select(p => p.TypeNo).ToArray());
            // Words after the type number still find only T1, and ProductName comes back as
            // TypeNo, name, Spec, AuthorizedNo, ProdType and PackageSpec joined by spaces.
            Assert.Equal("T1 阿莫西林 0.25g 国药准字H1 胶囊 10粒", bll.GetList("T1 x").Single().ProductName);
            Assert.Equal("NDC1", bll.GetSNList("", "C1").Single().TypeNo);
            Assert.Equal(3, bll.GetProductToTypeNo("").Count);
            Assert.Equal("T1 阿莫西林 0.25g 国药准字H1 胶囊 10粒", bll.GetProductToLineList("X_0.25", "L1").Single().ProductName);
            Assert.Equal(730, bll.GetProductValidityTerm("W1").Single().ValidityTerm);
            Assert.Contains("690002", bll.GetProductForWms("T1").Single().Remark);
            Assert.Equal("T1", bll.GetProductByGtin("690001").TypeNo);
            Assert.Equal("P002", bll.GetProductById(2).ProductNo);
            // The second argument arrives already quoted, as a list of type numbers.
            Assert.Equal("NDC1", bll.GetNtProduct("3", "'NDC1'").Single().TypeNo);
            Assert.Equal("0301", bll.GetNtProductRCode().Single().RCode);
            Assert.Equal("C1", bll.GetNoByBrandName("甲药业"));
            Assert.Equal(2, bll.GetProductDetilList("T1", "1:10").Count);
            grid = Grid();
            Assert.Equal(5L, Convert.ToInt64(bll.GetProductPackSetPageList(1, "", ref grid).Rows[0]["Count"]));
            // This page takes the grid by value, so a throwaway Grid sorted by ID is passed.
            Assert.Equal("10粒/板", bll.GetProductExtendInfoPageList("T1", "粒", "", Grid("ID")).Rows[0]["PackageSpec"]);

            // Disabling T2 changes one row, and the unfiltered type list then shrinks from three
            // products to two.
            Assert.Equal(1, bll.SetEnabled("T2", "1"));
            Assert.Equal(2, bll.GetProductToTypeNo("").Count);
        }

        /// <summary>
        /// Writes every sheet as rows of string cells, named s0, s1 and so on, using XSSF for an
        /// .xlsx name and HSSF otherwise. File.Create overwrites an earlier file of the same name
        /// in the base directory.
        /// </summary>
        private static string Workbook(string name, params string[][][] sheets)
        {
            IWorkbook book = name.EndsWith(".xlsx") ? (IWorkbook)new NPOI.XSSF.UserModel.XSSFWorkbook() : new NPOI.HSSF.UserModel.HSSFWorkbook();
            for (int s = 0; s < sheets.Length; s++)
            {
                ISheet sheet = book.CreateSheet("s" + s);
                for (int r = 0; r < sheets[s].Length; r++)
                {
                    IRow row = sheet.CreateRow(r);
                    for (int c = 0; c < sheets[s][r].Length; c++) row.CreateCell(c).SetCellValue(sheets[s][r][c]);
                }
            }
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
            using (FileStream file = File.Create(path)) book.Write(file);
            return path;
        }

        [Fact]
        public void ExportsAndImportsSerializedProductsAndCustomerMasterData()
        {
            SeedProducts();
            Sql("UPDATE TRC_Product_RCode SET IdentityType = 0");
            TRC_ProductBll bll = new TRC_ProductBll();
            DataTable data, detail;
            string columns, name;

            // The temperature export holds only NDC1, with Status 0 shown as 启用 in column 13, and
            // its code 0301 typed as GTIN because IdentityType was set to 0. columns joins the
            // product headers and then the code headers with '|'.
            bll.GetExcellTemperature(out data, out detail, out columns, out name);
            Assert.Equal("序列化药", data.Rows.Cast<DataRow>().Single()["ProductName"]);
            Assert.Equal("启用", data.Rows[0][13]);
            Assert.Equal("0301", detail.Rows.Cast<DataRow>().Single()["RCode"]);
            Assert.Equal("GTIN", detail.Rows[0][4]);
            Assert.Equal(columns.Split('|').Length, data.Columns.Count + detail.Columns.Count);

            // The first 14 headers belong to the product sheet and match the 14 values of its row;
            // the rest head the code sheet.
            string[] head = columns.Split('|').Take(14).ToArray();
            string[] detailHead = columns.Split('|').Skip(14).ToArray();
            string file = Workbook("serial.xlsx",
                new[] { head, new[] { "NDC2", "新药", "针剂", "2ml", "支", "10支", "A2", "500", "S4", "甲药业", "CD", "T", "备注", "启用" } },
                new[] { detailHead, new[] { "NDC2", "0302", "1", "1", "GTIN", "箱", "F", "序号", "ST1", "ST2", "GCP1" } });
            // The first import adds NDC2, turns brand name 甲药业 into contact C1 and attaches code
            // 0302 to the new product's ID.
            Assert.Equal("导入成功，总数量：1，导入新增：1，导入更新：0", bll.ImportExcelContact(file));
            TRC_Product added = bll.GetProductToTypeNo("NDC2").Single();
            Assert.Equal("C1", added.ContactNo);
            TRC_Product_RCode code = new TRC_Product_RCodeBll().GetRCodeEntyByRCode("0302");
            Assert.Equal(added.ID, code.ProductID);
            Assert.Equal(1, code.SnSource);
            // Importing the same file again counts as an update and leaves NDC2 with one code, not
            // two.
            Assert.Equal("导入成功，总数量：1，导入新增：0，导入更新：1", bll.ImportExcelContact(file));
            Assert.Single(new TRC_Product_RCodeBll().GetList("NDC2"));

            // None of the seeded products appear in the RENRIZA master export, so only its headers
            // are used here.
            bll.GetExcellRENRIZAMasterData(out data, out detail, out columns, out name);
            Assert.Equal(0, data.Rows.Count);
            string[] masterHead = columns.Split('|').Take(42).ToArray();
            // The import row is blank except index 1 PN-1, index 3 晶体 and index 6 REG-1.
            string[] row = masterHead.Select((h, i) => i == 1 ? "PN-1" : i == 6 ? "REG-1" : i == 3 ? "晶体" : "").ToArray();
            file = Workbook("master.xls", new[] { masterHead, row });
            Assert.Equal("导入成功，总数量：1，导入新增：1，导入更新：0", bll.ImportExcelRENRIZAProduct(file));
            // The same row imported twice is first added, then updated, and the export then shows
            // 晶体 as Product_Name.
            Assert.Equal("导入成功，总数量：1，导入新增：0，导入更新：1", bll.ImportExcelRENRIZAProduct(file));
            bll.GetExcellRENRIZAMasterData(out data, out detail, out columns, out name);
            Assert.Equal("晶体", data.Rows.Cast<DataRow>().Single()["Product_Name"]);
        }

        [Fact]
        public void ProductDownloadIsStagedThenMovedByBatch()
        {
            SeedProducts();
            TRC_ProductBll bll = new TRC_ProductBll();
            DataSet download = bll.GetProductAndRCodeDownloadDS();
            Assert.Equal("OperationBatch", download.Tables["TRC_Product_RCode_DownLoadTemp"].Columns[0].ColumnName);

            // The staging tables are made when missing; the bulk copies then need a real SQL Server.
            Sql("DROP TABLE TRC_Product_DownLoadTemp");
            download.Tables[0].Rows.Add("D1", "T1");
            // The dropped staging table is made again, and then the bulk copy throws
            // ArgumentException. The SELECT after it succeeds, which shows the table exists, and
            // it finds the table empty.
            Assert.Throws<ArgumentException>(() => bll.BatchAddProductInfo(download, "r1"));
            Assert.Equal(0, Rows("SELECT * FROM TRC_Product_DownLoadTemp").Rows.Count);

            // Staged by hand instead. Batch D1 renames T1 and adds T9, with codes 690001 (level 3)
            // and 690009, both naming ProductID 99. Batch D2 renames T2.
            Sql(@"INSERT INTO TRC_Product_DownLoadTemp (OperationBatch, TypeNo, ProductName, Status) VALUES ('D1', 'T1', '阿莫西林胶囊', 0), ('D1', 'T9', '新药', 0), ('D2', 'T2', '旧名', 0);
                  INSERT INTO TRC_Product_RCode_DownLoadTemp (OperationBatch, TypeNo, ProductID, RCode, [Level]) VALUES ('D1', 'T1', 99, '690001', 3), ('D1', 'T9', 99, '690009', 1)");
            // Moving D1 renames T1, adds T9 as ID 4 and leaves T2 as it was. The staged ProductID
            // 99 is not used: 690001 stays on product 1, now at level 3, and 690009 goes to
            // product 4. Only the D2 row stays staged.
            Sql("exec Usp_TransTempDownloadProductInfo 'D1'");
            Assert.Equal(new[] { "T1 阿莫西林胶囊", "T2 布洛芬", "NDC1 序列化药", "T9 新药" },
                Rows("SELECT TypeNo, ProductName FROM TRC_Product ORDER BY ID").Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1]).ToArray());
            Assert.Equal(new[] { "690001 1 3", "690002 1 2", "0301 3 1", "690009 4 1" },
                Rows("SELECT RCode, ProductID, [Level] FROM TRC_Product_RCode ORDER BY ID").Rows.Cast<DataRow>().Select(r => r[0] + " " + r[1] + " " + r[2]).ToArray());
            Assert.Equal("D2", Rows("SELECT OperationBatch FROM TRC_Product_DownLoadTemp UNION ALL SELECT OperationBatch FROM TRC_Product_RCode_DownLoadTemp").Rows.Cast<DataRow>().Single()[0]);
        }

        [Fact]
        public void LinksProductsToALineAndMaterials()
        {
            SeedProducts();
            Sql("INSERT INTO TRC_ParaSet (ParaCode, ParaValue) VALUES ('IsProductPackSetEnable', '1'); INSERT INTO Trc_Product_PackSet (MainProductId, ProductId, TypeNo) VALUES (2, 3, 'NDC1')");
            TRC_ProductBll bll = new TRC_ProductBll();

            // The blank ID is skipped, so 1 is returned. With pack sets on, the line then lists T2
            // and its member NDC1, while T1, linked in the seed, no longer appears.
            Assert.Equal(1, bll.BatchAddLinePro("L1", new[] { "2", "" }));
            Assert.Equal(new[] { "NDC1", "T2" }, bll.GetProductToLineList("", "L1").Select(p => p.TypeNo).OrderBy(t => t).ToArray());

            Sql("INSERT INTO TRC_Materiel_SAP (ID, ProductNo, ProductName) VALUES (5, 'SAP-1', '物料')");
            TRC_Materiel_SAPBll materials = new TRC_Materiel_SAPBll();
            // Linking product 1 to material 5 adds one row, repeating it adds none, and product 2
            // adds one more.
            Assert.Equal(1, materials.BatchAddMaterielPro("5", new[] { "1" }));
            Assert.Equal(0, materials.BatchAddMaterielPro("5", new[] { "1" }));
            Assert.Equal(1, materials.BatchAddMaterielPro("5", new[] { "2" }));
            JqGridParam grid = Grid("ID");
            Assert.StartsWith("T2 布洛芬", materials.GetPageList("SAP", "", ref grid).Rows.Cast<DataRow>().Single()["typeno"].ToString());
        }

        [Fact]
        public void EditedLinksAndCheckDetailsUpdateTheRowOfTheirKey()
        {
            Sql(@"INSERT INTO TRC_Product_PackSpec (ProductID, TypeNo, PackRoleNo) VALUES (1, 'T1', 'PS2');
                  INSERT INTO TRC_Line_Product ([LineNo], ProductID, TypeNo, ProdSpeed) VALUES ('L1', 1, 'T1', 120);
                  INSERT INTO TRC_CheckOrder_Detail (CheckNo, JCode) VALUES ('CK1', 'S1')");
            // Each entity is built fresh with only the new values, passed through Modify("1") and
            // handed to the repository's Update. The asserts show that the one seeded row of each
            // table took those values.
            TRC_Product_PackSpec packSpec = new TRC_Product_PackSpec { ProductID = 1, TypeNo = "T1", PackRoleNo = "PS3" };
            packSpec.Modify("1");
            new Mirara.Repository.RepositoryFactory<TRC_Product_PackSpec>().Repository().Update(packSpec);
            TRC_Line_Product line = new TRC_Line_Product { LineNo = "L1", ProductID = 1, TypeNo = "T2" };
            line.Modify("1");
            new Mirara.Repository.RepositoryFactory<TRC_Line_Product>().Repository().Update(line);
            TRC_CheckOrder_Detail detail = new TRC_CheckOrder_Detail { CheckNo = "CK1", JCode = "S1", JCode_New = "N1" };
            detail.Modify("1");
            new Mirara.Repository.RepositoryFactory<TRC_CheckOrder_Detail>().Repository().Update(detail);

            Assert.Equal("PS3", Rows("SELECT PackRoleNo FROM TRC_Product_PackSpec").Rows[0][0]);
            Assert.Equal("L1:T2", string.Join(":", Rows("SELECT [LineNo], TypeNo FROM TRC_Line_Product").Rows[0].ItemArray));
            Assert.Equal("CK1:N1", string.Join(":", Rows("SELECT CheckNo, JCode_New FROM TRC_CheckOrder_Detail").Rows[0].ItemArray));
        }

        [Fact]
        public void ProductCodesAndPackSpecs()
        {
            SeedProducts();
            // PS2's details go in level 2 first, yet they read back as levels 1, 2. T1 and task W1
            // use PS2, and nothing uses PS1, giving usecounts 0 and 1.
            Sql(@"INSERT INTO TRC_PackSpec (PackSpecNo, PackSpecName, LevelCount, PackageCascade, Status) VALUES ('PS1', '小盒', 2, '1:10', 0), ('PS2', '大箱', 3, '1:10:100', 0);
                  INSERT INTO TRC_PackSpec_Detail (PackSpecNo, [Level], [Count]) VALUES ('PS2', 2, 10), ('PS2', 1, 10);
                  INSERT INTO TRC_Product_PackSpec (ProductID, TypeNo, PackRoleNo) VALUES (1, 'T1', 'PS2');
                  UPDATE TRC_WorkTask SET PackSpecNo = 'PS2'");
            TRC_Product_RCodeBll codes = new TRC_Product_RCodeBll();

            Assert.Equal("1,2", codes.GetLevelListByTypeNo("T1"));
            Assert.Equal("690002", codes.GetRCode("T1", 2).RCode);
            // T1 has no level-3 code, so one is made and stored: ProductNo P001 plus level 3 gives
            // P0013, and it has an ID.
            TRC_Product_RCode made = codes.GetRCode("T1", 3);
            Assert.Equal("P0013", made.RCode);
            Assert.NotNull(made.ID);
            Assert.Equal(2, codes.GetRCodeEntyByRCode("690002").Level);
            Assert.Equal(new[] { "690001", "690002" }, codes.GetRCodesByRCode("690001").Keys.OrderBy(k => k).ToArray());

            TRC_PackSpecBll specs = new TRC_PackSpecBll();
            JqGridParam grid = Grid("PackSpecNo");
            DataTable page = specs.GetPageList("PS", ref grid);
            Assert.Equal(new long[] { 0, 1 }, page.Rows.Cast<DataRow>().Select(r => Convert.ToInt64(r["usecount"])).ToArray());
            Assert.Equal("PS2-大箱-1:10:100", specs.GridPackSpec().Single().PackageCascade);
            Assert.Equal("PS2", specs.TreeJson().Single().id);
            Assert.Equal(3, specs.GetPackSpecList("PS2").Single().LevelCount);
            Assert.Equal(new int?[] { 1, 2 }, specs.GetPackSpecDetailList("PS2").Select(d => d.Level).ToArray());
            Assert.Equal("大箱", specs.GetPackSpecModel("PS2").PackSpecName);
            // The cascade must match in full: 1:10 finds PS1, not PS2, whose 1:10:100 starts with
            // it.
            Assert.Equal("PS1", specs.GetPackSpecModelByCaseCade("1:10").PackSpecNo);
            // A list of one unquoted and one quoted number still finds both specs.
            Assert.Equal(2, specs.GetPackSpecs("PS1, 'PS2'").Count);
            Assert.Equal("PS2", specs.GetPackSpecs(null, "'1:10:100'").Single().PackSpecNo);
        }
    }
}
