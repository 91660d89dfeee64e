/*
 * Reply model adding template_id to the inherited StateMsg status fields.
 */
namespace Wechat.Model
{
    /// <summary>
    /// 模板消息发送
    /// </summary>
    public class Tempate : StateMsg
    {
        public string template_id { get; set; }
    }
}
