/*
 * Parses a refund-query reply XML into string properties and can then check the reply's signature.
 * The constructor always reads return_code and return_msg. Everything else is read only when
 * return_code is SUCCESS: single fields by name, per-refund fields with suffixes _0, _1, … into
 * arrays, and coupon fields with suffixes _n_m into lists of coupon_data. VerifySign rebuilds a
 * name-to-value table from those same properties, so it depends on the constructor having filled
 * them. The names read here must also match the key names signed there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Collections;
namespace Wechat.Refunds
{
    /// <summary>
    /// Each property holds the raw element text. Amounts and counts stay strings and are never
    /// parsed as numbers, so an absent element leaves null rather than zero.
    /// </summary>
    public class RefundQueryReceives
    {
        /// <summary>
        /// Not read from the XML; it is stored so VerifySign can append it as the final key=...
        /// segment of the string it hashes.
        /// </summary>
        private string _key;
        //密钥
        public string key
        {
            get { return _key; }
            set { _key = value; }
        }
        private string _return_code;
        //SUCCESS/FAIL
        public string return_code
        {
            get { return _return_code; }
            set { _return_code = value; }
        }

        private string _return_msg;
        public string return_msg
        {
            get { return _return_msg; }
            set { _return_msg = value; }
        }

        /// <summary>
        /// Top-level reply values; each stays null unless the constructor finds the element with
        /// the matching name.
        /// </summary>
        private string _result_code;
        private string _err_code;
        private string _err_code_des;
        private string _appid;
        private string _mch_id;
        private string _sub_appid;
        private string _sub_mch_id;
        private string _device_info;
        private string _nonce_str;
        private string _sign;
        private string _transaction_id;
        private string _out_trade_no;
        private string _total_fee;
        private string _fee_type;
        private string _cash_fee;
        private string _cash_fee_type;
        private string _refund_fee;
        private string _coupon_refund_fee;
        private string _refund_count;

        /// <summary>
        /// Per-refund values. Element i of each array comes from the XML element ending in _i,
        /// because the scan stops at the first missing index and never skips ahead.
        /// </summary>
        private string[] _out_refund_no_;
        private string[] _refund_id_;
        private string[] _refund_channel_;
        private string[] _refund_fee_;
        private string[] _fee_type_;
        private string[] _coupon_refund_fee_;
        private string[] _coupon_refund_count_;
        /// <summary>
        /// Two-index coupon values. Each coupon_data keeps both suffix numbers so VerifySign can
        /// rebuild the exact element name.
        /// </summary>
        private List<coupon_data> _coupon_refund_batch_id__;
        private List<coupon_data> _coupon_refund_id__;
        private List<coupon_data> _coupon_refund_fee__;
        private string[] _refund_status_;

        /// <summary>
        /// Loads the reply with XmlDocument, so malformed XML makes LoadXml throw. The key argument
        /// is stored as given and is not checked here.
        /// </summary>
        public RefundQueryReceives(string xml, string key)
        {
            this.key = key;
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xml);
            // Both return_code and return_msg must be present. If either is missing,
            // SelectSingleNode gives null and reading InnerText throws a NullReferenceException.
            return_code = xmlDoc.SelectSingleNode("/xml/return_code").InnerText;
            return_msg = xmlDoc.SelectSingleNode("/xml/return_msg").InnerText;

            // The test ignores case, so success also passes. When it fails, every other property
            // stays null, including the arrays and coupon lists.
            if (return_code.ToUpper() == "SUCCESS")
            {
                // Each optional element is assigned only if present. A missing one leaves its
                // property null, and VerifySign later leaves null values out of the signed string.
                if (xmlDoc.SelectSingleNode("/xml/result_code") != null) result_code = xmlDoc.SelectSingleNode("/xml/result_code").InnerText;
                if (xmlDoc.SelectSingleNode("/xml/err_code") != null) err_code = xmlDoc.SelectSingleNode("/xml/err_code").InnerText;
                if (xmlDoc.SelectSingleNode("/xml/err_code_des") != null) err_code_des = xmlDoc.SelectSingleNode("/xml/err_code_des").InnerText;
                if (xmlDoc.SelectSingleNode("/xml/appid") != null) appid = xmlDoc.SelectSingleNode("/xml/appid").InnerText;
                if (xmlDoc.SelectSingleNode("/xml/mch_id") != null) mch_id = xmlDoc.SelectSingleNode("/xml/mch_id").InnerText;
                if (xmlDoc.SelectSingleNode("/xml/sub_appid") != null) sub_appid = xmlDoc.SelectSingleNode("/xml/sub_appid").InnerText;
                if (xmlDoc.SelectSingleNode("/xml/sub_mch_id") != null) sub_mch_id = xmlDoc.SelectSingleNode("/xml/sub_mch_id").InnerText;
                if (xmlDoc.SelectSingleNode("/xml/device_info") != null) device_info = xmlDoc.SelectSingleNode("/xml/device_info").InnerText;
                if (xmlDoc.SelectSingleNode("/xml/nonce_str") != null) nonce_str = xmlDoc.SelectSingleNode("/xml/nonce_str").InnerText;
                if (xmlDoc.SelectSingleNode("/xml/sign") != null) sign = xmlDoc.SelectSingleNode("/xml/sign").InnerText;
                if (xmlDoc.SelectSingleNode("/xml/transaction_id") != null) transaction_id = xmlDoc.SelectSingleNode("/xml/transaction_id").InnerText;
                if (xmlDoc.SelectSingleNode("/xml/out_trade_no") != null) out_trade_no = xmlDoc.SelectSingleNode("/xml/out_trade_no").InnerText;
                if (xmlDoc.SelectSingleNode("/xml/total_fee") != null) total_fee = xmlDoc.SelectSingleNode("/xml/total_fee").InnerText;
                if (xmlDoc.SelectSingleNode("/xml/fee_type") != null) fee_type = xmlDoc.SelectSingleNode("/xml/fee_type").InnerText;
                if (xmlDoc.SelectSingleNode("/xml/cash_fee") != null) cash_fee = xmlDoc.SelectSingleNode("/xml/cash_fee").InnerText;
                if (xmlDoc.SelectSingleNode("/xml/cash_fee_type") != null) cash_fee_type = xmlDoc.SelectSingleNode("/xml/cash_fee_type").InnerText;
                if (xmlDoc.SelectSingleNode("/xml/refund_fee") != null) refund_fee = xmlDoc.SelectSingleNode("/xml/refund_fee").InnerText;
                if (xmlDoc.SelectSingleNode("/xml/coupon_refund_fee") != null) coupon_refund_fee = xmlDoc.SelectSingleNode("/xml/coupon_refund_fee").InnerText;
                if (xmlDoc.SelectSingleNode("/xml/refund_count") != null) refund_count = xmlDoc.SelectSingleNode("/xml/refund_count").InnerText;
                // Scans out_refund_no_0, _1, … and stops at the first index with no element.
                // Example: _0 and _1 present and _2 missing gives a two-item array, and an _3
                // after that gap is ignored. If _0 is missing, the array is empty, not null.
                int loopIndex = 0;
                List<string> list = new List<string>();
                while (true)
                {
                    if (xmlDoc.SelectSingleNode("/xml/out_refund_no_" + loopIndex) != null) list.Add(xmlDoc.SelectSingleNode("/xml/out_refund_no_" + loopIndex).InnerText);
                    else break;
                    loopIndex++;
                }
                out_refund_no_ = list.ToArray();
                // One list is reused for every array. ToArray copies its contents, so clearing the
                // list here does not empty the array just assigned.
                loopIndex = 0; list.Clear();
                while (true)
                {
                    if (xmlDoc.SelectSingleNode("/xml/refund_id_" + loopIndex) != null) list.Add(xmlDoc.SelectSingleNode("/xml/refund_id_" + loopIndex).InnerText);
                    else break;
                    loopIndex++;
                }
                refund_id_ = list.ToArray();
                loopIndex = 0; list.Clear();
                while (true)
                {
                    if (xmlDoc.SelectSingleNode("/xml/refund_channel_" + loopIndex) != null) list.Add(xmlDoc.SelectSingleNode("/xml/refund_channel_" + loopIndex).InnerText);
                    else break;
                    loopIndex++;
                }
                refund_channel_ = list.ToArray();
                loopIndex = 0; list.Clear();
                while (true)
                {
                    if (xmlDoc.SelectSingleNode("/xml/refund_fee_" + loopIndex) != null) list.Add(xmlDoc.SelectSingleNode("/xml/refund_fee_" + loopIndex).InnerText);
                    else break;
                    loopIndex++;
                }
                refund_fee_ = list.ToArray();
                loopIndex = 0; list.Clear();
                while (true)
                {
                    if (xmlDoc.SelectSingleNode("/xml/fee_type_" + loopIndex) != null) list.Add(xmlDoc.SelectSingleNode("/xml/fee_type_" + loopIndex).InnerText);
                    else break;
                    loopIndex++;
                }
                fee_type_ = list.ToArray();
                loopIndex = 0; list.Clear();
                // Matches only coupon_refund_fee_ followed by one index. The two-index
                // coupon_refund_fee_n_m elements have different names and are read separately
                // below.
                while (true)
                {
                    if (xmlDoc.SelectSingleNode("/xml/coupon_refund_fee_" + loopIndex) != null) list.Add(xmlDoc.SelectSingleNode("/xml/coupon_refund_fee_" + loopIndex).InnerText);
                    else break;
                    loopIndex++;
                }
                coupon_refund_fee_ = list.ToArray();
                loopIndex = 0; list.Clear();
                while (true)
                {
                    if (xmlDoc.SelectSingleNode("/xml/coupon_refund_count_" + loopIndex) != null) list.Add(xmlDoc.SelectSingleNode("/xml/coupon_refund_count_" + loopIndex).InnerText);
                    else break;
                    loopIndex++;
                }
                coupon_refund_count_ = list.ToArray();
                loopIndex = 0; list.Clear();
                // Each single-index array is scanned on its own, so the arrays can differ in
                // length if the reply holds more elements of one kind than another.
                while (true)
                {
                    if (xmlDoc.SelectSingleNode("/xml/refund_status_" + loopIndex) != null) list.Add(xmlDoc.SelectSingleNode("/xml/refund_status_" + loopIndex).InnerText);
                    else break;
                    loopIndex++;
                }
                refund_status_ = list.ToArray();
                // Reads coupon_refund_batch_id_n_m on two levels. The outer loop walks n
                // (loopIndex), and the inner loop walks m (intoIndex) from 0 until an element is
                // missing.
                coupon_refund_batch_id__ = new List<coupon_data>();
                bool isBreak = false;
                bool flag = false;
                int intoIndex = 0;
                loopIndex = 0;
                while (true)
                {
                    // flag starts true for each n and turns false as soon as one element is found
                    // for that n. If the inner loop ends with flag still true, _n_0 was missing,
                    // and the scan stops after this pass.
                    flag = true;
                    intoIndex = 0;
                    while (true)
                    {
                        if (xmlDoc.SelectSingleNode(string.Format("/xml/coupon_refund_batch_id_{0}_{1}", loopIndex, intoIndex)) != null)
                        {
                            flag = false;
                            // coupon_data takes the outer index first, so n receives loopIndex and
                            // m receives intoIndex.
                            coupon_refund_batch_id__.Add(new coupon_data(loopIndex, intoIndex, xmlDoc.SelectSingleNode(string.Format("/xml/coupon_refund_batch_id_{0}_{1}", loopIndex, intoIndex)).InnerText));
                        }
                        else
                        {
                            if (flag) isBreak = true;
                            break;
                        }
                        intoIndex++;
                    }
                    loopIndex++;
                    // Example: elements _0_0, _0_1 and _1_0 give n=0 with m=0 and 1, then n=1 with
                    // m=0; n=2 finds nothing and ends the scan with three entries stored. Any n
                    // without an _n_0 element ends the scan, even if elements for larger n exist.
                    if (isBreak) break;
                }
                // Same two-level scan as above, for coupon_refund_id_n_m, with its own freshly
                // reset counters and flags.
                coupon_refund_id__ = new List<coupon_data>();
                isBreak = false;
                flag = false;
                intoIndex = 0;
                loopIndex = 0;
                while (true)
                {
                    flag = true;
                    intoIndex = 0;
                    while (true)
                    {
                        if (xmlDoc.SelectSingleNode(string.Format("/xml/coupon_refund_id_{0}_{1}", loopIndex, intoIndex)) != null)
                        {
                            flag = false;
                            coupon_refund_id__.Add(new coupon_data(loopIndex, intoIndex, xmlDoc.SelectSingleNode(string.Format("/xml/coupon_refund_id_{0}_{1}", loopIndex, intoIndex)).InnerText));
                        }
                        else
                        {
                            if (flag) isBreak = true;
                            break;
                        }
                        intoIndex++;
                    }
                    loopIndex++;
                    if (isBreak) break;
                }
                // Same two-level scan, for coupon_refund_fee_n_m. These names differ from the
                // single-index coupon_refund_fee_i values already read into coupon_refund_fee_.
                coupon_refund_fee__ = new List<coupon_data>();
                isBreak = false;
                flag = false;
                intoIndex = 0;
                loopIndex = 0;
                while (true)
                {
                    flag = true;
                    intoIndex = 0;
                    while (true)
                    {
                        if (xmlDoc.SelectSingleNode(string.Format("/xml/coupon_refund_fee_{0}_{1}", loopIndex, intoIndex)) != null)
                        {
                            flag = false;
                            coupon_refund_fee__.Add(new coupon_data(loopIndex, intoIndex, xmlDoc.SelectSingleNode(string.Format("/xml/coupon_refund_fee_{0}_{1}", loopIndex, intoIndex)).InnerText));
                        }
                        else
                        {
                            if (flag) isBreak = true;
                            break;
                        }
                        intoIndex++;
                    }
                    loopIndex++;
                    if (isBreak) break;
                }
            }
        }


        //SUCCESS/FAIL,业务结果,自己做业务判断.
        public string result_code
        {
            get { return _result_code; }
            set { _result_code = value; }
        }
        public string err_code
        {
            get { return _err_code; }
            set { _err_code = value; }
        }
        public string err_code_des
        {
            get { return _err_code_des; }
            set { _err_code_des = value; }
        }
        //公众账号ID
        public string appid
        {
            get { return _appid; }
            set { _appid = value; }
        }
        public string mch_id
        {
            get { return _mch_id; }
            set { _mch_id = value; }
        }
        //微信分配的子商户公众账号ID
        public string sub_appid
        {
            get { return _sub_appid; }
            set { _sub_appid = value; }
        }
        public string sub_mch_id
        {
            get { return _sub_mch_id; }
            set { _sub_mch_id = value; }
        }
        public string device_info
        {
            get { return _device_info; }
            set { _device_info = value; }
        }
        //随机字符串
        public string nonce_str
        {
            get { return _nonce_str; }
            set { _nonce_str = value; }
        }
        //签名
        public string sign
        {
            get { return _sign; }
            set { _sign = value; }
        }
        //微信订单号
        public string transaction_id
        {
            get { return _transaction_id; }
            set { _transaction_id = value; }
        }
        //商品订单号.
        public string out_trade_no
        {
            get { return _out_trade_no; }
            set { _out_trade_no = value; }
        }
        public string total_fee
        {
            get { return _total_fee; }
            set { _total_fee = value; }
        }
        public string fee_type
        {
            get { return _fee_type; }
            set { _fee_type = value; }
        }
        public string cash_fee
        {
            get { return _cash_fee; }
            set { _cash_fee = value; }
        }
        public string cash_fee_type
        {
            get { return _cash_fee_type; }
            set { _cash_fee_type = value; }
        }
        //退款总金额,单位为分,可以做部分退款
        public string refund_fee
        {
            get { return _refund_fee; }
            set { _refund_fee = value; }
        }
        public string coupon_refund_fee
        {
            get { return _coupon_refund_fee; }
            set { _coupon_refund_fee = value; }
        }
        //退款笔数
        public string refund_count
        {
            get { return _refund_count; }
            set { _refund_count = value; }
        }

        public string[] out_refund_no_
        {
            get { return _out_refund_no_; }
            set { _out_refund_no_ = value; }
        }
        //微信退款订单号
        public string[] refund_id_
        {
            get { return _refund_id_; }
            set { _refund_id_ = value; }
        }
        public string[] refund_channel_
        {
            get { return _refund_channel_; }
            set { _refund_channel_ = value; }
        }
        public string[] refund_fee_
        {
            get { return _refund_fee_; }
            set { _refund_fee_ = value; }
        }
        public string[] fee_type_
        {
            get { return _fee_type_; }
            set { _fee_type_ = value; }
        }
        public string[] coupon_refund_fee_
        {
            get { return _coupon_refund_fee_; }
            set { _coupon_refund_fee_ = value; }
        }
        public string[] coupon_refund_count_
        {
            get { return _coupon_refund_count_; }
            set { _coupon_refund_count_ = value; }
        }

        public List<coupon_data> coupon_refund_batch_id__
        {
            get { return _coupon_refund_batch_id__; }
            set { _coupon_refund_batch_id__ = value; }
        }

        public List<coupon_data> coupon_refund_id__
        {
            get { return _coupon_refund_id__; }
            set { _coupon_refund_id__ = value; }
        }

        public List<coupon_data> coupon_refund_fee__
        {
            get { return _coupon_refund_fee__; }
            set { _coupon_refund_fee__ = value; }
        }

        //退款状态
        public string[] refund_status_
        {
            get { return _refund_status_; }
            set { _refund_status_ = value; }
        }

        /// <summary>
        /// Returns true only when return_code is SUCCESS and the recomputed digest equals sign. Any
        /// other return_code gives false without hashing. return_code must not be null here, or
        /// ToUpper throws.
        /// </summary>
        public bool VerifySign()
        {
            if (return_code.ToUpper() == "SUCCESS" && return_code.ToUpper() == "SUCCESS")
            {
                StringBuilder stringBuilder = new StringBuilder();

                // Every property is added, even when null. Null and empty values are dropped later
                // when the string is built, so the table can hold more keys than are signed. sign
                // itself is never added, so it is not part of its own input.
                Hashtable hashtable = new Hashtable();
                hashtable.Add("return_code", return_code);
                hashtable.Add("return_msg", return_msg);
                hashtable.Add("result_code", result_code);
                hashtable.Add("err_code", err_code);
                hashtable.Add("err_code_des", err_code_des);

                hashtable.Add("appid", appid);
                hashtable.Add("mch_id", mch_id);
                hashtable.Add("sub_appid", sub_appid);
                hashtable.Add("sub_mch_id", sub_mch_id);

                hashtable.Add("device_info", device_info);
                hashtable.Add("nonce_str", nonce_str);

                hashtable.Add("transaction_id", transaction_id);
                hashtable.Add("out_trade_no", out_trade_no);

                hashtable.Add("total_fee", total_fee);
                hashtable.Add("fee_type", fee_type);

                hashtable.Add("cash_fee", cash_fee);
                hashtable.Add("cash_fee_type", cash_fee_type);

                hashtable.Add("refund_fee", refund_fee);
                hashtable.Add("coupon_refund_fee", coupon_refund_fee);

                hashtable.Add("refund_count", refund_count);


                // These null checks cover arrays that the constructor left unset. Each index is
                // added once, so Hashtable.Add never sees a repeated key.
                if (out_refund_no_ != null)
                {
                    for (int i = 0; i < out_refund_no_.Length; i++)
                        hashtable.Add("out_refund_no_" + i, out_refund_no_[i]);
                }
                if (refund_id_ != null)
                {
                    for (int i = 0; i < refund_id_.Length; i++)
                        hashtable.Add("refund_id_" + i, refund_id_[i]);
                }
                if (refund_channel_ != null)
                {
                    for (int i = 0; i < refund_channel_.Length; i++)
                        hashtable.Add("refund_channel_" + i, refund_channel_[i]);
                }
                if (refund_fee_ != null)
                {
                    for (int i = 0; i < refund_fee_.Length; i++)
                        hashtable.Add("refund_fee_" + i, refund_fee_[i]);
                }
                if (fee_type_ != null)
                {
                    for (int i = 0; i < fee_type_.Length; i++)
                        hashtable.Add("fee_type_" + i, fee_type_[i]);
                }
                if (coupon_refund_fee_ != null)
                {
                    for (int i = 0; i < coupon_refund_fee_.Length; i++)
                        hashtable.Add("coupon_refund_fee_" + i, coupon_refund_fee_[i]);
                }

                if (coupon_refund_count_ != null)
                {
                    for (int i = 0; i < coupon_refund_count_.Length; i++)
                        hashtable.Add("coupon_refund_count_" + i, coupon_refund_count_[i]);
                }

                if (refund_status_ != null)
                {
                    for (int i = 0; i < refund_status_.Length; i++)
                        hashtable.Add("refund_status_" + i, refund_status_[i]);
                }

                // Walks every n from 0 to the largest n and every m from 0 to the largest m found
                // in any entry, adding only the pairs that exist. Count > 0 is tested first
                // because Max throws on an empty sequence. Example: entries (0,0), (0,1) and (1,0)
                // give a 2 by 2 grid in which (1,1) is skipped. The order of adding does not
                // matter, because the keys are sorted below.
                for (int n = 0; coupon_refund_batch_id__.Count > 0 && n <= coupon_refund_batch_id__.Max(a => a.n); n++)
                {
                    for (int m = 0; m <= coupon_refund_batch_id__.Max(a => a.m); m++)
                    {
                        var v = coupon_refund_batch_id__.Where(a => a.n == n && a.m == m).FirstOrDefault();
                        if (v != null)
                            hashtable.Add(string.Format("coupon_refund_batch_id_{0}_{1}", v.n, v.m), v.Value);
                    }
                }
                // Same grid walk, for coupon_refund_id_n_m entries.
                for (int n = 0; coupon_refund_id__.Count > 0 && n <= coupon_refund_id__.Max(a => a.n); n++)
                {
                    for (int m = 0; m <= coupon_refund_id__.Max(a => a.m); m++)
                    {
                        var v = coupon_refund_id__.Where(a => a.n == n && a.m == m).FirstOrDefault();
                        if (v != null)
                            hashtable.Add(string.Format("coupon_refund_id_{0}_{1}", v.n, v.m), v.Value);

                    }
                }
                // Same grid walk, for coupon_refund_fee_n_m entries.
                for (int n = 0; coupon_refund_fee__.Count > 0 && n <= coupon_refund_fee__.Max(a => a.n); n++)
                {
                    for (int m = 0; m <= coupon_refund_fee__.Max(a => a.m); m++)
                    {
                        var v = coupon_refund_fee__.Where(a => a.n == n && a.m == m).FirstOrDefault();
                        if (v != null)
                            hashtable.Add(string.Format("coupon_refund_fee_{0}_{1}", v.n, v.m), v.Value);
                    }
                }



                // Keys are sorted by ordinal comparison, so order follows character codes. For
                // example, coupon_refund_fee_0 comes before coupon_refund_fee_0_0, and
                // refund_fee_10 comes before refund_fee_2.
                ArrayList akeys = new ArrayList(hashtable.Keys);
                akeys.Sort(StringComparer.Ordinal);
                foreach (string skey in akeys)
                {
                    // Null or empty values are skipped. Each kept pair ends with &, and the key
                    // segment added next closes the string, as in appid=A&mch_id=M&key=K.
                    if ((hashtable[skey] != null && hashtable[skey].ToString() != string.Empty))
                        stringBuilder.AppendFormat("{0}={1}&", skey, hashtable[skey]);
                }
                stringBuilder.AppendFormat("key={0}", key);
                // The computed digest is upper-cased, but sign is compared exactly as received
                // from the reply, so the comparison is case-sensitive on that side.
                return (HashPassword.MD5(stringBuilder.ToString()).ToUpper() == sign);
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Holds one value from a two-index coupon element. n and m are the first and second numbers of
    /// its _n_m name suffix, as filled by RefundQueryReceives.
    /// </summary>
    public class coupon_data
    {
        int _m;
        public int m
        {
            get { return _m; }
            set { _m = value; }
        }

        int _n;
        public int n
        {
            get { return _n; }
            set { _n = value; }
        }

        string _value;
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// Arguments come in n-then-m order, matching the suffix order. The properties are assigned
        /// in the other order, which has no effect.
        /// </summary>
        public coupon_data(int n, int m, string value)
        {
            this.m = m;
            this.n = n;
            this.Value = value;
        }
    }
}
