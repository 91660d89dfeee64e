/*
 * Turns a payment notification XML string into a NotifyResult and checks its signature. The
 * constructor reads nodes under /xml by XPath. It always reads return_code, and reads the business
 * fields and numbered coupon series only when return_code is SUCCESS. Verify rebuilds a name=value
 * string from those fields, sorted by name, appends the key property, hashes it with
 * HashPassword.MD5 and compares the result with sign. The constructor never sets key, so the
 * caller must assign it between construction and Verify.
 */
using System;
using System.Text;
using System.Xml;
using Wechat.Model;

namespace Wechat
{
    /// <summary>
    /// Shared reply fields; key is the signing secret that Verify appends last and is never filled
    /// from the XML.
    /// </summary>
    public class PayResult
    {
        /// <summary>
        /// ReturnCode返回码
        /// </summary>
        public string return_code { get; set; }
        /// <summary>
        /// 返回信息
        /// </summary>
        public string return_msg { get; set; }
        /// <summary>
        /// Key
        /// </summary>
        public string key { get; set; }
    }
    public class NotifyResult : PayResult
    {

        /// <summary>
        /// 微信分配的公众账号ID
        /// </summary>
        public string appid { get; set; }
        public string mch_id { get; set; }
        public string device_info { get; set; }
        public string nonce_str { get; set; }
        public string sign { get; set; }
        public string result_code { get; set; }
        public string err_code { get; set; }
        public string err_code_des { get; set; }
        public string openid { get; set; }
        public string is_subscribe { get; set; }
        public string trade_type { get; set; }
        public string bank_type { get; set; }
        public string total_fee { get; set; }
        public string fee_type { get; set; }
        public string cash_fee { get; set; }
        public string cash_fee_type { get; set; }
        public string coupon_fee { get; set; }
        public string coupon_count { get; set; }
        /// <summary>
        /// These three arrays come from numbered sibling nodes such as coupon_id_0, coupon_id_1 and
        /// so on, and stay null when return_code is not SUCCESS.
        /// </summary>
        public string[] coupon_batch_id_ { get; set; }
        public string[] coupon_id_ { get; set; }
        public string[] coupon_fee_ { get; set; }
        public string transaction_id { get; set; }
        public string out_trade_no { get; set; }
        
