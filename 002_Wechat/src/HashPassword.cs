/*
 * Hashes text with MD5 over its UTF-8 bytes and returns 32 uppercase hexadecimal characters.
 */
using System;
using System.Text;

namespace Wechat
{
    /// <summary>
    /// 加密
    /// </summary>
    public class HashPassword
    {
        /// <summary>
        /// UTF-8 字节的MD5，十六进制
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string MD5(string text)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                // BitConverter.ToString writes uppercase hex pairs joined by dashes, as in
                // "0A-FF". Removing the dashes leaves "0AFF", so 16 hash bytes give 32 characters.
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "");
            }
        }
    }
}
