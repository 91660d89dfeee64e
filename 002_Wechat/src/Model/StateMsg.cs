namespace Wechat.Model
{
    /// <summary>
    /// 接口返回状态
    /// </summary>
    public class StateMsg
    {
        /// <summary>
        /// 返回码，"0"为成功
        /// </summary>
        public string errcode { get; set; }
        /// <summary>
        /// 返回信息
        /// </summary>
        public string errmsg { get; set; }
        /// <summary>
        /// 是否成功（errcode为"0"）
        /// </summary>
        public bool state
        {
            get { return errcode == "0"; }
        }
    }
}
