/*
 * Link row pairing a USER_ID with a ROLE_ID; both are non-nullable, so every row names both ends.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 用户的角色（表 T_SYS_USER_ROLE）
    /// </summary>
    public class T_SYS_USER_ROLE
    {
        public int USER_ROLE_ID { get; set; }

        public int USER_ID { get; set; }

        public int ROLE_ID { get; set; }
    }
}
