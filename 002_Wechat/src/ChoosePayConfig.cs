/*
 * Builds the parameters a browser needs to start a WeChat payment, and signs them with MD5. The
 * caller passes the merchant key to the constructor and sets appId and package. timeStamp and
 * nonceStr are created on first read and then kept, and signType is fixed to MD5. Each read of
 * paySign recomputes the signature from the current values, so the values sent with it must come
 * from the same instance.
 */
using System;
using System.Collections;
using System.Text;

namespace Wechat
{
    /// <summary>
    /// 微信调起支付过程中，需要对以下字段进行签名,
    /// 跟签名相关的：
    /// appId—公众号名称,
    /// timeStamp—时间戳,  
    /// nonceStr—随机字符串, 
    /// package—订单详情扩展字符串,
    /// signType—签名方式 ,  
    /// paySign—签名                                 
    /// </summary>
    public class ChoosePayConfig
    {
        /// <summary>
        /// The key is not one of the five signed fields; Sign appends it after the sorted pairs.
        /// </summary>
        public ChoosePayConfig(string key)
        {
            this.key = key; 
        }
        private string _key;

        public string key
        {
            get { return _key; }
            set { _key = value; }
        }
        private string _signType = "MD5";
        /// <summary>
        /// 公众号名称，由商户传入
        /// </summary>
        private string _appId;

        public string appId
        {
            get { return _appId; }
            set { _appId = value; }
        }

        /// <summary>
        /// /时间戳，自1970年以来的秒数 
        /// </summary>
        private string _timeStramp;
        public string timeStamp
        {
            get
            {
                if (string.IsNullOrEmpty(_timeStramp))
                {
                    // The value is cached after the first read, so the timestamp sent to the
                    // client is the same one that was signed.
                    _timeStramp =  DateTimeConvert.ConvertDateTimeInt(DateTime.Now).ToString();
                }
                return _timeStramp;
            }
        }


        /// <summary>
        /// 随机串，32位以内
        /// </summary>
        private string _nonceStr;

        public string nonceStr
        {
            get {
                // Cached in the same way as timeStamp, because a fresh random string on each read
                // would make paySign disagree with the nonceStr already sent.
                if (string.IsNullOrEmpty(_nonceStr))                    
                    _nonceStr =  RadomCode.RandomCode(32);
                return _nonceStr;
                     }
        }

        /// <summary>
        /// 统一下单接口返回的 prepay_id 参数值，提交格式如：prepay_id=*
        /// </summary>
        private string _package;

        public string package
        {
            get { return _package; }
            set { _package = value; }
        }

        /// <summary>
        /// 签名方式，使用新版支付需传入'MD5'     
        /// </summary>
        public string signType
        {
            get { return _signType; }
        }
        /// <summary>
        /// 此处签名必须后调用，后为这个signType有默认值
        /// </summary>
        public string paySign
        {
            get
            {
                return Sign();
            }
        }
        /// <summary>
        /// 组装签名
        /// </summary>
        /// <returns></returns>
        private string Sign()
        {
            StringBuilder dataStr = new StringBuilder();
            Hashtable hashtable = new Hashtable();

            hashtable.Add("appId", appId);
            hashtable.Add("timeStamp", timeStamp);
            hashtable.Add("nonceStr", nonceStr);
            hashtable.Add("package", package);
            hashtable.Add("signType", signType);
            // Sorting with ArrayList's default comparer puts the keys in the order appId,
            // nonceStr, package, signType, timeStamp.
            ArrayList akeys = new ArrayList(hashtable.Keys);
            akeys.Sort();

            foreach (string key in akeys)
            {
                // Null or empty values, such as an unset package, are left out of the signed
                // string entirely.
                if (hashtable[key] != null && hashtable[key].ToString() != string.Empty)
                    dataStr.AppendFormat("{0}={1}&", key, hashtable[key]);

            }
            // Outside the loop, key means the property again, so the string ends like
            // appId=A&nonceStr=N&package=prepay_id=P&signType=MD5&timeStamp=T&key=K before
            // hashing.
            dataStr.AppendFormat("key={0}", key);
            return HashPassword.MD5(dataStr.ToString()).ToUpper();
        }

    }
}
