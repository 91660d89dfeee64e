using System;

namespace Wechat
{
    /// <summary>
    /// 微信支付时间转化类
    /// </summary>
  public  class DateTimeConvert
    {
        /// <summary>  
        /// DateTime时间格式转换为Unix时间戳格式  
        /// </summary>  
        /// <param name="time"> DateTime时间格式</param>  
        /// <returns>Unix时间戳格式</returns>  
      public static int ConvertDateTimeInt(System.DateTime time)
        {
            // A local time such as DateTime.Now is taken to UTC, so daylight saving time is
            // allowed for. The int result overflows after the year 2038.
            System.DateTime startTime = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return (int)(time.ToUniversalTime() - startTime).TotalSeconds;
        }
      /// <summary>
      /// 获取时间
      /// </summary>
      /// <param name="timeStamp"></param>
      /// <returns></returns>
      public static DateTime GetTime(string timeStamp)
        {
            DateTime dtStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Appending seven zeros multiplies seconds by 10^7 to get ticks. For example, "1"
            // becomes 10000000 ticks, which is 1 second. A non-numeric string throws
            // FormatException.
            long lTime = long.Parse(timeStamp + "0000000");
            TimeSpan toNow = new TimeSpan(lTime);
            return dtStart.Add(toNow).ToLocalTime();
        }
    }
}
