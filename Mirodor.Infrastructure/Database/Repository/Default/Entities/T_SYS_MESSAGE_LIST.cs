/*
 * Links one message to one user. V_SYS_MESSAGE returns these same columns together with the
 * message fields.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 消息的接收用户（表 T_SYS_MESSAGE_LIST）
    /// </summary>
    public class T_SYS_MESSAGE_LIST
    {
        public int MESSAGE_LIST_ID { get; set; }

        public int MESSAGE_ID { get; set; }

        public int USER_ID { get; set; }

        /// <summary>已读</summary>
        public bool? READ_FLAG { get; set; }
    }
}
