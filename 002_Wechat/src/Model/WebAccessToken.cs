namespace Wechat.Model
{
    /// <summary>
    /// 网页授权access_token
    /// </summary>
    public class WebAccessToken
    {
        /// <summary>
        /// 网页授权接口调用凭证
        /// </summary>
        public string access_token { get; set; }
        /// <summary>
        /// 超时时间（秒）
        /// </summary>
        public string expires_in { get; set; }
        /// <summary>
        /// 用户刷新access_token
        /// </summary>
        public string refresh_token { get; set; }
        /// <summary>
        /// 用户唯一标识
        /// </summary>
        public string openid { get; set; }
        /// <summary>
        /// 用户授权的作用域
        /// </summary>
        public string scope { get; set; }
    }
}
