namespace Wechat.Model
{
    /// <summary>
    /// 根据分组群发的消息，由调用方实现
    /// </summary>
    public interface ISendAdvancedGroupMassTexting
    {
        /// <summary>
        /// 请求Json
        /// </summary>
        string ToJson();
    }

    /// <summary>
    /// 根据OpenID列表群发的消息，由调用方实现
    /// </summary>
    public interface ISendAdvancedOpenIDMassTexting
    {
        /// <summary>
        /// 请求Json
        /// </summary>
        string ToJson();
    }

    /// <summary>
    /// 预览群发的消息，由调用方实现
    /// </summary>
    public interface ISendAdvancedPreviewOpenIDMassTexting
    {
        /// <summary>
        /// 请求Json
        /// </summary>
        string ToJson();
    }

    /// <summary>
    /// 群发结果
    /// </summary>
    public class SendAdvancedResult : StateMsg
    {
        /// <summary>
        /// 群发消息id
        /// </summary>
        public string msg_id { get; set; }
    }

    /// <summary>
    /// 群发状态
    /// </summary>
    public class SendAdvState : StateMsg
    {
        /// <summary>
        /// 群发消息id
        /// </summary>
        public string msg_id { get; set; }
        /// <summary>
        /// 发送状态，SEND_SUCCESS为成功
        /// </summary>
        public string msg_status { get; set; }
    }
}
