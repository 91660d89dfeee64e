using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using Wechat;

namespace Tests
{
    /// <summary>
    /// What the tests share for the WeChat stand-in in stubs/: its ids and secrets (stubs/env.sh),
    /// a fresh copy of the shipped weixin.Config, and the stand-in's own paths.
    /// </summary>
    static class Stub
    {
        public static string Env(string name)
        {
            return Environment.GetEnvironmentVariable(name);
        }

        /// <summary>
        /// Sets WeiXinConfig for the stand-in's official account, with ConfigPath at a new folder
        /// holding a copy of the shipped weixin.Config; returns that file.
        /// </summary>
        public static string UseAccount()
        {
            WeiXinConfig.AppId = Env("WX_APPID");
            WeiXinConfig.AppSecret = Env("WX_APPSECRET");
            WeiXinConfig.ConfigPath = NewFolder();
            string config = Path.Combine(WeiXinConfig.ConfigPath, "weixin.Config");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "weixin.Config"), config);
            return config;
        }

        /// <summary>
        /// Sets WeiXinOpenConfig for the stand-in's third-party platform, with ConfigPath at a copy of
        /// the shipped weixinopen.Config, and reads it as the program does at start-up.
        /// </summary>
        public static string UseOpenPlatform()
        {
            weixinopen.WeiXinOpenConfig.component_appid = Env("WX_COMPONENT_APPID");
            weixinopen.WeiXinOpenConfig.component_appsecret = Env("WX_COMPONENT_APPSECRET");
            weixinopen.WeiXinOpenConfig.component_verify_ticket = Env("WX_COMPONENT_VERIFY_TICKET");
            weixinopen.WeiXinOpenConfig.IsEnableApi = false;
            weixinopen.WeiXinOpenConfig.ConfigPath = Path.Combine(NewFolder(), "weixinopen.Config");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "weixinopen.Config"), weixinopen.WeiXinOpenConfig.ConfigPath);
            weixinopen.WeiXinOpenRequest.ReadComponent_Access_Toke();
            return weixinopen.WeiXinOpenConfig.ConfigPath;
        }

        /// <summary>
        /// SHA1 of the UTF-8 text, lower-case hex, as the JS-SDK signatures are written.
        /// </summary>
        public static string Sha1(string text)
        {
            using (System.Security.Cryptography.SHA1 sha1 = System.Security.Cryptography.SHA1.Create())
            {
                return BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLower();
            }
        }

        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "wxtest" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// A file of the given extension holding bytes that a text read would change (CR LF, NUL, 0xFF).
        /// </summary>
        public static string NewFile(string extension)
        {
            string path = Path.Combine(NewFolder(), "media" + extension);
            byte[] data = new byte[3000];
            new Random().NextBytes(data);
            data[0] = 13; data[1] = 10; data[2] = 0; data[3] = 255;
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>
        /// Ends every token and ticket that the stand-in issued so far.
        /// </summary>
        public static void Expire()
        {
            Post("http://api.weixin.qq.com/stub/expire", "");
        }

        /// <summary>
        /// Records a paid order at the stand-in, as the platform would after the payer paid.
        /// </summary>
        public static void Paid(string out_trade_no, string transaction_id, int total_fee, int coupon_fee)
        {
            Post("http://api.mch.weixin.qq.com/stub/paid", string.Format("out_trade_no={0}&transaction_id={1}&total_fee={2}&coupon_fee={3}", out_trade_no, transaction_id, total_fee, coupon_fee));
        }

        static string Post(string url, string body)
        {
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                return client.UploadString(url, body);
            }
        }

        /// <summary>
        /// Opens a page as the user's browser would and returns the query of the page it redirects to.
        /// </summary>
        public static System.Collections.Specialized.NameValueCollection Redirect(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.AllowAutoRedirect = false;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                Xunit.Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
                return HttpUtility.ParseQueryString(new Uri(response.Headers["Location"]).Query);
            }
        }
    }
}
