namespace Wechat.Model
{
    /// <summary>
    /// 移动实体类
    /// </summary>
    public class ReceiveMoveGroupMsg : StateMsg
    {
    }
}
