/*
 * Builds the JSON body for a menu-creation request by hand from up to three top-level Menu
 * objects. ToJson opens the object and its "button" array, then passes one shared StringBuilder
 * through AddMenu for each menu in a fixed order. AddMenu writes each non-null menu as an object
 * followed by a comma, and skips null menus. ToJson then trims the final comma and closes the
 * array and object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Wechat.Enum;

namespace Wechat.Model
{
    /// <summary>
    /// 菜单结构
    /// </summary>
    public class MenuMsg
    {
        /// <summary>
        /// 第一级按钮菜单
        /// </summary>
        public Menu FistMeun { get; set; }
        /// <summary>
        ///第二级按钮菜单
        /// </summary>
        public Menu TwoMeun { get; set; }
        /// <summary>
        ///第三级按钮菜单
        /// </summary>
        public Menu ThreeFistMeun { get; set; }

        /// <summary>
        /// 转换成json字符串
        /// </summary>
        public string ToJson()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{");
            sb.Append("\"button\":[");
            sb = AddMenu(FistMeun, sb);
            sb = AddMenu(TwoMeun, sb);
            sb = AddMenu(ThreeFistMeun, sb);
            // Drops the trailing comma left by the last AddMenu call that wrote a menu.
            sb.Remove(sb.Length - 1, 1);
            sb.Append("]");
            sb.Append("}");


            // Strips an empty parent entry (blank name, no children) that follows another entry.
            // An empty parent in the first position has no leading comma, so it is kept.
            return sb.ToString().Replace(",{\"name\":\"\",\"sub_button\":[]}", "");
        }

        /// <summary>
        /// 添加菜单
        /// </summary>
        private StringBuilder AddMenu(Menu menu, StringBuilder sb)
        {
            if (menu != null)
            {
                sb.Append("{");

                // A parent with children writes only its name and sub_button array. Its own type,
                // key and url are not written.
                if (menu.sub_button == true)
                {
                    sb.AppendFormat("\"name\":\"{0}\",", menu.name);
                    sb.Append("\"sub_button\":[");
                    if (menu.SubMenu != null && menu.SubMenu.Count > 0)
                    {
                        foreach (Menu m in menu.SubMenu)
                        {
                            sb.Append("{");
                            // Any type other than click is written as "view" with a url.
                            if (m.type == MenuType.click)
                            {
                                sb.AppendFormat("\"{0}\":\"{1}\",", "type", "click");
                                sb.AppendFormat("\"{0}\":\"{1}\",", "name", m.name);
                                sb.AppendFormat("\"{0}\":\"{1}\"", "key", m.key);
                            }
                            else
                            {
                                sb.AppendFormat("\"{0}\":\"{1}\",", "type", "view");
                                sb.AppendFormat("\"{0}\":\"{1}\",", "name", m.name);
                                sb.AppendFormat("\"{0}\":\"{1}\"", "url", m.url);
                            }



                            sb.Append("},");
                        }
                        // Removes the comma after the last child. The count check ensures the '['
                        // is never removed.
                        sb.Remove(sb.Length - 1, 1);
                    }
                    sb.Append("]");
                }
                else
                {
                    if (menu.type == MenuType.click)
                    {
                        // The type is written from the enum value's name, so MenuType.click
                        // becomes "click".
                        sb.AppendFormat("\"{0}\":\"{1}\",", "type", menu.type);
                        sb.AppendFormat("\"{0}\":\"{1}\",", "name", menu.name);
                        sb.AppendFormat("\"{0}\":\"{1}\"", "key", menu.key);
                    }
                    else
                    {
                        sb.AppendFormat("\"{0}\":\"{1}\",", "type", menu.type);
                        sb.AppendFormat("\"{0}\":\"{1}\",", "name", menu.name);
                        sb.AppendFormat("\"{0}\":\"{1}\"", "url", menu.url);
                    }
                }
                // The trailing comma is left for the next menu or for ToJson to remove.
                sb.Append("},");

            }
            return sb;
        }
    }
}
