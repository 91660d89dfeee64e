/*
 * Tests how the Wechat library parses incoming message XML, signs JSAPI payments, verifies payment
 * notifications, and sends red packets and refunds. PaySign works out the MD5 signature on its
 * own, so the library's signatures and Verify results can be checked against it. Xml wraps a field
 * map in CDATA elements to build notification bodies. Merchant id and key come from environment
 * variables. The red-packet and refund tests call the library's payment requests with the merchant
 * certificate, and refunds first record a paid order through Stub.Paid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Wechat;
using Wechat.Enum;
using Wechat.Refunds;
using Wechat.WeiXinHongBao;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs 19-23: incoming messages, JSAPI pay signing, pay notifications, red packets and refunds.
    /// </summary>
    public class PayAndReceiveTests
    {
        /// <summary>
        /// Both values are read from the environment once, when the class is first used. An unset
        /// variable gives null.
        /// </summary>
        static readonly string MchId = Stub.Env("WX_MCH_ID");
        static readonly string MchKey = Stub.Env("WX_MCH_KEY");

        /// <summary>
        /// WeChat Pay's rule: the non-empty fields but sign sorted by name, name=value joined by
        /// '&amp;', then "&amp;key=KEY", MD5 in upper case.
        /// </summary>
        static string PaySign(IDictionary<string, string> fields, string key)
        {
            // Fields named "sign" and fields with empty values are dropped, and the rest are
            // sorted ordinally, by character code, whatever the culture. For example, {b=2, a=1,
            // c="", sign=X} becomes "a=1&b=2".
            string text = string.Join("&", fields.Where(f => f.Key != "sign" && f.Value != "").OrderBy(f => f.Key, StringComparer.Ordinal).Select(f => f.Key + "=" + f.Value));
            using (MD5 md5 = MD5.Create())
            {
                // BitConverter.ToString gives upper-case hex pairs joined by dashes. Removing the
                // dashes leaves the 32-character upper-case digest.
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text + "&key=" + key))).Replace("-", "");
            }
        }

        static string Xml(IDictionary<string, string> fields)
        {
            // Elements come out in the map's enumeration order, and every value goes inside CDATA
            // as it stands.
            return "<xml>" + string.Concat(fields.Select(f => string.Format("<{0}><![CDATA[{1}]]></{0}>", f.Key, f.Value))) + "</xml>";
        }

        /// <summary>
        /// The property names match the element names of the incoming XML, so EntityTo can fill
        /// them. CreateTime arrives as Unix seconds but is read here as a DateTime.
        /// </summary>
        public class TextMessage
        {
            public string ToUserName { get; set; }
            public string FromUserName { get; set; }
            public DateTime CreateTime { get; set; }
            public MsgType MsgType { get; set; }
            public string Content { get; set; }
            public string MsgId { get; set; }
        }

        /// <summary>
        /// Holds only some of the event's elements, so the XML can carry elements the target type
        /// lacks.
        /// </summary>
        public class EventMessage
        {
            public string FromUserName { get; set; }
            public MsgType MsgType { get; set; }
            public EventType Event { get; set; }
            public string EventKey { get; set; }
        }

        [Fact]
        public void IncomingMessages()
        {
            WeiXinReceive text = new WeiXinReceive("<xml><ToUserName><![CDATA[gh_123]]></ToUserName><FromUserName><![CDATA[oUser1]]></FromUserName><CreateTime>1348831860</CreateTime><MsgType><![CDATA[text]]></MsgType><Content><![CDATA[你好]]></Content><MsgId>1234567890123456</MsgId></xml>");
            Assert.Equal("gh_123", text.ToUserName);
            Assert.Equal("oUser1", text.FromUserName);
            Assert.Equal(MsgType.text, text.GetMsgType());
            TextMessage message = text.EntityTo<TextMessage>();
            Assert.Equal("你好", message.Content);
            Assert.Equal(MsgType.text, message.MsgType);
            // Converting the parsed CreateTime back to Unix seconds must give the original
            // 1348831860. This shows that ConvertDateTimeInt undoes whatever time conversion
            // EntityTo applies.
            Assert.Equal(1348831860, DateTimeConvert.ConvertDateTimeInt(message.CreateTime));

            WeiXinReceive click = new WeiXinReceive("<xml><ToUserName><![CDATA[gh_123]]></ToUserName><FromUserName><![CDATA[oUser1]]></FromUserName><CreateTime>1348831860</CreateTime><MsgType><![CDATA[event]]></MsgType><Event><![CDATA[CLICK]]></Event><EventKey><![CDATA[V1001]]></EventKey></xml>");
            // The enum member is named event, a C# keyword, so it is written with @.
            Assert.Equal(MsgType.@event, click.GetMsgType());
            Assert.Equal(EventType.CLICK, click.GetEventType());
            EventMessage e = click.EntityTo<EventMessage>();
            Assert.Equal(EventType.CLICK, e.Event);
            Assert.Equal("V1001", e.EventKey);

            // When ToUserName is missing, reading it must throw. Assert.Throws checks for exactly
            // System.Exception, not a subclass.
            Assert.Throws<Exception>(() => new WeiXinReceive("<xml><FromUserName>o</FromUserName></xml>").ToUserName);
        }

        [Fact]
        public void JsApiPaySignature()
        {
            // Only the key, appId and package are set. The test relies on ChoosePayConfig itself
            // to supply timeStamp and nonceStr.
            ChoosePayConfig pay = new ChoosePayConfig(MchKey) { appId = Stub.Env("WX_APPID"), package = "prepay_id=wx201410272009395522657a690389285100" };
            string sign = pay.paySign;
            // The JSAPI field names are signed in camelCase, and signType "MD5" is part of the
            // signed text even though it is never set on pay.
            var fields = new Dictionary<string, string> { { "appId", pay.appId }, { "timeStamp", pay.timeStamp }, { "nonceStr", pay.nonceStr }, { "package", pay.package }, { "signType", "MD5" } };
            Assert.Equal(PaySign(fields, MchKey), sign);
            // A second read of paySign must match the first, so reading it must not create a new
            // nonce or timestamp.
            Assert.Equal(sign, pay.paySign);
            Assert.Equal(32, pay.nonceStr.Length);

            DateTime now = DateTime.Now;
            // The round trip through Unix seconds loses the sub-second part, so both sides are
            // compared only to the second.
            Assert.Equal(now.ToString("yyyy-MM-dd HH:mm:ss"), DateTimeConvert.GetTime(DateTimeConvert.ConvertDateTimeInt(now).ToString()).ToString("yyyy-MM-dd HH:mm:ss"));
        }

        /// <summary>
        /// Gives a paid notification with two indexed coupons (_0 and _1). total_fee 3 is cash_fee
        /// 1 plus coupon_fee 2.
        /// </summary>
        static Dictionary<string, string> Notification()
        {
            return new Dictionary<string, string>
            {
                { "appid", Stub.Env("WX_APPID") }, { "attach", "支付测试" }, { "bank_type", "CFT" }, { "cash_fee", "1" },
                { "coupon_count", "2" }, { "coupon_fee", "2" }, { "coupon_batch_id_0", "b0" }, { "coupon_id_0", "c0" }, { "coupon_fee_0", "1" },
                { "coupon_batch_id_1", "b1" }, { "coupon_id_1", "c1" }, { "coupon_fee_1", "1" }, { "fee_type", "CNY" },
                { "is_subscribe", "Y" }, { "mch_id", MchId }, { "nonce_str", "5d2b6c2a8db53831f7eda20af46e531c" },
                { "openid", "oUpF8uMEb4qRXf22hE3X68TekukE" }, { "out_trade_no", "1409811653" }, { "result_code", "SUCCESS" },
                { "return_code", "SUCCESS" }, { "time_end", "20140903131540" }, { "total_fee", "3" }, { "trade_type", "JSAPI" },
                { "transaction_id", "1004400740201409030005092168" }
            };
        }

        [Fact]
        public void PayNotification()
        {
            var fields = Notification();
            // The sign is added to the same map it is computed from. This works because PaySign
            // skips the "sign" key.
            fields["sign"] = PaySign(fields, MchKey);
            NotifyResult notify = new NotifyResult(Xml(fields)) { key = MchKey };
            // The numbered coupon_batch_id_N and coupon_fee_N fields are gathered into arrays in
            // index order: b0, then b1.
            Assert.Equal(new[] { "b0", "b1" }, notify.coupon_batch_id_);
            Assert.Equal(new[] { "1", "1" }, notify.coupon_fee_);
            Assert.Equal("1409811653", notify.out_trade_no);
            Assert.True(notify.Verify());

            // The body is the same but the key is different, so Verify must recompute the
            // signature with the key property rather than trust the sign field.
            Assert.False(new NotifyResult(Xml(fields)) { key = "another key" }.Verify());
            fields["total_fee"] = "300";
            // total_fee changed after signing while the old sign stays in the body, so the
            // recomputed signature no longer matches.
            Assert.False(new NotifyResult(Xml(fields)) { key = MchKey }.Verify());
        }

        /// <summary>
        /// UseAccount is called because GetUserList needs the account settings and a token. The red
        /// packet goes to the first follower it returns.
        /// </summary>
        static HongBaoRequestModel RedPacket(string key)
        {
            string next, total, count;
            Stub.UseAccount();
            return new HongBaoRequestModel
            {
                key = key, mch_id = MchId, nonce_str = RadomCode.RandomCode(32), mch_billno = MchId + DateTime.Now.ToString("yyyyMMdd") + RadomCode.RandomCode(10),
                wxappid = Stub.Env("WX_APPID"), send_name = "商户", re_openid = WeiXinRequest.GetUserList(out next, out total, out count)[0].openid,
                total_amount = "100", total_num = "1", wishing = "恭喜发财", client_ip = "127.0.0.1", act_name = "活动", remark = "备注"
            };
        }

        [Fact]
        public void RedPacketIsSentWithTheMerchantCertificate()
        {
            HongBaoRequestModel send = RedPacket(MchKey);
            // The certificate file and its password come from the environment.
            HongBaoReceives received = WeiXinHongBaoRequest.SendHongBao(send, Stub.Env("WX_MCH_CERT"), Stub.Env("WX_MCH_CERT_PASSWORD"));
            Assert.Equal("SUCCESS", received.result_code);
            Assert.Equal(send.mch_billno, received.mch_billno);
            Assert.Equal("100", received.total_amount);
            // The reply has to carry a signature that VerifySign accepts with the key from the
            // request model.
            Assert.True(received.VerifySign());
        }

        [Fact]
        public void RedPacketSignedWithAnotherKeyIsRefused()
        {
            // The request is signed with a key the merchant does not have, so the server refuses
            // it at the return_code level.
            HongBaoReceives received = WeiXinHongBaoRequest.SendHongBao(RedPacket("another key"), Stub.Env("WX_MCH_CERT"), Stub.Env("WX_MCH_CERT_PASSWORD"));
            Assert.Equal("FAIL", received.return_code);
            Assert.Equal("签名错误", received.return_msg);
            // In this refusal the reply's signature does not verify, unlike the error reply in
            // Refunds below.
            Assert.False(received.VerifySign());
        }

        /// <summary>
        /// out_refund_no is derived as "R" plus the order number, and the merchant id also serves
        /// as op_user_id.
        /// </summary>
        static RefundApplyRequestModel Refund(string out_trade_no, string total_fee, string refund_fee)
        {
            return new RefundApplyRequestModel
            {
                key = MchKey, appid = Stub.Env("WX_APPID"), mch_id = MchId, nonce_str = RadomCode.RandomCode(32), out_trade_no = out_trade_no,
                out_refund_no = "R" + out_trade_no, total_fee = total_fee, refund_fee = refund_fee, op_user_id = MchId
            };
        }

        [Fact]
        public void Refunds()
        {
            // Using Ticks gives each run a new order number.
            string order = "T" + DateTime.Now.Ticks;
            RefundRequest request = new RefundRequest();
            RefundQueryRequestModel byOrder = new RefundQueryRequestModel { key = MchKey, appid = Stub.Env("WX_APPID"), mch_id = MchId, nonce_str = RadomCode.RandomCode(32), out_trade_no = order };
            // Records the order as paid: total 100, of which coupon 10.
            Stub.Paid(order, "4200" + DateTime.Now.Ticks, 100, 10);
            // A query without the certificate first: the apply after it must still present the certificate.
            Assert.Equal("REFUNDNOTEXIST", request.RefundQuery(byOrder).err_code);
            // A partial refund of 60 out of 100, sent with the merchant certificate.
            RefundApplyReceives applied = request.RefundApply(Refund(order, "100", "60"), Stub.Env("WX_MCH_CERT"), Stub.Env("WX_MCH_CERT_PASSWORD"));
            Assert.Equal("SUCCESS", applied.result_code);
            Assert.Equal("60", applied.refund_fee);
            Assert.True(applied.VerifySign());

            RefundQueryReceives query = request.RefundQuery(byOrder);
            // Fields ending in an underscore are per-refund lists indexed from 0. With one refund,
            // each list has a single entry.
            Assert.Equal("1", query.refund_count);
            Assert.Equal(new[] { applied.refund_id }, query.refund_id_);
            Assert.Equal(new[] { "SUCCESS" }, query.refund_status_);
            // Coupon fields are numbered from 0, like the other refund fields.
            Assert.Equal(new[] { "1" }, query.coupon_refund_count_);
            // The double-underscore field is keyed by refund and coupon index. It holds exactly
            // one entry here, because there is one refund with one coupon.
            Assert.Equal("coupon" + order, query.coupon_refund_id__.Single().Value);
            Assert.True(query.VerifySign());

            // The "N" order was never recorded as paid, so the apply fails with ORDERNOTEXIST.
            RefundApplyReceives unknown = request.RefundApply(Refund("N" + order, "100", "60"), Stub.Env("WX_MCH_CERT"), Stub.Env("WX_MCH_CERT_PASSWORD"));
            Assert.Equal("ORDERNOTEXIST", unknown.err_code);
            // This error reply is still expected to carry a signature that verifies.
            Assert.True(unknown.VerifySign());
        }
    }
}
