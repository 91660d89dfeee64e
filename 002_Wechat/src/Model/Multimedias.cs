using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace Wechat.Model
{
    /// <summary>
    /// 永久素材
    /// </summary>
    public class OtherMultimedias
    {
        /// <summary>
        /// media_id是可以调用该API接口拉取数据的重要参数，务必妥善存储
        /// </summary>
        public string media_id { get; set; }
        /// <summary>
        /// 文件名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 最后更新时间
        /// </summary>
        public string update_time { get; set; }

    }
    /// <summary>
    /// 永久素材
    /// </summary>
    public class New
    {
        /// <summary>
        /// 标题
        /// </summary>
        public string title { get; set; }
        /// <summary>
        /// 图文消息的封面图片素材id
        /// </summary>
        public string thumb_media_id { get; set; }
        /// <summary>
        /// 作者
        /// </summary>
        public string author { get; set; }
        /// <summary>
        /// 图文消息的摘要，仅有单图文消息才有摘要，多图文此处为空。如果本字段为没有填写，则默认抓取正文前64个字。
        /// </summary>
        public string digest { get; set; }
        /// <summary>
        /// 1：图文封面是大图片，0：图文封面是小图片
        /// </summary>
        public string show_cover_pic { get; set; }
        /// <summary>
        /// 图文消息的具体内容，支持HTML标签，必须少于2万字符，小于1M，且此处会去除JS,涉及图片url必须来源 "上传图文消息素材"接口获取。
        /// 外部图片url将被过滤。
        /// 不可直接更改微信“控制台-最新素材“页面中的文章
        /// </summary>
        public string content { get; set; }
        /// <summary>
        /// 图文消息的原文地址，即点击“阅读原文”后的URL
        /// </summary>
        public string content_source_url { get; set; }
    }
    /// <summary>
    /// 永久素材中，其他多媒体类型的返回信息
    /// </summary>
    public class OtherMultimdiasList : StateMsg
    {
        /// <summary>
        /// Starts in the success state (errcode "0", empty errmsg) so a response body that omits
        /// these fields still reads as success after deserialization.
        /// </summary>
        public OtherMultimdiasList()
        {
            this.errcode = "0";
            this.errmsg = "";
        }
        /// <summary>
        /// 该类型的素材的总数，See also 素材总数
        /// </summary>
        public int total_count { get; set; }
        /// <summary>
        /// 本次调用获取的素材的数量
        /// </summary>
        public int item_count { get; set; }
        /// <summary>
        /// 该类型的素材列表
        /// </summary>
        public OtherMultimedias[] item { get; set; }
    }
    /// <summary>
    /// 永久素材中，图文素材的返回信息
    /// </summary>
    public class NewsList : StateMsg
    {
        /// <summary>
        /// Starts in the success state (errcode "0", empty errmsg) so a response body that omits
        /// these fields still reads as success after deserialization.
        /// </summary>
        public NewsList()
        {
            this.errcode = "0";
            this.errmsg = "";
        }
        /// <summary>
        /// 该类型的素材的总数，See also 素材总数
        /// </summary>
        public int total_count { get; set; }
        /// <summary>
        /// 本次调用获取的素材的数量
        /// </summary>
        public int item_count { get; set; }
        /// <summary>
        /// 该类型的素材列表
        /// </summary>
        public  News[] item { get; set; }

        /// <summary>
        /// Debug text only: the two values run together with no separator, e.g.
        /// "total_count:12item_count:3".
        /// </summary>
        public override string ToString()
        {
            return "total_count:" + total_count + "item_count:" + item_count;
        }
    }
    /// <summary>
    /// 图文素材
    /// </summary>
    public class News{

        /// <summary>
        /// 媒体文件/图文消息id，可以在基础支持-上传媒体文件/上传图文消息素材 中获得
        /// </summary>
        public string media_id { get; set; }

        /// <summary>
        /// 这篇图文消息素材的最后更新时间
        /// </summary>
        public string update_time { get; set; }
        /// <summary>
        /// 图文素材包含新闻列表
        /// </summary>
        public Contens content { get; set; }

        /// <summary>
        /// Debug text only; the content articles are not included.
        /// </summary>
        public override string ToString()
        {
            return "media_id:" + media_id+ "update_time:" + update_time;
        }
    }
    /// <summary>
    /// 图文素材
    /// </summary>
    public class Contens : IMultimedias {
        /// <summary>
        /// 图文素材一次会附带多篇新闻
        /// </summary>
        public New[] news_item { get; set; }

        /// <summary>
        /// Reports only the article count, e.g. "new:3"; with no article array it falls back to the
        /// type name.
        /// </summary>
        public override string ToString()
        {
            if (news_item != null)
            {
                return "new:" + news_item.Length;
            }
            else
            {
                return base.ToString();
            }
        }
    }
    /// <summary>
    /// 永久素材总数
    /// </summary>
    public class MultimediasTotal : StateMsg
    {
        /// <summary>
        /// 语音总数量
        /// </summary>
        public int voice_count { get; set; }
        /// <summary>
        /// 视频总数量
        /// </summary>
        public int video_count { get; set; }
        /// <summary>
        /// 图片总数量
        /// </summary>
        public int image_count { get; set; }
        /// <summary>
        /// 图文总数量
        /// </summary>
        public int news_count { get; set; }
    }
    /// <summary>
    /// 修改永久素材
    /// </summary>
    public class MultimediasSendUpdateNew
    {
        public string media_id { get; set; }
        /// <summary>
        /// 要更新的文章在图文消息中的位置，多图文消息时，此字段才有意义，第一篇为0
        /// </summary>
        public int index { get; set; }
        public MultimediasSendNew News { get; set; }
        public MultimediasSendUpdateNew()
        {
            this.News = new MultimediasSendNew();
        }
        /// <summary>
        /// Builds the update body by hand; each text value is escaped as a JSON string, so quotes,
        /// backslashes and line breaks in content (HTML) stay valid.
        /// </summary>
        public string ToJson()
        {
            // News is created in the constructor, but Items can still be null; that case and an
            // empty list both omit "articles" entirely.
            List<New> news = News.Items;
            
            StringBuilder json = new StringBuilder();
            json.Append("{");

            json.AppendFormat("\"{0}\":{1},", "media_id", JsonConvert.ToString(media_id));
            // index is written as a quoted string, e.g. "index":"0", not as a JSON number.
            json.AppendFormat("\"{0}\":\"{1}\"", "index", index);

            if (news != null && news.Count > 0)
            {
                json.Append(",\"articles\":[");
                foreach (var item in news)
                {
                    json.Append("{");
                    json.AppendFormat("\"{0}\":{1},", "title", JsonConvert.ToString(item.title));
                    json.AppendFormat("\"{0}\":{1},", "thumb_media_id", JsonConvert.ToString(item.thumb_media_id));
                    json.AppendFormat("\"{0}\":{1},", "author", JsonConvert.ToString(item.author));
                    json.AppendFormat("\"{0}\":{1},", "digest", JsonConvert.ToString(item.digest));
                    // show_cover_pic is a string and is sent quoted, e.g. "1" or "0".
                    json.AppendFormat("\"{0}\":{1},", "show_cover_pic", JsonConvert.ToString(item.show_cover_pic));
                    json.AppendFormat("\"{0}\":{1},", "content", JsonConvert.ToString(item.content));
                    // The last property has no trailing comma, so each article object closes
                    // cleanly.
                    json.AppendFormat("\"{0}\":{1}", "content_source_url", JsonConvert.ToString(item.content_source_url));
                    json.Append("},");
                }
                // Drops the comma after the final "}," so the array reads [{...},{...}] and not
                // [{...},].
                json.Remove(json.Length - 1, 1);
                json.Append("]");
            }
            json.Append("}");
            return json.ToString();
        }
    }
}
