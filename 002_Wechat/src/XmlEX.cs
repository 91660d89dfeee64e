using System.Xml;

namespace Wechat
{
    /// <summary>
    /// Xml扩展
    /// </summary>
    public class XmlEX
    {
        /// <summary>
        /// 节点是否存在
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="xpath"></param>
        /// <returns></returns>
        public static bool IsExitNode(XmlDocument doc, string xpath)
        {
            return doc.SelectSingleNode(xpath) != null;
        }
    }
}
