/*
 * Builds random strings from 62 ASCII letters and digits, using one shared Random.
 */
using System;
using System.Text;

namespace Wechat
{
    /// <summary>
    /// 随机码
    /// </summary>
    public class RadomCode
    {
        private static readonly Random random = new Random();
        private const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        /// <summary>
        /// 由字母和数字组成的随机字符串
        /// </summary>
        /// <param name="length">长度</param>
        /// <returns></returns>
        public static string RandomCode(int length)
        {
            StringBuilder sb = new StringBuilder();
            // Random is not thread-safe, so generation holds a lock on the shared instance.
            // Sharing one instance also avoids two instances created at the same moment getting
            // the same seed.
            lock (random)
            {
                // A length of zero or less skips the loop and returns an empty string.
                for (int i = 0; i < length; i++)
                {
                    // Next(62) returns 0 to 61, which is always a valid index into chars.
                    sb.Append(chars[random.Next(chars.Length)]);
                }
            }
            return sb.ToString();
        }
    }
}
