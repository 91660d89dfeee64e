namespace Wechat.Model
{
    /// <summary>
    /// 模板消息发送结果
    /// </summary>
    public class ReceiveTempate : StateMsg
    {
        /// <summary>
        /// 消息ID
        /// </summary>
        public string msgid { get; set; }
    }
}
