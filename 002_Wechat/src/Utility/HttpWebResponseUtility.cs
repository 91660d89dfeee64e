/*
 * Sends a plain GET request and hands the raw HttpWebResponse back to the caller, who must dispose
 * it.
 */
using System.Net;

namespace Wechat.Utility
{
    /// <summary>
    /// Http应答工具
    /// </summary>
    public class HttpWebResponseUtility
    {
        /// <summary>
        /// 发送GET请求，返回应答
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static HttpWebResponse CreateGetHttpResponse(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            // GetResponse throws WebException for error status codes, so only successful responses
            // are returned.
            return (HttpWebResponse)request.GetResponse();
        }
    }
}
