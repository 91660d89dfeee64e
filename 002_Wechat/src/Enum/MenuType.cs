namespace Wechat.Enum
{
    /// <summary>
    /// 菜单按钮类型
    /// </summary>
    public enum MenuType
    {
        /// <summary>
        /// 点击推事件
        /// </summary>
        click,
        /// <summary>
        /// 跳转网址
        /// </summary>
        view
    }
}
