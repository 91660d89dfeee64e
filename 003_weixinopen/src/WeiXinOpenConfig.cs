namespace weixinopen
{
    /// <summary>
    /// 第三方平台配置类
    /// </summary>
    public class WeiXinOpenConfig
    {
        /// <summary>
        /// 授权公众号令牌的配置文件（完整路径），发布时随程序附带 weixinopen.Config
        /// </summary>
        public static string ConfigPath;

        /// <summary>
        /// 第三方平台appid
        /// </summary>
        public static string component_appid;

        /// <summary>
        /// 第三方平台appsecret
        /// </summary>
        public static string component_appsecret;

        /// <summary>
        /// 微信服务器推送的component_verify_ticket
        /// </summary>
        public static string component_verify_ticket;

        /// <summary>
        /// 是否从中转站点取第三方平台 component_access_token
        /// </summary>
        public static bool IsEnableApi;

        /// <summary>
        /// 中转站点的网址，应答为用 RSACrypto 公钥加密的 component_access_token
        /// </summary>
        public static string get_component_access_tokenUrl;

        /// <summary>
        /// 读写配置文件的锁
        /// </summary>
        public static object lockconfigpath = new object();
    }
}
