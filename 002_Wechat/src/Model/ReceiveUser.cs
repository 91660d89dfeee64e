namespace Wechat.Model
{
    /// <summary>
    /// 用户基本信息
    /// </summary>
    public class ReceiveUser
    {
        /// <summary>
        /// 是否订阅，0为未关注
        /// </summary>
        public string subscribe { get; set; }
        /// <summary>
        /// 用户标识
        /// </summary>
        public string openid { get; set; }
        /// <summary>
        /// 昵称
        /// </summary>
        public string nickname { get; set; }
        /// <summary>
        /// 性别，1男 2女 0未知
        /// </summary>
        public string sex { get; set; }
        /// <summary>
        /// 语言
        /// </summary>
        public string language { get; set; }
        /// <summary>
        /// 城市
        /// </summary>
        public string city { get; set; }
        /// <summary>
        /// 省份
        /// </summary>
        public string province { get; set; }
        /// <summary>
        /// 国家
        /// </summary>
        public string country { get; set; }
        /// <summary>
        /// 头像
        /// </summary>
        public string headimgurl { get; set; }
        /// <summary>
        /// 关注时间（时间戳）
        /// </summary>
        public string subscribe_time { get; set; }
        /// <summary>
        /// 用户特权信息（Json数组）
        /// </summary>
        public string privilege { get; set; }
        /// <summary>
        /// 绑定开放平台后才有的unionid
        /// </summary>
        public string unionid { get; set; }
    }
}
