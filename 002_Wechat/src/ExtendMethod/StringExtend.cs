using System;

namespace Wechat.ExtendMethod
{
    /// <summary>
    /// 字符串扩展方法
    /// </summary>
    public static class StringExtend
    {
        /// <summary>
        /// Unix时间戳（秒）转为时间，同 DateTimeConvert.GetTime
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static DateTime UnixTimeToTime(this string time)
        {
            return DateTimeConvert.GetTime(time);
        }
    }
}