        public string attach { get; set; }
        public string time_end { get; set; }
        /// <summary>
        /// 解析为XML对象
        /// </summary>
        /// <param name="xml">xml</param>
        public NotifyResult(String xml)
        {
            XmlDocument xDoc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external DTDs or entities referenced by the
            // incoming document.
            xDoc.XmlResolver = null;
            xDoc.LoadXml(xml);
            // return_code is required: SelectSingleNode returns null for a missing node, so
            // reading InnerText then throws a NullReferenceException.
            this.return_code = xDoc.SelectSingleNode("/xml/return_code").InnerText;
            // Optional nodes are guarded by XmlEX.IsExitNode and the property stays null when the
            // node is absent.
            if (XmlEX.IsExitNode(xDoc, "/xml/return_msg")) this.return_msg = xDoc.SelectSingleNode("/xml/return_msg").InnerText;

            // ToUpper makes the check case-insensitive, so "success" also passes. On any other
            // value every business field stays null.
            if (this.return_code.ToUpper() == "SUCCESS")
            {
                // Unguarded reads like this one mean the node must exist in a SUCCESS
                // notification, or the constructor throws.
                this.appid = xDoc.SelectSingleNode("/xml/appid").InnerText;
                if (XmlEX.IsExitNode(xDoc, "/xml/device_info")) this.device_info = xDoc.SelectSingleNode("/xml/device_info").InnerText;
                this.nonce_str = xDoc.SelectSingleNode("/xml/nonce_str").InnerText;
                this.mch_id = xDoc.SelectSingleNode("/xml/mch_id").InnerText;
                this.sign = xDoc.SelectSingleNode("/xml/sign").InnerText;
                this.result_code = xDoc.SelectSingleNode("/xml/result_code").InnerText;
                if (XmlEX.IsExitNode(xDoc, "/xml/err_code")) this.err_code = xDoc.SelectSingleNode("/xml/err_code").InnerText;
                if (XmlEX.IsExitNode(xDoc, "/xml/err_code_des")) this.err_code_des = xDoc.SelectSingleNode("/xml/err_code_des").InnerText;
                this.openid = xDoc.SelectSingleNode("/xml/openid").InnerText;
                this.is_subscribe = xDoc.SelectSingleNode("/xml/is_subscribe").InnerText;
                this.trade_type = xDoc.SelectSingleNode("/xml/trade_type").InnerText;
                this.bank_type = xDoc.SelectSingleNode("/xml/bank_type").InnerText;
                this.total_fee = xDoc.SelectSingleNode("/xml/total_fee").InnerText;
                if (XmlEX.IsExitNode(xDoc, "/xml/fee_type"))
                    this.fee_type = xDoc.SelectSingleNode("/xml/fee_type").InnerText;

                this.cash_fee = xDoc.SelectSingleNode("/xml/cash_fee").InnerText;
                if (XmlEX.IsExitNode(xDoc, "/xml/cash_fee_type"))
                    this.cash_fee_type = xDoc.SelectSingleNode("/xml/cash_fee_type").InnerText;

                if (XmlEX.IsExitNode(xDoc, "/xml/coupon_fee"))
                    this.coupon_fee = xDoc.SelectSingleNode("/xml/coupon_fee").InnerText;

                // coupon_count is kept only as text; the loops below do not use it and find the
                // coupons by probing indices instead.
                if (XmlEX.IsExitNode(xDoc, "/xml/coupon_count"))
                {
                    this.coupon_count = xDoc.SelectSingleNode("/xml/coupon_count").InnerText;

                }
                
                this.transaction_id = xDoc.SelectSingleNode("/xml/transaction_id").InnerText;
                this.out_trade_no = xDoc.SelectSingleNode("/xml/out_trade_no").InnerText;
                if (XmlEX.IsExitNode(xDoc, "/xml/attach")) this.attach = xDoc.SelectSingleNode("/xml/attach").InnerText;
                this.time_end = xDoc.SelectSingleNode("/xml/time_end").InnerText;
                System.Collections.Generic.List<string> coupon_batch_id_ = new System.Collections.Generic.List<string>();
                // Probes coupon_batch_id_0, _1, _2 and so on and stops at the first missing index.
                // For example, nodes _0 and _1 with _2 absent give an array of length 2, and a
                // later _3 is ignored.
                for (int i = 0; i <= int.MaxValue; i++)
                {
                    if (XmlEX.IsExitNode(xDoc, "/xml/coupon_batch_id_" + i.ToString()))
                    {
                        XmlNode xNode = xDoc.SelectSingleNode("/xml/coupon_batch_id_" + i.ToString());
                        coupon_batch_id_.Add(xNode.InnerText);
                    }
                    else
                    {
                        break;
                    }
                }
                // ToArray copies the items, so the list can be cleared and reused for the next
                // series without touching this array.
                this.coupon_batch_id_ = coupon_batch_id_.ToArray();
                coupon_batch_id_.Clear();
                for (int i = 0; i <= int.MaxValue; i++)
                {
                    if (XmlEX.IsExitNode(xDoc, "/xml/coupon_id_" + i.ToString()))
                    {
                        XmlNode xNode = xDoc.SelectSingleNode("/xml/coupon_id_" + i.ToString());
                        if (xNode == null)
                            break;
                        coupon_batch_id_.Add(xNode.InnerText);
                    }
                    else
                    {
                        break;
                    }
                }
                this.coupon_id_ = coupon_batch_id_.ToArray();
                coupon_batch_id_.Clear();
                for (int i = 0; i <= int.MaxValue; i++)
                {
                    if (XmlEX.IsExitNode(xDoc, "/xml/coupon_fee_" + i.ToString()))
                    {
                        XmlNode xNode = xDoc.SelectSingleNode("/xml/coupon_fee_" + i.ToString());
                        if (xNode == null)
                            break;
                        coupon_batch_id_.Add(xNode.InnerText);
                    }
                    else
                    {
                        break;
                    }
                }
                this.coupon_fee_ = coupon_batch_id_.ToArray();
                coupon_batch_id_.Clear();
            }
        }

