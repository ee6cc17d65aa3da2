/*
 * Row class for T_SYS_ROLE. Users reach roles through T_SYS_USER_ROLE, and roles reach menus
 * through T_SYS_ROLE_MENU.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 角色（表 T_SYS_ROLE）
    /// </summary>
    public class T_SYS_ROLE
    {
        public int ROLE_ID { get; set; }

        public string ROLE_NAME { get; set; }

        public string ROLE_REMARK { get; set; }

        /// <summary>启用</summary>
        public bool? ROLE_FLAG { get; set; }
    }
}
