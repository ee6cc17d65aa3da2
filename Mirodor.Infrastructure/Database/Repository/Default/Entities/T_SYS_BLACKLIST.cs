/*
 * Row class for T_SYS_BLACKLIST: an address with remark, flag and creation time. BLACKLIST_FLAG is
 * bool?, so a NULL column reads as null, not false.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 黑名单（表 T_SYS_BLACKLIST）
    /// </summary>
    public class T_SYS_BLACKLIST
    {
        public int BLACKLIST_ID { get; set; }

        /// <summary>地址（IP）</summary>
        public string BLACKLIST_ADDRESS { get; set; }

        public string BLACKLIST_REMARK { get; set; }

        /// <summary>启用</summary>
        public bool? BLACKLIST_FLAG { get; set; }

        public DateTime? CREATE_TIME { get; set; }
    }
}
