namespace Wechat.Model
{
    /// <summary>
    /// 分组信息
    /// </summary>
    public class ReceiveGetGroupMsg
    {
        /// <summary>
        /// 分组id
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 分组名
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 分组内用户数量
        /// </summary>
        public int count { get; set; }
    }
}
