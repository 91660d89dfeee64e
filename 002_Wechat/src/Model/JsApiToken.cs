using System;

namespace Wechat.Model
{
    /// <summary>
    /// 调用JS-SDK需要的jsapi_ticket
    /// </summary>
    public class JsApiToken
    {
        /// <summary>
        /// 获取时间
        /// </summary>
        public DateTime GetAccessTokenDateTime { get; set; }
        /// <summary>
        /// jsapi_ticket
        /// </summary>
        public string JsApi_Token { get; set; }
    }
}
