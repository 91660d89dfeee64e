using System;

namespace Wechat.Model
{
    /// <summary>
    /// 调用接口需要的accesstoken
    /// </summary>
    public class AccessToken
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public AccessToken()
        {
            // Stamps the fetch time at construction so callers can judge the token's age from this
            // value.
            GetAccessTokenDateTime = DateTime.Now;
        }
        /// <summary>
        /// 获取时间
        /// </summary>
        public DateTime GetAccessTokenDateTime { get; set; }
        /// <summary>
        /// accesstoken
        /// </summary>
        public string Access_Token { get; set; }
    }
}
