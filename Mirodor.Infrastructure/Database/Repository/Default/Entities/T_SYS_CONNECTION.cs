/*
 * Row class for T_SYS_CONNECTION. Besides its integer CONNECT_ID it stores a separate string
 * CONNECTION_ID, a token and the connect time.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 推送连接（表 T_SYS_CONNECTION）
    /// </summary>
    public class T_SYS_CONNECTION
    {
        public int CONNECT_ID { get; set; }

        public string CONNECTION_ID { get; set; }

        public string CONNECTION_TOKEN { get; set; }

        public DateTime? CONNECT_TIME { get; set; }
    }
}
