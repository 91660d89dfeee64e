/*
 * Exercises each library once, in order. First comes an RTCP TCP round trip and RSA encryption.
 * Then come official-account calls for the token, a menu and a payment signature. Last is the
 * third-party platform flow, from authorisation to reading the authorised account's followers.
 * Configuration comes from environment variables read through Env, and the static config fields
 * are set before the request methods that follow run.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using RTCP;
using Wechat;
using Wechat.Enum;
using Wechat.Model;
using weixinopen;
using weixinopen.Model;

namespace Example
{
    /// <summary>
    /// One short use of each library, against the WeChat stand-in in stubs/ (run it with ./example.sh).
    /// </summary>
    class Program
    {
        static string Env(string name)
        {
            // Returns null for an unset variable, and that null is stored in the config field as
            // it is.
            return Environment.GetEnvironmentVariable(name);
        }

        static void Main()
        {
            // RTCP: a TCP server whose reply is computed from the request, a client, and RSA.
            TcpServerManage server = new TcpServerManage();
            // The reply is derived from the request bytes: for "hello rtcp" the client gets "收到
            // HELLO RTCP".
            server.Complete = request => Encoding.UTF8.GetBytes("收到 " + Encoding.UTF8.GetString(request).ToUpper());
            server.Start("127.0.0.6", 6661);
            Console.WriteLine("TCP reply: " + Encoding.UTF8.GetString(new TcpClientManage("127.0.0.6", 6661).Send("hello rtcp")));
            server.Stop();
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024))
            {
                // Encoding takes the public-only key XML and decoding takes the XML that includes
                // private parameters. Only the first 20 characters of the cipher text are printed.
                string cipher = RSACrypto.Encode("一行要加密的文字", rsa.ToXmlString(false));
                Console.WriteLine("RSA: " + cipher.Substring(0, 20) + "... -> " + RSACrypto.Decrypt(cipher, rsa.ToXmlString(true)));
            }

            // Wechat: the official account's token, a menu, and a JSAPI pay signature.
            WeiXinConfig.AppId = Env("WX_APPID");
            WeiXinConfig.AppSecret = Env("WX_APPSECRET");
            // Here ConfigPath is a directory, while the weixinopen ConfigPath set below is a full
            // file path.
            WeiXinConfig.ConfigPath = AppDomain.CurrentDomain.BaseDirectory;
            // Runs only after AppId, AppSecret and ConfigPath have been set.
            WeiXinRequest.ReadToken(true);
            MenuMsg menu = new MenuMsg
            {
                FistMeun = new Menu { name = "今日歌曲", type = MenuType.click, key = "V1001_TODAY_MUSIC" },
                TwoMeun = new Menu { name = "搜索", type = MenuType.view, url = "http://www.soso.com/" }
            };
            // Only errmsg of the returned status is printed.
            Console.WriteLine("CreateMenu: " + WeiXinRequest.CreateMenu(menu.ToJson()).errmsg);
            Console.WriteLine("GetMenu: " + WeiXinRequest.GetMenu());
            // The merchant key goes to the constructor, and paySign, timeStamp and nonceStr are
            // then read back from the object.
            ChoosePayConfig pay = new ChoosePayConfig(Env("WX_MCH_KEY")) { appId = Env("WX_APPID"), package = "prepay_id=wx201410272009395522657a690389285100" };
            Console.WriteLine("paySign: " + pay.paySign + " (timeStamp " + pay.timeStamp + ", nonceStr " + pay.nonceStr + ")");

            // weixinopen: an account authorises the third-party platform, which then calls for it.
            WeiXinOpenConfig.component_appid = Env("WX_COMPONENT_APPID");
            WeiXinOpenConfig.component_appsecret = Env("WX_COMPONENT_APPSECRET");
            WeiXinOpenConfig.component_verify_ticket = Env("WX_COMPONENT_VERIFY_TICKET");
            WeiXinOpenConfig.ConfigPath = AppDomain.CurrentDomain.BaseDirectory + "weixinopen.Config";
            WeiXinOpenRequest.ReadComponent_Access_Toke();
            string login = WeiXinOpenRequest.GetWeiXinOAuthoUrl("http://example.com/authorized");
            Console.WriteLine("login page: " + login);
            // The account's administrator opens the page and agrees; it redirects with an auth_code.
            HttpWebRequest page = (HttpWebRequest)WebRequest.Create(login);
            // Redirects are not followed, so the Location header, whose query carries auth_code,
            // can be read directly.
            page.AllowAutoRedirect = false;
            string authCode;
            using (WebResponse response = page.GetResponse())
            {
                // If the reply has no Location header, new Uri(null) throws.
                authCode = HttpUtility.ParseQueryString(new Uri(response.Headers["Location"]).Query)["auth_code"];
            }
            // The auth code is exchanged for the authorised account's token. Its authorizer_appid
            // then selects that account in the calls that follow.
            AuthorizerToken token = WeiXinOpenRequest.get_authorizer_access_token(authCode);
            Console.WriteLine("authorizer " + token.authorizer_appid + ", token until " + token.expires_in);
            string next, total, count;
            // next, total and count are filled by the call. users[0] throws if the list comes back
            // empty.
            List<SendUser> users = WeiXinOpenRequest.GetUserList(out next, out total, out count, token.authorizer_appid);
            Console.WriteLine("its followers: " + total + ", the first is " + WeiXinOpenRequest.GetUserInfo(users[0], token.authorizer_appid).nickname);
        }
    }
}
