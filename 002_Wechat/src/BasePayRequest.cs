using System;
using System.Security.Cryptography.X509Certificates;
using System.Web;

namespace Wechat
{
    /// <summary>
    /// 请求基类，简化Send http Post请求
    /// </summary>
    public abstract class BasePayRequest : Wechat.WeiXin.BaseRequest
    {
        /// <summary>
        /// 获取签名值
        /// </summary>
        /// <returns>依据签名算法计算出来的签名值</returns>
        protected abstract String Sign();

        /// <summary>
        /// 签名密钥
        /// </summary>
        public string key = "YOUR_PAY_SIGN_KEY";

        /// <summary>
        /// 商户号
        /// </summary>
        public string mch_id = "YOUR_MCH_ID";

        /// <summary>
        /// 发送请求
        /// </summary>
        /// <returns></returns>
        public abstract PayResult Request();
    }
}
