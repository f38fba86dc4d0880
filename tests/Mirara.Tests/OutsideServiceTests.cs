using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Mirara.Business;
using Mirara.Business.Ali;
using Mirara.Entity;
using Newtonsoft.Json.Linq;
using Top.Api.Request;
using Xunit;

namespace Mirara.Tests
{
    /// <summary>
    /// The jobs that reach a server elsewhere, each pointed by a setting at a listener of the test on 127.0.0.1.
    /// </summary>
    public class OutsideServiceTests : DbTest
    {
        /// <summary>
        /// Answers each request with what answer gives for its form, for as many requests as count.
        /// </summary>
        private static Task Listen(string prefix, int count, Func<HttpListenerRequest, string, string> answer)
        {
            // The listener is started before the task runs, so its prefix is already bound when
            // the code under test sends its first request.
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            return Task.Run(() =>
            {
                try
                {
                    for (int i = 0; i < count; i++)
                    {
                        // GetContext blocks until a request comes; if fewer than count requests
                        // arrive, the task never ends, which is why callers wait with a timeout.
                        HttpListenerContext call = listener.GetContext();
                        string body = new StreamReader(call.Request.InputStream, Encoding.UTF8).ReadToEnd();
                        byte[] bytes = Encoding.UTF8.GetBytes(answer(call.Request, body));
                        call.Response.ContentLength64 = bytes.Length;
                        // Content length is set and keep-alive turned off, so the client sees a
                        // complete, closed answer for each call.
                        call.Response.KeepAlive = false;
                        call.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        call.Response.Close();
                    }
                }
                finally
                {
                    // Stopping in finally frees the port even when answer throws.
                    listener.Stop();
                }
            });
        }

