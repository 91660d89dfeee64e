/*
 * Sends a red packet. SendHongBao serializes and signs the model through ToXml, then posts it to
 * the fixed sendredpack URL via BaseRequest.PostResponseString with the certificate path and
 * password. It wraps the reply in HongBaoReceives together with the model's key.
 */
using System.Text;
using Wechat.WeiXin;
using Wechat.WeiXinHongBao;

namespace Wechat
{
    /// <summary>
    /// 微信红包请求类
    /// </summary>
    public class WeiXinHongBaoRequest : BaseRequest
    {
        public static string url = "https://api.mch.weixin.qq.com/mmpaymkttransfers/sendredpack";


        private static Encoding ut8 = Encoding.UTF8;

        /// <summary>
        /// 微信发红包
        /// </summary>
        /// <param name="send"></param>
        /// <param name="cerpath"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static HongBaoReceives SendHongBao(HongBaoRequestModel send, string cerpath, string password)
        {
            string strData = BaseRequest.PostResponseString(url, send.ToXml(), cerpath, password);
            return new HongBaoReceives(strData, send.key);
        }
    }
}
