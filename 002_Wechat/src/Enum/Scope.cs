namespace Wechat.Enum
{
    /// <summary>
    /// 网页授权作用域
    /// </summary>
    public enum Scope
    {
        /// <summary>
        /// 静默授权，只取openid
        /// </summary>
        snsapi_base,
        /// <summary>
        /// 非静默授权，可取用户信息
        /// </summary>
        snsapi_userinfo
    }
}