        /// <summary>
        /// The TOP gateway: the method and app key must be the ones sent, the sign the MD5 of the secret, the sorted
        /// parameters and the secret; a wrong sign gets the platform's error answer.
        /// </summary>
        private static string Gateway(string body, Func<NameValueCollection, string> result)
        {
            NameValueCollection form = HttpUtility.ParseQueryString(body, Encoding.UTF8);
            StringBuilder text = new StringBuilder("secret-1");
            // Keys are sorted ordinally with sign left out, and each key is followed directly by
            // its value, all between two copies of the test's secret.
            foreach (string key in form.AllKeys.Where(k => k != "sign").OrderBy(k => k, StringComparer.Ordinal)) text.Append(key).Append(form[key]);
            text.Append("secret-1");
            // BitConverter yields uppercase hex with dashes; removing the dashes gives the
            // 32-character form that is compared with the sent sign.
            string sign = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text.ToString()))).Replace("-", "");
            if (form["app_key"] != "key-1" || form["sign"] != sign)
            {
                return "{\"error_response\":{\"code\":25,\"msg\":\"Invalid signature\"}}";
            }
            // The answer is wrapped under the method name with dots turned to underscores, so
            // alibaba.alihealth.drug.kyt.getentinfo becomes
            // alibaba_alihealth_drug_kyt_getentinfo_response, the key the test then reads.
            return "{\"" + form["method"].Replace('.', '_') + "_response\":" + result(form) + "}";
        }

        [Fact]
        public void AlibabaHealthCallsAreSignedAndAnswered()
        {
            // Three calls are expected, and the method parameter picks the canned result;
            // getentinfo echoes the sent ent_name, so the test can check that it went through.
            Task gateway = Listen("http://127.0.0.1:28741/router/", 3, (request, body) => Gateway(body, form =>
                form["method"] == "alibaba.alihealth.drug.kyt.getentinfo"
                    ? "{\"model\":{\"ent_id\":\"E-" + form["ent_name"] + "\",\"network_type\":\"1\",\"ref_ent_id\":\"R1\"},\"msg_code\":\"SUCCESS\",\"response_success\":\"true\"}"
                    : form["method"] == "alibaba.alihealth.drug.kyt.uploadrelation"
                        ? "{\"model\":{\"flag\":\"true\",\"response_message\":\"关系已上传\"},\"msg_code\":\"SUCCESS\",\"response_success\":\"true\"}"
                        : "{\"model\":\"B-1\",\"msg_code\":\"SUCCESS\",\"response_success\":\"true\",\"request_id\":\"q1\"}"));

            string raw = AliInterface.getentinfo("甲药业");
            // The raw answer must be a whole JSON object; the next line then needs the getentinfo
            // wrapper, which only a valid signature gets.
            Assert.True(raw.EndsWith("}"), raw);
            EntResult ent = JObject.Parse(raw)["alibaba_alihealth_drug_kyt_getentinfo_response"].ToObject<EntResult>();
            Assert.Equal("E-甲药业", ent.model.ent_id);
            RelationResponResult relation = JObject.Parse(AliInterface.uploadRelation(new AlibabaAlihealthDrugKytUploadrelationRequest()))["alibaba_alihealth_drug_kyt_uploadrelation_response"].ToObject<RelationResponResult>();
            Assert.Equal("关系已上传", relation.model.response_message);
            Alibaba_alihealth_drug_kyt_uploadinoutbill_response bill = JObject.Parse(AliInterface.uploadinoutbill(new AlibabaAlihealthDrugKytUploadinoutbillRequest()))["alibaba_alihealth_drug_kyt_uploadinoutbill_response"].ToObject<Alibaba_alihealth_drug_kyt_uploadinoutbill_response>();
            Assert.Equal("q1", bill.request_id);
            // Waiting proves that all three requests reached the listener within the ten-second
            // limit.
            Assert.True(gateway.Wait(10000));
            Assert.Equal("示例药业", AliInterface.CurrentRefEntName);

            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bill.xml");
            File.WriteAllText(path, "<bill>出库</bill>");
            // getPassString returns Base64 of a GZip stream of the file's text, so decoding and
            // decompressing must give the text back unchanged.
            using (GZipStream gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(AliInterface.getPassString(path))), CompressionMode.Decompress))
            {
                Assert.Equal("<bill>出库</bill>", new StreamReader(gzip).ReadToEnd());
            }
        }

        /// <summary>
        /// A report script in the form the engine reads (its own small script, as the product's report tools would
        /// write it): Base64 of the text's Base64 with each byte shifted by the hours, the padding noted by a letter.
        /// </summary>
        private static string EncodeReportScript(string sql, int hours)
        {
            // The script text is Base64 encoded, and the bytes of that Base64 text are then
            // shifted down: even positions by hours plus 3, odd positions by hours.
            byte[] inner = Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(sql)));
            for (int i = 0; i < inner.Length; i++) inner[i] = (byte)(inner[i] - (i % 2 == 0 ? hours + 3 : hours));
            string outer = Convert.ToBase64String(inner);
            // The outer Base64 padding is dropped and noted instead: B for two '=' signs, A for
            // one, N for none. The two-digit hours go before the letter, so hours 7 ends the
            // string with 07 and then that letter.
            char padding = outer.EndsWith("==") ? 'B' : outer.EndsWith("=") ? 'A' : 'N';
            return outer.TrimEnd('=') + hours.ToString("00") + padding;
        }

        [Fact]
        public void ReportFolderRenderedToFilesWithItsErrorAnswers()
        {
            // Task W1 has two codes and W2 has one, so the report for W1 must hold two rows and
            // leave out X1.
            Sql("INSERT INTO TRC_TrackCode_Export (JCode, [Level], TaskNo) VALUES ('BOX1', 2, 'W1'), ('S1', 1, 'W1'), ('X1', 1, 'W2')");
            string plugIns = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReportPlugIn");
            string folder = Path.Combine(plugIns, "TaskCodes");
            Directory.CreateDirectory(folder);
            // The design names two data sets; the script's result fills the first, and the second
            // is still listed.
            File.WriteAllText(Path.Combine(folder, "TaskCodes.rdlc"), "<Report><DataSets><DataSet Name=\"Codes\" /><DataSet Name=\"Spare\" /></DataSets></Report>");
            // Hours 7 sets the shift the engine has to undo when it reads the script back.
            File.WriteAllText(Path.Combine(folder, "TaskCodes.sql"), EncodeReportScript("SELECT JCode, [Level] FROM TRC_TrackCode_Export WHERE TaskNo = @TaskNo ORDER BY JCode", 7));
            Dictionary<string, object> task = new Dictionary<string, object> { { "TaskNo", "W1" } };

            Microsoft.Reporting.WebForms.ReportViewer viewer = ZENLENIA.Track.Report.ReportEngine.GetReportViewer("TaskCodes", task);
            // Data sources come in the order the design lists them.
            Assert.Equal(new[] { "Codes", "Spare" }, viewer.LocalReport.DataSources.Select(d => d.Name).ToArray());
            Assert.Equal(2, ((System.Data.DataTable)viewer.LocalReport.DataSources[0].Value).Rows.Count);

            string pdf = ZENLENIA.Track.Report.ReportEngine.GetPDFReport("TaskCodes", task);
            string text = Encoding.ASCII.GetString(File.ReadAllBytes(pdf));
            Assert.StartsWith("%PDF", text);
            // The rendered PDF is read as ASCII and holds each row as code and level joined by a
            // bar.
            Assert.Contains("BOX1 | 2", text);
            Assert.DoesNotContain("X1 | 1", text);
            string named = ZENLENIA.Track.Report.ReportEngine.GetPDFReport("TaskCodes", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "out"), "task-W1", task);
            // When an output folder and a file name are given, the file goes under a
            // ReportExportData folder inside that folder.
            Assert.EndsWith(Path.Combine("out", "ReportExportData", "task-W1.pdf"), named);
            Assert.EndsWith(".xlsx", ZENLENIA.Track.Report.ReportEngine.GetExcelReport("TaskCodes", task));
            string word = ZENLENIA.Track.Report.ReportEngine.GetWordReport("TaskCodes", task);
            Assert.True(File.Exists(word));
            // DeleteFile removes the Word file written just before.
            ZENLENIA.Track.Report.ReportEngine.DeleteFile(word);
            Assert.False(File.Exists(word));

            // Each bad report name raises an exception whose message names the check that failed.
            Func<string, string> error = name => Assert.ThrowsAny<Exception>(() => ZENLENIA.Track.Report.ReportEngine.GetPDFReport(name, task)).Message;
            Assert.Equal("未指定报表名称！", error(""));
            // A name that climbs out of the plug-in folder is refused before any folder lookup.
            Assert.Equal("报表名称无效！", error("../TaskCodes"));
            Assert.Equal("找不到对应报表目录！", error("Missing"));
            Directory.CreateDirectory(Path.Combine(plugIns, "NoDesign"));
            // A folder without a .rdlc design fails at the design check, and a folder with a
            // design but no .sql script fails at the script check.
            Assert.Equal("没有找到对应的报表模板文件！", error("NoDesign"));
            Directory.CreateDirectory(Path.Combine(plugIns, "NoScript"));
            File.WriteAllText(Path.Combine(plugIns, "NoScript", "a.rdlc"), "<Report />");
            Assert.Equal("没有找到SQL脚本文件！", error("NoScript"));
        }

        [Fact]
        public void UdiProductsAddedAndUpdatedFromTheSignedApi()
        {
            // SKU-1 already exists with code 0690001, so the feed should update it and add its
            // level-2 code; SKU-2 is new.
            Sql(@"INSERT INTO TRC_Product (ID, TypeNo, ProductNo, ProductName, Status) VALUES (1, 'SKU-1', 'SKU-1', '旧名', 0);
                  INSERT INTO TRC_Product_RCode (ProductID, TypeNo, RCode, [Level]) VALUES (1, 'SKU-1', '0690001', 1)");
            string answer = @"{""code"":""200"",""success"":true,""result"":[
                {""sku"":""SKU-1"",""productCname"":""新名"",""packageUnit"":""盒"",""spec"":""5ml"",""qualityPeriod"":""730"",""udiPackageList"":[{""productKey"":""0690001"",""packageLevel"":""1""},{""productKey"":""1690001"",""packageLevel"":""2""}]},
                {""sku"":""SKU-2"",""productCname"":""人工晶体"",""licenseNumber"":""国械注准1"",""qualityPeriod"":""1095"",""udiPackageList"":[{""productKey"":""0690002"",""packageLevel"":""1""}]}]}";
            Task api = Listen("http://127.0.0.1:28743/udi/", 1, (request, body) =>
            {
                // The expected signature is the lowercase SHA-512 hex of the app id, the secret
                // and the timestamp the client sent, joined by fixed separators; any other
                // signature gets a failure answer.
                string appId = request.Headers["Access_AppId"], time = request.Headers["Access_Timestamp"];
                string expected = BitConverter.ToString(SHA512.Create().ComputeHash(Encoding.UTF8.GetBytes("app-1@$@udi-secret@$@@$@" + time + "@$@udi-secret@$@app-1"))).Replace("-", "").ToLowerInvariant();
                return appId == "app-1" && request.Headers["Access_Siganature"] == expected ? answer : "{\"success\":false,\"msg\":\"签名错误\"}";
            });

            UDIResponseDto response = new TRC_ProductBll().GetProductInfoFromUDIWebApi();

            Assert.True(api.Wait(10000));
            Assert.True(response.success, response.msg);
            // One product was added and one updated; the message starts with a space.
            Assert.Equal(" 新增成功：共1个；更新成功：共1个；", response.sysReturnMsg);
            TRC_Product added = new TRC_ProductBll().Repository().FindEntity("TypeNo", "SKU-2");
            // qualityPeriod 1095 becomes ValidityTerm, and the new product gets an AddOn time.
            Assert.Equal(1095, added.ValidityTerm);
            Assert.NotNull(added.AddOn);
            Assert.Equal(added.ID, new TRC_Product_RCodeBll().GetRCodeEntyByRCode("0690002").ProductID);
            Assert.Equal("新名", new TRC_ProductBll().Repository().FindEntity("TypeNo", "SKU-1").ProductName);
            // The new level-2 code 1690001 joins existing product 1.
            Assert.Equal(1, new TRC_Product_RCodeBll().GetRCodeEntyByRCode("1690001").ProductID);
            // Seeds are made only for the two codes new to the product tables, 0690002 and
            // 1690001, because 0690001 was already stored.
            Assert.Equal(new[] { "0690002", "1690001" }, new TRC_SeedBll().Repository().FindListBySql("SELECT * FROM TRC_Seed ORDER BY BatchNo").Select(s => s.BatchNo).ToArray());
        }
    }
}
