using System.Collections.Generic;
using Wechat.Enum;

namespace Wechat.Model
{
    /// <summary>
    /// 菜单按钮
    /// </summary>
    public class Menu
    {
        /// <summary>
        /// 按钮名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 按钮类型
        /// </summary>
        public MenuType type { get; set; }
        /// <summary>
        /// click类型的key值
        /// </summary>
        public string key { get; set; }
        /// <summary>
        /// view类型的网址
        /// </summary>
        public string url { get; set; }
        /// <summary>
        /// 是否带二级菜单
        /// </summary>
        public bool sub_button { get; set; }
        /// <summary>
        /// 二级菜单
        /// </summary>
        public List<Menu> SubMenu { get; set; }
    }
}
