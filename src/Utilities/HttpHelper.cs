using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace Mirara.Utilities
{
    /// <summary>
    /// POSTs JSON to one address.
    /// </summary>
    public class HttpHelper
    {
        private readonly string url;

        public HttpHelper(string url)
        {
            this.url = url;
        }

        /// <summary>
        /// Posts postData with the given headers; gives back the body of the answer, and its HTTP status in response2.
        /// </summary>
        public string PostResponse(string postData, Dictionary<string, string> headers, out string response2)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json;charset=UTF-8";
            foreach (KeyValuePair<string, string> header in headers ?? new Dictionary<string, string>())
            {
                request.Headers[header.Key] = header.Value;
            }
            byte[] body = Encoding.UTF8.GetBytes(postData ?? "");
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                response = (HttpWebResponse)ex.Response;
            }
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                response2 = ((int)response.StatusCode).ToString();
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Posts content to the service method named in the methodName header.
        /// </summary>
        public string PostResponse1(string content, string methodName, out string response2)
        {
            return PostResponse(content, new Dictionary<string, string> { { "methodName", methodName } }, out response2);
        }
    }

    public class WebApiHelper
    {
        /// <summary>
        /// Posts data as JSON (no body for null) and reads the JSON answer as T.
        /// </summary>
        public static T PostJson<T>(string url, object data, Dictionary<string, string> headers)
        {
            string response2;
            string answer = new HttpHelper(url).PostResponse(data == null ? "" : JsonConvert.SerializeObject(data), headers, out response2);
            return JsonConvert.DeserializeObject<T>(answer);
        }
    }

    public class WebEncript
    {
        /// <summary>
        /// Milliseconds since 1970-01-01 UTC, as text.
        /// </summary>
        public static string GetTimeStamps()
        {
            return ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds).ToString();
        }

        /// <summary>
        /// The SHA-512 of the UTF-8 bytes of input, as lower-case hex.
        /// </summary>
        public static string EncryptBySHA512(string input)
        {
            using (SHA512 sha = SHA512.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
