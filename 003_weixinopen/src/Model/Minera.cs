namespace weixinopen.Model
{
    /// <summary>
    /// 授权方的帐号基本信息
    /// </summary>
    public class Minera
    {
        /// <summary>
        /// 授权方appid
        /// </summary>
        public string appid { get; set; }
        /// <summary>
        /// 昵称
        /// </summary>
        public string nick_name { get; set; }
        /// <summary>
        /// 头像
        /// </summary>
        public string head_img { get; set; }
        /// <summary>
        /// 公众号类型，0订阅号 1由历史老帐号升级后的订阅号 2服务号
        /// </summary>
        public string service_type_info { get; set; }
        /// <summary>
        /// 认证类型，-1未认证 0微信认证
        /// </summary>
        public string verify_type_info { get; set; }
        /// <summary>
        /// 原始ID
        /// </summary>
        public string user_name { get; set; }
        /// <summary>
        /// 微信号
        /// </summary>
        public string alias { get; set; }
        /// <summary>
        /// 二维码图片的URL
        /// </summary>
        public string qrcode_url { get; set; }
        /// <summary>
        /// 授权给第三方平台的权限集（Json数组）
        /// </summary>
        public string func_info { get; set; }
    }
}
