/*
 * Parses the XML reply to a red-packet send and checks its signature. The constructor always reads
 * return_code and return_msg. When return_code is SUCCESS it also reads sign, result_code,
 * err_code and err_code_des, and when result_code is SUCCESS too it reads the payout details.
 * VerifySign rebuilds the sorted name=value string from those properties plus the constructor's
 * key, hashes it and compares the upper-cased result with sign. The elements are read as required,
 * not optional, so a missing one makes the constructor throw.
 */
using System.Collections;

namespace Wechat.WeiXinHongBao
{
    public class HongBaoReceives
    {
        private string _key;
        private string _returnCode;
        private string _returnMsg;
        private string _sign;
        private string _result;
        private string _err;
        private string _errDes;
        private string _mchBillno;
        private string _mchId;
        private string _appid;
        private string _reOpenid;
        private string _totalAmount;
        /// <summary>
        /// The key argument is stored for VerifySign only; it is never taken from the XML.
        /// </summary>
        public HongBaoReceives(string xml, string key)
        {
            this.key = key;
            var document = new System.Xml.XmlDocument();
            // Without a resolver, external entities or DTDs referenced by the reply are not
            // fetched.
            document.XmlResolver = null;
            document.LoadXml(xml);
            // A missing return_code or return_msg element throws a NullReferenceException, because
            // InnerText is read on a null node.
            this.return_code = document.SelectSingleNode("/xml/return_code").InnerText;
            this.return_msg = document.SelectSingleNode("/xml/return_msg").InnerText;
            if (this.return_code.ToUpper() == "SUCCESS")
            {
                // These four elements must all be present whenever return_code is SUCCESS; if
                // err_code is absent from a successful reply, for example, the constructor throws.
                this.sign = document.SelectSingleNode("/xml/sign").InnerText;
                this.result_code = document.SelectSingleNode("/xml/result_code").InnerText;
                this.err_code = document.SelectSingleNode("/xml/err_code").InnerText;
                this.err_code_des = document.SelectSingleNode("/xml/err_code_des").InnerText;
                // When the business result is not SUCCESS, the five payout fields stay null and
                // drop out of the signed string.
                if (this.result_code.ToUpper() == "SUCCESS")
                {
                    this.mch_billno = document.SelectSingleNode("/xml/mch_billno").InnerText;
                    this.mch_id = document.SelectSingleNode("/xml/mch_id").InnerText;
                    this.wxappid = document.SelectSingleNode("/xml/wxappid").InnerText;
                    this.re_openid = document.SelectSingleNode("/xml/re_openid").InnerText;
                    this.total_amount = document.SelectSingleNode("/xml/total_amount").InnerText;
                }
            }
        }
        public string key
        {
            get { return _key; }
            set { _key = value; }
        }
        /// <summary>
        /// 返回状态码
        /// </summary>
        public string return_code
        {
            get { return _returnCode; }
            set { _returnCode = value; }
        }
        /// <summary>
        /// 返回信息
        /// </summary>
        public string return_msg
        {
            get { return _returnMsg; }
            set { _returnMsg = value; }
        }
        /// <summary>
        /// 签名
        /// </summary>
        protected string sign
        {
            // Protected: it is readable only inside the class and its subclasses, where VerifySign
            // compares against it.
            get { return _sign; }
            set { _sign = value; }
        }
        /// <summary>
        /// 业务结果
        /// </summary>
        public string result_code
        {
            get { return _result; }
            set { _result = value; }
        }
        /// <summary>
        /// 错误代码
        /// </summary>
        public string err_code
        {
            get { return _err; }
            set { _err = value; }
        }
        /// <summary>
        /// 错误代码描述
        /// </summary>
        public string err_code_des
        {
            get { return _errDes; }
            set { _errDes = value; }
        }

        /// <summary>
        /// 商户订单号（每个订单号必须唯一）
        /// </summary>
        public string mch_billno
        {
            get { return _mchBillno; }
            set { _mchBillno = value; }
        }

        /// <summary>
        /// 微信支付分配的商户号
        /// </summary>
        public string mch_id
        {
            get { return _mchId; }
            set { _mchId = value; }
        }
        /// <summary>
        /// 公众账号ID（商户中心）
        /// </summary>
        public string wxappid
        {
            get { return _appid; }
            set { _appid = value; }
        }
        /// <summary>
        /// 接受红包的用户在wxappid下的openid
        /// </summary>
        public string re_openid
        {
            get { return _reOpenid; }
            set { _reOpenid = value; }
        }
        /// <summary>
        /// 付款金额，单位分
        /// </summary>
        public string total_amount
        {
            // The amount is kept as the raw text of total_amount and is not converted to a number.
            get { return _totalAmount; }
            set { _totalAmount = value; }
        }
        /// <summary>
        /// 验证签名
        /// </summary>
        /// <returns></returns>
        public bool VerifySign()
        {
            // Returns false whenever return_code is not SUCCESS, in which case the constructor
            // read no sign.
            if (this.return_code.ToUpper() != "SUCCESS"
                || this.return_code.ToUpper() != "SUCCESS") return false;
            else
            {
                // The ten field names go into a Hashtable, are sorted with the default comparer,
                // and the merchant key is appended after all of them.
                var strContent = new System.Text.StringBuilder();
                //转换为哈希表
                var outParams = new Hashtable
                {
                    { "return_code",  return_code },
                    { "return_msg",  return_msg },
                    { "result_code",  result_code },
                    { "err_code",  err_code },
                    { "wxappid",  wxappid  },
                    { "err_code_des",  err_code_des },
                    { "mch_billno",  mch_billno },
                    { "mch_id",  mch_id },
                    { "re_openid",  re_openid  },
                    { "total_amount",  total_amount  }
                };
                //生成数组
                var akeys = new ArrayList(outParams.Keys);
                //对数据进行排序
                akeys.Sort();
                //拼接
                foreach (string k in akeys)
                {
                    // Null or empty values are skipped. Example: return_code=SUCCESS,
                    // return_msg=OK, result_code=FAIL, err_code=E, err_code_des=D and key K give
                    // "err_code=E&err_code_des=D&result_code=FAIL&return_code=SUCCESS&return_msg=OK&key=K".
                    // Its upper-cased digest must equal sign exactly.
                    if (outParams[k] != null && outParams[k].ToString() != string.Empty)
                        strContent.AppendFormat("{0}={1}&", k, outParams[k]);
                }
                //拼接key值
                strContent.AppendFormat("key={0}", this.key);
                //签名
                return HashPassword.MD5(strContent.ToString()).ToUpper() == this.sign;
            }
        }
    }
}
