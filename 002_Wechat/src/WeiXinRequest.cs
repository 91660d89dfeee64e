/*
 * Wraps the WeChat official-account server API for one configured app. A process-wide access token
 * and JS-API ticket live in static fields, and each is stored with its fetch time and a per-day
 * fetch counter in an XML config file under WeiXinConfig.ConfigPath. Each API call builds its URL
 * with an access_token query fragment from Get_Param_Access_Token and parses the JSON reply into a
 * string dictionary with JsonToDictionary. Many methods then ask IsRetry whether the error code is
 * one it lists; if so they send the same request once more with a forcibly refreshed token.
 * ReadToken reloads unexpired values from the file, so a restart can reuse them instead of
 * fetching new ones. Failures are either thrown after logging through LogManage or returned inside
 * a result object's errcode/errmsg, depending on the method.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Net;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Linq;
using System.Reflection;
using System.Xml;
using Newtonsoft.Json.Linq;
using Wechat.Enum;
using Wechat.Model;
using Wechat.WeiXin;
using System.Drawing;

namespace Wechat
{
    /// <summary>
    /// 微信网络请求实体
    /// </summary>
    public class WeiXinRequest : BaseRequest
    {
        /// <summary>
        /// 令牌有效期
        /// </summary>
        private static TimeSpan expiretime = new TimeSpan(1, 50, 0);
        /// <summary>
        /// Token令牌
        /// </summary>
        private static AccessToken access_token;
        /// <summary>
        /// 锁访问令牌
        /// </summary>
        private static object lockToken = new object();

        /// <summary>
        /// jsapitoken
        /// </summary>
        private static JsApiToken jsapitoken;

        /// <summary>
        /// 锁Js访问令牌
        /// </summary>
        private static object lockWebToken = new object();

        /// <summary>
        /// 配置文件名
        /// </summary>
        private static string fileName = "\\weixin.Config";

        /// <summary>
        /// 初始化Token;
        /// </summary>
        public static void ReadToken(bool isRefresh = false)
        {
            // A forced refresh fetches a new token and ticket from the server first. Both fetches
            // write the config file, so the reload below reads back the values that were just
            // fetched and stamped.
            if (isRefresh)
            {
                Access_Token(true);
                Access_JsApiToken(true);
            }

            // Any failure in this block is logged and rethrown, so callers see it. That includes a
            // missing config file, a missing Limit node or attribute, or an unparsable DateTime.
            try
            {
                XmlDocument doc = new XmlDocument();
                // The file is expected to hold /Config/Limit elements named for the token and the
                // ticket, each with Value and DateTime attributes; the element text is the daily
                // fetch counter written by Access_Token and Access_JsApiToken.
                doc.Load(WeiXinConfig.ConfigPath + fileName);
                XmlElement xmlE = (XmlElement)doc.SelectSingleNode("/Config/Limit/获取access_token");
                string token = xmlE.Attributes["Value"].Value;
                string date = xmlE.Attributes["DateTime"].Value;
                // An empty DateTime means nothing was stored yet, so the cached field is left as
                // it is. If it is still null, the first Access_Token call will fetch from the
                // server.
                if (!string.IsNullOrEmpty(date))
                {
                    DateTime dt = Convert.ToDateTime(date);
                    // expiretime is 1 h 50 min. A token stamped at 10:00 is reloaded until 11:50.
                    // A later read skips it, and the next Access_Token call sees an old or null
                    // cache and fetches again.
                    if (DateTime.Now - dt < expiretime)
                    {
                        // The stamp is checked before the value, so a fresh stamp with an empty
                        // Value still loads nothing.
                        if (!string.IsNullOrEmpty(token))
                        {

                            // A new AccessToken object replaces any cached one. Its timestamp
                            // keeps the file's stamp, not the time of loading, so the 1 h 50 min
                            // window keeps counting from the original fetch.
                            access_token = new AccessToken();
                            access_token.Access_Token = token;
                            access_token.GetAccessTokenDateTime = dt;
                        }
                    }
                }

                // The ticket follows the same rules as the token and uses the same expiretime
                // window, but it is stored in its own element of the same file.
                XmlElement xmlTicket = (XmlElement)doc.SelectSingleNode("/Config/Limit/获取jsapi_ticket");
                string jsApiTicket = xmlTicket.Attributes["Value"].Value;
                string jsApiTicketDate = xmlTicket.Attributes["DateTime"].Value;
                if (!string.IsNullOrEmpty(jsApiTicketDate))
                {
                    DateTime dt = Convert.ToDateTime(jsApiTicketDate);
                    if (DateTime.Now - dt < expiretime)
                    {
                        if (!string.IsNullOrEmpty(jsApiTicket))
                        {
                            // The JS-API ticket is loaded into jsapitoken with its original fetch
                            // time, which Access_JsApiToken later compares against expiretime.
                            jsapitoken = new JsApiToken();
                            jsapitoken.JsApi_Token = jsApiTicket;
                            jsapitoken.GetAccessTokenDateTime = dt;
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // The message prefix names the method so log lines from the token code can be told
                // apart.
                LogManage.Log("ReadToken:" + e.Message, false);
                throw e;
            }
        }




        /// <summary>
        /// 获取Token
        /// </summary>
        /// <param name="isRefresh">true强制重新获取</param>
        /// <returns></returns>
        private static string Access_Token(bool isRefresh = false)
        {
            // The lock covers the expiry check, the server fetch and the file update together.
            // Concurrent callers that find an expired token therefore wait here, and then return
            // the token the first caller stored instead of fetching again.
            lock (lockToken)
            {
                // A fetch happens on a forced refresh, on an empty cache, or when the token is
                // older than expiretime. Example: fetched at 09:00, at 10:50:01 the age exceeds 1
                // h 50 min, so a new token is requested.
                if (isRefresh || access_token == null || DateTime.Now - access_token.GetAccessTokenDateTime > expiretime)
                {
                    //获取token网址  
                    string html = GetResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/token?grant_type=client_credential&appid={0}&secret={1}", WeiXinConfig.AppId, WeiXinConfig.AppSecret));

                    //将获取的Token放入字典    
                    Dictionary<string, string> dic = JsonToDictionary(html);

                    // A reply with an errcode key is treated as a failure. The exception leaves
                    // the cached token and the file untouched, and the lock is released as the
                    // exception leaves the block.
                    if (dic.ContainsKey("errcode"))
                    {
                        LogManage.Log("Access_Token:" + string.Format("获取失败,{0}", ErrorMsg.GetMsg(dic["errcode"])), false);
                        throw new Exception(string.Format("获取失败,{0}", ErrorMsg.GetMsg(dic["errcode"])));

                    }
                    // The object is created only on the first successful fetch; later fetches
                    // overwrite its fields in place under the lock.
                    if (access_token == null) access_token = new AccessToken();
                    access_token.GetAccessTokenDateTime = DateTime.Now;
                    //获取access_token    
                    access_token.Access_Token = dic["access_token"];


                    // The file is reloaded and saved inside the lock, so two threads never
                    // interleave their read-modify-write of the counter and value.
                    try
                    {
                        //更新配置文件token
                        XmlDocument doc = new XmlDocument();
                        doc.Load(WeiXinConfig.ConfigPath + fileName);
                        XmlElement xmlE = (XmlElement)doc.SelectSingleNode("/Config/Limit/获取access_token");
                        string date = xmlE.Attributes["DateTime"].Value;
                        // The element text counts fetches per calendar day. If the stored stamp is
                        // from today, it is incremented, e.g. 3 becomes 4; if it is from an
                        // earlier day or empty, it restarts at 1.
                        if (!string.IsNullOrEmpty(date))
                        {
                            //如果等于今天次数 否则归1
                            if (Convert.ToDateTime(date).Date != DateTime.Now.Date)
                                xmlE.InnerText = "1";
                            else
                                xmlE.InnerText = (int.Parse(xmlE.InnerText) + 1).ToString();
                        }
                        else
                            xmlE.InnerText = "1";

                        // The value and stamp written here are what ReadToken later reloads. The
                        // stamp format yyyy-MM-dd HH:mm:ss is parsed back by Convert.ToDateTime.
                        xmlE.Attributes["Value"].Value = access_token.Access_Token;
                        xmlE.Attributes["DateTime"].Value = access_token.GetAccessTokenDateTime.ToString("yyyy-MM-dd HH:mm:ss");
                        doc.Save(WeiXinConfig.ConfigPath + fileName);
                    }
                    catch (Exception e)
                    {
                        // A failure writing the file is logged and rethrown, even though the
                        // in-memory token was already updated and stays usable for later calls.
                        LogManage.Log("Access_Token:" + e.Message, false);
                        throw e;
                    }

                }
            }
            // Returns the cached token, whether it was just fetched or still inside its window.
            return access_token.Access_Token;
        }



        /// <summary>
        /// Produces the query fragment "access_token=&lt;token&gt;" that every API URL below
        /// appends after its "?". isRefresh passes through to Access_Token, so true forces a new
        /// server fetch.
        /// </summary>
        private static string Get_Param_Access_Token(bool isRefresh = false)
        {
            return string.Format("access_token={0}", Access_Token(isRefresh));
        }

        /// <summary>
        /// Tells the caller whether one repeat with a refreshed token is worthwhile. It returns
        /// false when there is no errcode, or for any code other than the four listed, including
        /// "0".
        /// </summary>
        public static bool IsRetry(Dictionary<string, string> dic)
        {
            if (dic.ContainsKey("errcode"))
            {
                switch (dic["errcode"])
                {
                    // For each of these codes, the thread sleeps 300 ms inside this method before
                    // returning true. The caller therefore blocks briefly before its second
                    // request.
                    case "-1":
                    case "40001":
                    case "40014":
                    case "42001":
                        {
                            System.Threading.Thread.Sleep(300);
                            return true;
                        }
                    default:
                        return false;
                }

            }
            else
                return false;

        }

        /// <summary>
        /// 获取JsApiToken
        /// </summary>
        /// <param name="isRefresh">true强制重新获取</param>
        /// <returns></returns>
        public static string Access_JsApiToken(bool isRefresh = false)
        {
            // This takes the same lock object as Access_Token. The nested Get_Param_Access_Token
            // call below re-enters that lock on the same thread, which C# lock (Monitor) allows
            // without deadlock.
            lock (lockToken)
            {
                // Same expiry rule as the access token: a forced refresh, no cached ticket, or a
                // ticket older than 1 h 50 min triggers a fetch.
                if (isRefresh || jsapitoken == null || DateTime.Now - jsapitoken.GetAccessTokenDateTime > expiretime)
                {
                    //获取token网址  
                    string html = GetResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/ticket/getticket?{0}&type=jsapi", Get_Param_Access_Token(false)));

                    //将获取的Token放入字典    
                    Dictionary<string, string> dic = JsonToDictionary(html);

                    // When the ticket request fails with a token error, the second attempt forces
                    // a new access token. That also rewrites the token's entry in the config file.
                    if (IsRetry(dic))
                    {
                        html = GetResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/ticket/getticket?{0}&type=jsapi", Get_Param_Access_Token(true)));
                        dic = JsonToDictionary(html);
                    }

                    // The ticket reply is judged by errmsg, compared case-insensitively with "ok",
                    // rather than by the presence of errcode. The reply must therefore always
                    // carry errmsg.
                    if (dic["errmsg"].ToLower() != "ok")
                    {
                        LogManage.Log("Access_JsApiToken:" + string.Format("获取失败,{0}", ErrorMsg.GetMsg(dic["errcode"])), false);
                        throw new Exception(string.Format("获取失败,{0}", ErrorMsg.GetMsg(dic["errcode"])));

                    }
                    // On success the ticket object is created once, then updated in place, with
                    // its stamp set to the moment of the fetch.
                    if (jsapitoken == null) jsapitoken = new JsApiToken();
                    jsapitoken.GetAccessTokenDateTime = DateTime.Now;
                    jsapitoken.JsApi_Token = dic["ticket"];

                    try
                    {
                        //更新配置文件Tickt

                        XmlDocument doc = new XmlDocument();
                        doc.Load(WeiXinConfig.ConfigPath + fileName);
                        // The ticket's element keeps its own per-day counter and stamp, following
                        // the same reset-or-increment rule as the token.
                        XmlElement xmlE = (XmlElement)doc.SelectSingleNode("/Config/Limit/获取jsapi_ticket");
                        string date = xmlE.Attributes["DateTime"].Value;
                        if (!string.IsNullOrEmpty(date))
                        {
                            //如果等于今天次数 否则归1
                            if (Convert.ToDateTime(date).Date != DateTime.Now.Date)
                                xmlE.InnerText = "1";
                            else
                                xmlE.InnerText = (int.Parse(xmlE.InnerText) + 1).ToString();
                        }
                        else
                            xmlE.InnerText = "1";

                        xmlE.Attributes["Value"].Value = jsapitoken.JsApi_Token;
                        xmlE.Attributes["DateTime"].Value = jsapitoken.GetAccessTokenDateTime.ToString("yyyy-MM-dd HH:mm:ss");
                        doc.Save(WeiXinConfig.ConfigPath + fileName);
                    }
                    catch (Exception e)
                    {
                        LogManage.Log("Access_JsApiToken:" + e.Message, false);
                        throw e;
                    }

                }
            }

            // Returns the cached ticket, fetched now or still within its window.
            return jsapitoken.JsApi_Token;
        }

        /// <summary>
        /// 获取签名
        /// </summary>
        /// <param name="url"></param>
        /// <param name="noncestr"></param>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public static string Signature(string url, string noncestr, string timestamp)
        {
            // Gets the JS-API ticket, which may trigger a fetch of both the ticket and the access
            // token.
            string jsapi_ticket = Access_JsApiToken(false);
            // The string to sign lists its fields in a fixed order, jsapi_ticket, noncestr,
            // timestamp, url, joined with &. Values are inserted as given, with no URL encoding.
            // Example: ticket T, noncestr abc, timestamp 123, url U give
            // "jsapi_ticket=T&noncestr=abc&timestamp=123&url=U".
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("jsapi_ticket={0}&", jsapi_ticket);
            sb.AppendFormat("noncestr={0}&", noncestr);
            sb.AppendFormat("timestamp={0}&", timestamp);
            sb.AppendFormat("url={0}", url);
            // FormsAuthentication.HashPasswordForStoringInConfigFile with "SHA1" returns the hash
            // as uppercase hex, so the result is lowercased before it is returned.
            string result = FormsAuthentication.HashPasswordForStoringInConfigFile(sb.ToString(), "SHA1");
            return result.ToLower();
        }




        /// <summary>
        /// 主动推送单文本消息给用户
        /// </summary>
        /// <param name="json"></param>
        /// <returns>返回推送状态</returns>
        public static StateMsg SendServiceMsg(string json)
        {
            // The caller's JSON is posted unchanged as the message body. The first attempt uses
            // the cached token.
            string html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/message/custom/send?{0}", Get_Param_Access_Token(false)), json);
            Dictionary<string, string> dic = JsonToDictionary(html);
            // This is the standard retry pattern used throughout the class: at most one repeat,
            // with a forcibly refreshed token, and only for the codes IsRetry lists.
            if (IsRetry(dic))
            {
                html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/message/custom/send?{0}", Get_Param_Access_Token(true)), json);
                dic = JsonToDictionary(html);
            }
            // The reply must carry both errcode and errmsg, since both are read without a presence
            // check; the server's errmsg is passed through unchanged.
            return new StateMsg { errcode = dic["errcode"], errmsg = dic["errmsg"] };
        }


        /// <summary>
        /// 创建菜单
        /// </summary>
        /// <param name="json">菜单Json</param>
        /// <returns></returns>
        public static StateMsg CreateMenu(string json)
        {
            // The menu definition is posted as the caller's JSON string, with no validation here.
            string html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/menu/create?{0}", Get_Param_Access_Token(false)), json);
            Dictionary<string, string> dic = JsonToDictionary(html);
            if (IsRetry(dic))
            {
                html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/menu/create?{0}", Get_Param_Access_Token(true)), json);
                dic = JsonToDictionary(html);
            }
            return new StateMsg { errcode = dic["errcode"], errmsg = dic["errmsg"] };
        }

        /// <summary>
        /// 删除菜单
        /// </summary>
        public static StateMsg DeleteMenu()
        {
            // Deleting a menu is a GET with only the token in the query, and it uses the same
            // single-retry pattern.
            string html = GetResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/menu/delete?{0}", Get_Param_Access_Token(false)));
            Dictionary<string, string> dic = JsonToDictionary(html);
            if (IsRetry(dic))
            {
                html = GetResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/menu/delete?{0}", Get_Param_Access_Token(true)));
                dic = JsonToDictionary(html);
            }
            return new StateMsg { errcode = dic["errcode"], errmsg = dic["errmsg"] };
        }

        /// <summary>
        /// 获取菜单
        /// </summary>
        public static string GetMenu()
        {
            // Fetching the menu is a GET; on success the reply is the menu JSON itself.
            string html = GetResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/menu/get?{0}", Get_Param_Access_Token(false)));
            Dictionary<string, string> dic = JsonToDictionary(html);
            if (IsRetry(dic))
            {
                html = GetResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/menu/get?{0}", Get_Param_Access_Token(true)));
                dic = JsonToDictionary(html);
            }

            // Any errcode left after the optional retry is logged and thrown. So a returned string
            // is always the raw JSON reply, not parsed into a model.
            if (dic.ContainsKey("errcode"))
            {
                LogManage.Log("GetMenu:" + ErrorMsg.GetMsg(dic["errcode"]), false);
                throw new Exception(ErrorMsg.GetMsg(dic["errcode"]));
            }
            return html;
        }

        /// <summary>
        /// 分组操作
        /// </summary>
        /// <typeparam name="Result">1创建分组\2查询所有分组\3查询用户所在分组\4修改分组名\5移动用户分组</typeparam>
        /// <param name="json">json</param>
        /// <param name="groupType">GroupsType</param>
        /// <returns>根据不同的方法返回相应实体</returns>
        public static Result Groups<Result>(string json, GroupsType groupType)
        {
            // If groupType matches none of the cases, html stays empty and is still handed to
            // JsonToDictionary.
            string html = string.Empty;
            // Every group operation is a POST of the caller's JSON to its own endpoint, with the
            // cached token and no retry.
            switch (groupType)
            {
                case GroupsType.GroupCreate://1创建分组
                    html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/groups/create?{0}", Get_Param_Access_Token(false)), json);
                    break;
                case GroupsType.GroupGet://2查询所有分组
                    html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/groups/get?{0}", Get_Param_Access_Token(false)), json);
                    break;
                case GroupsType.GropuGetUser://3查询用户所在分组
                    html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/groups/getid?{0}", Get_Param_Access_Token(false)), json);
                    break;
                case GroupsType.GroupUpdate://4修改分组名
                    html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/groups/update?{0}", Get_Param_Access_Token(false)), json);
                    break;
                case GroupsType.GroupMove://5移动用户分组
                    html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/groups/members/update?{0}", Get_Param_Access_Token(false)), json);
                    break;
            }
            // Result is built with Activator.CreateInstance, so it needs a public parameterless
            // constructor.
            Type ty = typeof(Result);
            Result result = (Result)Activator.CreateInstance(ty);
            Dictionary<string, string> dic = BaseRequest.JsonToDictionary(html);
            // GroupGet has no case here, so for that type the freshly constructed Result is
            // returned with no fields copied.
            switch (groupType)
            {
                case GroupsType.GroupCreate://1创建分组
                    dynamic k;
                    // An error reply carries errcode and errmsg at the top level; a successful
                    // create carries the new group's id and name in the nested group object.
                    if (dic.ContainsKey("errcode") && dic["errcode"] != "0")
                        k = dic;
                    else
                        k = BaseRequest.JsonToDictionary(dic["group"]);

                    // Each public property of Result whose name matches a key in k gets that key's
                    // string value through PropertyDescriptor.SetValue. All three branches do the
                    // same copy, and keys with no matching property are ignored.
                    foreach (var item in TypeDescriptor.GetProperties(ty))
                    {
                        // k is declared dynamic, so ContainsKey and the indexer are bound at run
                        // time against whichever dictionary was picked above.
                        PropertyDescriptor t = (PropertyDescriptor)item;
                        //如果没有带最后把属性赋值
                        if (t.Name == "errcode" && k.ContainsKey(t.Name) == true)
                            t.SetValue(result, k[t.Name]);
                        else if (t.Name == "errmsg" && k.ContainsKey(t.Name) == true)
                            t.SetValue(result, k[t.Name]);
                        else if (k.ContainsKey(t.Name) == true)
                            t.SetValue(result, k[t.Name]);
                    }
                    break;
                case GroupsType.GropuGetUser://3查询用户所在分组
                case GroupsType.GroupUpdate://4修改分组名
                case GroupsType.GroupMove://5移动用户分组


                    // For these three operations the reply fields, including errcode and errmsg,
                    // sit at the top level, so the outer dictionary is copied directly.
                    k = dic;
                    foreach (var item in TypeDescriptor.GetProperties(ty))
                    {
                        PropertyDescriptor t = (PropertyDescriptor)item;
                        //如果没有带最后把属性赋值
                        if (t.Name == "errcode" && k.ContainsKey(t.Name) == true)
                            t.SetValue(result, k[t.Name]);
                        else if (t.Name == "errmsg" && k.ContainsKey(t.Name) == true)
                            t.SetValue(result, k[t.Name]);
                        else if (k.ContainsKey(t.Name) == true)
                            t.SetValue(result, k[t.Name]);
                    }
                    break;


            }

            return result;
        }

        /// <summary>
        /// 获取全部分组
        /// </summary>
        /// <returns>组集合</returns>
        public static List<ReceiveGetGroupMsg> GetGroups()
        {
            string html = string.Empty;
            // The group list is requested with an empty POST body and no retry.
            html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/groups/get?{0}", Get_Param_Access_Token(false)), string.Empty);
            List<ReceiveGetGroupMsg> list = new List<ReceiveGetGroupMsg>();
            // The reply is parsed twice: as a JObject to walk the groups array, and as a
            // dictionary for the errcode check.
            JObject jo = JObject.Parse(html);
            Dictionary<string, string> dic = BaseRequest.JsonToDictionary(html);
            // An error reply is logged and thrown before the groups array is touched.
            if (dic.ContainsKey("errcode"))
            {
                LogManage.Log("GetGroups:" + ErrorMsg.GetMsg(dic["errcode"]), false);
                throw new Exception(ErrorMsg.GetMsg(dic["errcode"]));
            }


            // Each element of groups becomes one ReceiveGetGroupMsg. Only the id, name and count
            // keys are copied; count goes through int.Parse, so a non-numeric count throws.
            JToken[] list1 = jo["groups"].ToArray();
            foreach (JToken item in list1)
            {
                // The group element is reparsed from its text so its key/value pairs can be
                // enumerated as a JObject.
                JObject jo1 = JObject.Parse(item.ToString());
                ReceiveGetGroupMsg one = new ReceiveGetGroupMsg();
                foreach (KeyValuePair<string, JToken> item1 in jo1)
                {
                    switch (item1.Key)
                    {
                        case "id":
                            one.id = item1.Value.ToString();
                            break;
                        case "name":
                            one.name = item1.Value.ToString();
                            break;
                        case "count":
                            one.count = int.Parse(item1.Value.ToString());
                            break;
                        default:
                            break;
                    }
                }
                // Groups are added in the order the server lists them.
                list.Add(one);
            }
            return list;
        }

        /// <summary>
        /// 上传文件获取MediaID
        /// </summary>
        /// <param name="uploadType">上传类型</param>
        /// <param name="filePath">文件（绝对路径）</param>
        /// <returns></returns>
        public static string MultimediaUploading(UploadType uploadType, string filePath)
        {
            // A missing file is logged and thrown before any request is made.
            if (!File.Exists(filePath))
            {
                LogManage.Log("MultimediaUploading:文件不存在" + filePath, false);
                throw new Exception("文件不存在:" + filePath);
            }
            // The upload type's enum member name is placed in the type query parameter, e.g.
            // UploadType.image gives "type=image".
            string url = string.Format("http://file.api.weixin.qq.com/cgi-bin/media/upload?{0}&type={1}", Get_Param_Access_Token(false), uploadType);
            WebClient webClient = new WebClient();
            // The client sends the process's default credentials, and setting Proxy to null makes
            // it connect without a proxy.
            webClient.Credentials = System.Net.CredentialCache.DefaultCredentials;
            webClient.Proxy = null;
            string jsonResult = string.Empty;
            byte[] responseArray;
            try
            {
                // WebClient.UploadFile posts the file as multipart form data; the reply bytes are
                // decoded as UTF-8 JSON.
                responseArray = webClient.UploadFile(url, "POST", filePath);
                jsonResult = Encoding.UTF8.GetString(responseArray, 0, responseArray.Length);
            }
            catch (Exception e)
            {
                LogManage.Log("MultimediaUploading:" + e.Message, false);
                throw e;
            }
            Dictionary<string, string> dic = JsonToDictionary(jsonResult);
            // An errcode in the reply is logged and thrown; otherwise the reply must carry
            // media_id.
            if (dic.ContainsKey("errcode"))
            {
                LogManage.Log("MultimediaUploading:" + string.Format("获取失败,{0}", ErrorMsg.GetMsg(dic["errcode"])), false);
                throw new Exception(string.Format("获取失败,{0}", ErrorMsg.GetMsg(dic["errcode"])));
            }
            return dic["media_id"];
        }

        /// <summary>
        /// 下载文件到本地
        /// </summary>
        /// <param name="mediaid">mediaid</param>
        /// <param name="filePath">文件（绝对路径）</param>
        public static void MultimediaDownLoading(string mediaid, string filePath)
        {
            // The target file must already exist, or the method logs and throws.
            // WebClient.DownloadFile then overwrites it with the downloaded bytes.
            if (!File.Exists(filePath))
            {
                LogManage.Log("MultimediaDownLoading:文件不存在" + filePath, false);
                throw new Exception("文件不存在:" + filePath);
            }
            string url = string.Format("http://file.api.weixin.qq.com/cgi-bin/media/get?{0}&media_id={1}", Get_Param_Access_Token(false), mediaid);
            WebClient webClient = new WebClient();
            webClient.Credentials = System.Net.CredentialCache.DefaultCredentials;
            webClient.Proxy = null;
            string jsonResult = string.Empty;
            try
            {
                // No JSON is examined here, so whatever body the server returns, including an
                // error reply, is written to the file.
                webClient.DownloadFile(url, filePath);
            }
            catch (Exception e)
            {
                LogManage.Log("MultimediaDownLoading:" + e.Message, false);
                throw e;
            }
        }


        /// <summary>
        /// 上传临时素材
        /// </summary>
        /// <param name="uploadType">上传类型</param>
        /// <param name="filePath">文件（绝对路径）</param>
        /// <returns></returns>
        public static MultimediasReceiveUploadTemp UploadingTempMultimedia(UploadType uploadType, string filePath)
        {
            // Unlike MultimediaUploading, local checks fail by returning a state with errcode "no"
            // and a message instead of throwing.
            MultimediasReceiveUploadTemp state = new MultimediasReceiveUploadTemp();
            if (!File.Exists(filePath))
            {
                state.errmsg = "文件不存在:" + filePath;
                state.errcode = "no";
                return state;
            }
            FileInfo fileInfo = new FileInfo(filePath);
            // The extension is compared in lowercase, so ".JPG" passes the .jpg check. Image
            // accepts .jpg or .png, thumb only .jpg, video .mp4 and voice .amr. Any other upload
            // type skips the check.
            switch (uploadType)
            {
                case UploadType.image:
                    if (fileInfo.Extension.ToLower() != ".jpg" && fileInfo.Extension.ToLower() != ".png")
                    {
                        state.errmsg = "只支持.jpg格式";
                        state.errcode = "no";
                        return state;
                    }
                    break;
                case UploadType.thumb:
                    if (fileInfo.Extension.ToLower() != ".jpg")
                    {
                        state.errmsg = "只支持.jpg格式";
                        state.errcode = "no";
                        return state;
                    }
                    break;
                case UploadType.video:
                    if (fileInfo.Extension.ToLower() != ".mp4")
                    {
                        state.errmsg = "只支持.mp4格式";
                        state.errcode = "no";
                        return state;
                    }
                    break;
                case UploadType.voice:
                    if (fileInfo.Extension.ToLower() != ".amr")
                    {
                        state.errmsg = "只支持.amr格式";
                        state.errcode = "no";
                        return state;
                    }
                    break;
            }
            // The upload type's enum name is sent as the type query parameter.
            string url = string.Format("https://api.weixin.qq.com/cgi-bin/media/upload?{0}&type={1}", Get_Param_Access_Token(false), uploadType);

            // The dictionary maps form field names to values for PostFormFile; the file path is
            // passed under the field name media.
            Dictionary<string, string> keys = new Dictionary<string, string>();
            keys["media"] = filePath;

            string strResult = PostFormFile(url, keys);
            Dictionary<string, string> dic = JsonToDictionary(strResult);

            // An errcode in the reply is turned into a message through ErrorMsg.GetMsg, and the
            // reply's own errmsg is not used.
            if (dic.ContainsKey("errcode"))
            {
                state.errcode = dic["errcode"];
                state.errmsg = ErrorMsg.GetMsg(state.errcode);
            }
            else
            {
                // A success reply has no errcode, so "0" is set explicitly. created_at goes
                // through DateTimeConvert.GetTime, and the type echoes the requested enum name
                // rather than any reply field.
                state.errcode = "0";
                state.created_at = DateTimeConvert.GetTime(dic["created_at"]);
                state.media_id = dic["media_id"];
                state.type = uploadType.ToString();
            }

            return state;
        }

        /// <summary>
        /// 根据媒体文件ID下载临时素材
        /// </summary>
        /// <param name="filePath">文件（绝对路径）</param>
        /// <returns></returns>
        public static StateMsg GetTempMultimedia(string mediaid, string filePath)
        {
            // Any existing file at the path is deleted first, so after a failed download the old
            // contents are not left in place.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            string url = string.Format("https://api.weixin.qq.com/cgi-bin/media/get?{0}&media_id={1}", Get_Param_Access_Token(false), mediaid);
            WebClient webClient = new WebClient();
            webClient.Credentials = System.Net.CredentialCache.DefaultCredentials;
            webClient.Proxy = null;
            StateMsg state = new StateMsg();
            try
            {
                // The response body is written to the file as is, with no JSON error check, so an
                // error reply from the server ends up as the file's contents.
                webClient.DownloadFile(url, filePath);
                state.errcode = "0";
            }
            catch (Exception e)
            {
                // The state is filled in, but the exception is rethrown. A returned state
                // therefore always has errcode "0", and failures reach the caller only as
                // exceptions.
                state.errcode = "no";
                state.errmsg = e.Message;
                LogManage.Log("GetTempMultimedia:" + e.Message, false);
                throw e;
            }
            return state;
        }

        /// <summary>
        /// 新增永久图文素材
        /// </summary>
        /// <param name="sendNes">MultimediasSendNew</param>
        /// <returns>新增图文素材实体</returns>
        public static MultimediasReceiveNew AddNews(MultimediasSendNew sendNes)
        {
            // The article set is serialized by sendNes.ToJson and posted with the cached token,
            // without a retry.
            string html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/material/add_news?{0}", Get_Param_Access_Token(false)), sendNes.ToJson());
            Dictionary<string, string> dic = JsonToDictionary(html);
            MultimediasReceiveNew state = new MultimediasReceiveNew();
            // Without an errcode the state keeps its constructed defaults. Here the errmsg is
            // taken from the reply; UpdateNews maps the code through ErrorMsg instead.
            if (dic.ContainsKey("errcode"))
            {
                state.errcode = dic["errcode"];
                state.errmsg = dic["errmsg"];
            }
            // media_id is read only when the state property reports success after the errcode
            // check above.
            if (state.state)
                state.media_id = dic["media_id"];
            return state;
        }


        /// <summary>
        /// 修改永久图文素材
        /// </summary>
        /// <param name="sendNes">MultimediasSendUpdateNew</param>
        /// <returns>新增图文素材实体</returns>
        public static MultimediasReceiveNew UpdateNews(MultimediasSendUpdateNew sendNes)
        {
            // The update body comes from sendNes.ToJson and is posted without a retry.
            string html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/material/update_news?{0}", Get_Param_Access_Token(false)), sendNes.ToJson());
            Dictionary<string, string> dic = JsonToDictionary(html);
            MultimediasReceiveNew state = new MultimediasReceiveNew();
            if (dic.ContainsKey("errcode"))
            {
                state.errcode = dic["errcode"];
                state.errmsg = ErrorMsg.GetMsg(dic["errcode"]);
            }
            // On success, media_id is copied from the request rather than read from the reply.
            if (state.state)
                state.media_id = sendNes.media_id;
            return state;
        }

        /// <summary>
        /// 根据媒体文件ID上传
        /// </summary>
        /// <param name="uploadType">上传类型</param>
        /// <param name="filePath">文件（绝对路径）</param>
        /// <returns></returns>
        public static MultimediasReceiveUploadTemp UploadingMultimedia(UploadType uploadType, string filePath)
        {
            // This uploads permanent material, with the same local checks as
            // UploadingTempMultimedia. Here, though, image accepts only .jpg.
            MultimediasReceiveUploadTemp state = new MultimediasReceiveUploadTemp();
            if (!File.Exists(filePath))
            {
                state.errmsg = "文件不存在:" + filePath;
                state.errcode = "no";
                return state;
            }
            FileInfo fileInfo = new FileInfo(filePath);
            switch (uploadType)
            {
                case UploadType.image:
                    if (fileInfo.Extension.ToLower() != ".jpg")
                    {
                        state.errmsg = "只支持.jpg格式";
                        state.errcode = "no";
                        return state;
                    }
                    break;
                case UploadType.thumb:
                    if (fileInfo.Extension.ToLower() != ".jpg")
                    {
                        state.errmsg = "只支持.jpg格式";
                        state.errcode = "no";
                        return state;
                    }
                    break;
                case UploadType.video:
                    if (fileInfo.Extension.ToLower() != ".mp4")
                    {
                        state.errmsg = "只支持.mp4格式";
                        state.errcode = "no";
                        return state;
                    }
                    break;
                case UploadType.voice:
                    if (fileInfo.Extension.ToLower() != ".amr")
                    {
                        state.errmsg = "只支持.amr格式";
                        state.errcode = "no";
                        return state;
                    }
                    break;
            }
            // Permanent material goes to the add_material endpoint, with the type taken from the
            // enum member name.
            string url = string.Format("https://api.weixin.qq.com/cgi-bin/material/add_material?{0}&type={1}", Get_Param_Access_Token(false), uploadType);


            Dictionary<string, string> keys = new Dictionary<string, string>();
            keys["media"] = filePath;

            string strResult = PostFormFile(url, keys);
            Dictionary<string, string> dic = JsonToDictionary(strResult);

            // On failure, errmsg comes from ErrorMsg.GetMsg; on success errcode is set to "0" and
            // media_id and type are filled in, with no creation time.
            if (dic.ContainsKey("errcode"))
            {
                state.errcode = dic["errcode"];
                state.errmsg = ErrorMsg.GetMsg(state.errcode);
            }
            else
            {
                state.errcode = "0";
                state.media_id = dic["media_id"];
                state.type = uploadType.ToString();
            }

            return state;
        }

        /// <summary>
        /// 上传视频
        /// </summary>
        /// <param name="title">视频标题</param>
        /// <param name="introduction">视频描述</param>
        /// <param name="filePath">文件（绝对路径）</param>
        /// <returns></returns>
        public static MultimediasReceiveUploadTemp UploadingVideo(string title, string introduction, string filePath)
        {
            // This path makes no existence or extension check on filePath before building the
            // request.
            string url = string.Format("http://api.weixin.qq.com/cgi-bin/material/add_material?{0}", Get_Param_Access_Token(false));

            Dictionary<string, string> keys = new Dictionary<string, string>();
            keys["media"] = filePath;
            // Doubled braces in the format string produce literal braces. Example: title A and
            // introduction B give {"title":"A", "introduction":"B"}.
            keys["description"] = string.Format("{{\"title\":\"{0}\", \"introduction\":\"{1}\"}}", title, introduction);
            string strResult = PostFormFile(url, keys);
            Dictionary<string, string> dic = JsonToDictionary(strResult);
            MultimediasReceiveUploadTemp state = new MultimediasReceiveUploadTemp();
            // A success reply carries no errcode, and the state then stays at success.
            if (dic.ContainsKey("errcode"))
            {
                state.errcode = dic["errcode"];
                state.errmsg = dic["errmsg"];
            }
            // media_id is read only when the state reports success, so an error reply leaves it
            // unset.
            if (state.state)
                state.media_id = dic["media_id"];
            return state;
        }

        /// <summary>
        /// 获取永久素材
        /// </summary>
        /// <typeparam name="TResult">系统实体</typeparam>
        /// <param name="mediaid">mediaid</param>
        /// <returns></returns>
        public static TResult GetMultimedia<TResult>(string mediaid) where TResult : IMultimedias
        {
            // The media id is embedded in a small JSON body, {"media_id":"<id>"}.
            string html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/material/get_material?{0}", Get_Param_Access_Token(false)), "{\"media_id\":\"" + mediaid + "\"}");
            // The reply is deserialized straight into TResult with no errcode check. On an error
            // reply, only the properties of TResult whose names match reply keys get values.
            return new System.Web.Script.Serialization.JavaScriptSerializer().Deserialize<TResult>(html);
        }

        /// <summary>
        /// 删除素材
        /// </summary>
        /// <param name="mediaid"></param>
        /// <returns></returns>
        public static StateMsg DelMultimedia(string mediaid)
        {
            // Deleting material posts the same {"media_id":...} body and uses no retry.
            string html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/material/del_material?{0}", Get_Param_Access_Token(false)), "{\"media_id\":\"" + mediaid + "\"}");
            Dictionary<string, string> dic = JsonToDictionary(html);
            StateMsg state = new StateMsg();
            // When the reply has no errcode, the returned state keeps its constructed defaults.
            if (dic.ContainsKey("errcode"))
            {
                state.errcode = dic["errcode"];
                state.errmsg = dic["errmsg"];
            }
            return state;
        }

        /// <summary>
        /// 获取素材总数
        /// 永久素材的总数，也会计算公众平台官网素材管理中的素材，图片和图文消息素材（包括单图文和多图文）的总数上限为5000，其他素材的总数上限为1000
        /// </summary>
        /// <returns></returns>
        public static MultimediasTotal GetMultimediasTotal()
        {
            // The counts are requested with an empty POST body.
            string html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/material/get_materialcount?{0}", Get_Param_Access_Token(false)), "");
            Dictionary<string, string> dic = JsonToDictionary(html);
            MultimediasTotal total = new MultimediasTotal();
            if (dic.ContainsKey("errcode"))
            {
                total.errcode = dic["errcode"];
                total.errmsg = dic["errmsg"];
            }
            else
            {
                // On success each of the four counts is parsed with int.Parse, so all four keys
                // must be present and numeric.
                total.errcode = "0";
                total.image_count = int.Parse(dic["image_count"]);
                total.news_count = int.Parse(dic["news_count"]);
                total.video_count = int.Parse(dic["video_count"]);
                total.voice_count = int.Parse(dic["voice_count"]);
            }
            return total;
        }

        /// <summary>
        /// 获取图文素材列表
        /// </summary>
        /// <param name="offset">offset:从全部素材的该偏移位置开始返回，0表示从第一个素材 返回</param>
        /// /// <param name="count">count:返回素材的数量，取值在1到20之间</param>
        /// <returns></returns>
        public static NewsList GetNewMediaList(int offset, int count = 20)
        {
            // offset and count are sent as quoted JSON strings. Example: offset 0 with the default
            // count gives {"type":"news","offset":"0","count":"20"}.
            string html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/material/batchget_material?{0}", Get_Param_Access_Token(false)), "{\"type\":\"news\",\"offset\":\"" + offset + "\",\"count\":\"" + count + "\"}");

            Dictionary<string, string> dic = JsonToDictionary(html);
            // The whole reply is deserialized into NewsList, with no errcode check.
            NewsList news = new System.Web.Script.Serialization.JavaScriptSerializer().Deserialize<NewsList>(html);
            return news;
        }

        /// <summary>
        /// 获取其他素材列表
        /// </summary>
        /// <param name="offset">offset:从全部素材的该偏移位置开始返回，0表示从第一个素材 返回</param>
        /// /// <param name="count">count:返回素材的数量，取值在1到20之间</param>
        /// <returns></returns>
        public static OtherMultimdiasList GetOthersMediaList(MultimediasUploadType uploadType, int offset, int count = 20)
        {
            // The material type is the MultimediasUploadType member name, written into the JSON
            // body in the same shape as the news list request.
            string html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/material/batchget_material?{0}", Get_Param_Access_Token(false)), "{\"type\":\"" + uploadType + "\",\"offset\":\"" + offset + "\",\"count\":\"" + count + "\"}");

            Dictionary<string, string> dic = JsonToDictionary(html);
            // The whole reply is deserialized into OtherMultimdiasList, with no errcode check.
            OtherMultimdiasList others = new System.Web.Script.Serialization.JavaScriptSerializer().Deserialize<OtherMultimdiasList>(html);
            return others;
        }

        /// <summary>
        /// 获取用户基本信息
        /// 请求json重点参数：openid（OPENID普通用户的标识，对当前公众号唯一）
        /// </summary>
        /// <param name="json">openid（OPENID普通用户的标识，对当前公众号唯一）</param>
        /// <returns>
        /// 1.scribe:用户是否订阅该公众号标识，值为0时，代表此用户没有关注该公众号，拉取不到其余信息
        /// 2.nickname:用户的昵称
        /// 3.sex:用户的性别，值为1时是男性，值为2时是女性，值为0时是未知
        /// 4.province:用户所在省份
        /// 5.city:用户所在城市
        /// 6.country:用户所在国家
        /// 7.headimgurl:用户头像，最后一个数值代表正方形头像大小（有0、46、64、96、132数值可选，0代表640*640正方形头像），用户没有头像时该项为空
        /// 8.subscribe_time:用户关注时间，为时间戳。如果用户曾多次关注，则取最后关注时间
        /// 9.unionid:只有在用户将公众号绑定到微信开放平台帐号后，才会出现该字段。详见：获取用户个人信息（UnionID机制）
        /// </returns>
        public static ReceiveUser GetUserInfo(SendUser json)
        {
            // Whatever SendUser.ToJson returns is handed to the string overload, which places it
            // as is in the openid query parameter.
            return GetUserInfo(json.ToJson());
        }


        /// <summary>
        /// The openid and lang=zh_CN go in the query string; the POST body is empty.
        /// </summary>
        public static ReceiveUser GetUserInfo(string openid)
        {
            string html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/user/info?{0}&openid={1}&lang={2}", Get_Param_Access_Token(false), openid, "zh_CN"), string.Empty);
            Dictionary<string, string> dic = JsonToDictionary(html);
            if (IsRetry(dic))
            {
                html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/user/info?{0}&openid={1}&lang={2}", Get_Param_Access_Token(true), openid, "zh_CN"), string.Empty);
                dic = JsonToDictionary(html);
            }

            // A remaining errcode is thrown as the ErrorMsg text, without a LogManage entry.
            if (dic.ContainsKey("errcode"))
            {

                throw new Exception(ErrorMsg.GetMsg(dic["errcode"]));
            }
            // Only keys present in the reply are copied, so fields the server omits stay at their
            // defaults.
            ReceiveUser user = new ReceiveUser();
            if (dic.ContainsKey("city")) user.city = dic["city"];
            if (dic.ContainsKey("country")) user.country = dic["country"];
            if (dic.ContainsKey("headimgurl")) user.headimgurl = dic["headimgurl"];
            if (dic.ContainsKey("language")) user.language = dic["language"];
            if (dic.ContainsKey("nickname")) user.nickname = dic["nickname"];
            if (dic.ContainsKey("openid")) user.openid = dic["openid"];
            if (dic.ContainsKey("province")) user.province = dic["province"];
            if (dic.ContainsKey("sex")) user.sex = dic["sex"];
            if (dic.ContainsKey("subscribe")) user.subscribe = dic["subscribe"];
            if (dic.ContainsKey("subscribe_time")) user.subscribe_time = dic["subscribe_time"];
            if (dic.ContainsKey("unionid")) user.unionid = dic["unionid"];
            return user;
        }

        /// <summary>
        /// 获取公众号用户列表
        /// 从第一个用户开始，拉取all_openid列表，每次10000个用户，当all_openid列表处理完，使用next_openid继续拉取，直到所有关注者全部拉取完
        /// 请求json重点参数：SendUser
        /// </summary>
        /// <param name="json">
        /// openid 指定拉取的第一个用户记录，值为all则默认从第一个用户开始
        /// </param>
        /// <returns>
        /// next_openid 拉取列表的后一个用户的OPENID
        /// total 关注该公众账号的总用户数
        /// count 拉取的注用户数，最大为10000
        /// data openid 用户列表，每个用户的OPENID
        /// </returns>
        public static List<SendUser> GetUserList(out string next_openid, out string total, out string count, string json = "")
        {
            // The json parameter is used as a query fragment rather than a body. Its "openid" is
            // renamed to "next_openid" before use.
            string html;
            //转换Json格式
            json = json.Replace("openid", "next_openid");

            // Example: "openid=X" becomes "next_openid=X" and is appended to the URL. An empty
            // json also takes this branch and adds only a trailing "&". Any other text, for
            // example one without "openid=", is dropped and the list starts from the beginning.
            if (string.IsNullOrEmpty(json) || json.Contains("next_openid="))
                html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/user/get?{0}&{1}", Get_Param_Access_Token(false), json), string.Empty);
            else
                html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/user/get?{0}", Get_Param_Access_Token(false)), string.Empty);

            Dictionary<string, string> dic = JsonToDictionary(html);
            // The retry rebuilds the same URL with a forcibly refreshed token.
            if (IsRetry(dic))
            {
                if (string.IsNullOrEmpty(json) || json.Contains("next_openid="))
                    html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/user/get?{0}&{1}", Get_Param_Access_Token(true), json), string.Empty);
                else
                    html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/user/get?{0}", Get_Param_Access_Token(true), ""), string.Empty);
                dic = JsonToDictionary(html);
            }

            // Any errcode left after the retry is logged and thrown.
            if (dic.ContainsKey("errcode"))
            {
                LogManage.Log("GetUserList:" + ErrorMsg.GetMsg(dic["errcode"]), false);
                throw new Exception(ErrorMsg.GetMsg(dic["errcode"]));
            }
            List<SendUser> resuletList = new List<SendUser>();
            JObject jo = JObject.Parse(html);

            // next_openid, total and count are copied as strings from the reply for the caller to
            // page with; all three keys must be present.
            next_openid = dic["next_openid"];
            total = dic["total"];
            count = dic["count"];
            // data.openid is an array, each entry one SendUser; with count 0 the server omits data.
            JToken[] list1 = jo["data"] == null ? new JToken[0] : jo["data"]["openid"].ToArray();
            foreach (JToken item in list1)
            {
                // Each openid string in the array becomes one SendUser, built through its string
                // constructor.
                resuletList.Add(new SendUser(item.ToString()));
            }


            return resuletList;
        }

        /// <summary>
        /// 设置所属行业
        /// </summary>
        /// <param name="industry_id1">公众号模板消息所属行业编号</param>
        /// <param name="industry_id2">公众号模板消息所属行业编号</param>
        /// <returns></returns>
        public static StateMsg SetIndustry(IndustryType industry_id1, IndustryType industry_id2)
        {
            // Both industry enums are cast to int and sent as quoted strings. Example: values 1
            // and 2 give {"industry_id1":"1","industry_id2":"2"}.
            string html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/template/api_set_industry?{0}", Get_Param_Access_Token(false)), string.Format("{{\"industry_id1\":\"{0}\",\"industry_id2\":\"{1}\"}}", (int)industry_id1, (int)industry_id2));
            Dictionary<string, string> dic = JsonToDictionary(html);
            if (IsRetry(dic))
            {
                html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/template/api_set_industry?{0}", Get_Param_Access_Token(true)), string.Format("{{\"industry_id1\":\"{0}\",\"industry_id2\":\"{1}\"}}", (int)industry_id1, (int)industry_id2));
                dic = JsonToDictionary(html);
            }
            StateMsg state = new StateMsg();
            // When the reply has no errcode, the state keeps its constructed defaults.
            if (dic.ContainsKey("errcode"))
            {
                state.errcode = dic["errcode"];
                state.errmsg = dic["errmsg"];
            }
            return state;
        }

        /// <summary>
        /// 获得模板ID
        /// </summary>
        /// <returns></returns>
        public static Tempate GetTemplate(string template_id_short)
        {
            // The short template id is posted as {"template_id_short":"<id>"} to add the template
            // and get its id.
            string html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/template/api_add_template?{0}", Get_Param_Access_Token(false)), string.Format("{{\"template_id_short\":\"{0}\"}}", template_id_short));
            Dictionary<string, string> dic = JsonToDictionary(html);
            if (IsRetry(dic))
            {
                html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/template/api_add_template?{0}", Get_Param_Access_Token(true)), string.Format("{{\"template_id_short\":\"{0}\"}}", template_id_short));
                dic = JsonToDictionary(html);
            }
            Tempate result = new Tempate();
            if (dic.ContainsKey("errcode"))
            {
                result.errcode = dic["errcode"];
                result.errmsg = dic["errmsg"];
            }
            // template_id is copied independently of errcode, so a reply carrying both keeps both.
            if (dic.ContainsKey("template_id"))
            {
                result.template_id = dic["template_id"];
            }
            return result;
        }

        /// <summary>
        /// 发送模板消息
        /// </summary>
        /// <returns></returns>
        public static ReceiveTempate SendMessageTemplate(string openid, string template_id, string url, SendTempateKey key)
        {
            // The request JSON is assembled by hand: touser, template_id, url and a fixed
            // topcolor, then a data object keyed by each field's key name.
            StringBuilder s = new StringBuilder();
            s.Append("{");
            s.AppendFormat("\"touser\":\"{0}\",", openid);
            s.AppendFormat("\"template_id\":\"{0}\",", template_id);
            s.AppendFormat("\"url\":\"{0}\",", url);
            s.AppendFormat("\"topcolor\":\"{0}\",", "#FF0000");
            s.Append("\"data\":{");
            // The first entry and every keys entry end with a comma, and the remark entry is
            // written last without one, which closes the data object properly. Example: first "f",
            // one item "k", remark "r" give data {"f":{...},"k":{...},"r":{...}}.
            s.AppendFormat("\"{0}\":{{\"value\":\"{1}\",\"color\":\"{2}\"}},", key.first.key, key.first.value, key.first.color);
            foreach (TempateKey item in key.keys)
            {
                s.AppendFormat("\"{0}\":{{\"value\":\"{1}\",\"color\":\"{2}\"}},", item.key, item.value, item.color);
            }
            s.AppendFormat("\"{0}\":{{\"value\":\"{1}\",\"color\":\"{2}\"}}", key.remark.key, key.remark.value, key.remark.color);


            // Two closing braces: one ends the data object and one ends the whole message.
            s.Append("}");
            s.Append("}");

            string html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/message/template/send?{0}", Get_Param_Access_Token(false)), s.ToString());
            Dictionary<string, string> dic = JsonToDictionary(html);
            if (IsRetry(dic))
            {
                html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/message/template/send?{0}", Get_Param_Access_Token(true)), s.ToString());
                dic = JsonToDictionary(html);
            }
            ReceiveTempate result = new ReceiveTempate();
            // errcode and errmsg are read without a presence check, so the reply must carry both.
            // msgid is copied only when present.
            result.errcode = dic["errcode"];
            result.errmsg = dic["errmsg"];
            if (dic.ContainsKey("msgid"))
                result.msgid = dic["msgid"];
            return result;
        }

        /// <summary>
        /// 上传图文消息素材【订阅号不能调用】
        /// </summary>
        /// <param name="send">MultimediasSendNew</param>
        /// <returns>新增图文素材实体</returns>
        public static MultimediasReceiveNew Uploadnews(MultimediasSendNew send)
        {
            // This uploads a news article set to the media endpoint, with the body from
            // send.ToJson, and retries once on the codes IsRetry lists.
            string url = string.Format("https://api.weixin.qq.com/cgi-bin/media/uploadnews?{0}", Get_Param_Access_Token(false));
            string html = PostResponseString(url, send.ToJson());
            MultimediasReceiveNew state = new MultimediasReceiveNew();


            Dictionary<string, string> dic = JsonToDictionary(html);
            if (IsRetry(dic))
            {
                url = string.Format("https://api.weixin.qq.com/cgi-bin/media/uploadnews?{0}", Get_Param_Access_Token(true));
                html = PostResponseString(url, send.ToJson());
                dic = JsonToDictionary(html);
            }
            // Failure maps the code through ErrorMsg.GetMsg; success sets errcode "0" and requires
            // media_id in the reply.
            if (dic.ContainsKey("errcode"))
            {
                state.errcode = dic["errcode"];
                state.errmsg = ErrorMsg.GetMsg(state.errcode);
            }
            else
            {

                state.errcode = "0";
                state.media_id = dic["media_id"];
            }
            return state;
        }

        /// <summary>
        /// 上传视频【订阅号不能调用】
        /// </summary>
        /// <param name="title">视频素材的标题</param>
        /// <param name="introduction">视频素材的描述</param>
        /// <param name="filePath">文件（绝对路径）</param>
        /// <returns></returns>
        public static ReceiveVideo UploadVideo(string title, string introduction, string filePath)
        {
            // The video goes to the file host as form data, with the same description JSON layout
            // as UploadingVideo.
            string url = string.Format("https://file.api.weixin.qq.com/cgi-bin/media/uploadvideo?{0}",
                                             Get_Param_Access_Token(false));

            Dictionary<string, string> keys = new Dictionary<string, string>();
            keys["media"] = filePath;
            keys["description"] = string.Format("{{\"title\":\"{0}\", \"introduction\":\"{1}\"}}", title, introduction);
            string strResult = PostFormFile(url, keys);
            Dictionary<string, string> dic = JsonToDictionary(strResult);
            ReceiveVideo state = new ReceiveVideo();
            // A success reply carries no errcode, and the state then stays at success.
            if (dic.ContainsKey("errcode"))
            {
                state.errcode = dic["errcode"];
                state.errmsg = dic["errmsg"];
            }
            // media_id is read only when the state reports success after the errcode check.
            if (state.state)
                state.media_id = dic["media_id"];
            return state;
        }

        /// <summary>
        /// 根据分组进行群发【订阅号不能调用】
        /// </summary>
        /// <param name="send">ISendAdvancedGroupMassTexting</param>
        /// <returns>群发结果</returns>
        public static SendAdvancedResult SendAdvGroupAll(ISendAdvancedGroupMassTexting send)
        {
            // The mass-send body comes from send.ToJson, and the same body is resent on the single
            // retry.
            string url = string.Format("https://api.weixin.qq.com/cgi-bin/message/mass/sendall?{0}", Get_Param_Access_Token(false));
            string html = PostResponseString(url, send.ToJson());
            SendAdvancedResult state = new SendAdvancedResult();


            Dictionary<string, string> dic = JsonToDictionary(html);
            if (IsRetry(dic))
            {
                url = string.Format("https://api.weixin.qq.com/cgi-bin/message/mass/sendall?{0}", Get_Param_Access_Token(true));
                html = PostResponseString(url, send.ToJson());
                dic = JsonToDictionary(html);
            }

            // A success reply carries errcode 0 beside msg_id.
            if (dic.ContainsKey("errcode") && dic["errcode"] != "0")
            {
                state.errcode = dic["errcode"];
                state.errmsg = ErrorMsg.GetMsg(state.errcode);
            }
            else
            {

                // A reply without errcode is treated as success just like errcode "0", and msg_id
                // must then be present.
                state.errcode = "0";
                state.msg_id = dic["msg_id"];
            }
            return state;
        }

        /// <summary>
        /// 根据分组openid进行群发【订阅号不可用，服务号认证后可用】
        /// </summary>
        /// <param name="send">ISendAdvancedOpenIDMassTexting</param>
        /// <returns>群发结果</returns>
        public static SendAdvancedResult SendAdvOpenID(ISendAdvancedOpenIDMassTexting send)
        {
            // Sends to an explicit openid list through the mass send endpoint, with the same
            // single-retry pattern as SendAdvGroupAll.
            string url = string.Format("https://api.weixin.qq.com/cgi-bin/message/mass/send?{0}", Get_Param_Access_Token(false));
            string html = PostResponseString(url, send.ToJson());
            SendAdvancedResult state = new SendAdvancedResult();


            Dictionary<string, string> dic = JsonToDictionary(html);
            if (IsRetry(dic))
            {
                url = string.Format("https://api.weixin.qq.com/cgi-bin/message/mass/send?{0}", Get_Param_Access_Token(true));
                html = PostResponseString(url, send.ToJson());
                dic = JsonToDictionary(html);
            }

            // A success reply carries errcode 0 beside msg_id.
            if (dic.ContainsKey("errcode") && dic["errcode"] != "0")
            {
                state.errcode = dic["errcode"];
                state.errmsg = ErrorMsg.GetMsg(state.errcode);
            }
            else
            {

                state.errcode = "0";
                state.msg_id = dic["msg_id"];
            }
            return state;
        }

        /// <summary>
        /// 预览群发【订阅号可用，服务号不可用】
        /// </summary>
        /// <param name="send">ISendAdvancedPreviewOpenIDMassTexting</param>
        /// <returns></returns>
        public static SendAdvancedResult SendAdvPreviewOpenID(ISendAdvancedPreviewOpenIDMassTexting send)
        {
            // Preview sending has no retry path; the first reply is final.
            string url = string.Format("https://api.weixin.qq.com/cgi-bin/message/mass/preview?{0}", Get_Param_Access_Token(false));
            string html = PostResponseString(url, send.ToJson());
            SendAdvancedResult state = new SendAdvancedResult();

            Dictionary<string, string> dic = JsonToDictionary(html);
            // A success reply carries errcode 0 beside msg_id.
            if (dic.ContainsKey("errcode") && dic["errcode"] != "0")
            {
                state.errcode = dic["errcode"];
                state.errmsg = ErrorMsg.GetMsg(state.errcode);
            }
            else
            {

                state.errcode = "0";
                state.msg_id = dic["msg_id"];
            }
            return state;
        }

        /// <summary>
        /// 删除高级群发【订阅号、服务号认证后可用】
        /// 请注意：只有已经发送成功的消息才能删除删除消息只是将消息的图文详情页失效，已经收到的用户，还是能在其本地看到消息卡片。另外，删除群发消息只能删除图文消息和视频消息，其他类型的消息一经发送，无法删除。
        /// </summary>
        /// <param name="msg_id">群发消息后返回的消息id</param>
        /// <returns></returns>
        public static StateMsg DelAdv(string msg_id)
        {
            string url = string.Format("https://api.weixin.qq.com/cgi-bin/message/mass/delete?{0}", Get_Param_Access_Token(false));
            // msg_id is inserted unquoted as a JSON number, so it must be digits only. Example:
            // "1000" gives {"msg_id":1000}.
            string html = PostResponseString(url, string.Format("{{\"msg_id\":{0}}}", msg_id));
            StateMsg state = new StateMsg();

            Dictionary<string, string> dic = JsonToDictionary(html);
            // A reply without errcode counts as success, and the state gets errcode "0".
            if (dic.ContainsKey("errcode"))
            {
                state.errcode = dic["errcode"];
                state.errmsg = ErrorMsg.GetMsg(state.errcode);
            }
            else
            {

                state.errcode = "0";
            }
            return state;
        }

        /// <summary>
        /// 获取高级群发消息发送状态【订阅号不可用，服务号认证后可用】
        /// </summary>
        /// <param name="msg_id">群发消息后返回的消息id</param>
        /// <returns></returns>
        public static SendAdvState GetAdvState(string msg_id)
        {
            string url = string.Format("https://api.weixin.qq.com/cgi-bin/message/mass/get?{0}", Get_Param_Access_Token(false));
            // Uses the same unquoted msg_id body as DelAdv.
            string html = PostResponseString(url, string.Format("{{\"msg_id\":{0}}}", msg_id));
            SendAdvState state = new SendAdvState();

            Dictionary<string, string> dic = JsonToDictionary(html);
            if (dic.ContainsKey("errcode"))
            {
                state.errcode = dic["errcode"];
                state.errmsg = ErrorMsg.GetMsg(state.errcode);
            }
            else
            {

                // On success the reply must carry msg_id and msg_status, and both are kept as
                // strings.
                state.errcode = "0";
                state.msg_id = dic["msg_id"];
                state.msg_status = dic["msg_status"];
            }
            return state;
        }

        /// <summary>
        /// 生成带参数的二维码
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        static QRCode CreateQRCode(string json)
        {
            // This has no access modifier, so it is private. Callers go through CreateTempQRCode
            // or CreatePerpetualQRCode, which validate the scene first.
            string html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/qrcode/create?{0}", Get_Param_Access_Token(false)), json);
            Dictionary<string, string> dic = JsonToDictionary(html);
            if (IsRetry(dic))
            {
                html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/qrcode/create?{0}", Get_Param_Access_Token(true)), json);
                dic = JsonToDictionary(html);
            }
            QRCode Qr = new QRCode();
            if (dic.ContainsKey("errcode"))
            {
                Qr.errcode = dic["errcode"];
                Qr.errmsg = dic["errmsg"];
            }
            else
            {
                Qr.errcode = "0";
                Qr.ticket = dic["ticket"];
                // expire_seconds is optional in the reply and is copied only when present. ticket
                // and url are required on success.
                if (dic.ContainsKey("expire_seconds"))
                    Qr.expire_seconds = dic["expire_seconds"];
                Qr.url = dic["url"];
            }
            return Qr;
        }

        /// <summary>
        /// 生成临时的二维码
        /// </summary>
        /// <param name="scene_id">场景id</param>
        /// <param name="expire_seconds">失效时间（秒）</param>
        /// <returns></returns>
        public static QRCode CreateTempQRCode(int scene_id, int expire_seconds = 604800)
        {
            // The allowed lifetime is 1 to 604800 seconds, i.e. up to seven days, which is also
            // the default.
            if (expire_seconds <= 0 || expire_seconds > 604800)
            {
                throw new Exception("expire_seconds取值范围1-604800s");
            }
            // The numeric scene id must be 1 to 100000. Both checks throw before any request is
            // made.
            if (scene_id < 1 || scene_id > 100000)
            {
                throw new Exception("scene_id取值范围1-100000");
            }
            // Example: scene_id 5 with expire_seconds 3600 builds {"expire_seconds": 3600,
            // "action_name": "QR_SCENE", "action_info": {"scene": {"scene_id": 5}}}.
            return CreateQRCode("{\"expire_seconds\": " + expire_seconds + ", \"action_name\": \"" + "QR_SCENE" + "\", \"action_info\": {\"scene\": {\"scene_id\": " + scene_id + "}}}");
        }


        /// <summary>
        /// 生成永久的二维码
        /// </summary>
        /// <param name="scene">场景值</param>
        /// <param name="qrcodeType">类型:QR_LIMIT_SCENE、QR_LIMIT_STR_SCENE</param>
        /// <returns></returns>
        public static QRCode CreatePerpetualQRCode(string scene, QRCodeType qrcodeType = QRCodeType.QR_LIMIT_STR_SCENE)
        {
            if (qrcodeType == QRCodeType.QR_LIMIT_SCENE)
            {
                // For numeric permanent codes, int.Parse throws FormatException on a non-numeric
                // scene before the range check. The parsed value must be 1 to 100000, and the
                // original text is then inserted unquoted as scene_id.
                if (int.Parse(scene) < 1 || int.Parse(scene) > 100000)
                {
                    throw new Exception("scene取值范围1-100000");
                }
                return CreateQRCode("{\"action_name\": \"QR_LIMIT_SCENE\", \"action_info\": {\"scene\": {\"scene_id\": " + scene + "}}}");
            }
            else
            {
                // For string scenes the length must be 1 to 64, and the value is inserted quoted
                // as scene_str. Any QRCodeType other than QR_LIMIT_SCENE takes this branch.
                if (scene.Length <= 0 || scene.Length > 64)
                {
                    throw new Exception("scene长度限制为1到64");
                }
                return CreateQRCode("{\"action_name\": \"QR_LIMIT_STR_SCENE\", \"action_info\": {\"scene\": {\"scene_str\": \"" + scene + "\"}}}");
            }
        }

        /// <summary>
        /// 获取二维码
        /// </summary>
        /// <returns></returns>
        public static Image GetQRCode(string ticket)
        {
            // The ticket is URL-encoded before it goes into the query, and the image is fetched
            // through GetImage.
            return GetImage(string.Format("https://mp.weixin.qq.com/cgi-bin/showqrcode?ticket={0}", HttpUtility.UrlEncode(ticket)));
        }

        /// <summary>
        /// 长链接转短链接接口
        /// 很多场景下，因为复制、文本处理等原因，开发者对微信返回的长链接处理起来比较麻烦。为此，提供一种方法，用来把长链接转换成短链接。
        /// 微信会将短链接固定到64字节。用户点击短链接后，校验合法性，再向用户返回原有的长链接，然后客户端原有的打开长链接逻辑不变。目前该接口仅对已微信认证的服务号开放。
        /// 需要跳转到非微信官方白名单内的外部网页时，需调用该接口生成跳转链接。
        /// 注：跳转非微信官方白名单内的外部网页时，需调用该接口生成短链接，用户在微信内访问时会提示“即将跳转至外部链接”。
        /// </summary>
        /// <param name="logn_url"></param>
        /// <returns></returns>
        public static ShortUrlModel ShortUrl(string logn_url)
        {
            string action = "long2short";
            // The fixed action "long2short" and the long URL go in the body. The URL is inserted
            // into the JSON as is.
            string html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/shorturl?{0}", Get_Param_Access_Token(false)), string.Format("{{\"action\":\"{0}\",\"long_url\":\"{1}\"}}", action, logn_url));
            Dictionary<string, string> dic = JsonToDictionary(html);
            if (IsRetry(dic))
            {
                html = PostResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/shorturl?{0}", Get_Param_Access_Token(true)), string.Format("{{\"action\":\"{0}\",\"long_url\":\"{1}\"}}", action, logn_url));
                dic = JsonToDictionary(html);
            }
            ShortUrlModel model = new ShortUrlModel();
            // errcode must always be present. On "0" the short_url is copied; otherwise errmsg is
            // copied instead.
            model.errcode = dic["errcode"];
            if (dic["errcode"] == "0")
            {
                model.short_url = dic["short_url"];
            }
            else
            {
                model.errmsg = dic["errmsg"];
            }
            return model;
        }


        /// <summary>
        /// 客服管理
        /// 获取所有客服账号。
        /// </summary>
        /// <returns></returns>
        public static List<ReceiveCustomerServiceInfo> GetCustomeserviceList()
        {
            string html = GetResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/customservice/getkflist?{0}", Get_Param_Access_Token(false)));
            Dictionary<string, string> dic = JsonToDictionary(html);
            if (IsRetry(dic))
            {

                html = GetResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/customservice/getkflist?{0}", Get_Param_Access_Token(true)));
                dic = JsonToDictionary(html);
            }

            // Any errcode left after the retry is thrown without logging.
            if (dic.ContainsKey("errcode"))
            {
                throw new Exception(ErrorMsg.GetMsg(dic["errcode"]));
            }
            // The reply is deserialized into KF_List, and only its kf_list is returned.
            KF_List kf_List = new System.Web.Script.Serialization.JavaScriptSerializer().Deserialize<KF_List>(html);
            return kf_List.kf_list;

        }

        /// <summary>
        /// 获取所有在线客服账号
        /// </summary>
        /// <returns></returns>
        public static List<ReceiveOnlineCustomerServiceInfo> GetOnlineCustomeserviceList()
        {

            string html = GetResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/customservice/getonlinekflist?{0}",
                                                               Get_Param_Access_Token(false)));
            Dictionary<string, string> dic = JsonToDictionary(html);

            if (IsRetry(dic))
            {

                html = GetResponseString(string.Format("https://api.weixin.qq.com/cgi-bin/customservice/getonlinekflist?{0}",
                                                               Get_Param_Access_Token(true)));
                dic = JsonToDictionary(html);
            }

            // Error replies throw; otherwise the reply is deserialized into KF_online_list and its
            // kf_online_list is returned.
            if (dic.ContainsKey("errcode"))
            {
                throw new Exception(ErrorMsg.GetMsg(dic["errcode"]));
            }
            KF_online_list kf_List = new System.Web.Script.Serialization.JavaScriptSerializer().Deserialize<KF_online_list>(html);
            return kf_List.kf_online_list;

        }


        /// <summary>
        /// 添加客服账号
        /// 需要先登录公众平台，在公众号后台添加客服账号，然后才能用该接口绑定微信号
        /// </summary>
        /// <param name="kf_account">完整客服账号，格式为：账号前缀@公众号微信号</param>
        /// <param name="nickname">客服昵称，最长6个汉字或12个英文字符</param>
        /// <param name="password">客服账号登录密码，格式为密码明文的32位加密MD5值。该密码仅用于在公众平台官网的多客服功能中使用，若不使用多客服功能，则不必设置密码</param>
        /// <returns>true代表添加成功</returns>
        public static StateMsg AddCustomerService(string kf_account, string nickname, string password)
        {
            // The password is sent exactly as the caller supplies it; this method does no hashing.
            string json = string.Format("{{\"kf_account\":\"{0}\",\"nickname\":\"{1}\",\"password\":\"{2}\"}}", kf_account, nickname, password);
            string html = PostResponseString(string.Format("https://api.weixin.qq.com/customservice/kfaccount/add?{0}",
                                                              Get_Param_Access_Token(false)), json);
            Dictionary<string, string> dic = JsonToDictionary(html);
            if (IsRetry(dic))
            {
                // The retry rebuilds an identical JSON body and sends it with a forcibly refreshed
                // token.
                json = string.Format("{{\"kf_account\":\"{0}\",\"nickname\":\"{1}\",\"password\":\"{2}\"}}", kf_account, nickname, password);
                html = PostResponseString(string.Format("https://api.weixin.qq.com/customservice/kfaccount/add?{0}", Get_Param_Access_Token(true)), json);
                dic = JsonToDictionary(html);
            }
            // The reply must carry both errcode and errmsg, as they are read without checks.
            return new StateMsg { errcode = dic["errcode"], errmsg = dic["errmsg"] };
        }



        /// <summary>
        /// 修改客服账号
        /// </summary>
        /// <param name="kf_account">完整客服账号，格式为：账号前缀@公众号微信号</param>
        /// <param name="nickname">客服昵称，最长6个汉字或12个英文字符</param>
        /// <param name="password">客服账号登录密码，格式为密码明文的32位加密MD5值。该密码仅用于在公众平台官网的多客服功能中使用，若不使用多客服功能，则不必设置密码</param>
        /// <returns>true代表添加成功</returns>
        public static StateMsg UpdateCustomerService(string kf_account, string nickname, string password)
        {
            // Same body fields as AddCustomerService, posted to the update endpoint.
            string json = string.Format("{{\"kf_account\" : \"{0}\",\"nickname\" : \"{1}\",\"password\" : \"{2}\"}}", kf_account, nickname, password);
            string html = PostResponseString(string.Format("https://api.weixin.qq.com/customservice/kfaccount/update?{0}",
                                                              Get_Param_Access_Token(false)), json);
            Dictionary<string, string> dic = JsonToDictionary(html);
            if (IsRetry(dic))
            {
                json = string.Format("{{\"kf_account\" : \"{0}\",\"nickname\" : \"{1}\",\"password\" : \"{2}\"}}", kf_account, nickname, password);
                html = PostResponseString(string.Format("https://api.weixin.qq.com/customservice/kfaccount/update?{0}", Get_Param_Access_Token(true)), json);
                dic = JsonToDictionary(html);
            }
            return new StateMsg { errcode = dic["errcode"], errmsg = dic["errmsg"] };
        }


        /// <summary>
        /// 上传客服头像
        /// 需要先登录公众平台，在公众号后台添加客服账号，然后才能用该接口上传头像
        /// </summary>
        /// <param name="kf_account">完整客服账号，格式为：账号前缀@公众号微信号</param>
        /// <param name="filePath">文件（绝对路径）</param>
        /// <returns></returns>
        public static StateMsg UploadingCustomerServiceHeadImg(string filePath, string kf_account)
        {
            // Local checks return errcode "no" instead of throwing: the file must exist and have a
            // .jpg extension, compared in lowercase.
            StateMsg state = new StateMsg();
            if (!File.Exists(filePath))
            {
                state.errmsg = "文件不存在:" + filePath;
                state.errcode = "no";
                return state;
            }
            FileInfo fileInfo = new FileInfo(filePath);
            if (fileInfo.Extension.ToLower() != ".jpg")
            {
                state.errmsg = "只支持.jpg格式";
                state.errcode = "no";
                return state;
            }

            // kf_account goes into the query without URL encoding.
            string url = string.Format("http://api.weixin.qq.com/customservice/kfaccount/uploadheadimg?{0}&kf_account={1}",
                                             Get_Param_Access_Token(false), kf_account);


            Dictionary<string, string> keys = new Dictionary<string, string>();
            keys["media"] = filePath;
            string strResult = PostFormFile(url, keys);
            Dictionary<string, string> dic = JsonToDictionary(strResult);

            // Success leaves the state as constructed; only an errcode in the reply changes it,
            // with the message taken from ErrorMsg.GetMsg.
            if (dic.ContainsKey("errcode"))
            {
                state.errcode = dic["errcode"];
                state.errmsg = ErrorMsg.GetMsg(state.errcode);
            }
            return state;
        }

        /// <summary>
        /// 删除客服账号
        /// 需要先登录公众平台，在公众号后台添加客服账号，然后才能用该接口绑定微信号
        /// </summary>
        /// <param name="kf_account">完整客服账号，格式为：账号前缀@公众号微信号</param>
        /// <returns>true代表添加成功</returns>
        public static StateMsg DelCustomeservice(string kf_account)
        {
            // Deletion is a GET, with kf_account passed in the query, and uses the single-retry
            // pattern.
            string html = GetResponseString(string.Format("https://api.weixin.qq.com/customservice/kfaccount/del?{0}&kf_account={1}", Get_Param_Access_Token(false), kf_account));
            Dictionary<string, string> dic = JsonToDictionary(html);
            if (IsRetry(dic))
            {
                html = GetResponseString(string.Format("https://api.weixin.qq.com/customservice/kfaccount/del?{0}&kf_account={1}", Get_Param_Access_Token(true), kf_account));
                dic = JsonToDictionary(html);
            }
            return new StateMsg { errcode = dic["errcode"], errmsg = dic["errmsg"] };
        }


        /// <summary>
        /// 创建会话
        /// </summary>
        /// <param name="kf_account">客服账号</param>
        /// <param name="openid">粉丝的openid</param>
        /// <param name="text">附加信息，文本会展示在客服人员的多客服客户端</param>
        /// <returns></returns>
        public static StateMsg CreateSession(string kf_account, string openid, string text)
        {
            // The body carries kf_account, openid and text, all inserted as is into hand-built
            // JSON.
            string json = string.Format("{{\"kf_account\":\"{0}\",\"openid\":\"{1}\",\"text\":\"{2}\"}}", kf_account, openid, text);
            string html = PostResponseString(string.Format("https://api.weixin.qq.com/customservice/kfsession/create?{0}",
                                                              Get_Param_Access_Token(false)), json);
            Dictionary<string, string> dic = JsonToDictionary(html);
            if (IsRetry(dic))
            {
                json = string.Format("{{\"kf_account\":\"{0}\",\"openid\":\"{1}\",\"text\":\"{2}\"}}", kf_account, openid, text);
                html = PostResponseString(string.Format("https://api.weixin.qq.com/customservice/kfsession/create?{0}", Get_Param_Access_Token(true)), json);
                dic = JsonToDictionary(html);
            }

            return new StateMsg { errcode = dic["errcode"], errmsg = dic["errmsg"] };
        }

        /// <summary>
        /// 关闭会话
        /// </summary>
        /// <param name="kf_account">完整客服账号</param>
        /// <param name="openid">粉丝的openid</param>
        /// <param name="text">附加信息，文本会展示在客服人员的多客服客户端</param>
        /// <returns></returns>
        public static StateMsg CloseSession(string kf_account, string openid, string text)
        {
            // Closing a session takes the same body as CreateSession but has no retry path.
            string json = string.Format("{{\"kf_account\":\"{0}\",\"openid\":\"{1}\",\"text\":\"{2}\"}}", kf_account, openid, text);
            string html = PostResponseString(string.Format("https://api.weixin.qq.com/customservice/kfsession/close?{0}",
                                                              Get_Param_Access_Token(false)), json);
            Dictionary<string, string> dic = JsonToDictionary(html);
            return new StateMsg { errcode = dic["errcode"], errmsg = dic["errmsg"] };
        }


        /// <summary>
        /// 获取会话状态
        /// </summary>
        /// <param name="openid">粉丝的openid</param>
        /// <returns></returns>
        public static ReceiveCustomerServiceSessionState GetSession(string openid)
        {
            // The openid goes in the query of a GET.
            string html = GetResponseString(string.Format("https://api.weixin.qq.com/customservice/kfsession/getsession?{0}&openid={1}", Get_Param_Access_Token(false), openid));
            Dictionary<string, string> dic = JsonToDictionary(html);
            if (IsRetry(dic))
            {
                html = GetResponseString(string.Format("https://api.weixin.qq.com/customservice/kfsession/getsession?{0}&openid={1}", Get_Param_Access_Token(true), openid));
                dic = JsonToDictionary(html);
            }
            ReceiveCustomerServiceSessionState reult = new ReceiveCustomerServiceSessionState();
            // errcode and errmsg are read without checks. createtime, converted through
            // DateTimeConvert.GetTime, and kf_account are read only when the state reports
            // success.
            reult.errcode = dic["errcode"];
            reult.errmsg = dic["errmsg"];
            if (reult.state)
            {
                reult.createtime = Wechat.DateTimeConvert.GetTime(dic["createtime"]);
                reult.kf_account = dic["kf_account"];
            }
            return reult;
        }


        /// <summary>
        /// 获取客服会话列表
        /// 获取正在接待的会话列表
        /// </summary>
        /// <returns></returns>
        public static List<ReceiveCustomerServiceSessionInfo> GetSessionList()
        {
            string html = GetResponseString(string.Format("https://api.weixin.qq.com/customservice/kfsession/getsessionlist?{0}",
                                                              Get_Param_Access_Token(false)));
            Dictionary<string, string> dic = JsonToDictionary(html);
            if (IsRetry(dic))
            {
                html = GetResponseString(string.Format("https://api.weixin.qq.com/customservice/kfsession/getsessionlist?{0}",
                                                               Get_Param_Access_Token(true)));
                dic = JsonToDictionary(html);
            }

            // Error replies throw; otherwise the reply is deserialized into Sessionlist and its
            // list is returned.
            if (dic.ContainsKey("errcode"))
            {
                throw new Exception(ErrorMsg.GetMsg(dic["errcode"]));
            }
            Sessionlist Session;
            System.Web.Script.Serialization.JavaScriptSerializer js = new System.Web.Script.Serialization.JavaScriptSerializer();
            Session = js.Deserialize<Sessionlist>(html);
            return Session.sessionlist;
        }

        /// <summary>
        /// 获取未接入会话列表
        /// 获取未接入的会话列表，最多返回100条数据
        /// </summary>
        /// <returns></returns>
        public static WaitCaseList GetWaitSessionList()
        {
            string html = GetResponseString(string.Format("https://api.weixin.qq.com/customservice/kfsession/getwaitcase?{0}",
                                                              Get_Param_Access_Token(false)));
            Dictionary<string, string> dic = JsonToDictionary(html);
            if (IsRetry(dic))
            {
                html = GetResponseString(string.Format("https://api.weixin.qq.com/customservice/kfsession/getwaitcase?{0}",
                                                              Get_Param_Access_Token(true)));
                dic = JsonToDictionary(html);
            }

            // Error replies throw; otherwise the whole reply is deserialized into WaitCaseList and
            // returned as is.
            if (dic.ContainsKey("errcode"))
            {
                throw new Exception(ErrorMsg.GetMsg(dic["errcode"]));
            }
            //NET3.5没有json个下面用js代替
            WaitCaseList waitCaseList;
            System.Web.Script.Serialization.JavaScriptSerializer js = new System.Web.Script.Serialization.JavaScriptSerializer();
            waitCaseList = js.Deserialize<WaitCaseList>(html);
            return waitCaseList;
        }


        /// <summary>
        /// 获取聊天记录
        /// 只能拉取5天内的记录。
        /// 时间：传入的时间为东八区的时间，例如：2015-1-2，则start_time = strtotime("2015-1-2 00:00:00")。
        /// 分页：若该时间段内消息记录数量大于pagesize时，可分页查询。pageindex为查询第几页。
        /// </summary>
        /// <param name="starttime">同typescoretimes ：查询开始时间，UNIX时间戳</param>
        /// <param name="endtime">查询结束时间，UNIX时间戳，每次查询时段不能超过24小时</param>
        /// <param name="pageindex">查询第几页，从1开始</param>
        /// <param name="pagesize">每页大小，每页最多拉取1000条</param>
        /// <returns></returns>
        public static CustomerServiceRecord GetRecord(DateTime starttime, DateTime endtime, int pageindex, int pagesize)
        {
            // Both times go through DateTimeConvert.ConvertDateTimeInt and are written as unquoted
            // numbers, together with pageindex and pagesize.
            string json = string.Format("{{\"endtime\" : {0},\"pageindex\" : {1},\"pagesize\" : {2},\"starttime\" : {3}}}", DateTimeConvert.ConvertDateTimeInt(endtime), pageindex, pagesize, DateTimeConvert.ConvertDateTimeInt(starttime));
            string html = PostResponseString(string.Format("https://api.weixin.qq.com/customservice/msgrecord/getrecord?{0}", Get_Param_Access_Token(false)), json);
            System.Web.Script.Serialization.JavaScriptSerializer js = new System.Web.Script.Serialization.JavaScriptSerializer();
            // The reply is deserialized with no errcode check and no retry.
            CustomerServiceRecord record = js.Deserialize<CustomerServiceRecord>(html);
            return record;
        }


        /// <summary>
        /// 授权接口
        /// </summary>
        /// <param name="url">用户点击后跳转的页面开发者添加的附加参数</param>
        /// <param name="param">带到跳转Url的参数</param>
        /// <param name="scope">snsapi_base 静默授权  snsapi_userinfo 非静默授权</param>
        /// <returns></returns>
        public static string GetOAuthoUrl(string url, string param, Scope scope = Scope.snsapi_base)
        {
            // The redirect URL is UTF-8 encoded, keeping its letter case. param goes into state
            // unencoded.
            string result = string.Format("https://open.weixin.qq.com/connect/oauth2/authorize?appid={0}&redirect_uri={1}&response_type=code&scope={2}&state={3}#wechat_redirect"
                                                   , WeiXinConfig.AppId, HttpUtility.UrlEncode(url, Encoding.UTF8), scope, param);
            // No request is made here; the method only builds the authorization URL string.
            return result;
        }


        /// <summary>
        /// 用code换取access_token、openid
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static WebAccessToken Web_Access_Token(string code)
        {
            //获取token网址  
            string html = GetResponseString(string.Format("https://api.weixin.qq.com/sns/oauth2/access_token?appid={0}&secret={1}&code={2}&grant_type=authorization_code", WeiXinConfig.AppId, WeiXinConfig.AppSecret, code));
            //将获取的Token放入字典    
            Dictionary<string, string> dic = JsonToDictionary(html);
            // The code is exchanged directly with the app id and secret. Nothing is cached here,
            // and the static access token is not involved.
            if (dic.ContainsKey("errcode"))
            {
                LogManage.Log("Web_Access_Token:" + string.Format("获取失败,{0}", ErrorMsg.GetMsg(dic["errcode"])), false);
                throw new Exception(string.Format("获取失败,{0}", ErrorMsg.GetMsg(dic["errcode"])));

            }

            // All five fields must be present in a success reply, since each is read by key
            // without a check.
            WebAccessToken webAccessToken = new WebAccessToken { access_token = dic["access_token"], expires_in = dic["expires_in"], openid = dic["openid"], refresh_token = dic["refresh_token"], scope = dic["scope"] };
            return webAccessToken;
        }

        public static ReceiveUser GetSnsUserInfo(string openid, string access_token)
        {
            // Uses the caller's web access token from Web_Access_Token, not the cached server
            // token. There is no retry path.
            string html = PostResponseString(string.Format("https://api.weixin.qq.com/sns/userinfo?access_token={0}&openid={1}&lang={2}", access_token, openid, "zh_CN"), string.Empty);
            Dictionary<string, string> dic = JsonToDictionary(html);
            // An errcode is thrown as the ErrorMsg text, without logging.
            if (dic.ContainsKey("errcode"))
                throw new Exception(ErrorMsg.GetMsg(dic["errcode"]));

            ReceiveUser user = new ReceiveUser();
            if (dic.ContainsKey("nickname")) user.nickname = dic["nickname"];
            if (dic.ContainsKey("openid")) user.openid = dic["openid"];
            if (dic.ContainsKey("sex")) user.sex = dic["sex"];
            if (dic.ContainsKey("province")) user.province = dic["province"];
            if (dic.ContainsKey("city")) user.city = dic["city"];
            if (dic.ContainsKey("country")) user.country = dic["country"];
            if (dic.ContainsKey("headimgurl")) user.headimgurl = dic["headimgurl"];
            // Like the other fields, privilege is copied as the dictionary's string value, and
            // only when the key is present.
            if (dic.ContainsKey("privilege")) user.privilege = dic["privilege"];
            if (dic.ContainsKey("unionid")) user.unionid = dic["unionid"];
            return user;
        }
    }
}
