using System;

namespace weixinopen.Model
{
    /// <summary>
    /// 带过期时间的凭证（component_access_token、预授权码）
    /// </summary>
    public class Codes
    {
        /// <summary>
        /// 凭证
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// 过期时间
        /// </summary>
        public DateTime expires_in { get; set; }
    }
}
