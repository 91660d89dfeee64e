/*
 * Wraps HttpWebRequest for the library's calls to the WeChat servers. GET, text POST, POST with a
 * client certificate, multipart file upload and image download all start in CreateRequest, which
 * can log the method and URL. All of them except the image download finish in ReadResponse, which
 * writes the body and reads the reply as UTF-8. JsonToDictionary flattens a JSON reply into
 * strings for callers. The class holds no state; the only shared setting it reads is
 * WeiXinConfig.isrecordurllog.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Wechat.WeiXin
{
    /// <summary>
    /// 网络请求基类，UTF-8 编码
    /// </summary>
    public class BaseRequest
    {
        /// <summary>
        /// GET请求，返回应答文本
        /// </summary>
        /// <param name="url">网址</param>
        /// <returns></returns>
        public static string GetResponseString(string url)
        {
            // No body is passed, so ReadResponse sets no ContentLength and writes nothing.
            return ReadResponse(CreateRequest(url, "GET"));
        }

        /// <summary>
        /// POST请求，返回应答文本
        /// </summary>
        /// <param name="url">网址</param>
        /// <param name="data">提交的数据</param>
        /// <returns></returns>
        public static string PostResponseString(string url, string data)
        {
            // A null certificate path means the certificate branch is skipped.
            return PostResponseString(url, data, null, null);
        }

        /// <summary>
        /// 带商户证书的POST请求，返回应答文本
        /// </summary>
        /// <param name="url">网址</param>
        /// <param name="data">提交的数据</param>
        /// <param name="certPath">证书（.p12）路径，为空时不带证书</param>
        /// <param name="password">证书密码</param>
        /// <returns></returns>
        public static string PostResponseString(string url, string data, string certPath, string password)
        {
            HttpWebRequest request = CreateRequest(url, "POST");
            if (!string.IsNullOrEmpty(certPath))
            {
                // MachineKeySet keeps the private key in the machine store rather than the user
                // profile. This matters where the process has no loaded user profile.
                X509Certificate2 cert = new X509Certificate2(certPath, password, X509KeyStorageFlags.MachineKeySet);
                // The certificate is sent only at the TLS handshake, so requests with one keep to connections of their own.
                request.ConnectionGroupName = cert.Thumbprint;
                request.ClientCertificates.Add(cert);
            }
            // A null body is sent as zero bytes rather than skipped, so the POST still carries a
            // ContentLength of 0.
            return ReadResponse(request, Encoding.UTF8.GetBytes(data ?? string.Empty));
        }

        /// <summary>
        /// 以 multipart/form-data 提交，keys["media"] 为要上传的文件路径，其余键值作为表单字段
        /// </summary>
        /// <param name="url">网址</param>
        /// <param name="keys">表单字段</param>
        /// <returns></returns>
        public static string PostFormFile(string url, Dictionary<string, string> keys)
        {
            // The boundary is the current tick count in hex. The parts are written without
            // escaping, so the boundary text must not appear inside any part.
            string boundary = "----" + DateTime.Now.Ticks.ToString("x");
            HttpWebRequest request = CreateRequest(url, "POST");
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            using (MemoryStream body = new MemoryStream())
            {
                foreach (KeyValuePair<string, string> item in keys)
                {
                    // Only the "media" key becomes a file part, named after the file name without
                    // its directory; every other key is a plain text field. Parts follow the
                    // dictionary's enumeration order.
                    string head = item.Key == "media"
                        ? string.Format("--{0}\r\nContent-Disposition: form-data; name=\"media\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n", boundary, Path.GetFileName(item.Value))
                        : string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n", boundary, item.Key);
                    byte[] part = Encoding.UTF8.GetBytes(head);
                    body.Write(part, 0, part.Length);
                    // The media file is read whole into memory. A missing path throws here, before
                    // anything is sent over the network.
                    part = item.Key == "media" ? File.ReadAllBytes(item.Value) : Encoding.UTF8.GetBytes(item.Value);
                    body.Write(part, 0, part.Length);
                    // Every part, whether file or field, ends with CRLF before the next boundary
                    // line.
                    body.Write(Encoding.UTF8.GetBytes("\r\n"), 0, 2);
                }
                // The closing delimiter is the boundary with two trailing dashes. Without it the
                // server cannot tell where the last part ends.
                byte[] end = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
                body.Write(end, 0, end.Length);
                return ReadResponse(request, body.ToArray());
            }
        }

        /// <summary>
        /// GET请求，应答作为图片返回
        /// </summary>
        /// <param name="url">网址</param>
        /// <returns></returns>
        public static Image GetImage(string url)
        {
            // The response and its stream are disposed when the method returns, so the bytes are
            // first copied into a MemoryStream that the returned Image keeps.
            using (WebResponse response = CreateRequest(url, "GET").GetResponse())
            using (Stream stream = response.GetResponseStream())
            {
                // This MemoryStream is not disposed here because Image.FromStream needs its stream
                // to stay open for as long as the image is used.
                MemoryStream ms = new MemoryStream();
                stream.CopyTo(ms);
                return Image.FromStream(ms);
            }
        }

        /// <summary>
        /// 把Json的第一层成员转为字典，数字和字符串取其文本，对象和数组取其Json文本
        /// </summary>
        /// <param name="json">json</param>
        /// <returns></returns>
        public static Dictionary<string, string> JsonToDictionary(string json)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // Strings that look like dates or decimals keep their text as sent.
            JsonTextReader reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal };
            // JObject.Load throws if the top-level JSON is not an object. Example:
            // {"a":1,"b":"x","c":[1,2]} gives a="1", b="x" and c="[1,2]".
            foreach (JProperty item in JObject.Load(reader).Properties())
            {
                // The invariant culture keeps a dot as the decimal separator, and Decimal parsing
                // keeps scale, so 1.50 stays "1.50". A JSON null becomes an empty string.
                dic[item.Name] = item.Value is JValue ? Convert.ToString(((JValue)item.Value).Value, System.Globalization.CultureInfo.InvariantCulture) : item.Value.ToString(Formatting.None);
            }
            return dic;
        }

        /// <summary>
        /// 创建请求，按配置记录请求网址
        /// </summary>
        private static HttpWebRequest CreateRequest(string url, string method)
        {
            // The flag is read on every call, so changing it affects the next request.
            if (WeiXinConfig.isrecordurllog)
            {
                LogManage.Log(method + " " + url, false);
            }
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            return request;
        }

        /// <summary>
        /// 发送数据（可为空）并读取应答文本
        /// </summary>
        private static string ReadResponse(HttpWebRequest request, byte[] data = null)
        {
            if (data != null)
            {
                // ContentLength must be set before GetRequestStream. The stream is closed before
                // GetResponse so that the whole body is sent.
                request.ContentLength = data.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            // Non-success HTTP status codes make GetResponse throw WebException, so callers get
            // text only for successful replies.
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
