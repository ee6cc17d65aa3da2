/*
 * Row class for T_SYS_USER. USER_AVATAR keeps the image as a Base64 string rather than bytes, and
 * roles come from T_SYS_USER_ROLE rows.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 用户（表 T_SYS_USER）
    /// </summary>
    public class T_SYS_USER
    {
        public int USER_ID { get; set; }

        public string USER_NAME { get; set; }

        public string USER_ACCOUNT { get; set; }

        public string USER_PASSWORD { get; set; }

        /// <summary>头像 Base64</summary>
        public string USER_AVATAR { get; set; }

        /// <summary>启用</summary>
        public bool? USER_FLAG { get; set; }
    }
}
