namespace Wechat.Model
{
    /// <summary>
    /// 请求用户信息的参数
    /// </summary>
    public class SendUser
    {
        /// <summary>
        /// 用户标识
        /// </summary>
        public string openid { get; set; }

        public SendUser(string openid)
        {
            this.openid = openid;
        }

        /// <summary>
        /// 请求参数，即查询串中openid的值
        /// </summary>
        public string ToJson()
        {
            return openid;
        }
    }
}
