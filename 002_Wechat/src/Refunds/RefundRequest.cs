/*
 * Posts refund-query and refund-apply requests as XML to two endpoints, logs each raw reply and
 * parses it into a receive object keyed with the model's key. Only the apply call uses a client
 * certificate and checks the reply's signature itself.
 */
using System.Text;
using Wechat.ExtendMethod;
using Wechat.WeiXin;

namespace Wechat.Refunds
{
    /// <summary>
    /// 退款接口.
    /// </summary>
    public class RefundRequest : BaseRequest
    {
        #region URLs

        /// <summary>
        /// The query endpoint is posted without a client certificate; the apply endpoint below is
        /// posted with one.
        /// </summary>
        public static string apiqueryurl = "https://api.mch.weixin.qq.com/pay/refundquery";
        public static string apiapplyurl = "https://api.mch.weixin.qq.com/secapi/pay/refund";
        #endregion

        #region Apis

        /// <summary>
        /// Returns the parsed reply without calling VerifySign. A caller that needs the signature
        /// check calls VerifySign on the result.
        /// </summary>
        public RefundQueryReceives RefundQuery(RefundQueryRequestModel model)
        {
            string result = PostResponseString(apiqueryurl, model.ToXml());
            LogManage.Log("退款查询:" + result, false);
            RefundQueryReceives receives = new RefundQueryReceives(result, model.key);

            return receives;
        }

        /// <summary>
        /// certPath and password are passed straight to PostResponseString for the
        /// certificate-authenticated post.
        /// </summary>
        public RefundApplyReceives RefundApply(RefundApplyRequestModel model, string certPath, string password)
        {
            string result = PostResponseString(apiapplyurl, model.ToXml(), certPath, password);
            LogManage.Log("退款申请:" + result, false);
            RefundApplyReceives receives = new RefundApplyReceives(result, model.key);
            bool c = receives.VerifySign();
            // A reply that says SUCCESS but fails the signature check is not passed on as valid.
            if (!c && receives.return_code.ToUpper() == "SUCCESS")
            {
                receives.return_code = "FAIL";
                receives.return_msg = "签名错误";
            }
            return receives;
        }

        #endregion

        #region ICoding
        /// <summary>
        /// UT8编码.
        /// </summary>
        private static Encoding ut8 = UTF8Encoding.UTF8;
        #endregion
    }
}
