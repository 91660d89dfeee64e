namespace Wechat.Enum
{
    /// <summary>
    /// 分组操作类型
    /// </summary>
    public enum GroupsType
    {
        /// <summary>
        /// 创建分组
        /// </summary>
        GroupCreate = 1,
        /// <summary>
        /// 查询所有分组
        /// </summary>
        GroupGet = 2,
        /// <summary>
        /// 查询用户所在分组
        /// </summary>
        GropuGetUser = 3,
        /// <summary>
        /// 修改分组名
        /// </summary>
        GroupUpdate = 4,
        /// <summary>
        /// 移动用户分组
        /// </summary>
        GroupMove = 5,
        /// <summary>
        /// 创建分组（同 GroupCreate）
        /// </summary>
        Create = GroupCreate,
        /// <summary>
        /// 查询所有分组（同 GroupGet）
        /// </summary>
        Get = GroupGet,
        /// <summary>
        /// 查询用户所在分组（同 GropuGetUser）
        /// </summary>
        GetID = GropuGetUser,
        /// <summary>
        /// 修改分组名（同 GroupUpdate）
        /// </summary>
        Update = GroupUpdate,
        /// <summary>
        /// 移动用户分组（同 GroupMove）
        /// </summary>
        Change = GroupMove
    }
}
