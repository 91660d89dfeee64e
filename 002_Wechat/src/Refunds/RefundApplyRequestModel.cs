/*
 * Holds the fields of a refund request, turns them into the request XML, and computes the request
 * signature. ToXml writes every field as a CDATA element and calls Sign at that moment. Sign sorts
 * the non-empty fields by name, joins them as name=value pairs, appends the merchant key and
 * upper-cases the HashPassword.MD5 result. All fields and the key must therefore be set before
 * ToXml is called. The key goes into the signature but never into the XML.
 */
namespace Wechat.Refunds
{
    public class RefundApplyRequestModel
    {
        private string _key;
        private string _appid;
        private string _mch;
        private string _device;
        private string _nonce;
        private string _transaction;
        private string _outTrade;
        private string _outRefund;
        private string _total;
        private string _refund;
        private string _refundType;
        private string _user;
        /// <summary>
        /// The only default set is the currency; every other field starts null.
        /// </summary>
        public RefundApplyRequestModel()
        {
            // Callers may overwrite this, and setting it to null or "" removes refund_fee_type
            // from the signature while ToXml still writes an empty element.
            this.refund_fee_type = "CNY";
        }
        /// <summary>
        /// Key值
        /// </summary>
        public string key
        {
            // Used only by Sign as the trailing "key=" part; ToXml never emits it.
            get { return _key; }
            set { _key = value; }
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
        ///微信交易号
        /// </summary>
        public string transaction_id
        {
            get { return _transaction; }
            set { _transaction = value; }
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
        /// 支付金额 元
        /// </summary>
        public string total_fee
        {
            get { return _total; }
            set { _total = value; }
        }
        /// <summary>
        /// 退款金额 元
        /// </summary>
        public string refund_fee
        {
            get { return _refund; }
            set { _refund = value; }
        }
        /// <summary>
        /// 货币类型
        /// </summary>
        public string refund_fee_type
        {
            get { return _refundType; }
            set { _refundType = value; }
        }
        /// <summary>
        /// 操作人员
        /// </summary>
        public string op_user_id
        {
            get { return _user; }
            set { _user = value; }
        }

        /// <summary>
        /// 转换为xml请求
        /// </summary>
        /// <returns></returns>
        public virtual string ToXml()
        {
            var strXml = new System.Text.StringBuilder();
            strXml.Append("<xml>");
            // A null property is formatted as an empty string, giving for example
            // <appid><![CDATA[]]></appid>, while Sign leaves that same field out.
            strXml.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "appid", appid);
            strXml.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "mch_id", mch_id);
            strXml.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "device_info", device_info);
            strXml.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "nonce_str", nonce_str);
            strXml.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "transaction_id", transaction_id);
            strXml.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "out_trade_no", out_trade_no);
            strXml.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "out_refund_no", out_refund_no);
            strXml.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "total_fee", total_fee);
            strXml.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "refund_fee", refund_fee);
            strXml.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "refund_fee_type", refund_fee_type);
            strXml.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "op_user_id", op_user_id);
            // The signature is computed fresh on each call from the current property values, so a
            // change made after one ToXml call shows up in the next one.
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
            // The result depends only on the 11 listed fields and key. Calling it twice with
            // unchanged values gives the same string.
            var strContent = new System.Text.StringBuilder();
            //转换为哈希表
            var outParams = new System.Collections.Hashtable
            {
                { "appid", appid },
                { "mch_id", mch_id },
                { "device_info", device_info },
                { "nonce_str", nonce_str },
                { "transaction_id", transaction_id },
                { "out_trade_no", out_trade_no },
                { "out_refund_no", out_refund_no },
                { "total_fee", total_fee },
                { "refund_fee", refund_fee },
                { "refund_fee_type", refund_fee_type },
                { "op_user_id", op_user_id }
            };
            //生成数组
            var akeys = new System.Collections.ArrayList(outParams.Keys);
            //对数据进行排序
            akeys.Sort();
            //拼接
            foreach (string k in akeys)
            {
                // Example: appid=A, mch_id=M, nonce_str=N, refund_fee=1, all other fields null and
                // key K give "appid=A&mch_id=M&nonce_str=N&refund_fee=1&key=K". That string is
                // hashed and upper-cased; refund_fee_type is also included whenever it is left at
                // its default "CNY".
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
