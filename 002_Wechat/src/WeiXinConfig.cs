/*
 * Holds WeChat settings as public static fields and properties, so the whole process shares one
 * set of values, and they must be assigned before anything reads them; the instance constructor
 * sets nothing.
 */
namespace Wechat
{
    /// <summary>
    /// 微信基础配置类
    /// </summary>
    public class WeiXinConfig
    {
        public static string URL;
        public static string Token;
        public static string AppId;
        public static string AppSecret;
        public static string EncodingAESKey;

        /// <summary>
        /// 微信配置文件的路径
        /// </summary>
        private static string _ConfigPath;
        public static string ConfigPath
        {
            get
            {
                return _ConfigPath;
            }
            set { _ConfigPath = value; }
        }

        /// <summary>
        /// 是否记录微信请求记录
        /// </summary>
        public static bool isrecordurllog = true; 

        public WeiXinConfig()
        {
        }

    }
}
