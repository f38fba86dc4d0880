// Replacement of the TOP SDK (Top.Api) of the Taobao/Alibaba open platform, written from this project's calls:
// a client that posts a request's parameters, signed with the app secret, to the configured gateway and gives
// back the body of the answer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace Top.Api
{
    /// <summary>The answer of the platform; Body is its text as the gateway sent it.</summary>
    public abstract class TopResponse
    {
        public string Body { get; set; }
    }

    /// <summary>A call of one API of the platform, answered by a T.</summary>
    public interface ITopRequest<T> where T : TopResponse
    {
        string GetApiName();
        IDictionary<string, string> GetParameters();
    }

    public interface ITopClient
    {
        T Execute<T>(ITopRequest<T> request) where T : TopResponse, new();
    }

    public class DefaultTopClient : ITopClient
    {
        private readonly string serverUrl;
        private readonly string appKey;
        private readonly string appSecret;

        public DefaultTopClient(string serverUrl, string appKey, string appSecret)
        {
            this.serverUrl = serverUrl;
            this.appKey = appKey;
            this.appSecret = appSecret;
        }

        /// <summary>
        /// Posts the API's parameters with the system ones (method, app_key, timestamp, format, v, sign_method) and
        /// sign: the MD5, upper-case hex, of the secret, each parameter's name and value in name order, the secret.
        /// </summary>
        public T Execute<T>(ITopRequest<T> request) where T : TopResponse, new()
        {
            SortedDictionary<string, string> parameters = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                { "method", request.GetApiName() },
                { "app_key", appKey },
                { "timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") },
                { "format", "json" },
                { "v", "2.0" },
                { "sign_method", "md5" }
            };
            foreach (KeyValuePair<string, string> parameter in request.GetParameters().Where(p => p.Value != null))
            {
                parameters[parameter.Key] = parameter.Value;
            }
            parameters["sign"] = Sign(parameters);
            byte[] form = Encoding.UTF8.GetBytes(string.Join("&", parameters.Select(p => p.Key + "=" + HttpUtility.UrlEncode(p.Value, Encoding.UTF8))));

            HttpWebRequest http = (HttpWebRequest)WebRequest.Create(serverUrl);
            http.Method = "POST";
            http.ContentType = "application/x-www-form-urlencoded;charset=utf-8";
            using (Stream stream = http.GetRequestStream())
            {
                stream.Write(form, 0, form.Length);
            }
            using (WebResponse response = http.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return new T { Body = reader.ReadToEnd() };
            }
        }

        private string Sign(IEnumerable<KeyValuePair<string, string>> parameters)
        {
            StringBuilder text = new StringBuilder(appSecret);
            foreach (KeyValuePair<string, string> parameter in parameters)
            {
                text.Append(parameter.Key).Append(parameter.Value);
            }
            text.Append(appSecret);
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text.ToString()))).Replace("-", "");
            }
        }
    }
}
