/*
 * Holds one T_ERROR_FEEDBACK row. Insert writes ID on every call, since an int is never null. The
 * other fields, all strings or nullable values, are written only when assigned.
 */
namespace Mirodor.Infrastructure.Database.Repository.Default.Entities
{
    /// <summary>
    /// 失败的反馈（待重发）（表 T_ERROR_FEEDBACK）
    /// </summary>
    public class T_ERROR_FEEDBACK
    {
        public int ID { get; set; }

        public string METHOD { get; set; }

        public string REQUEST_NO { get; set; }

        public string BARCODE { get; set; }

        public string RESULT { get; set; }

        public string PARAM_IN { get; set; }

        public string PARAM_OUT { get; set; }

        /// <summary>已发送次数</summary>
        public int? FEEDBACK_COUNT { get; set; }

        public DateTime? START_TIME { get; set; }

        public DateTime? LAST_END_TIME { get; set; }
    }
}
