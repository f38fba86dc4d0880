/*
 * Tests the warehouse business classes against a seeded database: outbound orders through
 * WMS_InvBll and its detail and scan classes, receipts through WMS_RecBll and its counterparts,
 * and the paged, flow and export queries built on both. Each test first calls Seed. The order or
 * receipt rows are then added on top of the seeded product, task codes and partners and read back
 * through the query methods. Exports are captured by pointing the web response at a StringWriter.
 * The offline tests feed JSON and shipping XML through UploadedFile and check the rows the imports
 * leave behind.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Mirara.Business;
using Mirara.Entity;
using Mirara.Utilities;
using Xunit;

namespace Mirara.Tests
{
    /// <summary>
    /// Outbound orders and receipts: their lines, scans, exports and offline files.
    /// </summary>
    public class WarehouseTests : DbTest
    {

        /// <summary>
        /// Product T1 (GTIN 690001), task W1 of batch B1 with BOX1 holding S1 and S2 (logistics code LOG1), partners
        /// C1 (sender) and C2 (receiver), department dep1 of manager m1.
        /// </summary>
        private static void Seed()
        {
            // This batch goes to the default connection. BOX1 is the level-2 parent of S1 and S2
            // and carries the appended code LOG1, which the exports must emit. Only C2 gets
            // address parts, and the flow list later joins them without separators. Each contact's
            // SGLN column holds the bare 13-digit number, and its GLN column holds that number
            // with a ".1" suffix.
            Sql(@"INSERT INTO TRC_Product (ID, TypeNo, ProductNo, ProductName, Spec, PackageSpec, Status) VALUES (1, 'T1', 'T1', '阿莫西林', '0.25g', '10粒', 0);
                  INSERT INTO TRC_Product_RCode (ID, ProductID, TypeNo, RCode, [Level]) VALUES (1, 1, 'T1', '690001', 1);
                  INSERT INTO TRC_WorkTask (TaskNo, ProductId, TypeNo, BatchNo, Status) VALUES ('W1', '1', 'T1', 'B1', 4);
                  INSERT INTO TRC_TrackCode_Export (JCode, [Level], ParentJCode, TaskNo, RID, AppendCode) VALUES ('BOX1', 2, NULL, 'W1', 2, 'LOG1'), ('S1', 1, 'BOX1', 'W1', 1, NULL), ('S2', 1, 'BOX1', 'W1', 1, NULL);
                  INSERT INTO Trc_Contact (ContactNo, ContactName, GLN, SGLN) VALUES ('C1', '甲药业', '0690000000001.1', '0690000000001'), ('C2', '乙医药', '0690000000002.1', '0690000000002');
                  UPDATE Trc_Contact SET Add_Country = '中国', Add_State = '浙江', Add_City = '杭州', Add_Street = '文一路' WHERE ContactNo = 'C2'");
            // These rows go to the ConnectionString_Base database. Manager m1 heads dep1, which is
            // where the departmanager column comes from. Detail code '1' under the InvType and
            // RecType dictionaries is how InvType = 1 and RecType = 1 become the type names
            // asserted in the tests.
            Sql(@"INSERT INTO Base_User (UserId, Account, RealName) VALUES ('m1', 'li', '李经理');
                  INSERT INTO Base_Department (DepartmentId, FullName, Manager) VALUES ('dep1', '物流部', 'm1');
                  INSERT INTO Base_DataDictionary (DataDictionaryId, Code) VALUES ('d1', 'InvType'), ('d2', 'RecType');
                  INSERT INTO Base_DataDictionaryDetail (DataDictionaryDetailId, DataDictionaryId, Code, FullName) VALUES ('dd1', 'd1', '1', '销售出库'), ('dd2', 'd2', '1', '采购入库')", "ConnectionString_Base");
        }

        /// <summary>
        /// Builds order CK1 with one detail line (ID 5, plan 2), scans against it, and then reads
        /// it back through every outbound query and export.
        /// </summary>
        [Fact]
        public void OutboundOrdersLinesScansAndExports()
        {
            Seed();
            WMS_InvBll bll = new WMS_InvBll();
            Assert.Equal(1, bll.Insert(new WMS_Inv { InvNo = "CK1", Sender = "C1", Reciever = "C2", DepartmentId = "dep1", InvType = 1, ShippingOn = new DateTime(2026, 12, 10) }));
            Assert.Equal(1, new WMS_InvDetailBll().Insert(new WMS_InvDetail { ID = 5, InvNo = "CK1", ProductNo = "T1", BatchNo = "B1", PlanCount = 2 }));
            // Update takes an order number and a new status. The 60 set here is read back as
            // Status by GetPageList below.
            Assert.Equal(1, bll.Update("CK1", 60));
            Assert.Equal(1, bll.UpdateAddby("CK1", "u1"));

            WMS_Inv_ScanInBll scans = new WMS_Inv_ScanInBll();
            // Each scan Insert returns a row count that this test pins down. A ScanType 1 scan of
            // box BOX1 returns 2.
            Assert.Equal(2, scans.Insert(new WMS_Inv_ScanIn { InvNo = "CK1", InvDetailID = 5, ScanType = 1, JCode = "BOX1", Level = 2 }));
            // A ScanType 2 scan of the single S2 returns 1.
            Assert.Equal(1, scans.Insert(new WMS_Inv_ScanIn { InvNo = "CK1", InvDetailID = 5, ScanType = 2, JCode = "S2", Level = 1 }));
            // Scanning S2 again with ScanType 1 returns 2, the same as the box scan.
            Assert.Equal(2, scans.Insert(new WMS_Inv_ScanIn { InvNo = "CK1", InvDetailID = 5, ScanType = 1, JCode = "S2", Level = 1 }));

            JqGridParam grid = Grid();
            // The filters are a fragment of the order number, the batch, a date range around the
            // shipping day, and a fragment of the receiver's name. Single fails unless exactly one
            // row matches. The row also carries the manager joined through the department and the
            // sender's name.
            DataRow order = bll.GetPageList("CK", "B1", "2026-12-01", "2026-12-31", "乙", "", ref grid).Rows.Cast<DataRow>().Single();
            Assert.Equal("李经理", order["departmanager"]);
            Assert.Equal("甲药业", order["SenderName"]);
            Assert.Equal(60, Convert.ToInt32(order["Status"]));
            // The one-argument overload looks the order up by its number and exposes AddBy, which
            // UpdateAddby set.
            Assert.Equal("u1", bll.GetPageList("CK1").Rows[0]["AddBy"]);
            grid = Grid("InvNo");
            // S1 was never scanned on its own, only inside BOX1, yet the flow query still reaches
            // CK1 from it. invtypename comes from the InvType dictionary. The address is C2's
            // country, state, city and street joined together.
            DataRow flow = bll.GetFlowList("S1", "", ref grid).Rows.Cast<DataRow>().Single();
            Assert.Equal("销售出库", flow["invtypename"]);
            Assert.Equal("中国浙江杭州文一路", flow["address"]);

            // Three rows, the same count as BOX1, S1 and S2 together.
            Assert.Equal(3, bll.GetInvExportProc("CK1").Rows.Count);
            Assert.Equal("C2", bll.GetInvExportScanData("CK1").Rows[0]["Reciever"]);
            // ScanCount is converted to Int64 so the check does not depend on the integer width of
            // the column.
            Assert.Equal(2L, Convert.ToInt64(bll.GetInvDetail("CK1").Rows[0]["ScanCount"]));

            WMS_InvDetailBll details = new WMS_InvDetailBll();
            Assert.Equal("阿莫西林", details.GetInvDetilList("CK1").Rows[0]["productname"]);
            Assert.Equal(1, details.GetInvDetilTable("CK1").Rows.Count);
            grid = Grid();
            // Detail IDs are passed as strings. For this outbound line both flag values, "1" here
            // and "0" below, return three rows. The receipt test later gets 1 and 3 for the same
            // two flags.
            Assert.Equal(3, details.GetDetailJCode("5", "1", "", ref grid).Rows.Count);
            grid = Grid();
            Assert.Equal(3, details.GetDetailJCode("5", "0", "", ref grid).Rows.Count);

            StringWriter response = new StringWriter();
            // WebRequest routes the response output into the writer, so the export text can be
            // inspected afterwards.
            WebRequest(response);
            bll.ExportAppendCodeForInv("CK1");
            // The appended code and the shipping date both appear as element text in the
            // single-order export.
            Assert.Contains(">LOG1<", response.ToString());
            Assert.Contains(">2026-12-10<", response.ToString());
            WebRequest(response = new StringWriter());
            // A comma-separated list, including the unknown order CK9, produces a zip archive
            // instead. "PK" is the signature at the start of every zip file.
            bll.ExportAppendCodeForInv("CK1,CK9");
            Assert.StartsWith("PK", response.ToString());
        }

        /// <summary>
        /// Imports an offline outbound JSON file, then a shipping XML through the two-step import
        /// and submit, and checks the orders each one creates.
        /// </summary>
        [Fact]
        public void OfflineOutboundFileAndShippingXml()
        {
            Seed();
            WMS_InvBll bll = new WMS_InvBll();
            string file = "{\"InvTaskNo\":\"CK7\",\"InvType\":10,\"InvReportScanRecordDtoList\":[{\"JCode\":\"S1\",\"ScanTime\":\"2026-12-11 09:00:00\"},{\"JCode\":\"S2\",\"ScanTime\":\"2026-12-11 09:01:00\"}]}";

            // The file holds task number CK7, InvType 10 and two scan records. The assertions
            // below expect the stored InvType to be 1 and Quantity to be 2, one per scanned code.
            bll.ImportInvFile(new UploadedFile("ck7.json", Encoding.UTF8.GetBytes(file)));
            WMS_Inv inv = bll.Repository().FindEntity("CK7");
            Assert.Equal(1, inv.InvType);
            Assert.Equal(2, inv.Quantity);
            // Both scanned codes belong to task W1, so the import places their object rows under a
            // detail line with batch B1.
            Assert.Equal(2, Rows("SELECT * FROM WMS_InvDetailObj o JOIN WMS_InvDetail d ON d.ID = o.InvDetailID WHERE d.InvNo = 'CK7' AND d.BatchNo = 'B1'").Rows.Count);
            // Importing the same task number a second time throws an Exception whose message
            // contains 已存在.
            Assert.Contains("已存在", Assert.Throws<Exception>(() => bll.ImportInvFile(new UploadedFile("ck7.json", Encoding.UTF8.GetBytes(file)))).Message);

            // m qualifies the document's own elements and c qualifies the shared party, order and
            // serial elements.
            XNamespace m = "urn:tracelink:mapper:sl:serialized_operations_manager", c = "urn:tracelink:mapper:sl:commontypes";
            // Builds a party with two BusinessId children. The GLN-typed value equals a contact's
            // seeded SGLN column, and the SGLN-typed value (plus ".1") equals its GLN column. The
            // import still resolves the sender to C1 and the receiver to C2.
            Func<string, string, XElement> party = (name, gln) => new XElement(c + name,
                new XElement(c + "BusinessId", new XAttribute("type", "GLN"), gln), new XElement(c + "BusinessId", new XAttribute("type", "SGLN"), gln + ".1"));
            // One order item names package code 690001 (T1's RCode), lot B1 and quantity 2. The
            // picked serials are S1 and its parent BOX1.
            XElement shipping = new XElement(m + "Shipping", new XElement(m + "OrderDetails",
                new XElement(c + "TransactionIdentifier", new XAttribute("type", "PO"), "PO-9"),
                new XElement(c + "TransactionDate", "2026-12-12"), new XElement(c + "TransactionTime", "10:30:00"),
                party("SenderInfo", "0690000000001"), party("ReceiverInfo", "0690000000002"),
                new XElement(c + "OrderItem", new XElement(c + "PackagingItemCode", "690001"), new XElement(c + "LotNumber", "B1"), new XElement(c + "Quantity", "2"))),
                new XElement(m + "AddPickedItems", new XElement(c + "Serial", "S1"), new XElement(c + "Serial", "BOX1")));
            // The upload name carries directory parts. The JSON answer's rows[0].FileName2 is the
            // name under which the import stored the file, and Submit needs that name.
            string answer = bll.ImportShippingFile(new UploadedFile("C:\\\\in\\\\ship.xml", Encoding.UTF8.GetBytes(shipping.ToString())));
            string stored = Newtonsoft.Json.Linq.JObject.Parse(answer)["rows"][0]["FileName2"].ToString();

            // The order is created only at submit time, from the stored temp file.
            bll.SubmitUploadShippingFile(new List<L4FileObject> { new L4FileObject { FileName = "ship.xml", FileName2 = stored } });

            WMS_Inv shipped = bll.Repository().FindListBySql("SELECT * FROM WMS_Inv WHERE PO = 'PO-9'").Single();
            Assert.Equal("C1", shipped.Sender);
            Assert.Equal("C2", shipped.Reciever);
            // S1 sits under BOX1, so the only object row with no parent is BOX1, at level 2.
            Assert.Equal("BOX1:2", string.Join("|", Rows("SELECT JCode, [Level] FROM WMS_InvDetailObj WHERE InvNo = '" + shipped.InvNo + "' AND ParentJCode IS NULL").Rows.Cast<DataRow>().Select(r => r[0] + ":" + r[1])));
            // Submitting removes the stored file from L4FileUploadTemp.
            Assert.False(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "L4FileUploadTemp", stored)));

            // Reuses the document with a package code no product carries and a new PO. The import
            // and submit still leave two object rows for the new order.
            shipping.Descendants(c + "PackagingItemCode").Single().Value = "699999";
            shipping.Descendants(c + "TransactionIdentifier").Single().Value = "PO-8";
            answer = bll.ImportShippingFile(new UploadedFile("ship8.xml", Encoding.UTF8.GetBytes(shipping.ToString())));
            bll.SubmitUploadShippingFile(new List<L4FileObject> { new L4FileObject { FileName = "ship8.xml", FileName2 = Newtonsoft.Json.Linq.JObject.Parse(answer)["rows"][0]["FileName2"].ToString() } });
            Assert.Equal(2, Rows("SELECT * FROM WMS_InvDetailObj o JOIN WMS_InvDetail d ON d.ID = o.InvDetailID JOIN WMS_Inv i ON i.InvNo = d.InvNo WHERE i.PO = 'PO-8'").Rows.Count);
        }

        /// <summary>
        /// Mirrors the outbound test for receipt RK1: the header, one detail line (ID 6), a box
        /// scan, the queries and exports, and an offline receipt JSON file.
        /// </summary>
        [Fact]
        public void ReceiptsLinesScansExportsAndOfflineFile()
        {
            Seed();
            WMS_RecBll bll = new WMS_RecBll();
            Assert.Equal(1, bll.Insert(new WMS_Rec { RecNo = "RK1", Sender = "C1", Reciever = "C2", Manufacture = "C1", DepartmentId = "dep1", RecType = 1, ShippingOn = new DateTime(2026, 12, 10) }));
            Assert.Equal(1, new WMS_RecDetailBll().Insert(new WMS_RecDetail { ID = 6, RecNo = "RK1", ProductNo = "T1", BatchNo = "B1" }));
            Assert.Equal(1, bll.Update("RK1", 60));
            Assert.Equal(1, bll.UpdateAddBy("RK1", "u1"));
            // A box scan on the receipt side also returns 2, as it does for outbound scans.
            Assert.Equal(2, new WMS_Rec_ScanInBll().Insert(new WMS_Rec_ScanIn { RecNo = "RK1", RecDetailID = 6, ScanType = 1, JCode = "BOX1" }));

            JqGridParam grid = Grid();
            // This overload takes a number fragment, a date range and one more empty filter. The
            // manager again comes through dep1.
            Assert.Equal("李经理", bll.GetPageList("RK", "2026-12-01", "2026-12-31", "", ref grid).Rows.Cast<DataRow>().Single()["departmanager"]);
            Assert.Equal("u1", bll.GetPageList("RK1").Rows[0]["AddBy"]);
            Assert.Equal(3, bll.GetRecExportProc("RK1").Rows.Count);
            Assert.Equal("C2", bll.GetRecExportScanData("RK1").Rows[0]["Reciever"]);
            grid = Grid("InvNo");
            // The flow query lives on WMS_InvBll but also covers receipts. S2 reaches RK1 through
            // BOX1, and the type name comes from the RecType dictionary.
            Assert.Equal("采购入库", new WMS_InvBll().GetFlowList("S2", "", ref grid).Rows.Cast<DataRow>().Single()["invtypename"]);

            WMS_RecDetailBll details = new WMS_RecDetailBll();
            Assert.Equal("10粒", details.GetRecDetilList("RK1").Rows[0]["packagespec"]);
            Assert.Equal(1, details.GetRecDetilTable("RK1").Rows.Count);
            grid = Grid();
            // Unlike the outbound line, flag "1" returns a single row for the receipt line, while
            // "0" still returns three.
            Assert.Equal(1, details.GetDetailJCode("6", "1", "", ref grid).Rows.Count);
            grid = Grid();
            Assert.Equal(3, details.GetDetailJCode("6", "0", "", ref grid).Rows.Count);

            StringWriter response = new StringWriter();
            WebRequest(response);
            bll.ExportAppendCodeForRec("RK1");
            Assert.Contains(">LOG1<", response.ToString());

            string file = "{\"RecTaskNo\":\"RK7\",\"RecType\":1,\"RecScanQueryDtoList\":[{\"JCode\":\"S1\",\"ScanTime\":\"2026-12-11 09:00:00\"}]}";
            // The receipt file names task RK7, type 1 and one scan. Exactly one object row for RK7
            // is expected, holding S1.
            bll.ImportRecFile(new UploadedFile("rk7.json", Encoding.UTF8.GetBytes(file)));
            Assert.Equal("S1", Rows("SELECT JCode FROM WMS_RecDetailObj WHERE RecNo = 'RK7'").Rows.Cast<DataRow>().Single()[0]);
        }
    }
}
