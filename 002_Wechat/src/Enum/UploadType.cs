namespace Wechat.Enum
{
    /// <summary>
    /// 上传素材类型
    /// </summary>
    public enum UploadType
    {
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
        /// 缩略图
        /// </summary>
        thumb
    }

    /// <summary>
    /// 永久素材列表中图文以外的素材类型
    /// </summary>
    public enum MultimediasUploadType
    {
        /// <summary>
        /// 图片
        /// </summary>
        image,
        /// <summary>
        /// 视频
        /// </summary>
        video,
        /// <summary>
        /// 语音
        /// </summary>
        voice
    }
}