        /// <summary>
        /// 验证通知sign是否正确
        /// </summary>
        /// <returns></returns>
        public bool Verify()
        {
            // Verification needs both codes to be SUCCESS. Any other notification returns false
            // without its sign being compared.
            if (this.return_code.ToUpper() == "SUCCESS" && this.result_code.ToUpper() == "SUCCESS")
            {
                StringBuilder signValue = new StringBuilder();
                // Hashtable.Add throws on a repeated key. The names here are all distinct, and the
                // numbered coupon keys differ by index.
                System.Collections.Hashtable ht = new System.Collections.Hashtable();
                ht.Add("appid", this.appid);
                ht.Add("mch_id", this.mch_id);
                ht.Add("device_info", this.device_info);
                ht.Add("nonce_str", this.nonce_str);
                ht.Add("result_code", this.result_code);
                ht.Add("err_code", this.err_code);
                ht.Add("err_code_des", this.err_code_des);
                ht.Add("openid", this.openid);
                ht.Add("is_subscribe", this.is_subscribe);
                ht.Add("trade_type", this.trade_type);
                ht.Add("bank_type", this.bank_type);
                ht.Add("total_fee", this.total_fee);
                ht.Add("fee_type", this.fee_type);
                ht.Add("cash_fee", this.cash_fee);
                ht.Add("cash_fee_type", this.cash_fee_type);
                ht.Add("coupon_fee", this.coupon_fee);
                ht.Add("coupon_count", this.coupon_count);
                ht.Add("transaction_id", this.transaction_id);
                ht.Add("out_trade_no", this.out_trade_no);
                ht.Add("attach", this.attach);
                ht.Add("time_end", this.time_end);
                // return_code and return_msg are part of the signed set too, alongside the
                // business fields.
                ht.Add("return_code", this.return_code);
                ht.Add("return_msg", this.return_msg);
                if (this.coupon_batch_id_ != null)
                { 
                    for (int i = 0; i < this.coupon_batch_id_.Length; i++)
                    {
                        ht.Add("coupon_batch_id_" + i, this.coupon_batch_id_[i]);    
                    }
                    
                }
                if (this.coupon_id_ != null)
                {
                    for (int i = 0; i < this.coupon_id_.Length; i++)
                    {
                        ht.Add("coupon_id_" + i, this.coupon_id_[i]);
                    }

                }

                if (this.coupon_fee_ != null)
                {
                    for (int i = 0; i < this.coupon_fee_.Length; i++)
                    {
                        ht.Add("coupon_fee_" + i, this.coupon_fee_[i]);
                    }
                }
                // The parameter names are sorted by the default comparer so the string is built in
                // name order; for example, appid comes before attach and bank_type.
                System.Collections.ArrayList akeys = new System.Collections.ArrayList(ht.Keys);
                akeys.Sort();


                foreach (string k in akeys)
                {
                    // Null and empty values are skipped, so absent optional fields add nothing. A
                    // result looks like appid=A&bank_type=B&...&key=K.
                    if (ht[k] != null)
                    {
                        if (ht[k].ToString() != string.Empty)
                            signValue.AppendFormat("{0}={1}&", k, ht[k]);
                    }
                }

                // The key goes last with no trailing ampersand; a null key is written as nothing.
                signValue.AppendFormat("key={0}", this.key);
                // The computed hash is uppercased, and sign is uppercased before the comparison,
                // so letter case in the received sign does not matter.
                string resSign = HashPassword.MD5(signValue.ToString()).ToUpper();

                if (resSign.ToUpper() == this.sign.ToUpper())
                    return true;
            }
            // Reached both when the codes are not SUCCESS and when the hashes differ.
            return false;
        }
    }
}
