/*
 * Carries the fields of a red-packet send request, turns them into the XML body and signs them.
 * Every field is a plain string property that the caller sets, and none gets a default. ToXml
 * reads sign, which calls Sign, so the MD5 signature is computed from whatever the properties hold
 * at that moment; if a property changes afterwards, ToXml must be called again. The merchant key
 * is used only in the signature and is never written to the XML.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;

namespace Wechat.WeiXinHongBao
{
    public class HongBaoRequestModel
    {
        /// <summary>
        /// This is the merchant key. Sign appends it as key=... at the end of the string it hashes,
        /// and ToXml leaves it out.
        /// </summary>
        private string _key;

        public string key
        {
            get { return _key; }
            set { _key = value; }
        }
        /// <summary>
        /// 微信支付分配的商户号
        /// </summary>
        private string _mch_id;

        public string mch_id
        {
            get { return _mch_id; }
            set { _mch_id = value; }
        }
        /// <summary>
        /// 随机字符串，长度要求在32位以内
        /// </summary>
        private string _nonce_str;

        /// <summary>
        /// Unlike ChoosePayConfig.nonceStr, this value is not generated on read, so the caller must
        /// set it; if it stays null, it is dropped from the signature and sent as an empty CDATA
        /// section.
        /// </summary>
        public string nonce_str
        {
            get { return _nonce_str; }
            set { _nonce_str = value; }
        }

        /// <summary>
        /// 定到发送红包的时候才真正需要签名，不然容易出现红包的签名错误
        /// </summary>
        public string sign
        {
            // There is no backing field: each read runs Sign again, so the result reflects the
            // properties as they are at the time of the read.
            get
            {
                return Sign();
            }
        }

        /// <summary>
        /// 商户订单号（每个订单号必须唯一）组成：mch_id+yyyymmdd+10位一天内不能重复的数字。 
        /// </summary>
        private string _mch_billno;

        public string mch_billno
        {
            get { return _mch_billno; }
            set { _mch_billno = value; }
        }
        /// <summary>
        /// 微信支付分配的子商户号
        /// </summary>
        private string _sub_mch_id;

        public string sub_mch_id
        {
            get { return _sub_mch_id; }
            set { _sub_mch_id = value; }
        }
        /// <summary>
        /// 公众账号 appid
        /// </summary>
        private string _wxappid;

        public string wxappid
        {
            get { return _wxappid; }
            set { _wxappid = value; }
        }
        /// <summary>
        /// 红包发送者名称
        /// </summary>
        private string _nick_name;

        public string nick_name
        {
            get { return _nick_name; }
            set { _nick_name = value; }
        }

        /// <summary>
        /// 红包发送者名称
        /// </summary>
        private string _send_name;

        public string send_name
        {
            get { return _send_name; }
            set { _send_name = value; }
        }
        /// <summary>
        /// 接受红包的用户
        /// 用户在wxappid下的openid
        /// </summary>
        private string _re_openid;

        public string re_openid
        {
            get { return _re_openid; }
            set { _re_openid = value; }
        }
        /// <summary>
        /// 付款金额，单位分
        /// </summary>
        private string _total_amount;

        /// <summary>
        /// Amounts and counts are strings and go into both the XML and the signed string exactly as
        /// given, for example 100 for one yuan expressed in fen.
        /// </summary>
        public string total_amount
        {
            get { return _total_amount; }
            set { _total_amount = value; }
        }  /// <summary>
        /// 最小红包金额，单位分
        /// </summary>
        private string _min_value;

        public string min_value
        {
            get { return _min_value; }
            set { _min_value = value; }
        }

        /// <summary>
        /// 最大红包金额，单位分
        /// </summary>
        private string _max_value;

        public string max_value
        {
            get { return _max_value; }
            set { _max_value = value; }
        }

        /// <summary>
        /// 红包发放总人数
        /// </summary>
        private string _total_num;

        public string total_num
        {
            get { return _total_num; }
            set { _total_num = value; }
        }

        /// <summary>
        /// 红包祝福语
        /// </summary>
        private string _wishing;

        public string wishing
        {
            get { return _wishing; }
            set { _wishing = value; }
        }
        /// <summary>
        /// 调用接口机器Ip地址
        /// </summary>
        private string _client_ip;

        public string client_ip
        {
            get { return _client_ip; }
            set { _client_ip = value; }
        }
        /// <summary>
        /// 活动名称
        /// </summary>
        private string _act_name;

        public string act_name
        {
            get { return _act_name; }
            set { _act_name = value; }
        }
        /// <summary>
        /// 备注信息
        /// </summary>
        private string _remark;

        public string remark
        {
            get { return _remark; }
            set { _remark = value; }
        }
        /// <summary>
        /// 非必填 商户logo的url
        /// </summary>
        private string _logo_imgurl;

        public string logo_imgurl
        {
            get { return _logo_imgurl; }
            set { _logo_imgurl = value; }
        }

        /// <summary>
        /// 非必填   分享文案 
        /// </summary>
        private string _share_content;

        public string share_content
        {
            get { return _share_content; }
            set { _share_content = value; }
        }
        /// <summary>
        /// 非必填  分享链接
        /// </summary>
        private string _share_url;

        public string share_url
        {
            get { return _share_url; }
            set { _share_url = value; }
        }
        /// <summary>
        /// 非必填 分享的图片url
        /// </summary>
        private string _share_imgurl;

        public string share_imgurl
        {
            get { return _share_imgurl; }
            set { _share_imgurl = value; }
        }

        /// <summary>
        /// Writes all twenty-one elements in a fixed order, including those whose value is null or
        /// empty; AppendFormat renders null as an empty string, giving
        /// &lt;remark&gt;&lt;![CDATA[]]&gt;&lt;/remark&gt;. Element order does not affect the
        /// signature, because Sign sorts the names itself.
        /// </summary>
        public virtual string ToXml()
        {
            // One StringBuilder collects the whole document; values sit inside CDATA sections, so
            // characters such as < and & need no escaping.
            StringBuilder dataXML = new StringBuilder();
            dataXML.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            dataXML.Append("<xml>");
            dataXML.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "nonce_str", nonce_str);
            // Reading sign here is the moment signing happens, so every property must be set
            // before ToXml is called.
            dataXML.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "sign", sign);
            dataXML.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "mch_billno", mch_billno);
            dataXML.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "mch_id", mch_id);
            dataXML.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "sub_mch_id", sub_mch_id);
            dataXML.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "wxappid", wxappid);
            dataXML.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "nick_name", nick_name);
            dataXML.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "send_name", send_name);
            dataXML.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "re_openid", re_openid);
            dataXML.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "total_amount", total_amount);
            dataXML.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "min_value", min_value);
            dataXML.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "max_value", max_value);
            dataXML.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "total_num", total_num);
            dataXML.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "wishing", wishing);
            dataXML.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "client_ip", client_ip);
            dataXML.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "act_name", act_name);
            dataXML.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "remark", remark);
            dataXML.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "logo_imgurl", logo_imgurl);
            dataXML.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "share_content", share_content);
            dataXML.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "share_url", share_url);
            dataXML.AppendFormat("<{0}><![CDATA[{1}]]></{0}>", "share_imgurl", share_imgurl);

            dataXML.Append("</xml>");
            return dataXML.ToString();
        }
        /// <summary>
        /// 组装签名
        /// </summary>
        /// <returns></returns>
        public string Sign()
        {
            // Builds name=value pairs from the twenty fields other than sign, drops those that are
            // null or empty, sorts the rest by name, appends the merchant key, and returns
            // HashPassword.MD5 of the result in upper case.
            StringBuilder dataStr = new StringBuilder();
            Hashtable hashtable = new Hashtable();

            // sign itself is not added, since it is the value being produced.
            hashtable.Add("nonce_str", nonce_str);
            hashtable.Add("mch_billno", mch_billno);
            hashtable.Add("mch_id", mch_id);
            hashtable.Add("sub_mch_id", sub_mch_id);
            hashtable.Add("wxappid", wxappid);
            hashtable.Add("nick_name", nick_name);
            hashtable.Add("send_name", send_name);
            hashtable.Add("re_openid", re_openid);
            hashtable.Add("total_amount", total_amount);
            hashtable.Add("min_value", min_value);
            hashtable.Add("max_value", max_value);
            hashtable.Add("total_num", total_num);
            hashtable.Add("wishing", wishing);
            hashtable.Add("client_ip", client_ip);
            hashtable.Add("act_name", act_name);
            hashtable.Add("remark", remark);
            hashtable.Add("logo_imgurl", logo_imgurl);
            hashtable.Add("share_content", share_content);
            hashtable.Add("share_url", share_url);
            hashtable.Add("share_imgurl", share_imgurl);


            // A Hashtable has no fixed enumeration order, so the keys are copied out and sorted;
            // with only mch_id=10 and nonce_str=ab set, the pairs come out as
            // mch_id=10&nonce_str=ab&.
            ArrayList akeys = new ArrayList(hashtable.Keys);
            akeys.Sort();

            // The loop variable key hides the key property only inside this loop.
            foreach (string key in akeys)
            {
                // Empty fields are skipped here, while ToXml still sends them as empty elements,
                // so an optional field left blank does not change the signature.
                if (hashtable[key] != null && hashtable[key].ToString() != string.Empty)
                    dataStr.AppendFormat("{0}={1}&", key, hashtable[key]);

            }
            // Here key is the property again, so the example above becomes
            // mch_id=10&nonce_str=ab&key=K before hashing, where K is the merchant key.
            dataStr.AppendFormat("key={0}", key);
            // The digest is upper-cased after HashPassword.MD5 returns, so the sign sent in the
            // XML is in capitals.
            return HashPassword.MD5(dataStr.ToString()).ToUpper();
        }
    }
}
