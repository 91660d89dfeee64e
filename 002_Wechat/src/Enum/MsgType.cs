namespace Wechat.Enum
{
    /// <summary>
    /// 微信推送的消息类型（MsgType）
    /// </summary>
    public enum MsgType
    {
        /// <summary>
        /// 文本
        /// </summary>
        text,
        /// <summary>
        /// 图片
        /// </summary>
        image,
        /// <summary>
        /// 语音
        /// </summary>
        voice,
        /// <summary>
        /// 视频
        /// </summary>
        video,
        /// <summary>
        /// 小视频
        /// </summary>
        shortvideo,
        /// <summary>
        /// 地理位置
        /// </summary>
        location,
        /// <summary>
        /// 链接
        /// </summary>
        link,
        /// <summary>
        /// 事件
        /// </summary>
        @event
    }

    /// <summary>
    /// 微信推送的事件类型（Event）
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// 关注
        /// </summary>
        subscribe,
        /// <summary>
        /// 取消关注
        /// </summary>
        unsubscribe,
        /// <summary>
        /// 已关注用户扫描带参数二维码
        /// </summary>
        SCAN,
        /// <summary>
        /// 上报地理位置
        /// </summary>
        LOCATION,
        /// <summary>
        /// 点击菜单拉取消息
        /// </summary>
        CLICK,
        /// <summary>
        /// 点击菜单跳转链接
        /// </summary>
        VIEW,
        /// <summary>
        /// 群发结束
        /// </summary>
        MASSSENDJOBFINISH,
        /// <summary>
        /// 模板消息发送结束
        /// </summary>
        TEMPLATESENDJOBFINISH
    }
}
