/*
 * Holds one T_INTERFACE_RECORD row. Codes such as DIRECTION, CHECK_SINGLE and RESULT are stored as
 * strings, while SUCCESS is a nullable int.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 外部接口调用记录（表 T_INTERFACE_RECORD）
    /// </summary>
    public class T_INTERFACE_RECORD
    {
        public int ID { get; set; }

        /// <summary>0 收 / 1 发</summary>
        public string DIRECTION { get; set; }

        public string METHOD { get; set; }

        public string BARCODE { get; set; }

        public DateTime? START_TIME { get; set; }

        public DateTime? END_TIME { get; set; }

        public string PARAM_IN { get; set; }

        public string PARAM_OUT { get; set; }

        /// <summary>Success / WMSSpare / ...</summary>
        public string RESULT { get; set; }

        /// <summary>
        /// Nullable, so Insert leaves it out when unset. REQUEST_TIME is a non-nullable DateTime
        /// and is always sent, as DateTime.MinValue if never assigned.
        /// </summary>
        public DateTime? CREATE_TIME { get; set; }

        /// <summary>Received 表示收到的请求</summary>
        public string REQUEST_NO { get; set; }

        /// <summary>请求时间（写入时必须给出）</summary>
        public DateTime REQUEST_TIME { get; set; }

        public string SINGLE_FLAG { get; set; }

        /// <summary>1 / 0</summary>
        public string CHECK_SINGLE { get; set; }

        /// <summary>1 成功 / 0 失败</summary>
        public int? SUCCESS { get; set; }
    }
}
