/*
 * Maps WeChat global return codes, kept as strings, to Chinese descriptions through one static
 * read-only dictionary built once for the type. Lookup is by exact text, so "40001" matches but "
 * 40001" or "040001" do not. A code not in the table yields an unknown-code message that echoes
 * the input.
 */
using System.Collections.Generic;

namespace Wechat
{
    /// <summary>
    /// 微信全局返回码说明
    /// </summary>
    public class ErrorMsg
    {
        /// <summary>
        /// Keys are the codes as decimal text, matching StateMsg.errcode, which is a string. Each
        /// key may appear only once, since a duplicate in the collection initializer makes Add
        /// throw when the type is first used.
        /// </summary>
        private static readonly Dictionary<string, string> msgs = new Dictionary<string, string>
        {
            { "-1", "系统繁忙，此时请开发者稍候再试" },
            { "0", "请求成功" },
            { "40001", "获取access_token时AppSecret错误，或者access_token无效" },
            { "40002", "不合法的凭证类型" },
            { "40003", "不合法的OpenID" },
            { "40004", "不合法的媒体文件类型" },
            { "40007", "不合法的媒体文件id" },
            { "40008", "不合法的消息类型" },
            { "40013", "不合法的AppID" },
            { "40014", "不合法的access_token" },
            { "40016", "不合法的按钮个数" },
            { "40029", "不合法的oauth_code" },
            { "40030", "不合法的refresh_token" },
            { "40033", "不合法的请求字符" },
            { "40037", "不合法的模板id" },
            { "40050", "不合法的分组id" },
            { "40125", "不合法的appsecret" },
            { "40163", "oauth_code已使用" },
            { "41001", "缺少access_token参数" },
            { "41002", "缺少appid参数" },
            { "41004", "缺少secret参数" },
            { "41008", "缺少oauth code" },
            { "42001", "access_token超时" },
            { "42002", "refresh_token超时" },
            { "43004", "需要接收者关注" },
            { "44002", "POST的数据包为空" },
            { "45009", "接口调用超过限制" },
            { "46001", "不存在媒体数据" },
            { "46003", "不存在的菜单数据" },
            { "47001", "解析JSON/XML内容错误" },
            { "48001", "api功能未授权" },
            { "61003", "第三方平台未获得该公众号授权" },
            { "61004", "当前ip未被列入白名单" },
            { "61005", "组件ticket已过期" },
            { "61006", "组件ticket无效" },
            { "61023", "refresh_token无效" },
            { "65400", "API不可用，即没有开通/升级到新版客服功能" },
            { "65401", "无效客服帐号" },
            { "65406", "已经存在的客服帐号" },
            { "65413", "不存在对应用户的会话信息" },
            { "65415", "指定的客服不在线" },
            { "65416", "查询参数不合法" },
            { "40164", "调用接口的IP地址不在白名单中" }
        };

        /// <summary>
        /// 返回码的中文说明
        /// </summary>
        /// <param name="errcode">返回码</param>
        /// <returns></returns>
        public static string GetMsg(string errcode)
        {
            string msg;
            // The null check comes first because TryGetValue throws on a null key. For null the
            // fallback is the bare prefix, since concatenating null adds nothing. Example: "42001"
            // returns its entry, and "99999" returns the prefix followed by 99999.
            return errcode != null && msgs.TryGetValue(errcode, out msg) ? msg : "未知返回码:" + errcode;
        }
    }
}
