using System;
using System.Collections.Generic;

namespace Wechat.Model
{
    /// <summary>
    /// 客服账号
    /// </summary>
    public class ReceiveCustomerServiceInfo
    {
        /// <summary>
        /// 完整客服账号
        /// </summary>
        public string kf_account { get; set; }
        /// <summary>
        /// 客服昵称
        /// </summary>
        public string kf_nick { get; set; }
        /// <summary>
        /// 客服工号
        /// </summary>
        public string kf_id { get; set; }
        /// <summary>
        /// 客服头像
        /// </summary>
        public string kf_headimgurl { get; set; }
    }

    /// <summary>
    /// 在线客服
    /// </summary>
    public class ReceiveOnlineCustomerServiceInfo
    {
        /// <summary>
        /// 完整客服账号
        /// </summary>
        public string kf_account { get; set; }
        /// <summary>
        /// 在线状态，1 web在线
        /// </summary>
        public int status { get; set; }
        /// <summary>
        /// 客服工号
        /// </summary>
        public string kf_id { get; set; }
        /// <summary>
        /// 最大自动接入数
        /// </summary>
        public int auto_accept { get; set; }
        /// <summary>
        /// 正在接待的会话数
        /// </summary>
        public int accepted_case { get; set; }
    }

    /// <summary>
    /// 客服会话
    /// </summary>
    public class ReceiveCustomerServiceSessionInfo
    {
        /// <summary>
        /// 会话创建时间（时间戳）
        /// </summary>
        public long createtime { get; set; }
        /// <summary>
        /// 粉丝的openid
        /// </summary>
        public string openid { get; set; }
    }

    /// <summary>
    /// 客户的会话状态
    /// </summary>
    public class ReceiveCustomerServiceSessionState : StateMsg
    {
        /// <summary>
        /// 会话创建时间
        /// </summary>
        public DateTime createtime { get; set; }
        /// <summary>
        /// 正在接待的客服，为空表示没有接入
        /// </summary>
        public string kf_account { get; set; }
    }

    /// <summary>
    /// 客服列表
    /// </summary>
    public class KF_List
    {
        public List<ReceiveCustomerServiceInfo> kf_list { get; set; }
    }

    /// <summary>
    /// 在线客服列表
    /// </summary>
    public class KF_online_list
    {
        public List<ReceiveOnlineCustomerServiceInfo> kf_online_list { get; set; }
    }

    /// <summary>
    /// 客服的会话列表
    /// </summary>
    public class Sessionlist
    {
        public List<ReceiveCustomerServiceSessionInfo> sessionlist { get; set; }
    }

    /// <summary>
    /// 未接入会话
    /// </summary>
    public class WaitCase
    {
        /// <summary>
        /// 粉丝的最后一条消息的时间（时间戳）
        /// </summary>
        public long latest_time { get; set; }
        /// <summary>
        /// 粉丝的openid
        /// </summary>
        public string openid { get; set; }
    }

    /// <summary>
    /// 未接入会话列表
    /// </summary>
    public class WaitCaseList
    {
        /// <summary>
        /// 未接入会话数量
        /// </summary>
        public int count { get; set; }
        /// <summary>
        /// 未接入会话
        /// </summary>
        public List<WaitCase> waitcaselist { get; set; }
    }

    /// <summary>
    /// 聊天记录
    /// </summary>
    public class Record
    {
        /// <summary>
        /// 完整客服账号
        /// </summary>
        public string worker { get; set; }
        /// <summary>
        /// 用户标识
        /// </summary>
        public string openid { get; set; }
        /// <summary>
        /// 操作码，2002客服发送信息，2003客服接收消息
        /// </summary>
        public int opercode { get; set; }
        /// <summary>
        /// 操作时间（时间戳）
        /// </summary>
        public long time { get; set; }
        /// <summary>
        /// 聊天记录
        /// </summary>
        public string text { get; set; }
    }

    /// <summary>
    /// 客服聊天记录
    /// </summary>
    public class CustomerServiceRecord
    {
        /// <summary>
        /// 聊天记录列表
        /// </summary>
        public List<Record> recordlist { get; set; }
    }
}
