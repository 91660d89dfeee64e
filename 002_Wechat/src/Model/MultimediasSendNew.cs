using System.Collections.Generic;
using Newtonsoft.Json;

namespace Wechat.Model
{
    /// <summary>
    /// 新增永久图文素材、上传群发图文素材的请求
    /// </summary>
    public class MultimediasSendNew
    {
        /// <summary>
        /// 图文列表
        /// </summary>
        public List<New> Items { get; set; }

        /// <summary>
        /// 转为 {"articles":[...]} 请求Json
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(new { articles = Items });
        }
    }
}
