/*
 * Row class for T_SYS_MENU. Menus form a tree through MENU_PARENT_ID, with 0 marking a root, and
 * roles reach them through T_SYS_ROLE_MENU rows.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 菜单（表 T_SYS_MENU）
    /// </summary>
    public class T_SYS_MENU
    {
        public int MENU_ID { get; set; }

        /// <summary>上级菜单，0 为根</summary>
        public int? MENU_PARENT_ID { get; set; }

        public string MENU_CODE { get; set; }

        public string MENU_NAME { get; set; }

        public string MENU_PATH { get; set; }

        public string MENU_ICON { get; set; }

        public int? MENU_ORDER { get; set; }

        /// <summary>启用</summary>
        public bool? MENU_FLAG { get; set; }
    }
}
