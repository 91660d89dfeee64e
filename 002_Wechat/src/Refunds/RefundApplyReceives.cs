/*
 * Parses the XML reply to a refund request and checks its signature. The constructor loads the XML
 * and always reads return_code and return_msg. Only when return_code is SUCCESS does it copy the
 * other known elements into string properties, and any element that is absent leaves its property
 * null. VerifySign then rebuilds the signed string from those properties plus the key given to the
 * constructor, and compares the upper-cased digest with the sign element that was read. It
 * therefore needs a constructed instance and has no other shared state.
 */
using System.Xml;
using System.Text;
using System.Collections;

namespace Wechat.Refunds
{
    public class RefundApplyReceives
    {
        /// <summary>
        /// Takes the raw reply XML and the merchant key; the key is never read from the XML and is
        /// used only when the signature is rebuilt.
        /// </summary>
        public RefundApplyReceives(string xml, string key)
        {
            this.key = key;
            var document = new System.Xml.XmlDocument();
            // With no resolver, the document does not fetch external entities or DTDs that the
            // incoming XML refers to.
            document.XmlResolver = null;
            // Malformed XML makes LoadXml throw, so the constructor fails before any property is
            // set.
            document.LoadXml(xml);
            // return_code and return_msg are required: if either element is missing,
            // SelectSingleNode returns null and reading InnerText throws a NullReferenceException.
            this.return_code = document.SelectSingleNode("/xml/return_code").InnerText;
            this.return_msg = document.SelectSingleNode("/xml/return_msg").InnerText;
            // The comparison upper-cases first, so "success" also passes. On any other value every
            // remaining property stays null, and VerifySign later returns false.
            if (this.return_code.ToUpper() == "SUCCESS")
            {
                // Each of the elements from here on is optional. A missing element leaves its
                // property null, and an empty element gives "". VerifySign skips both cases, so
                // neither adds to the signed string.
                if (document.SelectSingleNode("/xml/result_code") != null) this.result_code = document.SelectSingleNode("/xml/result_code").InnerText;
                if (document.SelectSingleNode("/xml/err_code") != null) this.err_code = document.SelectSingleNode("/xml/err_code").InnerText;
                if (document.SelectSingleNode("/xml/err_code_des") != null) this.err_code_des = document.SelectSingleNode("/xml/err_code_des").InnerText;
                if (document.SelectSingleNode("/xml/appid") != null) this.appid = document.SelectSingleNode("/xml/appid").InnerText;
                if (document.SelectSingleNode("/xml/mch_id") != null) this.mch_id = document.SelectSingleNode("/xml/mch_id").InnerText;
                if (document.SelectSingleNode("/xml/device_info") != null) this.device_info = document.SelectSingleNode("/xml/device_info").InnerText;
                if (document.SelectSingleNode("/xml/nonce_str") != null) this.nonce_str = document.SelectSingleNode("/xml/nonce_str").InnerText;
                // The received signature is kept here for comparison only; "sign" is not among the
                // keys that VerifySign puts into the string it hashes.
                if (document.SelectSingleNode("/xml/sign") != null) this.sign = document.SelectSingleNode("/xml/sign").InnerText;
                if (document.SelectSingleNode("/xml/transaction_id") != null) this.transaction_id = document.SelectSingleNode("/xml/transaction_id").InnerText;
                if (document.SelectSingleNode("/xml/out_trade_no") != null) this.out_trade_no = document.SelectSingleNode("/xml/out_trade_no").InnerText;
                if (document.SelectSingleNode("/xml/out_refund_no") != null) this.out_refund_no = document.SelectSingleNode("/xml/out_refund_no").InnerText;
                if (document.SelectSingleNode("/xml/refund_id") != null) this.refund_id = document.SelectSingleNode("/xml/refund_id").InnerText;
                if (document.SelectSingleNode("/xml/refund_channel") != null) this.refund_channel = document.SelectSingleNode("/xml/refund_channel").InnerText;
                // Amounts stay as the raw element text and are never parsed, so a non-numeric
                // value is stored and signed exactly as received.
                if (document.SelectSingleNode("/xml/refund_fee") != null) this.refund_fee = document.SelectSingleNode("/xml/refund_fee").InnerText;
                if (document.SelectSingleNode("/xml/total_fee") != null) this.total_fee = document.SelectSingleNode("/xml/total_fee").InnerText;
                if (document.SelectSingleNode("/xml/fee_type") != null) this.fee_type = document.SelectSingleNode("/xml/fee_type").InnerText;
                if (document.SelectSingleNode("/xml/cash_fee") != null) this.cash_fee = document.SelectSingleNode("/xml/cash_fee").InnerText;
                if (document.SelectSingleNode("/xml/cash_refund_fee") != null) this.cash_refund_fee = document.SelectSingleNode("/xml/cash_refund_fee").InnerText;
                if (document.SelectSingleNode("/xml/coupon_refund_fee") != null) this.coupon_refund_fee = document.SelectSingleNode("/xml/coupon_refund_fee").InnerText;
                if (document.SelectSingleNode("/xml/coupon_refund_count") != null) this.coupon_refund_count = document.SelectSingleNode("/xml/coupon_refund_count").InnerText;
                if (document.SelectSingleNode("/xml/coupon_refund_id") != null) this.coupon_refund_id = document.SelectSingleNode("/xml/coupon_refund_id").InnerText;
            }
        }
        /// <summary>
        /// _key is filled from the constructor argument; the other backing fields are filled only
        /// from the XML or through the public setters.
        /// </summary>
        private string _key;
        private string _returnCode;
        private string _returnMsg;
        private string _result;
        private string _err;
        private string _errDes;
        private string _appid;
        private string _mch;
        private string _device;
        private string _nonce;
        private string _sign;
        private string _trade;
        private string _outTrade;
        private string _outRefund;
        private string _refund;
        private string _refundChannel;
        private string _refundFee;
        private string _totalFee;
        private string _feeType;
        private string _cashFee;
        private string _cashRefundFee;
        private string _counponRefundFee;
        private string _refundCount;
        private string _refundCountId;
        /// <summary>
        /// The setter is public, so changing key after construction changes what VerifySign
        /// computes.
        /// </summary>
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
        /// 微信分配的公众账号ID（商户中心）
        /// </summary>
        public string appid
        {
            get { return _appid; }
            set { _appid = value; }
        }
        /// <summary>
        /// 微信支付分配的商户号
        /// </summary>
        public string mch_id
        {
            get { return _mch; }
            set { _mch = value; }
        }
        /// <summary>
        /// 微信支付分配的终端设备号
        /// </summary>
        public string device_info
        {
            get { return _device; }
            set { _device = value; }
        }
        /// <summary>
        /// 随机字符串，不长于32位
        /// </summary>
        public string nonce_str
        {
            get { return _nonce; }
            set { _nonce = value; }
        }
        /// <summary>
        /// 签名
        /// </summary>
        public string sign
        {
            get { return _sign; }
            // VerifySign compares its upper-cased digest with this value by exact string equality,
            // so a lower-case sign in the reply never matches.
            set { _sign = value; }
        }
        /// <summary>
        /// 微信交易号
        /// </summary>
        public string transaction_id
        {
            get { return _trade; }
            set { _trade = value; }
        }
        /// <summary>
        /// 商户交易号
        /// </summary>
        public string out_trade_no
        {
            get { return _outTrade; }
            set { _outTrade = value; }
        }
        /// <summary>
        /// 商户退款交易号
        /// </summary>
        public string out_refund_no
        {
            get { return _outRefund; }
            set { _outRefund = value; }
        }
        /// <summary>
        /// 微信退款单号
        /// </summary>
        public string refund_id
        {
            get { return _refund; }
            set { _refund = value; }
        }
        /// <summary>
        /// 退款渠道
        /// </summary>
        public string refund_channel
        {
            get { return _refundChannel; }
            set { _refundChannel = value; }
        }
        /// <summary>
        /// 退款费用
        /// </summary>
        public string refund_fee
        {
            get { return _refundFee; }
            set { _refundFee = value; }
        }
        /// <summary>
        /// 总支付费用
        /// </summary>
        public string total_fee
        {
            get { return _totalFee; }
            set { _totalFee = value; }
        }
        /// <summary>
        /// 货币类型
        /// </summary>
        public string fee_type
        {
            get { return _feeType; }
            set { _feeType = value; }
        }
        /// <summary>
        /// 现金支付金额
        /// </summary>
        public string cash_fee
        {
            get { return _cashFee; }
            set { _cashFee = value; }
        }
        /// <summary>
        /// 现金退款金额
        /// </summary>
        public string cash_refund_fee
        {
            get { return _cashRefundFee; }
            set { _cashRefundFee = value; }
        }
        /// <summary>
        /// 代金券退款总金额
        /// </summary>
        public string coupon_refund_fee
        {
            get { return _counponRefundFee; }
            set { _counponRefundFee = value; }
        }
        /// <summary>
        /// 退款代金券使用数量
        /// </summary>
        public string coupon_refund_count
        {
            get { return _refundCount; }
            set { _refundCount = value; }
        }
        /// <summary>
        /// 代金券退款ID
        /// </summary>
        public string coupon_refund_id
        {
            get { return _refundCountId; }
            set { _refundCountId = value; }
        }
        /// <summary>
        /// 验证签名
        /// </summary>
        /// <returns></returns>
        public bool VerifySign()
        {
            // Returns false as soon as return_code is not SUCCESS (in any letter case); in that
            // case the constructor read no sign.
            if (this.return_code.ToUpper() == "SUCCESS"
                && this.return_code.ToUpper() == "SUCCESS")
            {
                // The 22 field names go into a Hashtable and are sorted with the default comparer,
                // so name/value pairs are joined in key order. The key is appended last as
                // "key=…", outside the sort.
                var strContent = new System.Text.StringBuilder();
                //转换为哈希表
                var outParams = new Hashtable
                {
                    { "return_code",  return_code },
                    { "return_msg",  return_msg },
                    { "result_code",  result_code },
                    { "err_code",  err_code },
                    { "err_code_des",  err_code_des },
                    { "appid",  appid },
                    { "mch_id",  mch_id },
                    { "device_info",  device_info },
                    { "nonce_str",  nonce_str },
                    { "transaction_id",  transaction_id  },
                    { "out_trade_no",  out_trade_no  },
                    { "out_refund_no",  out_refund_no  },
                    { "refund_id",  refund_id  },
                    { "refund_channel",  refund_channel  },
                    { "refund_fee",  refund_fee  },
                    { "total_fee",  total_fee  },
                    { "fee_type",  fee_type  },
                    { "cash_fee",  cash_fee  },
                    { "cash_refund_fee",  cash_refund_fee  },
                    { "coupon_refund_fee",  coupon_refund_fee  },
                    { "coupon_refund_count",  coupon_refund_count  },
                    { "coupon_refund_id",  coupon_refund_id }
                };
                //生成数组
                var akeys = new ArrayList(outParams.Keys);
                //对数据进行排序
                akeys.Sort();
                //拼接
                foreach (string k in akeys)
                {
                    // Null and empty values are left out. Example: return_code=SUCCESS,
                    // return_msg=OK, result_code=SUCCESS, appid=A and key K give
                    // "appid=A&result_code=SUCCESS&return_code=SUCCESS&return_msg=OK&key=K". The
                    // digest of that string is upper-cased and must equal sign.
                    if (outParams[k] != null
                        && outParams[k].ToString() != string.Empty)
                        strContent.AppendFormat("{0}={1}&", k, outParams[k]);
                }
                //拼接key值
                strContent.AppendFormat("key={0}", this.key);
                //签名
                return HashPassword.MD5(strContent.ToString()).ToUpper() == this.sign;
            }
            else return false;
        }
    }
}
