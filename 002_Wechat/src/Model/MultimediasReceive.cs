using System;

namespace Wechat.Model
{
    /// <summary>
    /// 永久素材（GetMultimedia 的返回类型）
    /// </summary>
    public interface IMultimedias
    {
    }

    /// <summary>
    /// 新增图文素材的返回信息
    /// </summary>
    public class MultimediasReceiveNew : StateMsg
    {
        /// <summary>
        /// 成功的返回不带errcode，所以初始为成功
        /// </summary>
        public MultimediasReceiveNew()
        {
            this.errcode = "0";
            this.errmsg = "";
        }
        /// <summary>
        /// 素材id
        /// </summary>
        public string media_id { get; set; }
    }

    /// <summary>
    /// 上传素材的返回信息
    /// </summary>
    public class MultimediasReceiveUploadTemp : StateMsg
    {
        /// <summary>
        /// 成功的返回不带errcode，所以初始为成功
        /// </summary>
        public MultimediasReceiveUploadTemp()
        {
            this.errcode = "0";
            this.errmsg = "";
        }
        /// <summary>
        /// 素材id
        /// </summary>
        public string media_id { get; set; }
        /// <summary>
        /// 素材类型
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// 上传时间
        /// </summary>
        public DateTime created_at { get; set; }
    }

    /// <summary>
    /// 上传群发视频的返回信息
    /// </summary>
    public class ReceiveVideo : StateMsg
    {
        /// <summary>
        /// 成功的返回不带errcode，所以初始为成功
        /// </summary>
        public ReceiveVideo()
        {
            this.errcode = "0";
            this.errmsg = "";
        }
        /// <summary>
        /// 视频素材id
        /// </summary>
        public string media_id { get; set; }
    }
}
