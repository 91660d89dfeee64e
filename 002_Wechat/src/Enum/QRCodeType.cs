namespace Wechat.Enum
{
    /// <summary>
    /// 永久二维码类型
    /// </summary>
    public enum QRCodeType
    {
        /// <summary>
        /// 整型场景值
        /// </summary>
        QR_LIMIT_SCENE,
        /// <summary>
        /// 字符串场景值
        /// </summary>
        QR_LIMIT_STR_SCENE
    }
}
