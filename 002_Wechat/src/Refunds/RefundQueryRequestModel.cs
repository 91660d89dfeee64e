/*
 * Builds a refund query request: it holds the query's identifiers, serializes them to XML and
 * signs them. ToXml writes the 10 fields, each in a CDATA element, and then a sign element
 * produced by Sign. Sign joins the non-empty fields in sorted name order as name=value pairs,
 * appends the merchant key and upper-cases the HashPassword.MD5 result. All values, and key, must
 * be set before ToXml is called.
 */
namespace Wechat.Refunds
{
    public class RefundQueryRequestModel
    {
        private string _key;
        private string _app;
        private string _mch;
        private string _subApp;
        private string _subMch;
        private string _device;
        private string _nonce;
        private string _sign;
        private string _trade;
        private string _outTrade;
        private string _outRefund;
        private string _refund;
        /// <summary>
        /// Only Sign reads the merchant key; ToXml does not write it.
        /// </summary>
        public string key
        {
            get { return _key; }
            set { _key = value; }
        }
        public string appid
        {
            get { return _app; }
            set { _app = value; }
        }

        public string mch_id
        {
            get { return _mch; }
            set { _mch = value; }
        }

        public string sub_appid
        {
            get { return _subApp; }
            set { _subApp = value; }
        }

        public string sub_mch_id
        {
            get { return _subMch; }
            set { _subMch = value; }
        }

        public string device_info
        {
            get { return _device; }
            set { _device = value; }
        }

        public string nonce_str
        {
            get { return _nonce; }
            set { _nonce = value; }
        }

        /// <summary>
        /// Private, and ToXml calls Sign() directly to produce the sign element instead of reading
        /// this property.
        /// </summary>
        private string sign
        {
            get { return _sign; }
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
        /// 转换为xml请求
        /// </summary>
        /// <returns></returns>
        public virtual string ToXml()
        {
            // Null fields are written as empty CDATA elements; Sign skips those same fields, so
            // the signature covers only the fields that have values.
            var strXml = new System.Text.StringBuilder();
            strXml.Append("<xml>");
            strXml.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "appid", appid);
            strXml.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "mch_id", mch_id);
            strXml.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "sub_appid", sub_appid);
            strXml.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "sub_mch_id", sub_mch_id);
            strXml.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "device_info", device_info);
            strXml.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "nonce_str", nonce_str);
            strXml.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "transaction_id", transaction_id);
            strXml.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "out_trade_no", out_trade_no);
            strXml.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "out_refund_no", out_refund_no);
            strXml.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "refund_id", refund_id);
            // Sign runs here, after the ten fields are written, and uses the property values as
            // they are at this call.
            strXml.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "sign", this.Sign());
            strXml.Append("</xml>");
            return strXml.ToString();
        }

        /// <summary>
        /// 签名
        /// </summary>
        /// <returns></returns>
        public string Sign()
        {
            // The sub_appid and sub_mch_id fields are part of the signature only when they are
            // non-empty.
            var strContent = new System.Text.StringBuilder();
            //转换为哈希表
            var outParams = new System.Collections.Hashtable
            {
                { "appid", appid },
                { "mch_id", mch_id },
                { "sub_appid", sub_appid },
                { "sub_mch_id", sub_mch_id },
                { "device_info", device_info },
                { "nonce_str", nonce_str },
                { "transaction_id", transaction_id },
                { "out_trade_no", out_trade_no },
                { "out_refund_no", out_refund_no },
                { "refund_id", refund_id }
            };
            //生成数组
            var akeys = new System.Collections.ArrayList(outParams.Keys);
            //对数据进行排序
            akeys.Sort();
            //拼接
            foreach (string k in akeys)
            {
                // Example: appid=A, mch_id=M, nonce_str=N, out_trade_no=O and key K give
                // "appid=A&mch_id=M&nonce_str=N&out_trade_no=O&key=K", which is hashed and
                // upper-cased.
                if (outParams[k] != null
                    && outParams[k].ToString() != string.Empty)
                    strContent.AppendFormat("{0}={1}&", k, outParams[k]);
            }
            //拼接key值
            strContent.AppendFormat("key={0}", this.key);
            //签名
            return HashPassword.MD5(strContent.ToString()).ToUpper();
        }
    }
}
