/*
 * Parses an XML message posted by the WeChat server and reads its top-level fields. The
 * constructor loads the text into a private XmlDocument, which every other member queries under
 * /xml. GetMsgType and GetEventType turn node text into enum values, and EntityTo fills a new
 * object of the caller's type by matching each property name to a node. Missing nodes and unknown
 * enum names raise exceptions instead of returning defaults.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using Wechat.Enum;
using Wechat.ExtendMethod;


namespace Wechat
{
    /// <summary>
    /// 微信服务器post数据
    /// </summary>
    /// 
   public class WeiXinReceive
    {
       //保存xml节点字符串
       public string NodeXml;
       /// <summary>
       /// 加载微信服务器发送来的xml
       /// </summary>
       /// <param name="xml"></param>
       public WeiXinReceive(string xml)
       {
           // NodeXml is assigned before LoadXml, which throws XmlException on malformed text, so a
           // bad body makes construction fail.
           this.doc = new XmlDocument();
           this.NodeXml = xml;
           doc.LoadXml(xml);
       }
       private XmlDocument doc;

       /// <summary>
       /// 得到指定的节点的值
       /// </summary>
       /// <param name="nodeName"></param>
       /// <returns></returns>
       public string GetNodeText(string nodeName)
       {

           // Only direct children of the root <xml> element match; if none is found, node is null
           // and reading InnerText throws NullReferenceException.
           XmlNode node = doc.SelectSingleNode(string.Format("/xml/{0}", nodeName));
           return node.InnerText;
       }
       /// <summary>
       /// 开发者微信号
       /// </summary>
       public string ToUserName
       {
           get
           {
               // This text check runs before the lookup, so a missing node is logged and reported
               // as an Exception with a readable message rather than a null reference.
               if (!doc.InnerXml.Contains("<ToUserName>"))
               {
                   LogManage.Log("ToUserName:不存在ToUserName", false); throw new Exception("不存在ToUserName");
                   
               }
                XmlNode node = doc.SelectSingleNode(string.Format("/xml/{0}","ToUserName"));
                return node.InnerText;
           }
       }
       /// <summary>
       /// 发送方帐号（一个OpenID）
       /// </summary>
       public string FromUserName
       {
           get
           {
               if (!doc.InnerXml.Contains("<FromUserName>"))
               {
                   LogManage.Log("FromUserName:不存在FromUserName", false); throw new Exception("不存在FromUserName");
               }
                XmlNode node = doc.SelectSingleNode(string.Format("/xml/{0}", "FromUserName"));
                return node.InnerText;
           }
       }

   /// <summary>
   /// 获取消息类型
   /// </summary>
   /// <returns></returns>
       public MsgType GetMsgType()
      {
          //消息类型，文本为text
          string msgtTpe = GetNodeText("MsgType");
          //值转换
          MsgType msgType = (MsgType)System.Enum.Parse(typeof(MsgType),msgtTpe, true);
          // The parse above ignores case, so a node value of text matches an enum member spelled
          // Text; a value that names no member throws ArgumentException.
          return msgType;
      }
       /// <summary>
       /// 获取事件类型
       /// </summary>
       /// <returns></returns>
    public EventType GetEventType()
      {
          //事件类型
          string msgtTpe = GetNodeText("Event");
          //值转换
          EventType msgType = (EventType)System.Enum.Parse(typeof(EventType), msgtTpe, true);
          return msgType;
      }

    /// <summary>
    /// 把数据转换到实体模型上
    /// 要求数据属性名字与模型属性一致
    /// </summary>
    /// <typeparam name="Result"></typeparam>
    /// <returns></returns>
   public Result EntityTo<Result>()
   {
       // Result needs a public parameterless constructor for Activator.CreateInstance.
       Type t = typeof(Result);
       Result obj = (Result)Activator.CreateInstance(t);
       PropertyDescriptorCollection props = TypeDescriptor.GetProperties(t);
       // Every property of Result needs a matching node, since GetNodeText throws when one is
       // missing. MsgType, CreateTime and Event are converted, and all other properties receive
       // the raw string.
       foreach (PropertyDescriptor p in props)
       {
            if (p.Name == "MsgType")
           {
               p.SetValue(obj, GetMsgType());
           }
           else if (p.Name == "CreateTime")
           {
               string time = GetNodeText(p.Name);
               p.SetValue(obj, time.UnixTimeToTime());
           }
           else if (p.Name =="Event")
            {
             string Event = GetNodeText(p.Name);
              EventType event1 = (EventType)System.Enum.Parse(typeof(EventType),Event, true);
             p.SetValue(obj, event1);
           }
            else
           p.SetValue(obj, GetNodeText(p.Name));
       }
       return obj;
   }
    }

   }
