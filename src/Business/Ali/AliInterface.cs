/*
 * Wraps calls to the Ali drug traceability API through a single TOP client, built once from app
 * settings, and turns files into gzip-compressed Base64 text. The upload and query methods each
 * pass a request to that client, write the raw response body to the console and return it
 * unparsed. Callers must therefore deserialize the JSON themselves, for example into the result
 * classes defined alongside. getPassString opens the file read-only and hands the stream to
 * CompressFiles for the gzip step.
 */
using System;
using System.Linq;
using Mirara.Entity;
using Mirara.Utilities;
using Mirara.Resource;
using Mirara.Business;
using System.Data.Common;
using System.Web;
using System.IO;
using Newtonsoft.Json;
using Top.Api.Request;
using Top.Api;
using Newtonsoft.Json.Linq;

namespace Mirara.Business.Ali
{
    public class AliInterface
    {
        /// <summary>
        /// Shared by all calls; the static constructor assigns it before any member can run.
        /// </summary>
        static ITopClient client = null;

        public static string CurrentRefEntName = "";//阿里平台对应的企业名称

        public static string appKey = "";
        /// <summary>
        /// Runs once, before the first member access; the secret and URL stay local, and only the
        /// key and company name are kept.
        /// </summary>
        static AliInterface()
        {
            appKey = ConfigHelper.AppSettings("AliAppKey");
            string appSecret = ConfigHelper.AppSettings("AliSecret");
            CurrentRefEntName = ConfigHelper.AppSettings("AliCurrentRefEntName");
            string url = ConfigHelper.AppSettings("AliUrl");
            client = new DefaultTopClient(url, appKey, appSecret);
        }

        /// <summary>
        /// 上传批发企业关系
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        public static string uploadRelation(AlibabaAlihealthDrugKytUploadrelationRequest req)
        {
            // Body is the raw JSON text; success is not checked here, so error responses come back
            // as ordinary strings.
            Top.Api.Response.AlibabaAlihealthDrugKytUploadrelationResponse response = client.Execute(req);
            Console.WriteLine(response.Body);
            return response.Body;
        }

        /// <summary>
        /// 获取企业信息
        /// </summary>
        /// <returns></returns>
        public static string getentinfo(string EntName)
        {
            AlibabaAlihealthDrugKytGetentinfoRequest req = new AlibabaAlihealthDrugKytGetentinfoRequest();
            req.EntName = EntName;
            Top.Api.Response.AlibabaAlihealthDrugKytGetentinfoResponse response = client.Execute(req);
            Console.WriteLine(response.Body);
            return response.Body;
        }

        /// <summary>
        /// 出库
        /// </summary>
        /// <returns></returns>
        public static string uploadinoutbill(AlibabaAlihealthDrugKytUploadinoutbillRequest  req)
        {
            Top.Api.Response.AlibabaAlihealthDrugKytUploadinoutbillResponse response = client.Execute(req);
            Console.WriteLine(response.Body);
            return response.Body;
        }

        /// <summary>
        /// Base64 maps every 3 compressed bytes to 4 characters, so a 300-byte gzip result becomes
        /// 400 characters.
        /// </summary>
        public static string getPassString(string FilePath)
        {
 
            /**********压缩文件并将字节流转换成Base64 Encode 的String*********/

            FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read);

            byte[] bytes = CompressFiles(fs);//压缩文件码流

            fs.Close();

            string passString = Convert.ToBase64String(bytes);
            return passString;

        }

        public static byte[] CompressFiles(Stream fs)
        {
            // The buffer is sized to the whole stream, which suits streams at position 0 such as
            // the freshly opened file here.
            byte[] bytes = new byte[fs.Length];
            fs.Read(bytes, 0, (int)fs.Length);
            //待压缩文件的字节码流加入到内存码流
            MemoryStream ms = new MemoryStream();

            System.IO.Compression.GZipStream gzip = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Compress);
            gzip.Write(bytes, 0, bytes.Length);
            // Closing the GZipStream writes the final block and gzip trailer into ms, so ToArray
            // must come after this.
            gzip.Close();
            ms.Flush();
            //返回压缩后的内存码流
            byte[] result = ms.ToArray();
            ms.Close();
            return result;
        }
    }
}
