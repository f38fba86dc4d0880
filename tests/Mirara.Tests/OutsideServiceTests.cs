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
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            return Task.Run(() =>
            {
                try
                {
                    for (int i = 0; i < count; i++)
                    {
                        HttpListenerContext call = listener.GetContext();
                        string body = new StreamReader(call.Request.InputStream, Encoding.UTF8).ReadToEnd();
                        byte[] bytes = Encoding.UTF8.GetBytes(answer(call.Request, body));
                        call.Response.ContentLength64 = bytes.Length;
                        call.Response.KeepAlive = false;
                        call.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        call.Response.Close();
                    }
                }
                finally
                {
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
            foreach (string key in form.AllKeys.Where(k => k != "sign").OrderBy(k => k, StringComparer.Ordinal)) text.Append(key).Append(form[key]);
            text.Append("secret-1");
            string sign = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text.ToString()))).Replace("-", "");
            if (form["app_key"] != "key-1" || form["sign"] != sign)
            {
                return "{\"error_response\":{\"code\":25,\"msg\":\"Invalid signature\"}}";
            }
            return "{\"" + form["method"].Replace('.', '_') + "_response\":" + result(form) + "}";
        }

        [Fact]
        public void AlibabaHealthCallsAreSignedAndAnswered()
        {
            Task gateway = Listen("http://127.0.0.1:28741/router/", 3, (request, body) => Gateway(body, form =>
                form["method"] == "alibaba.alihealth.drug.kyt.getentinfo"
                    ? "{\"model\":{\"ent_id\":\"E-" + form["ent_name"] + "\",\"network_type\":\"1\",\"ref_ent_id\":\"R1\"},\"msg_code\":\"SUCCESS\",\"response_success\":\"true\"}"
                    : form["method"] == "alibaba.alihealth.drug.kyt.uploadrelation"
                        ? "{\"model\":{\"flag\":\"true\",\"response_message\":\"关系已上传\"},\"msg_code\":\"SUCCESS\",\"response_success\":\"true\"}"
                        : "{\"model\":\"B-1\",\"msg_code\":\"SUCCESS\",\"response_success\":\"true\",\"request_id\":\"q1\"}"));

            string raw = AliInterface.getentinfo("甲药业");
            Assert.True(raw.EndsWith("}"), raw);
            EntResult ent = JObject.Parse(raw)["alibaba_alihealth_drug_kyt_getentinfo_response"].ToObject<EntResult>();
            Assert.Equal("E-甲药业", ent.model.ent_id);
            RelationResponResult relation = JObject.Parse(AliInterface.uploadRelation(new AlibabaAlihealthDrugKytUploadrelationRequest()))["alibaba_alihealth_drug_kyt_uploadrelation_response"].ToObject<RelationResponResult>();
            Assert.Equal("关系已上传", relation.model.response_message);
            Alibaba_alihealth_drug_kyt_uploadinoutbill_response bill = JObject.Parse(AliInterface.uploadinoutbill(new AlibabaAlihealthDrugKytUploadinoutbillRequest()))["alibaba_alihealth_drug_kyt_uploadinoutbill_response"].ToObject<Alibaba_alihealth_drug_kyt_uploadinoutbill_response>();
            Assert.Equal("q1", bill.request_id);
            Assert.True(gateway.Wait(10000));
            Assert.Equal("示例药业", AliInterface.CurrentRefEntName);

            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bill.xml");
            File.WriteAllText(path, "<bill>出库</bill>");
            using (GZipStream gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(AliInterface.getPassString(path))), CompressionMode.Decompress))
            {
                Assert.Equal("<bill>出库</bill>", new StreamReader(gzip).ReadToEnd());
            }
        }
    }
}
