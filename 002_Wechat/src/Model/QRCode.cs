namespace Wechat.Model
{
    /// <summary>
    /// 生成二维码
    /// </summary>
    public class QRCode : StateMsg
    {
        /// <summary>
        /// Used to build the image link through showqrcode?ticket=.
        /// </summary>
        public string ticket { get; set; }
        /// <summary>
        /// 二维码有效时间，以秒为单位。
        /// 最大不超过1800(1*60*30=30分钟)。
        /// 永久二维码时此字段为0
        /// </summary>
        public string expire_seconds { get; set; }
        /// <summary>
        /// 二维码图片解析后的原始数据 
        /// https://mp.weixin.qq.com/cgi-bin/showqrcode?ticket=数据
        /// 因为微信解析出错，返回“二维码已失效”，所以必须使用ticket组成网址，省去微信解析
        /// </summary>
        public string url { get; set; }
    }
}
