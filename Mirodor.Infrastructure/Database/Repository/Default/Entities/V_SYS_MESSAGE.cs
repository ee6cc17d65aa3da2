/*
 * Row shape of V_SYS_MESSAGE: one recipient row from T_SYS_MESSAGE_LIST with the message's
 * subject, content, source, push flag and time, so a user's messages and read state come from one
 * query.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 用户的消息（视图 V_SYS_MESSAGE）
    /// </summary>
    public class V_SYS_MESSAGE
    {
        public int MESSAGE_LIST_ID { get; set; }

        public int USER_ID { get; set; }

        public bool? READ_FLAG { get; set; }

        public int MESSAGE_ID { get; set; }

        public string MESSAGE_SUBJECT { get; set; }

        public string MESSAGE_CONTENT { get; set; }

        public int? MESSAGE_SOURCE { get; set; }

        /// <summary>推送给用户</summary>
        public bool? MESSAGE_FLAG { get; set; }

        public DateTime? MESSAGE_TIME { get; set; }
    }
}
