/*
 * Link row pairing a ROLE_ID with a MENU_ID; both columns are non-nullable ints.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 角色的菜单（表 T_SYS_ROLE_MENU）
    /// </summary>
    public class T_SYS_ROLE_MENU
    {
        public int ROLE_MENU_ID { get; set; }

        public int ROLE_ID { get; set; }

        public int MENU_ID { get; set; }
    }
}
