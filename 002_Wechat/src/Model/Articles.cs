namespace Wechat.Model
{
    /// <summary>
    /// 文章结构
    /// </summary>
    public class Articles
    {
        /// <summary>
        /// 标题
        /// </summary>
        public string title { get; set; }
        /// <summary>
        /// 文章描述
        /// </summary>
        public string description { get; set; }
        /// <summary>
        /// 图片地址
        /// </summary>
        public string picurl { get; set; }
        /// <summary>
        /// 点击去向地址
        /// </summary>
        public string url { get; set; }
        public Articles()
        { }
        /// <summary>
        /// Plain copy of the four fields; no value is checked, so null or empty strings are kept as
        /// given.
        /// </summary>
        public Articles(string title, string description, string picurl, string url)
        {
            this.title = title;
            this.description = description;
            this.picurl = picurl;
            this.url = url;
        }
    }
}
