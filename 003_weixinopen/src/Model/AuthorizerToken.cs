using System;
using Wechat.Model;

namespace weixinopen.Model
{
    /// <summary>
    /// 授权公众号的令牌
    /// </summary>
    public class AuthorizerToken
    {
        /// <summary>
        /// 授权方appid
        /// </summary>
        public string authorizer_appid { get; set; }
        /// <summary>
        /// 授权方接口调用凭据
        /// </summary>
        public string authorizer_access_token { get; set; }
        /// <summary>
        /// 刷新令牌
        /// </summary>
        public string authorizer_refresh_token { get; set; }
        /// <summary>
        /// 过期时间
        /// </summary>
        public DateTime expires_in { get; set; }
        /// <summary>
        /// 授权方的jsapi_ticket
        /// </summary>
        public JsApiToken jsapitoken { get; set; }
    }
}
