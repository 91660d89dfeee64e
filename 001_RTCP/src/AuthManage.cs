namespace RTCP
{
    /// <summary>
    /// 授权管理类
    /// </summary>
    public class AuthManage
    {
        /// <summary>
        /// 字符序列
        /// </summary>
        static string Key = "samplekey";

        /// <summary>
        /// 注册证书
        /// </summary>
        /// <param name="key"></param>
        public static void RegisterLicense(string key)
        {
            // Replaces the key for the whole process; the last call wins, and the value is stored
            // as given.
            Key = key;
        }
    }
}
