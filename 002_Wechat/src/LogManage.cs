/*
 * Appends timestamped lines to weixin.log in the application's base directory, serialising writers
 * through one static lock.
 */
using System;
using System.IO;

namespace Wechat
{
    /// <summary>
    /// 日志管理，日志写在运行程序所在目录的 weixin.log
    /// </summary>
    public class LogManage
    {
        private static object lockLog = new object();

        /// <summary>
        /// 写一行带时间的日志
        /// </summary>
        /// <param name="message">内容</param>
        /// <param name="isException">是否异常</param>
        public static void Log(string message, bool isException)
        {
            // The lock stops calls from this process from appending at the same moment. It does
            // not span other processes.
            lock (lockLog)
            {
                // Each call opens, appends and closes the file. Exception lines get a "[异常] "
                // marker between the timestamp and the message.
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "weixin.log"),
                    string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}{3}", DateTime.Now, isException ? "[异常] " : "", message, Environment.NewLine));
            }
        }
    }
}
