namespace RTCP
{
    /// <summary>
    /// 主控
    /// </summary>
    public class OC
    {
        /// <summary>
        /// 起始标记
        /// </summary>
        public const int STX = 2;

        /// <summary>
        /// 数据末尾 STOP
        /// </summary>
        public const int EXT = 3;
    }
}
