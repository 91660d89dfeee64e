/*
 * Holds template message content: SendTempateKey groups a first entry, an ordered list of keys and
 * a remark, each a TempateKey of key, value and color.
 */
using System.Collections.Generic;

namespace Wechat.Model
{

    /// <summary>
    /// 模板消息发送
    /// </summary>
    public class SendTempateKey
    {
        public SendTempateKey()
        {
            // keys starts as an empty list, not null, so entries can be added right away.
            keys = new List<TempateKey>();
        }

        public TempateKey first { get; set; }
        public List<TempateKey> keys { get; set; }
        public TempateKey remark { get; set; }
    }
    public class TempateKey
    {
        public TempateKey(string key, string value)
        {
            this.key = key;
            this.value = value;
            // Every entry starts with this fixed color; assign color afterwards to change it.
            this.color = "#173177";
        }
        public string key { get; set; }
        public string value { get; set; }
        public string color { get; set; }

    }

}
