/*
 * Wraps the WeChat third-party platform API, and the official-account APIs it calls for authorized
 * accounts, as static methods over shared static token state. ReadComponent_Access_Toke must run
 * first: it loads per-account tokens from the XML file at WeiXinOpenConfig.ConfigPath into
 * Authorizer_Token_list, where the account methods look them up by appid. Account calls get their
 * access_token query fragment from Get_Param_Access_Token. That method refreshes the account token
 * through get_refresh_authorizer_access_token, which needs the platform token from
 * get_component_access_token. Refreshed tokens and jsapi tickets are written back to the same file
 * under WeiXinOpenConfig.lockconfigpath.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Net;
using System.IO;
using System.Xml;
using System.Web.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Web;
using weixinopen;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Drawing;
using Wechat.Utility;
using Wechat;
using Wechat.WeiXin;
using System.Reflection;
using Wechat.Model;
using weixinopen.Model;
using System.Linq;
using Wechat.Enum;
using RTCP;

namespace weixinopen
{
    /// <summary>
    /// 基础类
    /// </summary>
    public class WeiXinOpenRequest : BaseRequest
    {
        //授权公总号Token列表
        private static List<AuthorizerToken> Authorizer_Token_list { get; set; }
        //第三方平台 Token
        private static Codes Component_Access_Toke { get; set; }

        /// <summary>
        /// Guards lookups and inserts in Authorizer_Token_list. get_refresh_authorizer_access_token
        /// holds it while it calls get_component_access_token and writes the config file, so the
        /// nesting order is this lock, then lock_Component_Access_Toke, then
        /// WeiXinOpenConfig.lockconfigpath. New code that takes these locks must keep that order.
        /// </summary>
        private static object lock_list_Authorizer_Token = new object();    //锁
        /// <summary>
        /// Serializes every read and refresh of Component_Access_Toke, so only one thread can post
        /// a new platform token request at a time.
        /// </summary>
        private static object lock_Component_Access_Toke = new object();    //锁
        /// <summary>
        /// Taken by Access_JsApiToken around each ticket check and fetch. Inside it,
        /// Get_Param_Access_Token takes lock_list_Authorizer_Token, so this lock always sits
        /// outside the list lock.
        /// </summary>
        private static object _lockToken = new object();    //锁

        /// <summary>
        /// 读取全局的Token
        /// </summary>
        public static void ReadComponent_Access_Toke()
        {
            // Replaces the cached platform token with a new Codes instance, so anything cached
            // before the reload is discarded.
            Component_Access_Toke = new Codes();
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, loading the file fetches no external DTDs or entities.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(WeiXinOpenConfig.ConfigPath);

            // Each /Config/appids/appid element becomes one AuthorizerToken, and the whole list is
            // replaced rather than merged. The token methods write new accounts to this same file,
            // so a later reload picks them up again.
            XmlNodeList xnList = xmlDoc.SelectNodes("/Config/appids/appid");
            Authorizer_Token_list = new List<AuthorizerToken>();

            foreach (XmlNode nest in xnList)
            {
                // Each appid element must have an authorizer_access_token child carrying all four
                // attributes read below. A missing child or attribute throws a
                // NullReferenceException and aborts the whole load, leaving the list only partly
                // filled.
                XmlElement xe = (XmlElement)nest.SelectSingleNode("authorizer_access_token");
                AuthorizerToken token = new AuthorizerToken();

                token.authorizer_access_token = xe.Attributes["authorizer_access_token"].Value;
                token.authorizer_refresh_token = xe.Attributes["authorizer_refresh_token"].Value;
                // The expiry is parsed with Convert.ToDateTime under the current culture. The
                // writers in this class store it as "yyyy-MM-dd HH:mm:ss", and that form has to
                // parse back here.
                token.expires_in = Convert.ToDateTime(xe.Attributes["expires_in"].Value);
                token.authorizer_appid = xe.Attributes["authorizer_appid"].Value;

                // The jsapi_ticket child holds the cached ticket and the time it was fetched.
                // Access_JsApiToken compares that time against its age limit, so the ticket from
                // the file is reused until it ages out.
                XmlElement xe1 = (XmlElement)nest.SelectSingleNode("jsapi_ticket");
                
                Wechat.Model.JsApiToken jsApiToken = new Wechat.Model.JsApiToken();
                jsApiToken.JsApi_Token = xe1.Attributes["jsapitoken"].Value;
                jsApiToken.GetAccessTokenDateTime = Convert.ToDateTime(xe1.Attributes["DateTime"].Value);
                token.jsapitoken = jsApiToken;

                Authorizer_Token_list.Add(token);
            }
        }

        /// <summary>
        /// 获取第三方平台 access_token
        /// </summary>
        /// <returns></returns>
        private static string get_component_access_token(bool isRefresh = false)
        {
            //加线程锁
            lock (lock_Component_Access_Toke)
            {
                // In this mode the token is fetched from the remote service at
                // get_component_access_tokenUrl instead of from WeChat. Nothing is cached and
                // isRefresh is ignored, so each call makes a fresh GET. Every failure here returns
                // an empty string instead of throwing, unlike the WeChat branch below.
                if (WeiXinOpenConfig.IsEnableApi)
                {
                    try
                    {
                        string resultdata = string.Empty;
                        HttpWebResponse response = HttpWebResponseUtility.CreateGetHttpResponse(WeiXinOpenConfig.get_component_access_tokenUrl);
                        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        {
                            resultdata = reader.ReadToEnd();
                        }

                        // The response is closed only after its stream has been read fully; the
                        // reader's using block has already disposed the stream.
                        response.Close();

                        if (string.IsNullOrEmpty(resultdata))
                        {
                            LogManage.Log("迁站获取get_component_access_token失败401", isException: false);
                            return string.Empty;
                        }

                        // The reply body is passed through RSACrypto.Decrypt before it is used. A
                        // decrypted text of exactly "404" is the service's failure signal. Any
                        // other text is returned as the token itself.
                        resultdata = RSACrypto.Decrypt(resultdata, RSACrypto.PrivateKey);
                        if (resultdata == "404")
                        {
                            LogManage.Log("迁站获取失败401:" + resultdata, isException: false);
                            return string.Empty;
                        }
                        else
                        {
                            LogManage.Log("迁站获取get_component_access_token成功200", isException: false);
                            return resultdata;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManage.Log("迁站获取get_component_access_token失败402:" + ex.Message, isException: false);
                        return string.Empty;
                    }
                }

                // Runs at most two attempts. Only a reply without component_access_token leads to
                // a second attempt; any exception ends the call at once through the catch below.
                for (int i = 1; i <= 2; i++)//判断，防止失效            
                {
                    try
                    {
                        LogManage.Log(string.Format("当前开放平台Token过期时间:{0},是否刷新:{1}", Component_Access_Toke.expires_in, isRefresh), isException: false);
                        // Refreshes when the cached expiry has passed or the caller forces it.
                        // Otherwise the loop breaks at once and the cached code is returned
                        // without any HTTP call.
                        if (Component_Access_Toke.expires_in <= DateTime.Now || isRefresh)
                        {
                            //ComponentAppId 
                            string url = @"https://api.weixin.qq.com/cgi-bin/component/api_component_token";

                            // The request body is built by string formatting, so the appid, secret
                            // and verify ticket from WeiXinOpenConfig go in as raw text.
                            StringBuilder sb = new StringBuilder();
                            sb.Append("{");
                            sb.AppendFormat(@"""{0}"":""{1}"",", "component_appid", WeiXinOpenConfig.component_appid);
                            sb.AppendFormat(@"""{0}"":""{1}"",", "component_appsecret", WeiXinOpenConfig.component_appsecret);
                            sb.AppendFormat(@"""{0}"":""{1}"",", "component_verify_ticket", WeiXinOpenConfig.component_verify_ticket);
                            sb.Append("}");

                            string json = PostResponseString(url, sb.ToString());

                            // JsonToDictionary turns the reply into string pairs. Nested objects
                            // come back as JSON text, which is why other methods here parse some
                            // values a second time.
                            Dictionary<string, string> dictionary = JsonToDictionary(json);
                            if (!dictionary.ContainsKey("component_access_token"))
                            {
                                LogManage.Log("获取component_access_token失败:" + json, isException: false);
                                // On the first failure the loop moves on to the second attempt. On
                                // the second, the thrown exception is caught by the handler below
                                // and wrapped again, so the caller sees the message prefix twice.
                                if (i == 2) throw new Exception("获取component_access_token失败:" + json);
                                else continue;
                            }

                            Component_Access_Toke.code = dictionary["component_access_token"];
                            // The cache is given 60 seconds less than WeChat grants. For example,
                            // expires_in of 7200 at 10:00:00 gives a cached expiry of 11:59:00, so
                            // a token that is about to lapse is renewed before a request can carry
                            // it.
                            Component_Access_Toke.expires_in = DateTime.Now.AddSeconds(Convert.ToDouble(dictionary["expires_in"]) - 60);
                        }

                        // Reached after a successful refresh or when the cached token is still
                        // valid; both end the retry loop.
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Every exception from the attempt, including network errors and a missing
                        // expires_in key, ends up here. It is logged and rethrown as a plain
                        // Exception, and the cached token is left as it was.
                        LogManage.Log("get_component_access_token获取全局access_token失败:" + ex.Message, isException: false);
                        throw new Exception("获取component_access_token失败:" + ex.Message);
                    }                    
                }
                // Returns the cached code, refreshed or not, while still holding the lock.
                return Component_Access_Toke.code;
            }

            
        }

        /// <summary>
        /// 求情全局Token现在的值 但是不刷新Token
        /// </summary>
        /// <returns></returns>
        public static string get_component_access_token_value()
        {
            //加线程锁
            lock (lock_Component_Access_Toke)
            {                
                // Returns whatever code is cached, even one that has expired or was never filled.
                // This does not call WeChat, so it is cheap but may be stale.
                return Component_Access_Toke.code;
            }
        }

        /// <summary>
        /// 获取预设权码
        /// </summary>
        /// <returns></returns>
        private static Codes get_pre_authorization_code()
        {
            // Calling get_component_access_token here may refresh the platform token as a side
            // effect before the pre-auth code is requested.
            string url = @"https://api.weixin.qq.com/cgi-bin/component/api_create_preauthcode?component_access_token=" + get_component_access_token();

            StringBuilder sb = new StringBuilder();

            sb.Append("{");
            sb.AppendFormat(@"""{0}"":""{1}"",", "component_appid", WeiXinOpenConfig.component_appid);
            sb.Append("}");

            string json = PostResponseString(url, sb.ToString());

            Dictionary<string, string> dictionary = JsonToDictionary(json);
            // An error reply has no pre_auth_code, so it is logged and thrown. The caller
            // GetWeiXinOAuthoUrl swallows that exception.
            if (!dictionary.ContainsKey("pre_auth_code"))
            {
                LogManage.Log("获取get_pre_authorization_code失败:" + json, isException: false);
                throw new Exception("获取get_pre_authorization_code失败:" + json);
            }

            // Unlike the other tokens in this class, this expiry is not reduced by 60 seconds. It
            // is also never cached, because a new code is requested on each call.
            return new Codes
            {
                code = dictionary["pre_auth_code"],
                expires_in = DateTime.Now.AddSeconds(Convert.ToDouble(dictionary["expires_in"]))
            };
        }

        /// <summary>
        /// 使用授权码换取公众号的授权信息
        /// </summary>
        /// <param name="authorization_code">授权码会在授权成功时返回给第三方平台</param>
        /// <returns></returns>
        public static AuthorizerToken get_authorizer_access_token(string authorization_code)
        {
            // Exchanges the code the user's authorization produced for the account's tokens, then
            // stores them both in memory and in the config file.
            string url = @"https://api.weixin.qq.com/cgi-bin/component/api_query_auth?component_access_token=" + get_component_access_token();

            StringBuilder sb = new StringBuilder();

            sb.Append("{");
            sb.AppendFormat(@"""{0}"":""{1}"",", "component_appid", WeiXinOpenConfig.component_appid);
            sb.AppendFormat(@"""{0}"":""{1}"",", "authorization_code", authorization_code);
            sb.Append("}");

            string json = PostResponseString(url, sb.ToString());
            LogManage.Log("授权码换取公众号的授权信息", false);
            Dictionary<string, string> jsonDictionary = JsonToDictionary(json);
            // The token fields sit inside the nested authorization_info object. An error reply
            // does not have it, so the indexer throws KeyNotFoundException and nothing is stored.
            Dictionary<string, string> authorizationDictionary = JsonToDictionary(jsonDictionary["authorization_info"]);

            string appid = authorizationDictionary["authorizer_appid"];
            AuthorizerToken authorizerToken;
            lock (lock_list_Authorizer_Token)
            {
                // Under the list lock, reuses the entry already held for this appid or adds a new
                // one. The new entry gets an empty JsApiToken, so Access_JsApiToken finds a ticket
                // object on its first call.
                authorizerToken = Authorizer_Token_list.Where(a => a.authorizer_appid == appid).FirstOrDefault();
                if (authorizerToken == null)
                {
                    authorizerToken = new AuthorizerToken
                    {
                        jsapitoken = new JsApiToken()
                    };
                    Authorizer_Token_list.Add(authorizerToken);
                }
                
            }

            // These updates run outside the list lock on the shared entry. Fields missing from the
            // reply keep their earlier values, which matters for an account that is authorized
            // again.
            if (authorizationDictionary.ContainsKey("authorizer_access_token"))
            {
                authorizerToken.authorizer_access_token = authorizationDictionary["authorizer_access_token"];
            }

            if (authorizationDictionary.ContainsKey("authorizer_refresh_token"))
            {
                authorizerToken.authorizer_refresh_token = authorizationDictionary["authorizer_refresh_token"];
            }

            if (authorizationDictionary.ContainsKey("expires_in"))
            {
                // Uses the same minus-60-second margin as the platform token, so
                // get_refresh_authorizer_access_token renews it a minute early.
                authorizerToken.expires_in = DateTime.Now.AddSeconds(Convert.ToDouble(authorizationDictionary["expires_in"]) - 60);
            }

            if (authorizationDictionary.ContainsKey("authorizer_appid"))
            {
                authorizerToken.authorizer_appid = authorizationDictionary["authorizer_appid"];
            }

            // The whole file is loaded, changed and saved under the config lock. Access_JsApiToken
            // and get_refresh_authorizer_access_token write it the same way, so their changes to
            // other elements are kept.
            lock (WeiXinOpenConfig.lockconfigpath)
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(WeiXinOpenConfig.ConfigPath);

                // Finds this account's token element through the appid attribute on its appid
                // element. The appid is placed straight into the XPath.
                XmlNode xNode = xmlDoc.SelectSingleNode(string.Format("/Config/appids/appid[@appid=\"{0}\"]/authorizer_access_token", authorizerToken.authorizer_appid));

                // For a known account, only the four token attributes are overwritten. Its
                // jsapi_ticket element and counter are left as they were.
                if (xNode != null)
                {
                    XmlElement xe = (XmlElement)xNode;
                    xe.Attributes["authorizer_access_token"].Value = authorizerToken.authorizer_access_token;
                    xe.Attributes["authorizer_refresh_token"].Value = authorizerToken.authorizer_refresh_token;
                    xe.Attributes["authorizer_appid"].Value = authorizerToken.authorizer_appid;
                    xe.Attributes["expires_in"].Value = authorizerToken.expires_in.ToString("yyyy-MM-dd HH:mm:ss");
                }
                else
                {
                    // For a new account, appends an element with the same shape
                    // ReadComponent_Access_Toke reads: an appid attribute, an
                    // authorizer_access_token child with four attributes, and a jsapi_ticket
                    // child. That child gets an empty ticket and a fixed timestamp so later
                    // parsing and the daily counter have values to work on.
                    XmlNode xml = xmlDoc.SelectSingleNode("/Config/appids");
                    XmlElement xe2 = xmlDoc.CreateElement("appid");
                    xe2.SetAttribute("appid", authorizerToken.authorizer_appid);
                    XmlElement xe = xmlDoc.CreateElement("authorizer_access_token");
                    xe.SetAttribute("authorizer_access_token", authorizerToken.authorizer_access_token);
                    xe.SetAttribute("authorizer_refresh_token", authorizerToken.authorizer_refresh_token);
                    xe.SetAttribute("authorizer_appid", authorizerToken.authorizer_appid);
                    xe.SetAttribute("expires_in", authorizerToken.expires_in.ToString("yyyy-MM-dd HH:mm:ss"));

                    XmlElement xe1 = xmlDoc.CreateElement("jsapi_ticket");
                    xe1.SetAttribute("jsapitoken", "");
                    xe1.SetAttribute("DateTime", "1990-06-01 06:06:06");

                    xe2.AppendChild(xe);
                    xe2.AppendChild(xe1);
                    xml.AppendChild(xe2);
                }

                // The save rewrites the whole file, so if it fails the in-memory list already
                // holds the new tokens but the file does not.
                xmlDoc.Save(WeiXinOpenConfig.ConfigPath);


                // Returns the same object that is kept in the list, so changing it also changes
                // the cached entry.
                return authorizerToken;
            }

        }

        /// <summary>
        /// 获取（刷新）授权公众号的令牌
        /// </summary>
        /// <param name="appid">授权方appid</param>
        /// <param name="isRefresh">是否强制刷新</param>
        /// <returns></returns>
        public static AuthorizerToken get_refresh_authorizer_access_token(string appid, bool isRefresh = false)
        {
            // The appid must already be in the list, loaded from the file or added by
            // get_authorizer_access_token. For an unknown appid, FirstOrDefault yields null and
            // the expiry check throws NullReferenceException.
            AuthorizerToken authorizerToken;
            lock (lock_list_Authorizer_Token)
            {
                authorizerToken = Authorizer_Token_list.Where(a => a.authorizer_appid == appid).FirstOrDefault();

                // The list lock is held through the HTTP call and the file write, so refreshes for
                // all accounts run one at a time. A cached token that has not expired is returned
                // without any request.
                if (authorizerToken.expires_in <= DateTime.Now || isRefresh)
                {
                    // A forced refresh of the account token does not force a refresh of the
                    // platform token; that one is renewed only if it has expired.
                    string url = @"https://api.weixin.qq.com/cgi-bin/component/api_authorizer_token?component_access_token=" + get_component_access_token();

                    StringBuilder sb = new StringBuilder();

                    sb.Append("{");
                    sb.AppendFormat(@"""{0}"":""{1}"",", "component_appid", WeiXinOpenConfig.component_appid);
                    sb.AppendFormat(@"""{0}"":""{1}"",", "authorizer_appid", appid);
                    sb.AppendFormat(@"""{0}"":""{1}"",", "authorizer_refresh_token", authorizerToken.authorizer_refresh_token);
                    sb.Append("}");

                    string json = PostResponseString(url, sb.ToString());
                    Dictionary<string, string> dictionary = JsonToDictionary(json);

                    // Any errcode in the reply counts as failure, even zero. The raw JSON becomes
                    // the exception message and the cached token is left unchanged.
                    if (dictionary.ContainsKey("errcode"))
                    {
                        LogManage.Log("获取（刷新）授权公众号的令牌出错了get_refresh_authorizer_access_token(),返回信息:" + json, isException: false);
                        throw new Exception(json);
                    }
                    else
                    {
                        LogManage.Log("获取（刷新）授权公众号的令牌:" + appid, isException: false);
                    }

                    // WeChat may return a new refresh token. It replaces the stored one so the
                    // next refresh sends the current value.
                    if (dictionary.ContainsKey("authorizer_access_token"))
                    {
                        authorizerToken.authorizer_access_token = dictionary["authorizer_access_token"];
                    }

                    if (dictionary.ContainsKey("authorizer_refresh_token"))
                    {
                        authorizerToken.authorizer_refresh_token = dictionary["authorizer_refresh_token"];
                    }

                    if (dictionary.ContainsKey("expires_in"))
                    {
                        // Example: expires_in 7200 gives an expiry 7140 seconds from now, which
                        // the check above then compares on later calls.
                        authorizerToken.expires_in = DateTime.Now.AddSeconds(Convert.ToDouble(dictionary["expires_in"]) - 60);
                    }

                    // Persists the refreshed tokens exactly as get_authorizer_access_token does:
                    // update the existing element or append a new appid element with an empty
                    // jsapi_ticket child.
                    lock (WeiXinOpenConfig.lockconfigpath)
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.XmlResolver = null;
                        xmlDoc.Load(WeiXinOpenConfig.ConfigPath);

                        XmlElement xe = (XmlElement)xmlDoc.SelectSingleNode(string.Format("/Config/appids/appid[@appid=\"{0}\"]/authorizer_access_token", authorizerToken.authorizer_appid));
                        if (xe != null)
                        {
                            xe.Attributes["authorizer_access_token"].Value = authorizerToken.authorizer_access_token;
                            xe.Attributes["authorizer_refresh_token"].Value = authorizerToken.authorizer_refresh_token;
                            xe.Attributes["authorizer_appid"].Value = authorizerToken.authorizer_appid;
                            xe.Attributes["expires_in"].Value = authorizerToken.expires_in.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                        else
                        {
                            XmlNode xml = xmlDoc.SelectSingleNode("/Config/appids");
                            XmlElement xe2 = xmlDoc.CreateElement("appid");
                            xe2.SetAttribute("appid", authorizerToken.authorizer_appid);
                            xe = xmlDoc.CreateElement("authorizer_access_token");
                            xe.SetAttribute("authorizer_access_token", authorizerToken.authorizer_access_token);
                            xe.SetAttribute("authorizer_refresh_token", authorizerToken.authorizer_refresh_token);
                            xe.SetAttribute("authorizer_appid", authorizerToken.authorizer_appid);
                            xe.SetAttribute("expires_in", authorizerToken.expires_in.ToString("yyyy-MM-dd HH:mm:ss"));

                            XmlElement xe1 = xmlDoc.CreateElement("jsapi_ticket");
                            xe1.SetAttribute("jsapitoken", "");
                            xe1.SetAttribute("DateTime", "1990-06-01 06:06:06");

                            xe2.AppendChild(xe);
                            xe2.AppendChild(xe1);

                            xml.AppendChild(xe2);
                        }
                        xmlDoc.Save(WeiXinOpenConfig.ConfigPath);  
                    }

                    
                }
            }

            // Returns the list entry itself, not a copy. Get_Param_Access_Token reads only its
            // authorizer_access_token.
            return authorizerToken;
        }

        /// <summary>
        /// 获取授权方的帐号基本信息
        /// </summary>
        /// <param name="appid">授权方appid</param>
        /// <returns></returns>
        public static Minera Get_Authorizer_Info(string appid)
        {
            // Fetches the account's profile and permission data through the platform token. This
            // needs no account token, so it also works before the account has any cached entry.
            string url = @"https://api.weixin.qq.com/cgi-bin/component/api_get_authorizer_info?component_access_token=" + get_component_access_token();

            StringBuilder sb = new StringBuilder();

            sb.Append("{");
            sb.AppendFormat(@"""{0}"":""{1}"",", "component_appid", WeiXinOpenConfig.component_appid);
            sb.AppendFormat(@"""{0}"":""{1}"",", "authorizer_appid", appid);
            sb.Append("}");

            string json = PostResponseString(url, sb.ToString());
            Dictionary<string, string> dictionary = JsonToDictionary(json);
            Minera minera = new Minera();

            if (dictionary.ContainsKey("authorizer_info"))
            {
                // Profile fields come from the nested authorizer_info object, which is JSON text
                // in the flattened dictionary and is parsed a second time here.
                Dictionary<string, string> infoDictionary = JsonToDictionary(dictionary["authorizer_info"]);
                if (infoDictionary.ContainsKey("nick_name"))
                {
                    minera.nick_name = infoDictionary["nick_name"];
                }

                if (infoDictionary.ContainsKey("head_img"))
                {
                    minera.head_img = infoDictionary["head_img"];
                }

                if (infoDictionary.ContainsKey("service_type_info"))
                {
                    // service_type_info and verify_type_info are objects themselves. Only their id
                    // value is kept, and an object without id throws KeyNotFoundException.
                    minera.service_type_info = JsonToDictionary(infoDictionary["service_type_info"])["id"];
                }

                if (infoDictionary.ContainsKey("verify_type_info"))
                {
                    minera.verify_type_info = JsonToDictionary(infoDictionary["verify_type_info"])["id"];
                }

                if (infoDictionary.ContainsKey("user_name"))
                {
                    minera.user_name = infoDictionary["user_name"];
                }

                if (infoDictionary.ContainsKey("alias"))
                {
                    minera.alias = infoDictionary["alias"];
                }

                if (infoDictionary.ContainsKey("qrcode_url"))
                {
                    minera.qrcode_url = infoDictionary["qrcode_url"];
                }
            }

            // The appid and the permission list come from authorization_info. func_info is kept as
            // the raw JSON text of that list, not parsed.
            if (dictionary.ContainsKey("authorization_info"))
            {
                Dictionary<string, string> dictinfo = JsonToDictionary(dictionary["authorization_info"]);

                if (dictinfo.ContainsKey("authorizer_appid"))
                {
                    minera.appid = dictinfo["authorizer_appid"];
                }

                if (dictinfo.ContainsKey("func_info"))
                {
                    minera.func_info = dictinfo["func_info"];
                }
            }

            // Sections or fields missing from the reply leave the matching Minera properties unset
            // instead of raising an error.
            return minera;
        }

        /// <summary>
        /// 获取授权方的选项设置信息
        /// </summary>
        /// <param name="option_name_value">选项名，此选项名需要与设置时的选项名一致</param>
        /// <param name="appid">授权方appid</param>
        /// <returns>选项值（option_value）</returns>
        public static string Get_Authorizer_Option(string option_name_value, string appid)
        {
            string url = @"https://api.weixin.qq.com/cgi-bin/component/api_get_authorizer_option?component_access_token=" + get_component_access_token();

            StringBuilder sb = new StringBuilder();

            sb.Append("{");
            sb.AppendFormat(@"""{0}"":""{1}"",", "component_appid", WeiXinOpenConfig.component_appid);
            sb.AppendFormat(@"""{0}"":""{1}"",", "authorizer_appid", appid);
            sb.AppendFormat(@"""{0}"":""{1}"",", "option_name", option_name_value);
            sb.Append("}");

            string json = PostResponseString(url, sb.ToString());
            Dictionary<string, string> dictionary = JsonToDictionary(json);
            // A reply without option_value, such as an error reply, throws KeyNotFoundException
            // instead of returning an error code.
            return dictionary["option_value"];
        }

        /// <summary>
        /// 设置授权方的选项信息
        /// </summary>
        /// <param name="appid"></param>
        public static StateMsg Set_Authorizer_Option(string option_name, string option_value, string appid)
        {
            string url = @"https://api.weixin.qq.com/cgi-bin/component/api_set_authorizer_option?component_access_token=" + get_component_access_token();

            StringBuilder sb = new StringBuilder();

            sb.Append("{");
            sb.AppendFormat(@"""{0}"":""{1}"",", "component_appid", WeiXinOpenConfig.component_appid);
            sb.AppendFormat(@"""{0}"":""{1}"",", "authorizer_appid", appid);
            sb.AppendFormat(@"""{0}"":""{1}"",", "option_name", option_name);
            sb.AppendFormat(@"""{0}"":""{1}"",", "option_value", option_value);
            sb.Append("}");

            string json = PostResponseString(url, sb.ToString());
            Dictionary<string, string> dictionary = JsonToDictionary(json);

            // Both errcode and errmsg must be in the reply, or building the result throws
            // KeyNotFoundException.
            return new StateMsg
            {
                errcode = dictionary["errcode"],
                errmsg = dictionary["errmsg"],
            };
        }


        /// <summary>
        /// 获取微信OAuth登陆地址2
        /// </summary>
        /// <param name="url">登陆成功时，需要跳转到的地址</param>
        /// <param name="param">自定义参数</param>
        /// <param name="scope">权限</param>
        /// <returns></returns>
        public static string GetOAuthoUrl2(string url, string param, string appid, params Scope[] scope)
        {
            //授权后重定向的回调链接地址，请使用urlEncode对链接进行处理
            string redirect_uri = System.Web.HttpUtility.UrlEncode(url, Encoding.UTF8);
            // Joins the scope names with commas and then drops the trailing comma. For example,
            // two scopes named a and b give "a,b"; with no scopes the URL carries an empty scope
            // value.
            string scopevalue = string.Empty;
            foreach (var s in scope)
            {
                scopevalue += string.Format("{0},", s);
            }
            if (scopevalue.Length > 0)
                scopevalue = scopevalue.Remove(scopevalue.Length - 1);

            // The callback URL is UTF-8 URL-encoded, but param is placed into state exactly as
            // passed. The component_appid marks this as a login on behalf of the authorized
            // account.
            string authorzserurl = string.Format("https://open.weixin.qq.com/connect/oauth2/authorize?appid={0}&redirect_uri={1}&response_type=code&scope={2}&state={3}&component_appid={4}#wechat_redirect", appid, redirect_uri, scopevalue, param, WeiXinOpenConfig.component_appid);
            return authorzserurl;
        }

        /// <summary>
        /// 获取授权用户的 access_token
        /// </summary>
        /// <param name="code">用户授权后返回的code</param>
        /// <returns></returns>
        public static WebAccessToken get_access_token(string code, string appid)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();

            // Up to three attempts. The second one forces a fresh platform token, so a platform
            // token the server rejected is replaced before the last attempt.
            for (int i = 1; i <= 3; i++)
            {
                // A new URL is built on each attempt, because the platform token may have changed
                // between attempts.
                string url = string.Format("https://api.weixin.qq.com/sns/oauth2/component/access_token?appid={0}&code={1}&grant_type=authorization_code&component_appid={2}&component_access_token={3}",
                appid, code, WeiXinOpenConfig.component_appid, get_component_access_token((i == 2 ? true : false)));

                string data = GetResponseString(url);

                dictionary = JsonToDictionary(data);


                if (dictionary.ContainsKey("errcode"))
                {
                    // Only the six listed error codes are retried, after a 200 ms pause. Any other
                    // errcode is logged and thrown at once.
                    if (i <= 3 && (dictionary["errcode"] == "40001" ||
                        dictionary["errcode"] == "42006" ||
                        dictionary["errcode"] == "42001" ||
                        dictionary["errcode"] == "42002" ||
                        dictionary["errcode"] == "40094" ||
                        dictionary["errcode"] == "42003"))
                    {
                        LogManage.Log(appid + "get_access_token:" + string.Format("获取失败,重复获取."), isException: false);
                        System.Threading.Thread.Sleep(200);
                        continue;
                    }

                    LogManage.Log("get_access_token:" + string.Format(appid + "获取失败,code:{0},errmsg:{1}",
                                                         dictionary["errcode"],
                                                         dictionary["errmsg"]), isException: false);

                    throw new Exception(string.Format("获取失败,code:{0},errmsg:{1}",
                                                        dictionary["errcode"],
                                                        dictionary["errmsg"]));
                }
                // A reply without errcode ends the loop and is taken as success.
                break;

            }

            // If all three attempts hit retryable codes, the loop ends with the error reply still
            // in the dictionary, and the access_token lookup here throws KeyNotFoundException.
            return new WebAccessToken
            {
                access_token = dictionary["access_token"],
                expires_in = dictionary["expires_in"],
                openid = dictionary["openid"],
                refresh_token = dictionary["refresh_token"],
                scope = dictionary["scope"]   //这个值很关键，通过用户授权获取的
            };
        }

        /// <summary>
        /// 获取用户刷新验证码
        /// </summary>
        /// <param name="refresh_token">用户授权后返回的refreshToken</param>
        /// <returns></returns>
        public static WebAccessToken get_refresh_access_token(string refresh_token, string appid)
        {
            // A single attempt with the current platform token; unlike get_access_token there is
            // no retry and no forced refresh.
            string url = string.Format("https://api.weixin.qq.com/sns/oauth2/component/refresh_token?appid={0}&grant_type=refresh_token&component_appid={1}&component_access_token={2}&refresh_token={3}",
                appid, WeiXinOpenConfig.component_appid, get_component_access_token(), refresh_token);

            string data = GetResponseString(url);

            Dictionary<string, string> dictionary = JsonToDictionary(data);
            // Any errcode in the reply is logged and thrown with its code and message. The success
            // fields below are all required.
            if (dictionary.ContainsKey("errcode"))
            {
                LogManage.Log("get_refresh_access_token:" + string.Format("获取失败,code:{0},errmsg:{1}",
                                                     dictionary["errcode"],
                                                     dictionary["errmsg"]), isException: false);

                throw new Exception(string.Format("获取失败,code:{0},errmsg:{1}",
                                                    dictionary["errcode"],
                                                    dictionary["errmsg"]));
            }

            return new WebAccessToken
            {
                access_token = dictionary["access_token"],
                expires_in = dictionary["expires_in"],
                openid = dictionary["openid"],
                refresh_token = dictionary["refresh_token"],
                scope = dictionary["scope"]
            };
        }

        /// <summary>
        /// 获取用户基本信息（需scope为 snsapi_userinfo）
        /// </summary>
        /// <param name="openid"></param>
        /// <param name="access_token"></param>
        /// <returns></returns>
        public static ReceiveUser GetSnsUserInfo(string openid, string access_token)
        {
            // Strips any suffix after the separator, so an openid carrying extra data can be
            // passed in directly.
            openid = WeiXinOpenRequest.GetOpenId(openid);

            string url = string.Format("https://api.weixin.qq.com/sns/userinfo?access_token={0}&openid={1}&lang={2}", access_token, openid, "zh_CN");
            // Sent as a POST with an empty body; all parameters are in the query string and the
            // language is fixed to zh_CN.
            string json = PostResponseString(url, string.Empty);
            Dictionary<string, string> dictionary = JsonToDictionary(json);

            // WeChat error codes become exceptions carrying the text that ErrorMsg.GetMsg maps
            // them to.
            if (dictionary.ContainsKey("errcode"))
            {
                var error = dictionary["errcode"];
                throw new Exception(ErrorMsg.GetMsg(error));
            }

            // Each field is copied only when the reply has it, so missing fields stay unset rather
            // than throwing.
            ReceiveUser user = new ReceiveUser();

            if (dictionary.ContainsKey("nickname"))
            {
                user.nickname = dictionary["nickname"];
            }

            if (dictionary.ContainsKey("openid"))
            {
                user.openid = dictionary["openid"];
            }

            if (dictionary.ContainsKey("sex"))
            {
                user.sex = dictionary["sex"];
            }

            if (dictionary.ContainsKey("province"))
            {
                user.province = dictionary["province"];
            }

            if (dictionary.ContainsKey("city"))
            {
                user.city = dictionary["city"];
            }

            if (dictionary.ContainsKey("country"))
            {
                user.country = dictionary["country"];
            }

            if (dictionary.ContainsKey("headimgurl"))
            {
                user.headimgurl = dictionary["headimgurl"];
            }
            if (dictionary.ContainsKey("privilege"))
            {
                user.privilege = dictionary["privilege"];
            }
            if (dictionary.ContainsKey("unionid"))
            {
                user.unionid = dictionary["unionid"];
            }

            return user;
        }

        /// <summary>
        /// 4获取微信OAuth登陆地址
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string GetWeiXinOAuthoUrl(string url)
        {
            // Starts empty, so a failed pre-auth request still produces a URL, one with an empty
            // pre_auth_code.
            string pre_auth_code = "";

            try
            {
                //预授权码
                pre_auth_code = get_pre_authorization_code().code;
                LogManage.Log("pre_auth_code:" + pre_auth_code, isException: false);
            }
            catch (Exception ex)
            {
                LogManage.Log("GetWeiXinOAuthoUrl:" + ex.Message, isException: false);
            }
            //授权后重定向的回调链接地址，请使用urlEncode对链接进行处理                      
            string authorzserurl = @"https://mp.weixin.qq.com/cgi-bin/componentloginpage?component_appid=" + WeiXinOpenConfig.component_appid + @"&pre_auth_code=" + pre_auth_code + "&redirect_uri=" + HttpUtility.UrlEncode(url);

            // Only the callback URL is encoded; the component appid and the pre-auth code are
            // inserted as they are.
            return authorzserurl;
        }

        #region 临时素材

        #region 辅助

        /// <summary>
        /// 根据当前全局Token获取参数
        /// </summary>
        /// <returns></returns>
        private static string Get_Param_Access_Token(string appid, bool isRefresh = false)
        {
            // Calls the refresh method, which returns the cached token unless it has expired or
            // isRefresh is true. The result is therefore a usable access_token fragment for
            // whichever API call follows.
            AuthorizerToken token = get_refresh_authorizer_access_token(appid, isRefresh);

            // Produces only the "access_token=..." fragment; callers place it after "?" and add
            // their own parameters with "&".
            return string.Format("access_token={0}", token.authorizer_access_token);
        }

        /// <summary>
        /// 获取jsapi_ticket
        /// </summary>
        /// <returns></returns>
        public static string Access_JsApiToken(string appid, bool isRefresh = false)
        {
            // The outer catch turns every failure into an empty string, so callers such as
            // Signature cannot tell a failure apart from a real ticket.
            try
            {
                AuthorizerToken token;
                lock (lock_list_Authorizer_Token)
                {
                    // Only the lookup runs under the list lock; the entry found is then read and
                    // updated outside it. An unknown appid gives null, and the null dereference
                    // below ends in the outer catch.
                    token = Authorizer_Token_list.Where(a => a.authorizer_appid == appid).FirstOrDefault();
                }

                Wechat.Model.JsApiToken jsApiToken = token.jsapitoken;

                //存在设计缺陷(由于靜態方法的限制，所以全局鎖不是應用于某一個access_token，而是針對所有公眾號的access_token,應該識別具體公眾號來加鎖)
                for (int i = 1; i <= 3; i++)
                {
                    lock (_lockToken)
                    {
                        // The ticket is reused until it is more than 1 hour 50 minutes old. For
                        // example, a ticket fetched at 10:00 is returned as-is at 11:49 and
                        // fetched again at 11:51.
                        if (isRefresh || jsApiToken == null || DateTime.Now - jsApiToken.GetAccessTokenDateTime > new TimeSpan(1, 50, 0))
                        {
                            // On the second attempt the account token is refreshed by force, so a
                            // rejected account token is replaced before the ticket is requested
                            // again.
                            string result = GetResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/ticket/getticket?{0}&type=jsapi", Get_Param_Access_Token(appid, (i == 2 ? true : false))));

                            Dictionary<string, string> dictinfo = JsonToDictionary(result);
                            // Success is judged by errmsg "ok", ignoring case. A reply without
                            // errmsg throws KeyNotFoundException, which the outer catch turns into
                            // an empty string.
                            if (dictinfo["errmsg"].ToLower() != "ok")
                            {
                                // The six listed codes are retried after 200 ms. The pause happens
                                // inside _lockToken, so other accounts waiting for a ticket are
                                // held up during it.
                                if (i <= 3 && (dictinfo["errcode"] == "40001" ||
                                    dictinfo["errcode"] == "42006" ||
                                    dictinfo["errcode"] == "42001" ||
                                    dictinfo["errcode"] == "42002" ||
                                    dictinfo["errcode"] == "40094" ||
                                    dictinfo["errcode"] == "42003"))
                                {
                                    LogManage.Log(appid + "Access_JsApiToken:" + string.Format("获取失败,重复获取."), isException: false);
                                    System.Threading.Thread.Sleep(200);
                                    continue;
                                }

                                // Any other error code is logged and thrown. The outer catch then
                                // returns an empty string.
                                LogManage.Log(appid + "Access_JsApiToken:" + string.Format("获取失败,{0}",
                                                               ErrorMsg.GetMsg(dictinfo["errcode"])), isException: false);

                                throw new Exception(string.Format("获取失败,{0}",
                                                                ErrorMsg.GetMsg(dictinfo["errcode"])));
                            }

                            // A token without a ticket object gets a new one here, so it is
                            // attached to the list entry that later calls will find.
                            if (jsApiToken == null)
                            {
                                jsApiToken = new Wechat.Model.JsApiToken();
                                token.jsapitoken = jsApiToken;
                            }
                            // Memory is updated before the file is written. If the write fails,
                            // the method still returns empty, but the next call finds this fresh
                            // ticket and reuses it.
                            jsApiToken.GetAccessTokenDateTime = DateTime.Now;
                            jsApiToken.JsApi_Token = dictinfo["ticket"];

                            lock (WeiXinOpenConfig.lockconfigpath)
                            {
                                try
                                {
                                    XmlDocument xmlDoc = new XmlDocument();
                                    xmlDoc.XmlResolver = null;
                                    xmlDoc.Load(WeiXinOpenConfig.ConfigPath);

                                    // The element found is this account's jsapi_ticket element. An
                                    // account with no such element in the file makes the attribute
                                    // reads below throw.
                                    XmlElement xe = (XmlElement)xmlDoc.SelectSingleNode(string.Format("/Config/appids/appid[@appid=\"{0}\"]/jsapi_ticket", appid));

                                    // The element's text is a per-day count of ticket fetches,
                                    // judged by comparing the date of the last stored fetch with
                                    // today.
                                    string jishu = xe.Attributes["DateTime"].Value;
                                    if (!string.IsNullOrEmpty(jishu))
                                    {
                                        if (Convert.ToDateTime(jishu).Date != DateTime.Now.Date)
                                        {
                                            // The last fetch was on another day, so the count
                                            // restarts at 1. A newly added account takes this
                                            // branch, because its fixed timestamp is not today.
                                            xe.InnerText = "1";
                                        }
                                        else
                                        {
                                            // The same day, so the count is incremented. For
                                            // example, text "3" becomes "4". Text that is not a
                                            // number throws here and the save is skipped.
                                            xe.InnerText = (int.Parse(xe.InnerText) + 1).ToString();
                                        }
                                    }
                                    else
                                    {
                                        xe.InnerText = "1";
                                    }


                                    // Setting InnerText above replaced only the child text and
                                    // left the attributes in place. Here the ticket and fetch time
                                    // are written in the same format ReadComponent_Access_Toke
                                    // parses.
                                    xe.Attributes["jsapitoken"].Value = jsApiToken.JsApi_Token;
                                    xe.Attributes["DateTime"].Value = jsApiToken.GetAccessTokenDateTime.ToString("yyyy-MM-dd HH:mm:ss");

                                    xmlDoc.Save(WeiXinOpenConfig.ConfigPath);
                                }
                                catch (Exception ex)
                                {
                                    LogManage.Log("Access_JsApiToken:" + ex.Message, isException: false);
                                    // Logged here and rethrown to the outer catch, which returns
                                    // an empty string although the in-memory ticket was already
                                    // updated.
                                    throw ex;
                                }
                            }
                        }

                        // Reached after a reused or newly fetched ticket; both end the retry loop.
                        break;
                    }
                }    
                         

                // If all three attempts hit retryable codes, the loop ends without a new ticket
                // and the earlier cached ticket is returned, even when a refresh was forced.
                return jsApiToken.JsApi_Token;
            }
            catch (Exception ex)
            {
                // Any failure, including an unknown appid, is logged and reported as an empty
                // string, never as an exception.
                LogManage.Log("Access_JsApiToken():" + ex.Message, isException: false);
                return string.Empty;
            }
        }

        /// <summary>
        /// 静态加密
        /// </summary>
        /// <param name="url"></param>
        /// <param name="noncestr"></param>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public static string Signature(string url, string noncestr, string timestamp, string appid)
        {
            // The ticket comes through the cache in Access_JsApiToken. On failure it is empty, and
            // the signature is then computed over an empty ticket.
            string jsapi_ticket = Access_JsApiToken(appid);
            StringBuilder sb = new StringBuilder();

            // The four parameters are joined in this fixed key order. For example, ticket T, nonce
            // N, timestamp 1 and url U give "jsapi_ticket=T&noncestr=N&timestamp=1&url=U". The
            // page's JS-SDK config must use the same nonce, timestamp and url.
            sb.AppendFormat("jsapi_ticket={0}&", jsapi_ticket);
            sb.AppendFormat("noncestr={0}&", noncestr);
            sb.AppendFormat("timestamp={0}&", timestamp);
            sb.AppendFormat("url={0}", url);

            // HashPasswordForStoringInConfigFile returns upper-case hex of the SHA1 hash, so it is
            // lowered to the form WeChat compares against.
            string signature = FormsAuthentication.HashPasswordForStoringInConfigFile(sb.ToString(), "SHA1");

            return signature.ToLower();
        }

        /// <summary>
        /// 获取加密地址sgin
        /// </summary>
        /// <param name="url"></param>
        /// <param name="noncestr"></param>
        /// <param name="timestamp"></param>
        /// <param name="appid"></param>
        /// <param name="accesstoken"></param>
        /// <returns></returns>
        public static string AddrSign(string url, string noncestr, string timestamp, string appid, string accesstoken)
        {
            // Built the same way as Signature, but over the caller's access token and appid with
            // the keys in alphabetical order. Nothing is fetched from the cache.
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("accesstoken={0}&", accesstoken);
            sb.AppendFormat("appid={0}&", appid);
            sb.AppendFormat("noncestr={0}&", noncestr);
            sb.AppendFormat("timestamp={0}&", timestamp);
            sb.AppendFormat("url={0}", url);

            string signature = FormsAuthentication.HashPasswordForStoringInConfigFile(sb.ToString(), "SHA1");
            return signature.ToLower();
        }

        #endregion

        #endregion

        #region 发送客服消息

        /// <summary>
        /// 发送客服消息
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static StateMsg SendServiceMsg(string json, string appid)
        {

            // The caller's JSON is posted unchanged. Each call uses the cached account token,
            // which is refreshed only after it expires.
            string url = string.Format("https://api.weixin.qq.com/cgi-bin/message/custom/send?{0}", Get_Param_Access_Token(appid));
            string result = PostResponseString(url, json);

            Dictionary<string, string> dictionary = JsonToDictionary(result);

            // Both errcode and errmsg must be present; the caller checks errcode for success.
            return new StateMsg
            {
                errcode = dictionary["errcode"],            //需要判断“errcode”返回值是不是0
                errmsg = dictionary["errmsg"]
            };

        }

        #endregion

        #region 自定义菜单


        /// <summary>
        /// 创建菜单
        /// </summary>
        /// <returns></returns>
        public static StateMsg CreateMenu(string json, string appid)
        {
            // Holds the outcome of a second token check that runs only when creating the menu
            // fails, for the log line.
            string token = "";
            try
            {
                string url = string.Format("https://api.weixin.qq.com/cgi-bin/menu/create?{0}", Get_Param_Access_Token(appid));
                string result = PostResponseString(url, json);
                Dictionary<string, string> dictionary = JsonToDictionary(result);

                return new StateMsg
                {
                    errcode = dictionary["errcode"],            //需要判断“errcode”返回值是不是0
                    errmsg = dictionary["errmsg"]
                };
            }
            catch (Exception ex)
            {
                // Requests the token again to record whether the token step itself is failing.
                // This call may refresh the token as a side effect.
                try
                {
                    Get_Param_Access_Token(appid);
                    token = "ok";
                }
                catch (Exception ex1)
                {
                    token = ex1.Message;
                }
                LogManage.Log("创建菜单出错了Json:" + json + ",appid:" + appid + ",token:" + token, isException: false);
                // Every failure, whether in the network, the token or the parsing, is reported as
                // errcode "-2" with the exception message rather than thrown.
                return new StateMsg
                {
                    errcode = "-2",
                    errmsg = ex.Message
                };
            }
        }

        /// <summary>
        /// 删除菜单
        /// </summary>
        /// <param name="appid"></param>
        /// <returns></returns>
        public static StateMsg DeleteMenu(string appid)
        {
            // Deletion is a GET with no body; the reply's errcode and errmsg must be present.
            string url = string.Format("https://api.weixin.qq.com/cgi-bin/menu/delete?{0}", Get_Param_Access_Token(appid));
            string result = GetResponseString(url);
            Dictionary<string, string> dictionary = JsonToDictionary(result);

            return new StateMsg
            {
                errcode = dictionary["errcode"],            //需要判断“errcode”返回值是不是0
                errmsg = dictionary["errmsg"]
            };
        }

        /// <summary>
        /// 查询菜单
        /// </summary>
        /// <returns></returns>
        public static string GetMenu(string appid)
        {
            string url = string.Format("https://api.weixin.qq.com/cgi-bin/menu/get?{0}", Get_Param_Access_Token(appid));
            string result = GetResponseString(url);

            Dictionary<string, string> dictionary = JsonToDictionary(result);

            // Any errcode fails here. A successful menu reply has no errcode, so its raw JSON is
            // returned unparsed.
            if (dictionary.ContainsKey("errcode"))
            {
                LogManage.Log("GetMenu:" + ErrorMsg.GetMsg(dictionary["errcode"]), isException: false);
                throw new Exception(ErrorMsg.GetMsg(dictionary["errcode"]));
            }

            return result;
        }

        #endregion

        #region 用户分组增删改查

        /// <summary>
        /// 用户分组增删改查
        /// </summary>
        /// <param name="json"></param>
        /// <param name="groupType"></param>
        /// <param name="appid"></param>
        public static Result Groups<Result>(string json, GroupsType groupType, string appid)
        {
            // Picks the endpoint from groupType and posts the caller's JSON as the body. A value
            // not listed leaves result empty.
            string result = string.Empty;
            switch (groupType)
            {
                case GroupsType.Create:
                    result = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/groups/create?{0}", Get_Param_Access_Token(appid)), json);
                    break;
                case GroupsType.Get:
                    result = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/groups/get?{0}", Get_Param_Access_Token(appid)), json);
                    break;
                case GroupsType.GetID:
                    result = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/groups/getid?{0}", Get_Param_Access_Token(appid)), json);
                    break;
                case GroupsType.Update:
                    result = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/groups/update?{0}", Get_Param_Access_Token(appid)), json);
                    break;
                case GroupsType.Change:
                    result = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/groups/members/update?{0}", Get_Param_Access_Token(appid)), json);
                    break;
            }

            Type type = typeof(Result);
            // Result must have a public parameterless constructor, since Activator builds it
            // before the reply is mapped.
            Result model = (Result)Activator.CreateInstance(type);

            Dictionary<string, string> dictionary = JsonToDictionary(result);

            // Result's properties are filled by name from the reply's top-level keys or the nested
            // group keys. Values are strings, so mapped properties must accept strings.
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(type);

            switch (groupType)
            {
                case GroupsType.Create:

                    // dynamic lets one variable hold either the top-level dictionary or the nested
                    // one; member calls on it are bound at run time.
                    dynamic dict;

                    // When errcode is present and nonzero, the fields come from the top level;
                    // otherwise they are read from the nested "group" object of the new group.
                    // GroupsType.Get maps nothing, so it returns a default model.
                    if (dictionary.ContainsKey("errcode") && dictionary["errcode"] != "0")
                    {
                        dict = dictionary;
                    }
                    else
                    {
                        // On success the new group's fields are read from the nested group object.
                        // A reply without group throws KeyNotFoundException.
                        dict = JsonToDictionary(dictionary["group"]);
                    }

                    foreach (PropertyDescriptor property in properties)
                    {
                        if (dict.ContainsKey(property.Name))
                        {
                            property.SetValue(model, dict[property.Name]);
                        }
                    }
                    break;
                case GroupsType.GetID:
                case GroupsType.Update:
                case GroupsType.Change:

                    // These replies carry their fields at the top level, for example errcode and
                    // errmsg, so the dictionary is mapped directly.
                    dynamic dict1 = dictionary;

                    foreach (PropertyDescriptor property in properties)
                    {
                        if (dict1.ContainsKey(property.Name))
                        {
                            property.SetValue(model, dict1[property.Name]);
                        }
                    }
                    break;
            }

            return model;

        }

        /// <summary>
        /// 获取分组信息
        /// </summary>
        /// <param name="appid"></param>
        /// <returns></returns>
        public static List<ReceiveGetGroupMsg> GetGroups(string appid)
        {
            string result = string.Empty;

            // The group list is fetched by POST with an empty body.
            result = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/groups/get?{0}", Get_Param_Access_Token(appid)), string.Empty);

            List<ReceiveGetGroupMsg> groupList = new List<ReceiveGetGroupMsg>();
            // The reply is parsed into a JObject before the error check, so a body that is not
            // JSON throws here rather than being reported as an errcode.
            JObject jo = JObject.Parse(result);

            Dictionary<string, string> dictionary = JsonToDictionary(result);

            if (dictionary.ContainsKey("errcode"))
            {
                LogManage.Log("GetGroups:" + ErrorMsg.GetMsg(dictionary["errcode"]), isException: false);
                throw new Exception(ErrorMsg.GetMsg(dictionary["errcode"]));
            }

            // A reply without a groups array throws NullReferenceException here.
            JToken[] data = jo["groups"].ToArray();

            foreach (JToken item in data)
            {
                JObject dict = JObject.Parse(item.ToString());

                ReceiveGetGroupMsg model = new ReceiveGetGroupMsg();

                // Only id, name and count are copied; other keys are ignored.
                foreach (var key in dict)
                {
                    switch (key.Key)
                    {
                        case "id":
                            model.id = key.Value.ToString();
                            break;
                        case "name":
                            model.name = key.Value.ToString();
                            break;
                        case "count":
                            // count must be an integer, or int.Parse throws and the whole list is
                            // lost.
                            model.count = int.Parse(key.Value.ToString());
                            break;
                        default:
                            break;
                    }
                }

                groupList.Add(model);
            }
            return groupList;
        }

        #endregion

        #region 素材管理

        /// <summary>
        /// (新增临时素材)
        /// 
        /// 公众号经常有需要用到一些临时性的多媒体素材的场景。例如，在使用“被动响应消息时”，需要回复图片；或者在使用客服消息接口时，需要发送图片或视频等。因此这些多媒体文件适合以微信服务器作为中介，第三方公众号将需要发送的媒体文件先上传到微信服务器，让微信服务器帮助保存一段时期（目前是3天），后续若用户需要该文件，公众号可以直接向微信服务器请求该多媒体文件进行使用。
        /// 
        /// 支持格式
        /// 
        /// 2.公众号需使用以下方法来调用接口。其中，单张图片文件大小不能超过2MB，支持bmp/png/jpeg/jpg/gif格式
        /// 
        /// 图片（image）: 2M，支持bmp/png/jpeg/jpg/gif格式
        /// 语音（voice）：2M，播放长度不超过60s，支持AMR\MP3格式
        /// 视频（video）：10MB，支持MP4格式
        /// 
        /// https://developers.weixin.qq.com/doc/offiaccount/Asset_Management/New_temporary_materials.html
        /// 
        /// https://api.weixin.qq.com/cgi-bin/materia/add_material 永久素材
        /// 
        /// </summary>
        /// <param name="uploadType"></param>
        /// <param name="filePath"></param>
        /// <param name="appid"></param>
        /// <returns></returns>
        public static string MultimediaUploading(UploadType uploadType, string filePath, string appid)
        {

            // A missing local file is logged and thrown before any token or network work.
            if (!File.Exists(filePath))
            {
                LogManage.Log("MultimediaUploading:文件不存在" + filePath, isException: false);
                throw new Exception("文件不存在:" + filePath);
            }




            // The upload type's enum name is sent as the type value, and this endpoint is called
            // over plain http.
            string url = string.Format("http://file.api.weixin.qq.com/cgi-bin/media/upload?{0}&type={1}", Get_Param_Access_Token(appid), uploadType);


            WebClient client = new WebClient();
            // Proxy is set to null, so the upload goes straight out and skips any configured
            // system proxy.
            client.Credentials = CredentialCache.DefaultCredentials;
            client.Proxy = null;

            string result = string.Empty;
            try
            {
                // UploadFile posts the file as multipart form data and returns the raw reply
                // bytes, which are decoded as UTF-8.
                byte[] buffer = client.UploadFile(url, "POST", filePath);
                result = Encoding.UTF8.GetString(buffer, 0, buffer.Length);
            }
            catch (Exception ex)
            {
                LogManage.Log("MultimediaUploading:" + ex.Message, isException: false);
                throw ex;
            }

            Dictionary<string, string> dictionary = JsonToDictionary(result);
            // An errcode is turned into an exception with its mapped message. Otherwise media_id
            // must be present, or the lookup throws.
            if (dictionary.ContainsKey("errcode"))
            {
                LogManage.Log("MultimediaUploading:" + string.Format("获取失败,{0}",
                                                ErrorMsg.GetMsg(dictionary["errcode"])), isException: false);

                throw new Exception(string.Format("获取失败,{0}",
                                                ErrorMsg.GetMsg(dictionary["errcode"])));
            }

            return dictionary["media_id"];
        }

        /// <summary>
        ///  (获取临时素材下载文件)
        /// </summary>
        /// <param name="mediaid"></param>
        /// <param name="filePath"></param>
        public static void MultimediaDownLoading(string mediaid, string filePath, string appid)
        {
            // The target file must already exist; the download overwrites it. GetTempMultimedia
            // instead deletes an existing file first.
            if (!File.Exists(filePath))
            {
                LogManage.Log("MultimediaDownLoading:文件不存在" + filePath, isException: false);
                throw new Exception("文件不存在:" + filePath);
            }

            string url = string.Format("http://file.api.weixin.qq.com/cgi-bin/media/get?{0}&media_id={1}", Get_Param_Access_Token(appid), mediaid);
            WebClient client = new WebClient();
            client.Credentials = CredentialCache.DefaultCredentials;
            client.Proxy = null;

            try
            {
                // The body is saved as it is. An error reply from WeChat is also written into the
                // file instead of raising an error.
                client.DownloadFile(url, filePath);
            }
            catch (Exception ex)
            {
                LogManage.Log("MultimediaDownLoading:" + ex.Message, isException: false);
                throw ex;
            }
        }

        /// <summary>
        /// 上传临时素材文件
        /// </summary>
        /// <param name="uploadType"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static MultimediasReceiveUploadTemp UploadingTempMultimedia(UploadType uploadType, string filePath, string appid)
        {
            MultimediasReceiveUploadTemp result = new MultimediasReceiveUploadTemp();

            // Local checks report errcode "no" in the result instead of throwing; only server
            // errors carry a WeChat code.
            if (!File.Exists(filePath))
            {
                result.errmsg = "文件不存在:" + filePath;
                result.errcode = "no";
                return result;
            }


            FileInfo fileInfo = new FileInfo(filePath);
            #region 构造boundary

            string boundary = string.Format("&filename={0}&filelength={1}&content-type=", fileInfo.Name, fileInfo.Length);

            switch (uploadType)
            {
                case UploadType.image:
                    // Images may be .jpg or .png; thumbnails must be .jpg, video .mp4 and voice
                    // .amr. The extension is compared in lower case, so ".JPG" also passes.
                    if (fileInfo.Extension.ToLower() != ".jpg" && fileInfo.Extension.ToLower() != ".png")
                    {
                        result.errmsg = "只支持.jpg格式";
                        result.errcode = "no";
                        return result;
                    }
                    boundary += "image%2Fjpg";
                    break;
                case UploadType.thumb:
                    if (fileInfo.Extension.ToLower() != ".jpg")
                    {
                        result.errmsg = "只支持.jpg格式";
                        result.errcode = "no";
                        return result;
                    }
                    boundary += "image%2Fjpg";
                    break;
                case UploadType.video:
                    if (fileInfo.Extension.ToLower() != ".mp4")
                    {
                        result.errmsg = "只支持.mp4格式";
                        result.errcode = "no";
                        return result;
                    }
                    boundary += "video%2Fmpeg4";
                    break;
                case UploadType.voice:
                    if (fileInfo.Extension.ToLower() != ".amr")
                    {
                        result.errmsg = "只支持.amr格式";
                        result.errcode = "no";
                        return result;
                    }
                    boundary += "audio%2Famr";
                    break;

            }

            #endregion 构造boundary

            // Unlike MultimediaUploading, this upload goes over https through PostFormFile.
            string url = string.Format("https://api.weixin.qq.com/cgi-bin/media/upload?{0}&type={1}", Get_Param_Access_Token(appid), uploadType);

            Dictionary<string, string> files = new Dictionary<string, string>();

            files.Add("media", filePath);
            // The file is sent under the form field name media.
            string postresult = Wechat.WeiXin.BaseRequest.PostFormFile(url, files);
            Dictionary<string, string> dictionary = Wechat.WeiXin.BaseRequest.JsonToDictionary(postresult);

            if (dictionary.ContainsKey("errcode"))
            {
                result.errcode = dictionary["errcode"];
                result.errmsg = Wechat.ErrorMsg.GetMsg(result.errcode);
            }
            else
            {
                result.errcode = "0";
                // created_at is converted from the server's timestamp by DateTimeConvert.GetTime,
                // and errcode "0" marks success.
                result.created_at = Wechat.DateTimeConvert.GetTime(dictionary["created_at"]);
                result.media_id = dictionary["media_id"];
                result.type = uploadType.ToString();
            }


            return result;

        }


        /// <summary>
        /// (获取临时素材)
        /// </summary>
        /// <param name="mediaid"></param>
        /// <param name="filePath"></param>
        public static StateMsg GetTempMultimedia(string mediaid, string filePath, string appid)
        {
            //删除原有临
            if (File.Exists(filePath)) File.Delete(filePath);

            // Any old file at the path has already been deleted, so on failure no stale content is
            // left behind.
            string url = string.Format("https://api.weixin.qq.com/cgi-bin/media/get?{0}&media_id={1}", Get_Param_Access_Token(appid), mediaid);

            WebClient client = new WebClient();
            client.Credentials = CredentialCache.DefaultCredentials;
            client.Proxy = null;

            StateMsg result = new StateMsg(); ;
            try
            {
                client.DownloadFile(url, filePath);
                // Failures are rethrown below after logging, so any result this method returns has
                // errcode "0".
                result.errcode = "0";
            }
            catch (Exception ex)
            {
                result.errcode = "no";
                result.errmsg = ex.Message;

                LogManage.Log("GetTempMultimedia:" + ex.Message, isException: false);
                throw ex;
            }

            return result;
        }

        #endregion

        #region 永久素材

        /// <summary>
        /// 新增永久图文素材
        /// 图文为
        /// </summary>
        /// <param name="sendNes"></param>
        /// <param name="appid"></param>
        /// <returns></returns>
        public static MultimediasReceiveNew AddNews(MultimediasSendNew sendNes, string appid)
        {
            // The permanent-article endpoint; sendNes.ToJson supplies the whole body.
            string url = string.Format("https://api.weixin.qq.com/cgi-bin/material/add_news?{0}", Get_Param_Access_Token(appid));

            string jdata = sendNes.ToJson();

            string postresult = Wechat.WeiXin.BaseRequest.PostResponseString(url, jdata);

            Dictionary<string, string> dictionary = Wechat.WeiXin.BaseRequest.JsonToDictionary(postresult);

            MultimediasReceiveNew result = new MultimediasReceiveNew();

            if (dictionary.ContainsKey("errcode"))
            {
                result.errcode = dictionary["errcode"];
                result.errmsg = dictionary["errmsg"];
            }

            // media_id is read only when the result's state reports success. A reply without
            // errcode leaves the result in its initial state.
            if (result.state)
            {
                result.media_id = dictionary["media_id"];
            }

            return result;

        }

        /// <summary>
        /// 更新永久图文素材
        /// </summary>
        /// <param name="sendNes"></param>
        /// <param name="appid"></param>
        /// <returns></returns>
        public static MultimediasReceiveNew UpdateNews(MultimediasSendUpdateNew sendNes, string appid)
        {
            string url = string.Format("https://api.weixin.qq.com/cgi-bin/material/update_news?{0}", Get_Param_Access_Token(appid));

            string jdata = sendNes.ToJson();

            string postresult = Wechat.WeiXin.BaseRequest.PostResponseString(url, jdata);

            Dictionary<string, string> dictionary = Wechat.WeiXin.BaseRequest.JsonToDictionary(postresult);

            MultimediasReceiveNew result = new MultimediasReceiveNew();
            if (dictionary.ContainsKey("errcode"))
            {
                result.errcode = dictionary["errcode"];
                // Unlike AddNews, the error text comes from ErrorMsg.GetMsg rather than from the
                // server's errmsg.
                result.errmsg = Wechat.ErrorMsg.GetMsg(dictionary["errcode"]);
            }

            if (result.state)
            {
                // An update reply carries no media_id, so the request's own id is returned on
                // success.
                result.media_id = sendNes.media_id;
            }

            return result;
        }

        /// <summary>
        /// 上传永久素材  不包括视频
        /// </summary>
        /// <param name="uploadType"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static MultimediasReceiveUploadTemp UploadingMultimedia(UploadType uploadType, string filePath, string appid)
        {
            MultimediasReceiveUploadTemp result = new MultimediasReceiveUploadTemp();

            if (!File.Exists(filePath))
            {
                result.errmsg = "文件不存在:" + filePath;
                result.errcode = "no";
                return result;
            }


            FileInfo fileInfo = new FileInfo(filePath);
            string url;


            // Permanent uploads accept only .jpg for images, while UploadingTempMultimedia also
            // allows .png.
            switch (uploadType)
            {
                case UploadType.image:
                    if (fileInfo.Extension.ToLower() != ".jpg") 
                    {
                        result.errmsg = "只支持.jpg格式";
                        result.errcode = "no";
                        return result;
                    }              
                    break;
                case UploadType.thumb:
                    if (fileInfo.Extension.ToLower() != ".jpg")
                    {
                        result.errmsg = "只支持.jpg格式";
                        result.errcode = "no";
                        return result;
                    }                   
                    break;
                case UploadType.video:
                    if (fileInfo.Extension.ToLower() != ".mp4")
                    {
                        result.errmsg = "只支持.mp4格式";
                        result.errcode = "no";
                        return result;
                    }
                    break;
                case UploadType.voice:
                    if (fileInfo.Extension.ToLower() != ".amr")
                    {
                        result.errmsg = "只支持.amr格式";
                        result.errcode = "no";
                        return result;
                    }
                    break;
                default:
                    break;
            }

            // The type is the enum name. Videos also pass the extension check here, although
            // UploadingVideo is the method that sends their description.
            url = string.Format("https://api.weixin.qq.com/cgi-bin/material/add_material?{0}&type={1}", Get_Param_Access_Token(appid), uploadType);
           

            Dictionary<string, string> files = new Dictionary<string, string>();
          
            files.Add("media", filePath);
            string postresult = Wechat.WeiXin.BaseRequest.PostFormFile(url, files);
            Dictionary<string, string> dictionary = Wechat.WeiXin.BaseRequest.JsonToDictionary(postresult);

            if (dictionary.ContainsKey("errcode"))
            {
                result.errcode = dictionary["errcode"];
                result.errmsg = Wechat.ErrorMsg.GetMsg(result.errcode);
            }
            else
            {
                result.errcode = "0";
                result.media_id = dictionary["media_id"];
                result.type = uploadType.ToString();
            }


            return result;
        }

        /// <summary>
        /// Uploads a permanent video with the description form field that videos require, then
        /// reads media_id only when the result reports success.
        /// </summary>
        public static MultimediasReceiveUploadTemp UploadingVideo(string title, string introduction, string filePath, string appid)
        {



            string url = string.Format("http://api.weixin.qq.com/cgi-bin/material/add_material?{0}", Get_Param_Access_Token(appid));

            Dictionary<string, string> files = new Dictionary<string, string>();
            files.Add("media", filePath);
            // Title and introduction are inserted into the description JSON unescaped, so they
            // must not contain double quotes or backslashes.
            files.Add("description", string.Format("{{\"title\":\"{0}\", \"introduction\":\"{1}\"}}", title, introduction));
            string postresult = Wechat.WeiXin.BaseRequest.PostFormFile(url, files);
            Dictionary<string, string> dictionary = Wechat.WeiXin.BaseRequest.JsonToDictionary(postresult);

            MultimediasReceiveUploadTemp result = new MultimediasReceiveUploadTemp();
            // A success reply carries no errcode, and the state then stays at success.
            if (dictionary.ContainsKey("errcode"))
            {
                result.errcode = dictionary["errcode"];
                result.errmsg = dictionary["errmsg"];
            }

            if (result.state)
            {
                result.media_id = dictionary["media_id"];
            }

            return result;
        }

        /// <summary>
        /// 获取永久素材 
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="mediaid"></param>
        /// <returns></returns>
        public static TResult GetMultimedia<TResult>(string mediaid, string appid) where TResult : IMultimedias
        {
            string url = string.Format("https://api.weixin.qq.com/cgi-bin/material/get_material?{0}", Get_Param_Access_Token(appid));

            // The media id is posted as a small JSON object; the reply is not checked for errcode
            // before it is deserialized.
            string postresult = Wechat.WeiXin.BaseRequest.PostResponseString(url, "{" + string.Format("\"media_id\":\"{0}\"", mediaid) + "}");

            // JavaScriptSerializer fills TResult from the raw reply, so an error reply becomes a
            // TResult with only the matching fields set.
            return new System.Web.Script.Serialization.JavaScriptSerializer().Deserialize<TResult>(postresult);
        }


        /// <summary>
        /// 
        /// 永久素材 删除永久素材
        /// 
        /// 发起POST请求即可删除永久素材。永久素材删除后，在公众平台素材管理模块中将不可见。永久素材管理中的素材皆为长期保存的素材，新增的永久素材也可以在公众平台官网素材管理模块中看到，有需要时，你可以通过该接口删除。
        /// 请注意：
        /// 
        /// 1、图文素材（news）仅支持通过该接口删除；公众平台官网素材管理模块中保存的图文素材也需要通过本接口进行删除，不支持通过删除接口进行删除。
        /// 
        /// 2、临时性的多媒体素材如视频、声音、图片，不需要也不可以删除，其将于3天后自动被微信服务器删除；
        /// 
        /// https://api.weixin.qq.com/cgi-bin/material/del_material?access_token=ACCESS_TOKEN
        /// 
        /// </summary>
        /// <param name="mediaid"></param>
        public static StateMsg DelMultimedia(string mediaid, string appid)
        {
            string url = string.Format("https://api.weixin.qq.com/cgi-bin/material/del_material?{0}", Get_Param_Access_Token(appid));

            // Deletion posts the media id as JSON. A reply without errcode leaves the StateMsg as
            // it was constructed.
            string postresult = Wechat.WeiXin.BaseRequest.PostResponseString(url, "{" + string.Format("\"media_id\":\"{0}\"", mediaid) + "}");
            Dictionary<string, string> dictionary = Wechat.WeiXin.BaseRequest.JsonToDictionary(postresult);

            StateMsg result = new StateMsg();
            if (dictionary.ContainsKey("errcode"))
            {
                result.errcode = dictionary["errcode"];
                result.errmsg = dictionary["errmsg"];
            }

            return result;
        }

        /// <summary>
        /// 
        /// 获取素材总数
        /// 
        /// 永久素材的总数，也会计算公众平台官网素材管理中的素材
        /// 图片和图文消息素材（包括单图文和多图文）的总数上限为5000，其他素材的总数上限为1000
        /// 
        /// https://api.weixin.qq.com/cgi-bin/material/get_materialcount?access_token=ACCESS_TOKEN
        /// </summary>
        /// <param name="appid"></param>
        /// <returns></returns>
        public static MultimediasTotal GetMultimediasTotal(string appid)
        {
            string url = string.Format("https://api.weixin.qq.com/cgi-bin/material/get_materialcount?{0}", Get_Param_Access_Token(appid));

            string postresult = Wechat.WeiXin.BaseRequest.PostResponseString(url, "");

            Dictionary<string, string> dictionary = Wechat.WeiXin.BaseRequest.JsonToDictionary(postresult);

            MultimediasTotal result = new MultimediasTotal();
            // On error only errcode and errmsg are set. Otherwise all four counts must be present
            // integers, or int.Parse or the lookup throws.
            if (dictionary.ContainsKey("errcode"))
            {
                result.errcode = dictionary["errcode"];
                result.errmsg = dictionary["errmsg"];
            }
            else
            {
                result.errcode = "0";
                result.image_count = int.Parse(dictionary["image_count"]);
                result.news_count = int.Parse(dictionary["news_count"]);
                result.video_count = int.Parse(dictionary["video_count"]);
                result.voice_count = int.Parse(dictionary["voice_count"]);
            }


            return result;
        }

        /// <summary>
        /// 
        /// 获取图文素材列表
        /// 
        /// 永久图文素材的列表，也会计算公众平台官网素材管理中的图文消息。
        /// 
        /// 请注意：
        /// 
        /// 1、获取素材列表时，图文消息的具体内容，仅返回variable格式的url，不返回正常的可访问url，如"url":"article_detail?__biz=MzA5OTM2OTg0OQ==&amp;amp;idx=2&amp;amp;mid=201308415&amp;amp;sn=e6355c69bc35d85c2c42590abd9edf73"
        /// 
        /// 2、存在公众平台官网素材管理 &gt; 文件管理，高级编辑模式的图文样式，该类图文素材不计入获取图文素材总数，但会出现在公众平台官网素材管理 &gt; 草稿箱。
        /// 
        /// 
        /// https://api.weixin.qq.com/cgi-bin/material/batchget_material?access_token=ACCESS_TOKEN
        /// 
        /// POST数据格式：JSON
        /// POST数据例子：
        /// 
        /// {
        ///     "type":"news",  //news 图文
        ///     "offset":0,
        ///     "count":20
        /// }
        /// 
        /// 参数	                是否必须	                说明
        /// 
        /// type	                是	                素材的类型，图片（image）、视频（video）、语音 （voice）、图文（news）
        /// offset	                是	                从全部素材的该偏移位置开始返回，0表示从第一个素材 返回
        /// count	                是	                返回素材的数量，取值在1到20之间
        /// img_url	                是	                图文消息的封面图片素材id（必须是 永久mediaID）
        /// media_id	            是	                视频缩略图的媒体ID
        /// 
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="appid"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static NewsList GetNewMediaList(int offset, string appid, int count = 20)
        {
            string url = string.Format("https://api.weixin.qq.com/cgi-bin/material/batchget_material?{0}", Get_Param_Access_Token(appid));

            // offset and count are sent as quoted strings. For example, offset 0 with the default
            // count gives {"type":"news","offset":"0","count":"20"}.
            string postresult = Wechat.WeiXin.BaseRequest.PostResponseString(url, "{\"type\":\"news\",\"offset\":\"" + offset + "\",\"count\":\"" + count + "\"}");

            Dictionary<string, string> dictionary = Wechat.WeiXin.BaseRequest.JsonToDictionary(postresult);

            var jsonResult = new System.Web.Script.Serialization.JavaScriptSerializer();
            // The list is built by deserializing the raw reply; errors are not checked before this
            // step.
            NewsList news = jsonResult.Deserialize<NewsList>(postresult);

            return news;

        }

        /// <summary>
        /// 获取永久素材列表
        /// 
        /// 也包含公众平台官网素材管理中的素材
        /// </summary>
        /// <param name="appid"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static OtherMultimdiasList GetOthersMediaList(MultimediasUploadType uploadType, string appid, int offset, int count = 20)
        {
            string url = string.Format("https://api.weixin.qq.com/cgi-bin/material/batchget_material?{0}", Get_Param_Access_Token(appid));

            // The enum's name is sent as the material type, with the same quoted offset and count
            // as the news list.
            string postresult = Wechat.WeiXin.BaseRequest.PostResponseString(url, "{\"type\":\"" + uploadType + "\",\"offset\":\"" + offset + "\",\"count\":\"" + count + "\"}");

            Dictionary<string, string> dictionary = Wechat.WeiXin.BaseRequest.JsonToDictionary(postresult);

            var jsonResult = new System.Web.Script.Serialization.JavaScriptSerializer();
            OtherMultimdiasList news = jsonResult.Deserialize<OtherMultimdiasList>(postresult);

            //图片（image）、视频（video）、语音 （voice）
            return news;
        }

        #endregion

        #region 用户管理相关

        #region 用户管理相关
        /// <summary>
        /// 获取用户信息 openid是对Fromuser的整理数据
        /// </summary>
        /// <param name="openid"></param>
        /// <returns></returns>
        public static ReceiveUser GetUserInfo(SendUser json, string appid)
        {
            // Delegates to the string overload, passing json.ToJson() as the openid, which is then
            // cut down by GetOpenId.
            return GetUserInfo(json.ToJson(), appid);
        }

        /// <summary>
        /// 获取用户信息 openid是对Fromuser的整理数据
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static ReceiveUser GetUserInfo(string openid, string appid)
        {
            openid = WeiXinOpenRequest.GetOpenId(openid);

            // The openid is placed in the query string, and the request is a POST with an empty
            // body.
            string url = string.Format("https://api.weixin.qq.com/cgi-bin/user/info?{0}&openid={1}&lang={2}", Get_Param_Access_Token(appid), openid, "zh_CN");
            string json = PostResponseString(url, string.Empty);
            Dictionary<string, string> dictionary = JsonToDictionary(json);

            // An errcode becomes an exception with the mapped message. Otherwise each present
            // field is copied and missing ones stay unset.
            if (dictionary.ContainsKey("errcode"))
            {
                var error = dictionary["errcode"];
                throw new Exception(ErrorMsg.GetMsg(error));
            }

            ReceiveUser user = new ReceiveUser();
            if (dictionary.ContainsKey("city"))
            {
                user.city = dictionary["city"];
            }

            if (dictionary.ContainsKey("country"))
            {
                user.country = dictionary["country"];
            }

            if (dictionary.ContainsKey("headimgurl"))
            {
                user.headimgurl = dictionary["headimgurl"];
            }

            if (dictionary.ContainsKey("language"))
            {
                user.language = dictionary["language"];
            }

            if (dictionary.ContainsKey("nickname"))
            {
                user.nickname = dictionary["nickname"];
            }

            if (dictionary.ContainsKey("openid"))
            {
                user.openid = dictionary["openid"];
            }

            if (dictionary.ContainsKey("province"))
            {
                user.province = dictionary["province"];
            }

            if (dictionary.ContainsKey("sex"))
            {
                user.sex = dictionary["sex"];
            }

            if (dictionary.ContainsKey("subscribe"))
            {
                user.subscribe = dictionary["subscribe"];
            }

            if (dictionary.ContainsKey("subscribe_time"))
            {
                user.subscribe_time = dictionary["subscribe_time"];
            }

            if (dictionary.ContainsKey("unionid"))
            {
                user.unionid = dictionary["unionid"];
            }

            return user;
        }

        #endregion

        #region 获取所有关注用户信息

        /// <summary>
        /// 获取关注公众信息的人数
        /// </summary>
        /// <param name="next_openid"></param>
        /// <param name="total"></param>
        /// <param name="count"></param>
        /// <param name="appid"></param>
        /// <param name="json"></param>
        /// <returns></returns>
        public static List<SendUser> GetUserList(out string next_openid, out string total, out string count, string appid, string json = "")
        {
            // Turns openid into next_openid, so a caller can pass "openid=abc", which becomes
            // "next_openid=abc", to continue a paged listing.
            json = json.Replace("openid", "next_openid");

            string result;
            // The text is appended to the query only when it is empty or has the form
            // next_openid=...; anything else fetches the first page.
            if (string.IsNullOrEmpty(json) || json.Contains("next_openid="))
                result = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/user/get?{0}&{1}", Get_Param_Access_Token(appid), json), string.Empty);
            else
                result = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/user/get?{0}", Get_Param_Access_Token(appid)), string.Empty);

            Dictionary<string, string> dictionary = JsonToDictionary(result);

            if (dictionary.ContainsKey("errcode"))
            {
                LogManage.Log("GetUserList:" + ErrorMsg.GetMsg(dictionary["errcode"]), isException: false);
                throw new Exception(ErrorMsg.GetMsg(dictionary["errcode"]));
            }

            List<SendUser> users = new List<SendUser>();
            JObject jo = JObject.Parse(result);

            // next_openid, total and count must all be in a successful reply, or the lookups
            // throw.
            next_openid = dictionary["next_openid"];
            total = dictionary["total"];
            count = dictionary["count"];

            // When count is 0 the server omits data, and the list is then empty.
            JToken[] data = jo["data"] == null ? new JToken[0] : jo["data"]["openid"].ToArray();
            foreach (JToken item in data)
            {
                // Each openid string in data.openid becomes one SendUser.
                users.Add(new SendUser(item.ToString()));
            }
            return users;
        }

        #endregion

        #region 设置所属行业

        /// <summary>
        /// 设置行业
        /// </summary>
        /// <param name="industry_id1"></param>
        /// <param name="industry_id2"></param>
        /// <returns></returns>
        public static StateMsg SetIndustry(IndustryType industry_id1, IndustryType industry_id2, string appid)
        {
            // Both enum values are sent as their integer codes inside quoted strings.
            string result = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/template/api_set_industry?{0}", Get_Param_Access_Token(appid)),
                string.Format("{{\"industry_id1\":\"{0}\",\"industry_id2\":\"{1}\"}}", (int)industry_id1, (int)industry_id2));

            Dictionary<string, string> dictionary = JsonToDictionary(result);
            StateMsg StateMsg = new StateMsg();

            // Without an errcode the StateMsg is returned as constructed.
            if (dictionary.ContainsKey("errcode"))
            {
                StateMsg.errcode = dictionary["errcode"];
                StateMsg.errmsg = dictionary["errmsg"];
            }

            return StateMsg;

        }

        #endregion

        #region 获得模板ID

        /// <summary>
        /// 获得模板ID
        /// </summary>
        /// <param name="template_id_short">模板库中模板的编号，有“TM**”和“OPENTMTM**”等形式</param>
        public static Tempate GetTemplate(string template_id_short, string appid)
        {
            string result = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/template/api_add_template?{0}", Get_Param_Access_Token(appid)),
                string.Format("{{\"template_id_short\":\"{0}\"}}", template_id_short));

            Dictionary<string, string> dictionary = JsonToDictionary(result);

            Tempate tempate = new Tempate();

            // The errcode fields and template_id are filled separately, so a reply may set both.
            if (dictionary.ContainsKey("errcode"))
            {
                tempate.errcode = dictionary["errcode"];
                tempate.errmsg = dictionary["errmsg"];
            }
            if (dictionary.ContainsKey("template_id"))
            {
                tempate.template_id = dictionary["template_id"];
            }

            return tempate;
        }

        #endregion

        #region 发送模板消息

        /// <summary>
        /// 发送模板消息
        /// </summary>
        /// <param name="openid">用户openid</param>
        /// <param name="template_id">用户获取的ID</param>
        /// <param name="url">点击详情URL</param>
        /// <param name="key">基于模板ID生成出来的KEY</param>
        /// <returns></returns>
        public static ReceiveTempate SendMessageTemplate(string openid, string template_id, string url, SendTempateKey key, string appid)
        {
            // The openid is cut down by GetOpenId before it is used as touser.
            openid = WeiXinOpenRequest.GetOpenId(openid);

            StringBuilder sb = new StringBuilder();

            sb.Append("{");
            sb.AppendFormat(@"""touser"":""{0}"",", openid);
            sb.AppendFormat(@"""template_id"":""{0}"",", template_id);
            sb.AppendFormat(@"""url"":""{0}"",", url);
            // The top colour is fixed to red, whatever the caller passes.
            sb.AppendFormat(@"""topcolor"":""{0}"",", "#FF0000");
            sb.Append(@"""data"":{");

            // Writes first, then each item of key.keys in order, then remark. With one key k1 this
            // gives "data":{"first":...,"k1":...,"remark":...}, each entry as
            // {"value":...,"color":...}. Only remark has no trailing comma.
            sb.AppendFormat(@"""{0}"":{{""value"":""{1}"",""color"":""{2}""}},", key.first.key, key.first.value, key.first.color);

            foreach (TempateKey tkey in key.keys)
            {
                sb.AppendFormat(@"""{0}"":{{""value"":""{1}"",""color"":""{2}""}},", tkey.key, tkey.value, tkey.color);
            }

            sb.AppendFormat(@"""{0}"":{{""value"":""{1}"",""color"":""{2}""}}", key.remark.key, key.remark.value, key.remark.color);
            sb.Append("}");


            sb.Append("}");

            string result = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/message/template/send?{0}", Get_Param_Access_Token(appid)), sb.ToString());

            Dictionary<string, string> dictionary = JsonToDictionary(result);

            ReceiveTempate receiveTempate = new ReceiveTempate();
            // errcode and errmsg must be in the reply; msgid is copied only when present.
            receiveTempate.errcode = dictionary["errcode"];
            receiveTempate.errmsg = dictionary["errmsg"];

            if (dictionary.ContainsKey("msgid"))
            {
                receiveTempate.msgid = dictionary["msgid"];
            }

            return receiveTempate;
        }

        #endregion


        #endregion

        #region 群发接口

        #region 群发图文 两步实现 上传图文素材和上传视频素材

        /// <summary>
        /// 这个文档的添加和永久图文素材中的添加一样，只是在这里做了个区分。
        /// </summary>
        /// <param name="send"></param>
        /// <param name="appid"></param>
        /// <returns></returns>
        public static MultimediasReceiveNew Uploadnews(MultimediasSendNew send, string appid)
        {
            // Uploads an article set for mass sending; send.ToJson supplies the body.
            string url = string.Format("https://api.weixin.qq.com/cgi-bin/media/uploadnews?{0}", Get_Param_Access_Token(appid));

            string jdata = send.ToJson();

            string postresult = PostResponseString(url, jdata);

            Dictionary<string, string> dictionary = JsonToDictionary(postresult);

            MultimediasReceiveNew result = new MultimediasReceiveNew();

            // An errcode gets the mapped text. Otherwise media_id must be present and errcode is
            // set to "0".
            if (dictionary.ContainsKey("errcode"))
            {
                result.errcode = dictionary["errcode"];
                result.errmsg = ErrorMsg.GetMsg(result.errcode);
            }
            else
            {
                result.errcode = "0";
                result.media_id = dictionary["media_id"];
            }

            return result;
        }

        /// <summary>
        /// 上传视频素材
        /// 
        /// 根据OpenID列表群发视频消息，该视频需要
        /// 
        /// 使用该方式上传的视频，支持被分组群发和根据OpenID列表群发，不支持在卡券群发消息cards 字段中使用。
        /// 
        /// </summary>
        /// <param name="title"></param>
        /// <param name="introduction"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static ReceiveVideo UploadVideo(string title, string introduction, string filePath, string appid)
        {
            string url = string.Format("https://file.api.weixin.qq.com/cgi-bin/media/uploadvideo?{0}", Get_Param_Access_Token(appid));


            Dictionary<string, string> files = new Dictionary<string, string>();

            files.Add("media", filePath);
            // The video goes with its title and introduction as a JSON description field, over
            // https to the file host.
            files.Add("description", string.Format("{{\"title\":\"{0}\", \"introduction\":\"{1}\"}}", title, introduction));
            string postresult = PostFormFile(url, files);
            Dictionary<string, string> dictionary = JsonToDictionary(postresult);

            ReceiveVideo result = new ReceiveVideo();
            if (dictionary.ContainsKey("errcode"))
            {
                result.errcode = dictionary["errcode"];
                result.errmsg = dictionary["errmsg"];
            }

            // media_id is read only when the result's state reports success.
            if (result.state)
            {
                result.media_id = dictionary["media_id"];
            }

            return result;
        }

        #endregion


        /// <summary>
        /// 
        /// 根据分组进行群发【订阅号不可用，服务号认证后可用】
        /// 
        /// 1.根据标签群发
        /// 2.根据OpenID列表群发
        /// 3.根据标签群发
        /// 4.预览接口
        /// 
        /// 
        /// </summary>
        /// <param name="send"></param>
        /// <returns></returns>
        public static SendAdvancedResult SendAdvGroupAll(ISendAdvancedGroupMassTexting send, string appid)
        {
            // The body comes from send.ToJson.
            string url = string.Format("https://api.weixin.qq.com/cgi-bin/message/mass/sendall?{0}", Get_Param_Access_Token(appid));

            string postresult = PostResponseString(url, send.ToJson());

            // Anything but a nonzero errcode counts as success, and msg_id must then be present.
            SendAdvancedResult result = new SendAdvancedResult();
            Dictionary<string, string> dictionary = JsonToDictionary(postresult);
            // A success reply carries errcode 0 beside msg_id.
            if (dictionary.ContainsKey("errcode") && dictionary["errcode"] != "0")
            {
                result.errcode = dictionary["errcode"];
                result.errmsg = ErrorMsg.GetMsg(result.errcode);
            }
            else
            {
                result.errcode = "0";
                result.msg_id = dictionary["msg_id"];
            }

            return result;
        }

        /// <summary>
        /// 根据OpenID列表群发
        /// 
        /// 2015年11月25日  por  图文消息条数限制8条以内，每人每天群发5条（曾经是9条），一个月内最多4次    
        /// </summary>
        /// <param name="send"></param>
        /// <param name="appid"></param>
        /// <returns></returns>
        public static SendAdvancedResult SendAdvOpenID(ISendAdvancedOpenIDMassTexting send, string appid)
        {
            // The same result handling as SendAdvGroupAll, on the send-by-OpenID endpoint.
            string url = string.Format("https://api.weixin.qq.com/cgi-bin/message/mass/send?{0}", Get_Param_Access_Token(appid));

            string postresult = PostResponseString(url, send.ToJson());

            SendAdvancedResult result = new SendAdvancedResult();
            Dictionary<string, string> dictionary = JsonToDictionary(postresult);
            // A success reply carries errcode 0 beside msg_id.
            if (dictionary.ContainsKey("errcode") && dictionary["errcode"] != "0")
            {
                result.errcode = dictionary["errcode"];
                result.errmsg = ErrorMsg.GetMsg(result.errcode);
            }
            else
            {
                result.errcode = "0";
                result.msg_id = dictionary["msg_id"];
            }

            return result;
        }

        /// <summary>
        /// 预览接口
        /// </summary>
        /// <param name="send"></param>
        /// <param name="appid"></param>
        /// <returns></returns>
        public static SendAdvancedResult SendAdvPreviewOpenID(ISendAdvancedPreviewOpenIDMassTexting send, string appid)
        {
            // The same result handling as SendAdvGroupAll, on the preview endpoint.
            string url = string.Format("https://api.weixin.qq.com/cgi-bin/message/mass/preview?{0}", Get_Param_Access_Token(appid));

            string postresult = PostResponseString(url, send.ToJson());

            SendAdvancedResult result = new SendAdvancedResult();
            Dictionary<string, string> dictionary = JsonToDictionary(postresult);
            // A success reply carries errcode 0 beside msg_id.
            if (dictionary.ContainsKey("errcode") && dictionary["errcode"] != "0")
            {
                result.errcode = dictionary["errcode"];
                result.errmsg = ErrorMsg.GetMsg(result.errcode);
            }
            else
            {
                result.errcode = "0";
                result.msg_id = dictionary["msg_id"];
            }

            return result;
        }

        /// <summary>
        /// 失效群发信息，
        /// </summary>
        /// <param name="msg_id"></param>
        public static StateMsg DelAdv(string msg_id, string appid)
        {
            // This posts to the delete endpoint with a body holding only msg_id.
            string url = string.Format("https://api.weixin.qq.com/cgi-bin/message/mass/delete?{0}", Get_Param_Access_Token(appid));

            // msg_id is written into the JSON without quotes, so it must be numeric text.
            string postresult = PostResponseString(url, string.Format("{{\"msg_id\":{0}}}", msg_id));

            StateMsg result = new StateMsg();
            Dictionary<string, string> dictionary = JsonToDictionary(postresult);
            // A reply without errcode counts as success and gets errcode "0".
            if (dictionary.ContainsKey("errcode"))
            {
                result.errcode = dictionary["errcode"];
                result.errmsg = ErrorMsg.GetMsg(result.errcode);
            }
            else
            {
                result.errcode = "0";
            }

            return result;
        }

        #region 
        /// <summary>
        /// 查询群发状态
        /// 
        /// 在图文消息原文地址被用户在客户端中打开时，左下角将显示群发图文消息的发送状态。发送状态包括“群发中”、“停止群发”、“已发送XX人”三种。当选择“已发送XX人”时，将显示实际已经发送的人数。
        /// 
        /// </summary>
        /// <param name="appid"></param>
        public static SendAdvState GetAdvState(string msg_id, string appid)
        {
            string url = string.Format("https://api.weixin.qq.com/cgi-bin/message/mass/get?{0}", Get_Param_Access_Token(appid));

            // Like DelAdv, msg_id goes in unquoted, so it must be numeric text.
            string postresult = PostResponseString(url, string.Format("{{\"msg_id\":{0}}}", msg_id));

            SendAdvState result = new SendAdvState();
            Dictionary<string, string> dictionary = JsonToDictionary(postresult);
            // On success msg_id and msg_status must both be present, or the lookups throw.
            if (dictionary.ContainsKey("errcode"))
            {
                result.errcode = dictionary["errcode"];
                result.errmsg = ErrorMsg.GetMsg(result.errcode);
            }
            else
            {
                result.errcode = "0";
                result.msg_id = dictionary["msg_id"];
                result.msg_status = dictionary["msg_status"];
            }

            return result;
        }

        #endregion

        #endregion

        #region 生成带参数的二维码

        #region

        /// <summary>
        /// 创建二维码
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        private static QRCode CreateQRCode(string json, string appid)
        {
            // Shared by both public QR methods; the caller's JSON is posted as it is.
            string result = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/qrcode/create?{0}", Get_Param_Access_Token(appid)), json);

            Dictionary<string, string> dictionary = JsonToDictionary(result);

            QRCode model = new QRCode();

            if (dictionary.ContainsKey("errcode"))
            {
                model.errcode = dictionary["errcode"];
                model.errmsg = dictionary["errmsg"];
            }
            else
            {
                model.errcode = "0";
                model.ticket = dictionary["ticket"];
                // expire_seconds is optional because permanent codes have none. ticket and url are
                // required on success.
                if (dictionary.ContainsKey("expire_seconds")) model.expire_seconds = dictionary["expire_seconds"];
                model.url = dictionary["url"];
            }


            return model;
        }

        #endregion

        #region 生成无限制分类参数二维码

        /// <summary>
        /// 生成临时二维码
        /// 
        /// 1.scene_id	        否	    场景值ID，临时二维码时为32位非0整型
        /// 2.expire_seconds	是	    该二维码有效时间，以秒为单位。 最大不超过604800（即7天）。
        /// 
        /// 
        /// 获取二维码ticket后，开发者可用ticket 调用通过ticket换取二维码来展示二维码。
        /// 
        /// </summary>
        /// <param name="scene_id">取值范围1-100000</param>
        /// <param name="appid"></param>
        /// <param name="expire_seconds">最大不超过604800（即7天）</param>
        /// <returns></returns>
        public static QRCode CreateTempQRCode(int scene_id, string appid, int expire_seconds = 604800)
        {
            // Checked locally before any request. For example, 0 or 604801 throws at once.
            if (expire_seconds <= 0 || expire_seconds > 604800) throw new Exception("expire_seconds取值范围1-604800s");
            // The valid range is 1 to 100000, as the message says.
            if (scene_id < 1 || scene_id > 100000) throw new Exception("scene_id取值范围1-100000");
            // Builds a QR_SCENE body with a numeric scene_id, for example scene 5 for 3600
            // seconds.
            return CreateQRCode(string.Format("{{\"expire_seconds\": {0}, \"action_name\": \"{1}\", \"action_info\": {{\"scene\": {{\"scene_id\": {2}}}}}}}", expire_seconds, "QR_SCENE", scene_id), appid);
        }

        /// <summary>
        /// 生成永久二维码
        /// </summary>
        /// <param name="scene"></param>
        /// <param name="appid"></param>
        /// <param name="qrcodeType"></param>
        /// <returns></returns>
        public static QRCode CreatePerpetualQRCode(string scene, string appid, QRCodeType qrcodeType = QRCodeType.QR_LIMIT_STR_SCENE)
        {
            // The numeric permanent form needs scene to parse as an integer; all other type values
            // take the string form.
            if (qrcodeType == QRCodeType.QR_LIMIT_SCENE)
            {
                // A non-numeric scene throws FormatException here. The range is 1 to 100000.
                if (int.Parse(scene) < 1 || int.Parse(scene) > 100000) throw new Exception("scene取值范围1-100000");
                return CreateQRCode(string.Format("{{\"action_name\": \"QR_LIMIT_SCENE\", \"action_info\": {{\"scene\": {{\"scene_id\": {0}}}}}}}", scene), appid);
            }
            else
            {
                // The string form takes 1 to 64 characters, and they are inserted into the JSON
                // unescaped.
                if (scene.Length <= 0 || scene.Length > 64) throw new Exception("scene长度限制为1到64");
                return CreateQRCode(string.Format("{{\"action_name\": \"QR_LIMIT_STR_SCENE\", \"action_info\": {{\"scene\": {{\"scene_str\": \"{0}\"}}}}}}", scene), appid);
            }

        }

        /// <summary>
        /// 通过ticket 换取二维码
        /// </summary>
        /// <param name="ticket"></param>
        /// <returns></returns>
        public static Image GetQRCode(string ticket)
        {
            // The ticket is URL-encoded, because WeChat tickets may contain characters that are
            // not safe in a URL.
            return GetImage("https://mp.weixin.qq.com/cgi-bin/showqrcode?ticket=" + HttpUtility.UrlEncode(ticket));
        }

        #endregion

        #endregion

        #region 长链转短链

        /// <summary>
        /// 长链接转短链
        /// </summary>
        /// <param name="logn_url">需要转换的长链接，支持http://、https://、weixin://wxpay 格式的url</param>
        /// <returns></returns>
        public static ShortUrlModel ShortUrl(string logn_url, string appid)
        {
            string act = "long2short";

            string jsonstring = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/shorturl?{0}",
                Get_Param_Access_Token(appid)),
                string.Format("{{\"action\":\"{0}\",\"long_url\":\"{1}\"}}", act, logn_url));

            Dictionary<string, string> dictionary = JsonToDictionary(jsonstring);

            ShortUrlModel model = new ShortUrlModel();

            // errcode must be present; short_url is read only when it is "0", and errmsg only
            // otherwise.
            model.errcode = dictionary["errcode"];
            if (dictionary["errcode"] == "0")
            {
                model.short_url = dictionary["short_url"];
            }
            else
            {
                model.errmsg = dictionary["errmsg"];
            }

            return model;
        }


        #endregion

        #region 多客服功能

        #region 获取多客服列表

        /// <summary>
        /// 获取多客服列表
        /// </summary>
        /// <param name="appid"></param>
        /// <returns></returns>
        public static List<ReceiveCustomerServiceInfo> GetCustomeserviceList(string appid)
        {
            string jsonString = GetResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/customservice/getkflist?{0}",
                Get_Param_Access_Token(appid)));

            Dictionary<string, string> dictionary = JsonToDictionary(jsonString);
            // Any errcode throws. Only then is the raw reply deserialized into KF_List.
            if (dictionary.ContainsKey("errcode")) throw new Exception(ErrorMsg.GetMsg(dictionary["errcode"]));

            KF_List result;
            var jsonResult = new System.Web.Script.Serialization.JavaScriptSerializer();
            result = jsonResult.Deserialize<KF_List>(jsonString);
            return result.kf_list;
        }

        #endregion

        #region 获取在线客服列表

        /// <summary>
        /// 获取在线客服列表
        /// </summary>
        /// <param name="appid"></param>
        /// <returns></returns>
        public static List<ReceiveOnlineCustomerServiceInfo> GetOnlineCustomeserviceList(string appid)
        {
            string jsonString = GetResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/customservice/getonlinekflist?{0}",
                Get_Param_Access_Token(appid)));

            Dictionary<string, string> dictionary = JsonToDictionary(jsonString);
            // The same check-then-deserialize pattern as GetCustomeserviceList, on the online
            // list.
            if (dictionary.ContainsKey("errcode")) throw new Exception(ErrorMsg.GetMsg(dictionary["errcode"]));

            KF_online_list result;

            var jsonResult = new System.Web.Script.Serialization.JavaScriptSerializer();
            result = jsonResult.Deserialize<KF_online_list>(jsonString);
            return result.kf_online_list;
        }

        #endregion

        #region 添加客服账号

        /// <summary>
        /// 添加客服帐号
        /// </summary>
        /// <param name="kf_account"></param>
        /// <param name="nickname"></param>
        /// <param name="password"></param>
        /// <param name="appid"></param>
        /// <returns></returns>
        public static StateMsg AddCustomerService(string kf_account, string nickname, string password, string appid)
        {
            // All three values are placed into the JSON as given, so they must not contain double
            // quotes.
            string json = string.Format("{{\"kf_account\":\"{0}\",\"nickname\":\"{1}\",\"password\":\"{2}\"}}", kf_account, nickname, password);

            string postresult = PostResponseString(string.Format("https://api.weixin.qq.com/customservice/kfaccount/add?{0}",
                Get_Param_Access_Token(appid)),
                json);

            Dictionary<string, string> dictionary = JsonToDictionary(postresult);

            // errcode and errmsg must be present in the reply.
            StateMsg result = new StateMsg
            {
                errcode = dictionary["errcode"],
                errmsg = dictionary["errmsg"]
            };

            return result;
        }

        #endregion

        #region 修改客服账号

        /// <summary>
        /// 修改客服帐号
        /// </summary>
        /// <param name="kf_account"></param>
        /// <param name="nickname"></param>
        /// <param name="password"></param>
        /// <param name="appid"></param>
        /// <returns></returns>
        public static StateMsg UpdateCustomerService(string kf_account, string nickname, string password, string appid)
        {
            // The same body shape as AddCustomerService, with spaces around the colons, posted to
            // the update endpoint.
            string json = string.Format("{{\"kf_account\" : \"{0}\",\"nickname\" : \"{1}\",\"password\" : \"{2}\"}}", kf_account, nickname, password);

            string postresult = PostResponseString(string.Format("https://api.weixin.qq.com/customservice/kfaccount/update?{0}",
                Get_Param_Access_Token(appid)),
                json);

            Dictionary<string, string> dictionary = JsonToDictionary(postresult);

            StateMsg result = new StateMsg
            {
                errcode = dictionary["errcode"],
                errmsg = dictionary["errmsg"]
            };

            return result;
        }

        #endregion

        #region 设置客服头像

        /// <summary>
        /// 设置客服头像(仅支持.jpg)
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="kf_account"></param>
        /// <returns></returns>
        public static StateMsg UploadingCustomerServiceHeadImg(string filePath, string kf_account, string appid)
        {
            StateMsg result = new StateMsg();

            if (!File.Exists(filePath))
            {
                result.errmsg = "文件不存在:" + filePath;
                result.errcode = "no";
                return result;
            }


            FileInfo fileInfo = new FileInfo(filePath);
            #region 构造boundary

            string boundary = string.Format("&filename={0}&filelength={1}&content-type=", fileInfo.Name, fileInfo.Length);

            // Only .jpg is accepted; the extension is compared in lower case.
            if (fileInfo.Extension.ToLower() != ".jpg")
            {
                result.errmsg = "只支持.jpg格式";
                result.errcode = "no";
                return result;
            }
            boundary += "image%2Fjpg";

            #endregion 构造boundary

            // kf_account goes into the query string unencoded, and the endpoint is called over
            // plain http.
            string url = string.Format("http://api.weixin.qq.com/customservice/kfaccount/uploadheadimg?{0}&kf_account={1}", Get_Param_Access_Token(appid), kf_account);

            Dictionary<string, string> files = new Dictionary<string, string>();

            files.Add("media", filePath);
            string postresult = PostFormFile(url, files);
            Dictionary<string, string> dictionary = JsonToDictionary(postresult);

            // A reply without errcode is taken as success.
            if (dictionary.ContainsKey("errcode"))
            {
                result.errcode = dictionary["errcode"];
                result.errmsg = ErrorMsg.GetMsg(result.errcode);
            }
            else
            {
                result.errcode = "0";
            }


            return result;

        }

        #endregion

        #region 删除客服账号

        /// <summary>
        /// Deletes a customer service account with a GET request that carries the account in the
        /// query string.
        /// </summary>
        public static StateMsg DelCustomeservice(string kf_account, string appid)
        {
            string jsonString = GetResponseString(string.Format("https://api.weixin.qq.com/customservice/kfaccount/del?{0}&kf_account={1}",
                Get_Param_Access_Token(appid), kf_account));

            Dictionary<string, string> dictionary = JsonToDictionary(jsonString);

            // errcode and errmsg must be present in the reply.
            StateMsg state = new StateMsg
            {
                errcode = dictionary["errcode"],
                errmsg = dictionary["errmsg"]
            };

            return state;
        }

        #endregion

        #region 客服接待会话相关API
        #region 创建会话

        /// <summary>
        /// 创建客服会话
        /// </summary>
        /// <param name="kf_account"></param>
        /// <param name="openid"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        public static StateMsg CreateSession(string kf_account, string openid, string text, string appid)
        {
            // The openid is cut down by GetOpenId before it goes into the JSON body.
            openid = GetOpenId(openid);

            string json = string.Format(@"{{""kf_account"":""{0}"",""openid"":""{1}"",""text"":""{2}""}}", kf_account, openid, text);

            string result = PostResponseString(string.Format("https://api.weixin.qq.com/customservice/kfsession/create?{0}",
                Get_Param_Access_Token(appid)),
                json);

            Dictionary<string, string> dictionary = JsonToDictionary(result);

            StateMsg stateMesg = new StateMsg();
            // errcode and errmsg must both be present in the reply.
            stateMesg.errcode = dictionary["errcode"];
            stateMesg.errmsg = dictionary["errmsg"];
            return stateMesg;

        }

        #endregion

        #region 关闭客服会话
        /// <summary>
        /// 关闭客服会话
        /// </summary>
        /// <param name="kf_account"></param>
        /// <param name="openid"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        public static StateMsg CloseSession(string kf_account, string openid, string text, string appid)
        {
            // The same as CreateSession, on the close endpoint.
            openid = GetOpenId(openid);

            string json = string.Format("{{\"kf_account\":\"{0}\",\"openid\":\"{1}\",\"text\":\"{2}\"}}", kf_account, openid, text);

            string result = PostResponseString(string.Format("https://api.weixin.qq.com/customservice/kfsession/close?{0}", Get_Param_Access_Token(appid)),
                json);

            Dictionary<string, string> dictionary = JsonToDictionary(result);

            StateMsg stateMesg = new StateMsg();
            stateMesg.errcode = dictionary["errcode"];
            stateMesg.errmsg = dictionary["errmsg"];
            return stateMesg;


        }

        #endregion

        #region 获取客户会话状态
        /// <summary>
        /// 获取客户会话状态
        /// </summary>
        /// <param name="openid"></param>
        /// <returns></returns>
        public static ReceiveCustomerServiceSessionState GetSession(string openid, string appid)
        {
            openid = GetOpenId(openid);

            string result = GetResponseString(string.Format("https://api.weixin.qq.com/customservice/kfsession/getsession?{0}&openid={1}",
                Get_Param_Access_Token(appid),
                openid));

            Dictionary<string, string> dictionary = JsonToDictionary(result);

            ReceiveCustomerServiceSessionState model = new ReceiveCustomerServiceSessionState();

            // errcode and errmsg are required. createtime and kf_account are read only when state
            // reports success.
            model.errcode = dictionary["errcode"];
            model.errmsg = dictionary["errmsg"];

            if (model.state)
            {
                // createtime is converted from the server's timestamp by DateTimeConvert.GetTime.
                model.createtime = DateTimeConvert.GetTime(dictionary["createtime"]);
                model.kf_account = dictionary["kf_account"];
            }

            return model;
        }

        #endregion

        #region 获取客户会话列表
        /// <summary>
        /// 获取客户会话列表
        /// </summary>
        /// <returns></returns>
        public static List<ReceiveCustomerServiceSessionInfo> GetSessionList(string appid)
        {
            string jsonString = GetResponseString(string.Format("https://api.weixin.qq.com/customservice/kfsession/getsessionlist?{0}",
                Get_Param_Access_Token(appid)));

            Dictionary<string, string> dictionary = JsonToDictionary(jsonString);

            // Any errcode throws before the list is deserialized.
            if (dictionary.ContainsKey("errcode")) throw new Exception(ErrorMsg.GetMsg(dictionary["errcode"]));

            Sessionlist result;
            var jsonResult = new System.Web.Script.Serialization.JavaScriptSerializer();
            result = jsonResult.Deserialize<Sessionlist>(jsonString);

            return result.sessionlist;

        }

        #endregion

        #region 获取未接入客户会话列表

        /// <summary>
        /// 获取未接入客户会话列表
        /// </summary>
        /// <returns></returns>
        public static WaitCaseList GetWaitSessionList(string appid)
        {
            string jsonString = GetResponseString(string.Format("https://api.weixin.qq.com/customservice/kfsession/getwaitcase?{0}",
                Get_Param_Access_Token(appid)));

            Dictionary<string, string> dictionary = JsonToDictionary(jsonString);

            // Any errcode throws; the whole reply is then returned as a WaitCaseList.
            if (dictionary.ContainsKey("errcode")) throw new Exception(ErrorMsg.GetMsg(dictionary["errcode"]));

            WaitCaseList result;
            var jsonResult = new System.Web.Script.Serialization.JavaScriptSerializer();
            result = jsonResult.Deserialize<WaitCaseList>(jsonString);
            return result;

        }

        #endregion

        #endregion

        #region 获取聊天记录
        /// <summary>
        /// starttime 起始时间
        /// endtime 结束时间
        /// pageindex 页码，可通过getrecordcount获取分页数 可往前取500条消息记录
        /// pagesize  每页大小，每页最多拉取1000条
        /// </summary>
        /// <param name="starttime"></param>
        /// <param name="endtime"></param>
        /// <param name="pageindex"></param>
        /// <param name="pagesize"></param>
        /// <returns></returns>
        public static CustomerServiceRecord GetRecord(DateTime starttime, DateTime endtime, int pageindex, int pagesize, string appid)
        {
            // Both times are converted by DateTimeConvert.ConvertDateTimeInt and written as bare
            // numbers, with the keys in alphabetical order.
            string json = string.Format(@"{{""endtime"" : {0},""pageindex"" : {1},""pagesize"" : {2},""starttime"" : {3}}}",
                DateTimeConvert.ConvertDateTimeInt(endtime), pageindex, pagesize, DateTimeConvert.ConvertDateTimeInt(starttime));

            string result = PostResponseString(string.Format("https://api.weixin.qq.com/customservice/msgrecord/getrecord?{0}",
                Get_Param_Access_Token(appid)),
                json);

            var jsonResult = new System.Web.Script.Serialization.JavaScriptSerializer();
            // The reply is deserialized without an errcode check, so errors show up only as the
            // record's matching fields.
            CustomerServiceRecord record = jsonResult.Deserialize<CustomerServiceRecord>(result);

            return record;
        }
        #endregion
        #endregion

        #region 微信扫描识别

        /// <summary>
        /// Returns the text before the first "-6-1-", skipping empty pieces. For example,
        /// "o123-6-1-x" gives "o123", "-6-1-o123" gives "o123", and "o123" is unchanged. An empty
        /// string leaves no pieces and throws IndexOutOfRangeException.
        /// </summary>
        public static string GetOpenId(string openid)
        {
            return openid.Split(new string[] { "-6-1-" }, StringSplitOptions.RemoveEmptyEntries)[0];
        }

        #endregion

    }
}
